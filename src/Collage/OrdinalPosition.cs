/*
 * Fifteen members numbered 1 through 15; zero, the default, is unnamed.
 */
namespace Collage
{
	internal enum OrdinalPosition
	{
		Value1 = 1,
		Value2,
		Value3,
		Value4,
		Value5,
		Value6,
		Value7,
		Value8,
		Value9,
		Value10,
		Value11,
		Value12,
		Value13,
		Value14,
		Value15
	}
}
