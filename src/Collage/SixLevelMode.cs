/*
 * Six members numbered 0 through 5; Value0 is the default.
 */
namespace Collage
{
	public enum SixLevelMode
	{
		Value0,
		Value1,
		Value2,
		Value3,
		Value4,
		Value5
	}
}
