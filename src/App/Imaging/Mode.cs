/*
 * Six ordered enumeration values, numbered consecutively from zero.
 */
namespace App.Imaging
{
	public enum Mode
	{
		First = 0,
		/// <summary>
		/// Values continue from First, so Second is 1 and Sixth is 5.
		/// </summary>
		Second,
		Third,
		Fourth,
		Fifth,
		Sixth
	}
}
