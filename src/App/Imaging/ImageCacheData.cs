/*
 * Groups an image's path, string-keyed BitmapImage set, thumbnail and rendered snapshot as public
 * fields, with no behaviour.
 */
namespace App.Imaging
{
    internal class ImageCacheData
    {
        public string Path;

        public System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage> Images;

        public System.Windows.Media.Imaging.BitmapImage Thumbnail;

        public System.Windows.Media.Imaging.RenderTargetBitmap Snapshot;
    }
}
