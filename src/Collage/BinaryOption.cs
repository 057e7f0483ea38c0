/*
 * Two-state enum; Disabled is 0 and so the default value.
 */
namespace Collage
{
	internal enum BinaryOption
	{
		Disabled,
		Enabled
	}
}
