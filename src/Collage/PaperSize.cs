/*
 * Describes a canvas size as a width and height in a unit plus a resolution, converts it to pixels
 * and builds the list of sizes the user can pick from. GetAllSizes joins the built-in sizes, the
 * sizes saved in PreferenceStore, the primary-screen size and a trailing placeholder entry for
 * entering a custom size. The built-in list and the dimension limits depend on the level returned
 * by LicenseCheck.GetLicenseRecord. SaveCustomSize checks a new size against that combined list by
 * pixel count. If the size is new, it appends it to the stored list that GetCustomSizes later
 * reads back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
namespace Collage
{
    public class PaperSize
    {
        private double width;
        private double height;
        /// <summary>
        /// Unit of width and height: UnitName maps Value0 to inches, Value1 to cm, Value2 to mm and
        /// Value3 to pixels. For pixels the resolution has no effect on the pixel size.
        /// </summary>
        private TriLevelMode unit;
        /// <summary>
        /// Pixels per inch used by ToPixels and FromPixels for the length units; every built-in
        /// size uses 300, and stored custom sizes default to it.
        /// </summary>
        public int Resolution;
        public bool OrientationMatters;
        private string name;
        /// <summary>
        /// Set only on entries rebuilt by GetCustomSizes; it makes DisplayText show the dimensions
        /// after the name.
        /// </summary>
        private bool isUserDefined;
        /// <summary>
        /// Marks the placeholder entry added last by GetAllSizes, whose width and height are -1.
        /// </summary>
        public bool IsCustomSize;
        /// <summary>
        /// Both flags start false; the factory methods set them afterwards through object
        /// initializers.
        /// </summary>
        public PaperSize(double width, double height, TriLevelMode unit, int resolution, bool orientationMatters, string name)
        {
            this.width = width;
            this.height = height;
            this.unit = unit;
            this.Resolution = resolution;
            this.OrientationMatters = orientationMatters;
            this.name = name;
            this.IsCustomSize = false;
            this.isUserDefined = false;
        }
        /// <summary>
        /// Recomputed on every read, so changing the public Resolution field changes the result.
        /// </summary>
        public int WidthPixels
        {
            get
            {
                return PaperSize.ToPixels(this.width, this.unit, this.Resolution);
            }
        }
        public int HeightPixels
        {
            get
            {
                return PaperSize.ToPixels(this.height, this.unit, this.Resolution);
            }
        }
        public string DisplayText
        {
            get
            {
                if (this.IsCustomSize)
                {
                    return "Set Custom Size";
                }
                string text = null;
                // Pixel sizes show the truncated pixel counts, so a desktop width of 1920.0 gives
                // "1920 X 1080 pixels"; other units show the stored values through FormatNumber.
                if (this.unit == TriLevelMode.Value3)
                {
                    text = string.Format("{0} X {1} {2}", this.WidthPixels, this.HeightPixels, PaperSize.UnitName(this.unit));
                }
                else
                {
                    text = string.Format("{0} X {1} {2}", PaperSize.FormatNumber(this.width), PaperSize.FormatNumber(this.height), PaperSize.UnitName(this.unit));
                }
                // A named entry shows only its name unless it came from the stored custom list,
                // which gives "name (dimensions)"; an unnamed entry shows the dimensions alone.
                if (this.name != null && this.name.Length > 0)
                {
                    if (this.isUserDefined)
                    {
                        return string.Format("{0} ({1})", this.name, text);
                    }
                    return this.name;
                }
                return text;
            }
        }
        /// <summary>
        /// Turns a length into inches and multiplies by resolution, truncating toward zero through
        /// the int cast; 0.393700787 is inches per centimetre. Example: A4 width 210 mm ×
        /// 0.0393700787 × 300 = 2480.3, giving 2480, and 4 inches at 300 give 1200. An unknown unit
        /// gives -1, as does the placeholder's -1 pixel width.
        /// </summary>
        public static int ToPixels(double value, TriLevelMode unit, int resolution)
        {
            switch (unit)
            {
                case TriLevelMode.Value0:
                    return (int)(value * resolution);
                case TriLevelMode.Value1:
                    return (int)(value * 0.393700787 * resolution);
                case TriLevelMode.Value2:
                    return (int)(value * 0.0393700787 * resolution);
                case TriLevelMode.Value3:
                    return (int)value;
            }
            return -1;
        }
        /// <summary>
        /// Inverse of ToPixels without truncation, so a round trip can drift: 2480 px at 300 gives
        /// about 209.97 mm. The division is floating point, so a resolution of 0 yields infinity or
        /// NaN instead of an exception; unknown units return -1.
        /// </summary>
        public static double FromPixels(int pixels, TriLevelMode unit, int resolution)
        {
            switch (unit)
            {
                case TriLevelMode.Value0:
                    return pixels / (double)resolution;
                case TriLevelMode.Value1:
                    return pixels / (0.393700787 * resolution);
                case TriLevelMode.Value2:
                    return pixels / (0.0393700787 * resolution);
                case TriLevelMode.Value3:
                    return pixels;
            }
            return -1.0;
        }
        public static string UnitName(TriLevelMode unit)
        {
            switch (unit)
            {
                case TriLevelMode.Value0:
                    return "inches";
                case TriLevelMode.Value1:
                    return "cm";
                case TriLevelMode.Value2:
                    return "mm";
                case TriLevelMode.Value3:
                    return "pixels";
            }
            return "";
        }
        /// <summary>
        /// Shows up to two decimals and drops trailing zeros, using the current culture: 8.5 gives
        /// "8.5", 4.0 gives "4", 0.127 gives "0.13".
        /// </summary>
        public static string FormatNumber(double value)
        {
            return string.Format("{0:0.##}", value);
        }
        /// <summary>
        /// Entries are returned in the order they are added here, with the optional groups placed
        /// among the always-present ones.
        /// </summary>
        public static ArrayList GetStandardSizes()
        {
            ArrayList arrayList = new ArrayList();
            PercentageChoice licenseLevel = LicenseCheck.GetLicenseRecord();
            // flag adds the larger prints, A3, A2 and the 3:1 and 4:1 panoramas; flag2 adds 24 X
            // 36, A1 and A0. Choice30 sets both, Choice28 sets only flag, and any other level sets
            // neither.
            bool flag = false;
            bool flag2 = false;
            if (licenseLevel == PercentageChoice.Choice28)
            {
                flag = true;
                flag2 = false;
            }
            else if (licenseLevel == PercentageChoice.Choice30)
            {
                flag = true;
                flag2 = true;
            }
            arrayList.Add(new PaperSize(4.0, 6.0, TriLevelMode.Value0, 300, false, "4 X 6 Postcard"));
            arrayList.Add(new PaperSize(5.0, 7.0, TriLevelMode.Value0, 300, false, "5 X 7"));
            arrayList.Add(new PaperSize(6.0, 6.0, TriLevelMode.Value0, 300, false, "6 X 6"));
            arrayList.Add(new PaperSize(6.0, 8.0, TriLevelMode.Value0, 300, false, "6 X 8"));
            arrayList.Add(new PaperSize(8.0, 8.0, TriLevelMode.Value0, 300, false, "8 X 8"));
            arrayList.Add(new PaperSize(8.0, 10.0, TriLevelMode.Value0, 300, false, "8 X 10"));
            arrayList.Add(new PaperSize(8.0, 12.0, TriLevelMode.Value0, 300, false, "8 X 12"));
            arrayList.Add(new PaperSize(8.5, 11.0, TriLevelMode.Value0, 300, false, "8.5 X 11 (US Letter)"));
            if (flag)
            {
                arrayList.Add(new PaperSize(8.5, 14.0, TriLevelMode.Value0, 300, false, "8.5 X 14 (US Legal)"));
                arrayList.Add(new PaperSize(11.0, 14.0, TriLevelMode.Value0, 300, false, "11 X 14"));
                arrayList.Add(new PaperSize(11.0, 17.0, TriLevelMode.Value0, 300, false, "11 X 17 (Tabloid)"));
                arrayList.Add(new PaperSize(12.0, 12.0, TriLevelMode.Value0, 300, false, "12 X 12"));
                arrayList.Add(new PaperSize(12.0, 16.0, TriLevelMode.Value0, 300, false, "12 X 16"));
                arrayList.Add(new PaperSize(12.0, 18.0, TriLevelMode.Value0, 300, false, "12 X 18 (Tabloid Oversize)"));
                arrayList.Add(new PaperSize(16.0, 16.0, TriLevelMode.Value0, 300, false, "16 X 16"));
                arrayList.Add(new PaperSize(16.0, 20.0, TriLevelMode.Value0, 300, false, "16 X 20"));
                arrayList.Add(new PaperSize(18.0, 24.0, TriLevelMode.Value0, 300, false, "18 X 24"));
                arrayList.Add(new PaperSize(20.0, 24.0, TriLevelMode.Value0, 300, false, "20 X 24"));
                arrayList.Add(new PaperSize(20.0, 30.0, TriLevelMode.Value0, 300, false, "20 X 30"));
            }
            if (flag2)
            {
                arrayList.Add(new PaperSize(24.0, 36.0, TriLevelMode.Value0, 300, false, "24 X 36"));
            }
            // These three are in pixels, so their size ignores the 300 resolution.
            arrayList.Add(new PaperSize(4255.0, 1575.0, TriLevelMode.Value3, 300, true, "Facebook Cover Photo"));
            arrayList.Add(new PaperSize(4500.0, 1500.0, TriLevelMode.Value3, 300, true, "Twitter Header Photo"));
            arrayList.Add(new PaperSize(3000.0, 3000.0, TriLevelMode.Value3, 300, false, "Instagram"));
            arrayList.Add(new PaperSize(105.0, 148.0, TriLevelMode.Value2, 300, false, "A6"));
            arrayList.Add(new PaperSize(148.0, 210.0, TriLevelMode.Value2, 300, false, "A5"));
            arrayList.Add(new PaperSize(210.0, 297.0, TriLevelMode.Value2, 300, false, "A4"));
            if (flag)
            {
                arrayList.Add(new PaperSize(297.0, 420.0, TriLevelMode.Value2, 300, false, "A3"));
                arrayList.Add(new PaperSize(420.0, 594.0, TriLevelMode.Value2, 300, false, "A2"));
            }
            if (flag2)
            {
                arrayList.Add(new PaperSize(594.0, 841.0, TriLevelMode.Value2, 300, false, "A1"));
                arrayList.Add(new PaperSize(841.0, 1189.0, TriLevelMode.Value2, 300, false, "A0"));
            }
            arrayList.Add(new PaperSize(6.0, 12.0, TriLevelMode.Value0, 300, false, "6 X 12 (Panorama 2:1)"));
            if (flag)
            {
                arrayList.Add(new PaperSize(6.0, 18.0, TriLevelMode.Value0, 300, false, "6 X 18 (Panorama 3:1)"));
                arrayList.Add(new PaperSize(6.0, 24.0, TriLevelMode.Value0, 300, false, "6 X 24 (Panorama 4:1)"));
            }
            return arrayList;
        }
        public static ArrayList GetDesktopSizes()
        {
            ArrayList arrayList = new ArrayList();
            double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
            double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
            // SystemParameters gives the primary screen in device-independent units of 1/96 inch;
            // the screen's DPI turns them into physical pixels when display scaling is above 100%.
            // If either side is 100 or less, no desktop entry is added and the list is empty.
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
            {
                primaryScreenWidth = primaryScreenWidth * graphics.DpiX / AppConstants.NinetySixDpi;
                primaryScreenHeight = primaryScreenHeight * graphics.DpiY / AppConstants.NinetySixDpi;
            }
            if (primaryScreenWidth > 100.0 && primaryScreenHeight > 100.0)
            {
                arrayList.Add(new PaperSize(primaryScreenWidth, primaryScreenHeight, TriLevelMode.Value3, 300, true, "Desktop Background Picture Size"));
            }
            return arrayList;
        }
        public static ArrayList GetCustomSizes()
        {
            ArrayList arrayList = new ArrayList();
            ArrayList arrayList2 = PreferenceStore.GetArrayList(AppConstants.CustomSizesSettingKey);
            if (arrayList2 != null)
            {
                for (int i = 0; i < arrayList2.Count; i++)
                {
                    // Each stored item must be a Dictionary<object, object> with width and height
                    // boxed as double, or the casts throw. Integers are unboxed as long before
                    // narrowing to int.
                    Dictionary<object, object> dictionary = (Dictionary<object, object>)arrayList2[i];
                    double width = (double)dictionary["width"];
                    double height = (double)dictionary["height"];
                    // Missing optional keys default to 300 resolution, an empty name, the pixel
                    // unit and orientation false.
                    int resolution = 300;
                    if (dictionary.ContainsKey("resolution"))
                    {
                        resolution = (int)((long)dictionary["resolution"]);
                    }
                    string name = "";
                    if (dictionary.ContainsKey("name"))
                    {
                        name = (string)dictionary["name"];
                    }
                    TriLevelMode unit = TriLevelMode.Value3;
                    if (dictionary.ContainsKey("unit"))
                    {
                        // The stored number is cast to the enum without a range check, so a value
                        // outside Value0 to Value3 makes ToPixels return -1.
                        unit = (TriLevelMode)((int)((long)dictionary["unit"]));
                    }
                    bool orientationMatters = false;
                    if (dictionary.ContainsKey("orientationMatters"))
                    {
                        orientationMatters = (bool)dictionary["orientationMatters"];
                    }
                    arrayList.Add(new PaperSize(width, height, unit, resolution, orientationMatters, name)
                    {
                        isUserDefined = true
                    });
                }
            }
            return arrayList;
        }
        /// <summary>
        /// Order of the combined list: standard, stored custom, desktop, then the custom-size
        /// placeholder last.
        /// </summary>
        public static ArrayList GetAllSizes()
        {
            ArrayList arrayList = new ArrayList();
            arrayList.AddRange(PaperSize.GetStandardSizes());
            arrayList.AddRange(PaperSize.GetCustomSizes());
            arrayList.AddRange(PaperSize.GetDesktopSizes());
            arrayList.Add(new PaperSize(-1.0, -1.0, TriLevelMode.Value3, 300, false, null)
            {
                IsCustomSize = true
            });
            return arrayList;
        }
        public static void SaveCustomSize(PaperSize size)
        {
            // Two sizes count as the same when their pixel dimensions match in either orientation
            // and their resolutions are equal; name and unit are ignored. Example: a 2550 X 3300
            // pixel size at 300 matches 8.5 X 11 inches at 300 and is not saved.
            bool alreadyListed = false;
            foreach (PaperSize current in PaperSize.GetAllSizes())
            {
                if ((current.WidthPixels == size.WidthPixels && current.HeightPixels == size.HeightPixels) || (current.WidthPixels == size.HeightPixels && current.HeightPixels == size.WidthPixels))
                {
                    if (current.Resolution == size.Resolution)
                    {
                        alreadyListed = true;
                    }
                }
            }
            if (!alreadyListed)
            {
                // The whole stored list is re-read, extended and written back; a missing list
                // starts a new one.
                ArrayList arrayList2 = PreferenceStore.GetArrayList(AppConstants.CustomSizesSettingKey);
                if (arrayList2 == null)
                {
                    arrayList2 = new ArrayList();
                }
                arrayList2.Add(size.ToDictionary());
                PreferenceStore.SetArrayList(AppConstants.CustomSizesSettingKey, arrayList2);
                return;
            }
        }
        /// <summary>
        /// Produces the shape GetCustomSizes reads back, with resolution and unit stored as int.
        /// The name is left out when null or empty, so it reads back as an empty string.
        /// </summary>
        private Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> dictionary = new Dictionary<object, object>
            {

                 { "width", this.width },
                 { "height", this.height },
                 { "resolution", this.Resolution },
                 { "orientationMatters", this.OrientationMatters },
                 { "unit", (int)this.unit }
            };
            if (this.name != null && this.name.Length > 0)
            {
                dictionary["name"] = this.name;
            }
            return dictionary;
        }
        /// <summary>
        /// Largest dimension by license level: 24000 for Choice30, 9000 for Choice28 and 4500 for
        /// any other level.
        /// </summary>
        public static int GetMaxDimension()
        {
            PercentageChoice licenseLevel = LicenseCheck.GetLicenseRecord();
            if (licenseLevel == PercentageChoice.Choice30)
            {
                return 24000;
            }
            if (licenseLevel == PercentageChoice.Choice28)
            {
                return 9000;
            }
            return 4500;
        }
        /// <summary>
        /// Choice28 and Choice30 both get 4800, other levels 2400; GetThumbnailDimension follows
        /// the same split with 3600 and 1800.
        /// </summary>
        public static int GetPreviewDimension()
        {
            PercentageChoice licenseLevel = LicenseCheck.GetLicenseRecord();
            if (licenseLevel != PercentageChoice.Choice30 && licenseLevel != PercentageChoice.Choice28)
            {
                return 2400;
            }
            return 4800;
        }
        public static int GetThumbnailDimension()
        {
            PercentageChoice licenseLevel = LicenseCheck.GetLicenseRecord();
            if (licenseLevel != PercentageChoice.Choice30 && licenseLevel != PercentageChoice.Choice28)
            {
                return 1800;
            }
            return 3600;
        }
    }
}
