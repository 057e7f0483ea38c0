using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Static helpers shared by the windows and layouts. Log output goes to the debugger only.
    /// </summary>
    internal static class AppUtilities
    {
        private static Random random = new Random();
        private static Stopwatch startTime = Stopwatch.StartNew();

        #region logging and memory

        public static void Initialize()
        {
            startTime = Stopwatch.StartNew();
        }

        public static void Log(string message)
        {
            Debug.WriteLine(message);
        }

        /// <summary>
        /// Logs the milliseconds since Initialize, so two calls bracket the work between them.
        /// </summary>
        public static void LogTime()
        {
            Log("time: " + startTime.ElapsedMilliseconds + " ms");
        }

        public static void DebugError(string message)
        {
            Trace.TraceError(message);
        }

        public static string GetMemoryInfo()
        {
            return " memory: " + (GC.GetTotalMemory(false) / (1024 * 1024)) + " MB";
        }

        public static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region design file and registration

        /// <summary>
        /// The ASCII bytes of the signature text, written at the start of a design file.
        /// </summary>
        public static byte[] GetFileHeader(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        public static byte[] ComputeHash(byte[] data)
        {
            return ComputeHashRange(data, 0, data.Length);
        }

        /// <summary>
        /// MD5 of count bytes from offset: 16 bytes, the length a design file stores.
        /// </summary>
        public static byte[] ComputeHashRange(byte[] data, int offset, int count)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data, offset, count);
            }
        }

        public static bool BytesEqual(byte[] a, int aOffset, int aCount, byte[] b, int bOffset, int bCount)
        {
            if (aCount != bCount)
            {
                return false;
            }
            for (int i = 0; i < aCount; i++)
            {
                if (a[aOffset + i] != b[bOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        public static string ToHexString(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length * 2);
            foreach (byte value in data)
            {
                builder.Append(value.ToString("x2"));
            }
            return builder.ToString();
        }

        public static byte[] Base64DecodeToByte(string s)
        {
            return Convert.FromBase64String(s);
        }

        /// <summary>
        /// Removes all whitespace, as LicenseCheck does with a stored code, so a code pasted across
        /// lines or with spaces compares equal to the stored one.
        /// </summary>
        public static string NormalizeCode(string code)
        {
            return Regex.Replace(code, @"\s+", "");
        }

        public static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion

        #region geometry

        /// <summary>
        /// The bounding box of an ArrayList of boxed Points.
        /// </summary>
        public static Rect GetBounds(ArrayList points)
        {
            Point first = (Point)points[0];
            double minX = first.X, minY = first.Y, maxX = first.X, maxY = first.Y;
            foreach (Point point in points)
            {
                minX = Math.Min(minX, point.X);
                minY = Math.Min(minY, point.Y);
                maxX = Math.Max(maxX, point.X);
                maxY = Math.Max(maxY, point.Y);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// A closed polygon through the boxed Points. With a cornerRadius above 0 each corner is
        /// cut that far back along both edges (at most half an edge) and joined by a curve.
        /// </summary>
        public static Geometry CreatePolygonGeometry(ArrayList points, double cornerRadius)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                for (int i = 0; i < points.Count; i++)
                {
                    Point previous = (Point)points[(i - 1 + points.Count) % points.Count];
                    Point current = (Point)points[i];
                    Point next = (Point)points[(i + 1) % points.Count];
                    Point start = current;
                    Point end = current;
                    if (cornerRadius > 0)
                    {
                        start = current + CornerCut(previous - current, cornerRadius);
                        end = current + CornerCut(next - current, cornerRadius);
                    }
                    if (i == 0)
                    {
                        context.BeginFigure(start, true, true);
                    }
                    else
                    {
                        context.LineTo(start, true, true);
                    }
                    if (cornerRadius > 0)
                    {
                        context.QuadraticBezierTo(current, end, true, true);
                    }
                }
            }
            geometry.Freeze();
            return geometry;
        }

        private static Vector CornerCut(Vector edge, double cornerRadius)
        {
            double length = edge.Length;
            return edge * (Math.Min(cornerRadius, length / 2) / length);
        }

        public static double GetDistance(Point a, Point b)
        {
            return (b - a).Length;
        }

        public static Rect InsetRect(Rect rect, double dx, double dy)
        {
            return Rect.Inflate(rect, -dx, -dy);
        }

        public static Rect Inflate(Rect rect, double dx, double dy)
        {
            return Rect.Inflate(rect, dx, dy);
        }

        public static double DegreeToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Radians to whole degrees in the range -179 to 180.
        /// </summary>
        public static int NormalizeRotationAngle(double radians)
        {
            int degrees = (int)Math.Round(radians * 180.0 / Math.PI) % 360;
            if (degrees > 180)
            {
                degrees -= 360;
            }
            else if (degrees <= -180)
            {
                degrees += 360;
            }
            return degrees;
        }

        #endregion

        #region randomness

        public static int GetRandomInt(int upperExclusive)
        {
            return random.Next(upperExclusive);
        }

        public static int GetRandomSign()
        {
            return random.Next(2) == 0 ? -1 : 1;
        }

        /// <summary>
        /// A new list in random order. The given list is left as it was.
        /// </summary>
        public static List<T> Shuffle<T>(List<T> list)
        {
            List<T> result = new List<T>(list);
            for (int i = result.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T value = result[i];
                result[i] = result[j];
                result[j] = value;
            }
            return result;
        }

        #endregion

        #region pictures and pixels

        /// <summary>
        /// BGRA bytes, 4 per pixel, rows PixelWidth * 4 long with no padding.
        /// </summary>
        public static byte[] GetPixelBytes(BitmapSource bitmap)
        {
            int stride = bitmap.PixelWidth * 4;
            byte[] pixels = new byte[stride * bitmap.PixelHeight];
            bitmap.CopyPixels(pixels, stride, 0);
            return pixels;
        }

        /// <summary>
        /// Reads the file now and closes it, decoded at the given height (size 0 or less keeps the
        /// picture's own size). With useImageCache false the file is read again even if WPF has
        /// decoded the same path before. Returns null when the file is not a readable picture.
        /// The result is frozen, so background workers can hand it to the UI thread.
        /// </summary>
        public static BitmapImage LoadBitmapImage(string path, bool useImageCache, int size)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(path);
                image.CacheOption = BitmapCacheOption.OnLoad;
                if (!useImageCache)
                {
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                }
                if (size > 0)
                {
                    image.DecodePixelHeight = size;
                }
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes encoded picture bytes; null when they are not a readable picture.
        /// </summary>
        public static BitmapImage LoadBitmapImage(byte[] data)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream(data))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The image drawn on white at its own pixel size, 96 dpi.
        /// </summary>
        public static RenderTargetBitmap RenderOnWhiteBackground(BitmapSource image)
        {
            Rect rect = new Rect(0.0, 0.0, image.PixelWidth, image.PixelHeight);
            RenderTargetBitmap bitmap = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.White, null, rect);
                drawingContext.DrawImage(image, rect);
            }
            bitmap.Render(visual);
            return bitmap;
        }

        #endregion

        #region points and colours in saved designs

        public static Dictionary<object, object> GetPointInfo(Point point)
        {
            Dictionary<object, object> info = new Dictionary<object, object>();
            info[AppConstants.PosXKey] = point.X;
            info[AppConstants.PosYKey] = point.Y;
            return info;
        }

        public static Point GetAsPoint(Dictionary<object, object> info)
        {
            return new Point(Convert.ToDouble(info[AppConstants.PosXKey]), Convert.ToDouble(info[AppConstants.PosYKey]));
        }

        public static Dictionary<object, object> GetColorInfo(Color color)
        {
            Dictionary<object, object> info = new Dictionary<object, object>();
            info[AppConstants.RedKey] = color.R;
            info[AppConstants.GreenKey] = color.G;
            info[AppConstants.BlueKey] = color.B;
            info[AppConstants.AlphaKey] = color.A;
            return info;
        }

        public static Color GetAsColor(Dictionary<object, object> info)
        {
            return Color.FromArgb(Convert.ToByte(info[AppConstants.AlphaKey]), Convert.ToByte(info[AppConstants.RedKey]), Convert.ToByte(info[AppConstants.GreenKey]), Convert.ToByte(info[AppConstants.BlueKey]));
        }

        #endregion

        #region newsletter window

        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static string GetOsName()
        {
            return (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "Windows");
        }

        public static string GetOsVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// URL-encoded name=value pairs joined by '&', as a form POST body.
        /// </summary>
        public static string ToQueryString(Dictionary<string, string> fields)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                if (builder.Length > 0)
                {
                    builder.Append('&');
                }
                builder.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
            }
            return builder.ToString();
        }

        #endregion

        public static string GetDefaultFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        }
    }
}
