/*
 * Defines four ordered stage values, numbered zero through three by default.
 */
namespace App.Imaging
{
	public enum Stage
	{
		First,
		Second,
		Third,
		Fourth
	}
}
