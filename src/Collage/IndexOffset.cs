/*
 * Ten members running from -1 through 8; default is Value0.
 */
namespace Collage
{
	public enum IndexOffset
	{
		ValueMinus1 = -1,
		Value0,
		Value1,
		Value2,
		Value3,
		Value4,
		Value5,
		Value6,
		Value7,
		Value8
	}
}
