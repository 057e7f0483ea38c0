/*
 * A WebClient in which every request it creates times out after 5000 ms and bypasses the cache.
 */
using System;
using System.Net;
using System.Net.Cache;

namespace Collage
{
    internal class TimeoutWebClient : WebClient
    {
        public const int DefaultTimeoutSeconds = 5;

        public TimeoutWebClient()
        {
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest webRequest = base.GetWebRequest(uri);
            // This literal equals DefaultTimeoutSeconds × 1000 but is not derived from it, so
            // changing one does not change the other.
            webRequest.Timeout = 5000;
            webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
            return webRequest;
        }
    }
}
