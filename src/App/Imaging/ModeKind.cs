/*
 * Defines two enums with explicit values starting at zero: an internal four-member StateKind and a
 * public five-member ModeKind.
 */
namespace App.Imaging
{
    internal enum StateKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }

    public enum ModeKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Fifth = 4,
    }
}
