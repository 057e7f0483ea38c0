/*
 * Four members numbered 0 through 3; Value0 is the default.
 */
namespace Collage
{
	public enum TriLevelMode
	{
		Value0,
		Value1,
		Value2,
		Value3
	}
}
