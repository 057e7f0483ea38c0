/*
 * Holds one entry's JSON text, string-keyed thumbnail bitmaps, a shape image and a mask bitmap.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace Collage
{
    internal class ImageEntry
    {
        public string Json;

        public Dictionary<string, BitmapImage> Thumbnails;

        public BitmapImage ShapeImage;

        public RenderTargetBitmap MaskBitmap;
    }
}
