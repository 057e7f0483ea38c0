/*
 * Enum of five members numbered 0 through 4; Value0 is default.
 */
namespace Collage
{
	public enum FiveLevelMode
	{
		Value0,
		Value1,
		Value2,
		Value3,
		Value4
	}
}
