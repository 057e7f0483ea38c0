/*
 * Subclasses WebClient so each request it builds gets a setting from PackedData and a cache policy
 * at the RequestCacheLevel stored there; ImageSize is a plain width and height pair.
 */
using System.Net;

namespace App.Imaging
{
    internal class CachingWebClient : WebClient
    {
        public const int DefaultTimeout = 5;

        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            WebRequest result = SingletonHolder054.c1e2335350c6377d02a94d53c8e8c9c13(this, uri);
            SingletonHolder0242.cb7165ea8d6e2d44b82f0e32b5e976cf5(result, PackedData.ReadInt(8576));
            // The cache level is cast from a stored int and wrapped in a policy before it is
            // applied to the request.
            Holder007.cb7165ea8d6e2d44b82f0e32b5e976cf5(result, SharedHolder87.c1e2335350c6377d02a94d53c8e8c9c13((System.Net.Cache.RequestCacheLevel)PackedData.ReadInt(8580)));
            return result;
        }
    }

    internal class ImageSize
    {
        public int Width;

        public int Height;

        public ImageSize(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }
    }
}
