/*
 * Two members, 0 and 1; Value0 is the default value.
 */
namespace Collage
{
	internal enum ToggleState
	{
		Value0,
		Value1
	}
}
