/*
 * Keeps an empty marker file in the local application data folder and reports how long ago it was
 * last written. File errors are swallowed.
 */
using System;
using System.IO;

namespace Collage
{
    internal class TrialMarker
    {
        private static string GetMarkerPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "{7E2F1B10-9A7F-4BA7-98C6-2BBC6CBFF1B1}");
        }

        public static void CreateMarker()
        {
            try
            {
                // Dispose closes the handle at once. Creating the file again truncates an existing
                // marker and refreshes its write time, which resets the age.
                File.Create(GetMarkerPath()).Dispose();
            }
            catch (Exception)
            {
            }
        }

        private static bool MarkerExists()
        {
            try
            {
                return File.Exists(GetMarkerPath());
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static TimeSpan GetMarkerAge()
        {
            if (!MarkerExists())
            {
                // A missing or unreadable marker yields an age of 1000 days rather than an error.
                return new TimeSpan(1000, 0, 0, 0);
            }
            return DateTime.Now.Subtract(File.GetLastWriteTime(GetMarkerPath()));
        }
    }
}
