/*
 * Three members numbered 0 through 2; Value0 is the default.
 */
namespace Collage
{
	internal enum TripleState
	{
		Value0,
		Value1,
		Value2
	}
}
