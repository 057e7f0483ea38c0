/*
 * Values 25, 20, 28, 30, declared out of order; 0 unnamed.
 */
namespace Collage
{
	public enum PercentageChoice
	{
		Choice25 = 25,
		Choice20 = 20,
		Choice28 = 28,
		Choice30 = 30
	}
}
