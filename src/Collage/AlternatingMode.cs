/*
 * Enum naming two mode values, 1 and 3; no member holds 2.
 */
namespace Collage
{
	internal enum AlternatingMode
	{
		Value1 = 1,
		Value3 = 3
	}
}
