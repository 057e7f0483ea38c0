namespace Collage
{
    /// <summary>
    /// Plain width and height pair; the constructor stores values without any range check.
    /// </summary>
    internal class Dimensions
    {
        public int Width;

        public int Height;

        public Dimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
