namespace Collage
{
    /// <summary>
    /// The grid layout's cell, and the base of the freeform tile.
    /// </summary>
    internal class ImageItem : CellBase
    {
        public ImageItem()
        {
        }

        public ImageItem(string imageName) : base(imageName)
        {
        }
    }
}
