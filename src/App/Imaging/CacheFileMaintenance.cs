/*
 * Works on one file under a special system folder: Delete removes it and hides any failure,
 * FileExists turns errors into a stored default, and GetAge measures how old the file's timestamp
 * is, falling back to a fixed span when the file is absent. Every member rebuilds the path through
 * GetFilePath, so no state is kept between calls.
 */
using System;

namespace App.Imaging
{
    internal class CacheFileMaintenance
    {
        public CacheFileMaintenance()
        {
        }

        private static string GetFilePath()
        {
            return SharedHolder65.c1e2335350c6377d02a94d53c8e8c9c13(SharedHolder59.c1e2335350c6377d02a94d53c8e8c9c13((System.Environment.SpecialFolder)PackedData.ReadInt(8584)), StringTable.GetString(21580));
        }

        public static void Delete()
        {
            try
            {
                IsleHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(SharedHolder96.c1e2335350c6377d02a94d53c8e8c9c13(GetFilePath()));
            }
            catch (Exception)
            {
            }
        }

        private static bool FileExists()
        {
            try
            {
                return Holder015.c1e2335350c6377d02a94d53c8e8c9c13(GetFilePath());
            }
            catch (Exception)
            {
                // An exception while checking is not rethrown; the answer becomes the flag stored
                // in PackedData instead.
                return 0 != PackedData.ReadInt(8588);
            }
        }

        public static System.TimeSpan GetAge()
        {
            if (!FileExists())
            {
                // When the file is missing, the four stored ints feed the days, hours, minutes and
                // seconds TimeSpan constructor.
                return new System.TimeSpan(PackedData.ReadInt(8592), PackedData.ReadInt(8596), PackedData.ReadInt(8600), PackedData.ReadInt(8604));
            }

            System.DateTime dateTime = SharedHolder11.c1e2335350c6377d02a94d53c8e8c9c13(GetFilePath());
            System.DateTime now = SelfHolder002.c1e2335350c6377d02a94d53c8e8c9c13();
            System.TimeSpan result = SingletonHolder0412.c1e2335350c6377d02a94d53c8e8c9c13(ref now, dateTime);
            return result;
        }
    }
}
