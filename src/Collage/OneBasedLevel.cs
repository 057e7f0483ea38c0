/*
 * Members numbered 1 through 4; default(OneBasedLevel) is unnamed 0.
 */
namespace Collage
{
	internal enum OneBasedLevel
	{
		Value1 = 1,
		Value2,
		Value3,
		Value4
	}
}
