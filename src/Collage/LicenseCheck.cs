/*
 * Works out the license edition and trial status, and runs online activation and build checks. A
 * registration code is kept as UTF-8 text in a file under the local application data folder.
 * getRegCode cuts out the part between the markers, decryptAndVerify opens its body with the
 * embedded RSA public key through BouncyCastle, and CreateLicenseDictionary maps the plaintext
 * prefix to a PercentageChoice. The trial is measured from the creation time of a separate empty
 * file made on first query. CheckOnline and CheckPiracy query a licensing service and store each
 * answer with a timestamp in PreferenceStore, so a failed request can fall back to an earlier
 * stored result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
namespace Collage
{
    class LicenseCheck
    {
        /// <summary>
        /// Base64 text that PublicKeyFactory parses as the public key in decryptAndVerify.
        /// </summary>
        private static string PUBKEY = "MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCVMR6MX54wZv5ISsp3zdxMgsGtOU7Uy00oqeZPTlJglJXpaLbyjos5EppQUTIS6tdWWhtAzRJlksvyWj/bi1bs0VYSnCkCAuL8EZPqm87u5xVKmpj2dKykJBcjd7zlGm9RzpJvaaJWGf6vjrObd+ItxuxBypOVhBGQCqGKTIaGjQIDAQAB";

        /// <summary>
        /// getRegCode keeps both markers in the extracted code. CreateLicenseDictionary strips them
        /// before decryption.
        /// </summary>
        private static string BEGIN_MARKER = "72ba";
        private static string END_MARKER = "3cd2";

        /// <summary>
        /// The decrypted plaintext must start with one of these prefixes, compared ordinally, to
        /// select an edition.
        /// </summary>
        private static string PREFIX_01 = "FigrCollage-Windows-Pr-002-";
        private static string PREFIX_02 = "FigrCollage-Windows-Ad-002-";
        private static string PREFIX_03 = "FigrCollage-Windows-Ho-002-";

        /// <summary>
        /// These are PreferenceStore keys. Each cache name holds a map from request to result, and
        /// each time name holds the moment of the last check.
        /// </summary>
        public const string ResultCacheName = "41d7151d472340c5b0cf9463f1731816";
        public const string ResultTimeName = "33ff2d5d82fc41969053bbf619b68d84";
        public const string PiracyCacheName = "d2fb146655554763be3afe7337fb2b37";
        public const string PiracyTimeName = "a24711bb20734bec847a97766c1c64a2";

        /// <summary>
        /// Keys of the dictionary built by CreateLicenseDictionary. StoreKeyOne holds the extracted
        /// code with its markers, and StoreKeyTwo holds the edition.
        /// </summary>
        public const string StoreKeyOne = "a";
        public const string StoreKeyTwo = "b";
        private static string getRegFolder()
        {
            string appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(appDataFolder, "{0C838257-E5FD-4D44-9CF8-F2FE1C93ADBC}");
        }

        private static string getRegFile()
        {
            return Path.Combine(getRegFolder(), "{0EE806BD-4939-46A4-97CC-BF1E5C867976}");
        }

        private static string getLicFile()
        {
            return Path.Combine(getRegFolder(), "{E3CA4DFD-30B8-4793-AEED-FD07DCF18814}");
        }

        /// <summary>
        /// The empty file's creation time marks the start of the trial. Failures are swallowed, so
        /// the folder or file may still be missing afterwards.
        /// </summary>
        private static void createLicFile()
        {
            try
            {
                Directory.CreateDirectory(getRegFolder());
                File.Create(getLicFile()).Dispose();
            }
            catch (Exception) { }
        }

        private static bool doesLicFileExist()
        {
            try
            {
                return File.Exists(getLicFile());
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Example: "xx 72ba ABCD 3cd2 yy" first loses its whitespace, giving "xx72baABCD3cd2yy".
        /// start is the first BEGIN_MARKER (2), end is the last END_MARKER (10), and the substring
        /// of length 8+4 is "72baABCD3cd2".
        /// </summary>
        private static string getRegCode(string rc)
        {
            if (rc != null)
            {
                rc = Regex.Replace(rc, @"\s+", "");
                int start = rc.IndexOf(BEGIN_MARKER);
                if (start >= 0)
                {
                    int end = rc.LastIndexOf(END_MARKER);
                    if (end >= 0)
                    {
                        // At least one character must lie between the markers. An END_MARKER found
                        // only before or overlapping BEGIN_MARKER gives null.
                        if ((end - start) > BEGIN_MARKER.Length)
                        {
                            return rc.Substring(start, (end - start) + END_MARKER.Length);
                        }
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Returns the marker-delimited code from the stored file. It returns null if the file is
        /// absent, unreadable or has no valid markers.
        /// </summary>
        public static string LoadStoredRegCode()
        {
            try
            {
                string regFile = getRegFile();
                if (!File.Exists(regFile))
                {
                    return null;
                }
                byte[] filebytes = File.ReadAllBytes(regFile);
                string val = System.Text.Encoding.UTF8.GetString(filebytes);
                return getRegCode(val);
            }
            catch (Exception e)
            {
                AppUtilities.DebugError("Exception in getStoredRegCode:" + e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns Choice25 when no valid stored code exists. Otherwise it returns the edition
        /// taken from the decrypted code.
        /// </summary>
        public static PercentageChoice GetLicenseRecord()
        {
            Dictionary<string, object> record = CreateLicenseDictionary(LoadStoredRegCode());
            return record == null ? PercentageChoice.Choice25 : (PercentageChoice)record[StoreKeyTwo];
        }

        public static Dictionary<string, object> CreateLicenseDictionary(string clm)
        {
            string code = getRegCode(clm);
            // Only the text between the markers is decrypted. For example, "72baABCD3cd2" passes
            // "ABCD".
            string text = code == null ? null : decryptAndVerify(code.Substring(BEGIN_MARKER.Length, code.Length - BEGIN_MARKER.Length - END_MARKER.Length));
            PercentageChoice edition;
            if (text != null && text.StartsWith(PREFIX_01, StringComparison.Ordinal))
            {
                edition = PercentageChoice.Choice30;
            }
            else if (text != null && text.StartsWith(PREFIX_02, StringComparison.Ordinal))
            {
                edition = PercentageChoice.Choice28;
            }
            else if (text != null && text.StartsWith(PREFIX_03, StringComparison.Ordinal))
            {
                edition = PercentageChoice.Choice20;
            }
            else
            {
                // Null is returned alike for a missing code, a failed decryption and an
                // unrecognised prefix.
                return null;
            }
            return new Dictionary<string, object>
            {
                [StoreKeyOne] = code,
                [StoreKeyTwo] = edition
            };
        }

        /// <summary>
        /// Writes the text exactly as given, without extracting or checking the code. Write
        /// failures are swallowed.
        /// </summary>
        public static void SaveRegCode(string rc)
        {
            byte[] bytestowrite = System.Text.Encoding.UTF8.GetBytes(rc);
            string regFile = getRegFile();
            try
            {
                Directory.CreateDirectory(getRegFolder());
                File.WriteAllBytes(regFile, bytestowrite);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Base64-decodes the body and runs it through PKCS#1-padded RSA, set up for decryption
        /// with the public key. Any exception, such as bad Base64 or a padding mismatch, yields
        /// null.
        /// </summary>
        private static string decryptAndVerify(string rc)
        {
            try
            {
                byte[] bytestodecrypt = AppUtilities.Base64DecodeToByte(rc);
                byte[] publickeydata = Convert.FromBase64String(PUBKEY);
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter publicKey = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(publickeydata);
                Org.BouncyCastle.Crypto.Engines.RsaEngine cipher = new Org.BouncyCastle.Crypto.Engines.RsaEngine();
                cipher.Init(false, publicKey);
                Org.BouncyCastle.Crypto.IAsymmetricBlockCipher decrypter = new Org.BouncyCastle.Crypto.Encodings.Pkcs1Encoding(cipher);
                MemoryStream ms = new MemoryStream();
                int n;
                // Integer division processes only whole input blocks. For example, 300 bytes with
                // a block size of 128 processes two blocks, and the last 44 bytes are not read.
                for (n = 0; n < bytestodecrypt.Length / decrypter.GetInputBlockSize(); n++)
                {
                    byte[] val = decrypter.ProcessBlock(bytestodecrypt, n * decrypter.GetInputBlockSize(), decrypter.GetInputBlockSize());
                    ms.Write(val, 0, val.Length);
                }
                byte[] bb = ms.ToArray();
                string retstring = System.Text.Encoding.UTF8.GetString(bb);
                return retstring;
            }
            catch (Exception) { }
            return null;
        }

        public static bool IsTrialExpired()
        {
            if (GetTrialDaysLeft() <= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts whole days from the trial file's creation time, because TimeSpan.Days truncates.
        /// A file made 10 days and 23 hours ago leaves 80 days. Elapsed times of 90 days or more,
        /// or a negative time from a clock set back, give 0. If the file could not be created,
        /// GetCreationTime returns its fixed 1601 default, which also gives 0.
        /// </summary>
        public static int GetTrialDaysLeft()
        {
            if (!doesLicFileExist())
            {
                createLicFile();
            }
            string licFile = getLicFile();
            DateTime lptime = File.GetCreationTime(licFile);
            DateTime ctime = DateTime.Now;
            TimeSpan ts = ctime.Subtract(lptime);
            int days = ts.Days;
            if (days < 0)
            {
                return 0;
            }
            else if (days > 90)
            {
                return 0;
            }
            return (90 - days);
        }

        /// <summary>
        /// A null or blank code returns "1" without any request or caching.
        /// </summary>
        public static string CheckOnline(string activationcode)
        {
            if (activationcode != null && activationcode.Trim().Length > 0)
            {
                activationcode = activationcode.Trim();
                string cid = MachineId.GetId();
                // The request sends a hex hash of the trimmed code together with the machine id.
                string url = "https://licensing.example/v?acmh=" + AppUtilities.ToHexString(AppUtilities.ComputeHash(System.Text.Encoding.UTF8.GetBytes(activationcode))) + "&cid=" + cid;
                // Only the part of the URL before the query string is logged.
                AppUtilities.DebugError("Online check url:" + url.Split('?')[0]);
                byte[] fileData = null;
                try
                {
                    TimeoutWebClient client = new TimeoutWebClient();
                    fileData = client.DownloadData(url);
                }
                catch (Exception e)
                {
                    AppUtilities.DebugError("Exception in checkOnline" + e.ToString());
                }
                // "1" stays the result when the server answers with anything other than 0, 1, 2 or
                // 3.
                String response = "1";

                if (fileData != null && fileData.Length != 0)
                {
                    // Connected
                    string responsei = "0";
                    responsei = System.Text.Encoding.UTF8.GetString(fileData);
                    responsei = responsei.Trim();
                    AppUtilities.DebugError("responseStr=" + responsei);
                    if (responsei.Equals("0") || responsei.Equals("1") || responsei.Equals("2") || responsei.Equals("3"))
                    {
                        response = responsei;
                    }
                }
                else
                {
                    AppUtilities.DebugError("Http error getting:" + url.Split('?')[0]);
                    // With no response the result is "4", unless a stored result of 1, 2 or 3
                    // exists for this exact code. A stored 0 is not reused.
                    response = "4";
                    Dictionary<string, string> acmap = PreferenceStore.getValueMap(ResultCacheName);
                    if (acmap != null)
                    {
                        if (acmap.ContainsKey(activationcode))
                        {
                            string val = acmap[activationcode];
                            if (val.Equals("1") || val.Equals("2") || val.Equals("3"))
                            {
                                response = val;
                            }
                        }
                    }
                }
                AppUtilities.DebugError("Online check result=" + response);
                // The result is stored under ResultCacheName for this code, including offline
                // results, and the check time is stamped.
                Dictionary<string, string> newmap = new Dictionary<string, string>();
                newmap[activationcode] = response;
                PreferenceStore.putInMap(ResultCacheName, newmap);
                PreferenceStore.putValue(ResultTimeName, DateTime.Now);
                return response;

            }
            return "1";
        }

        /// <summary>
        /// Returns "1" with no request during the first three days after a version first runs. A
        /// key made of a fixed prefix plus the version string records that first run.
        /// </summary>
        public static string CheckPiracy()
        {

            string version = AppUtilities.GetVersion();
            AppUtilities.DebugError("Version:" + version);
            string lastloctimeKey = "b732241c6d5647c5a400197456580d15" + version;
            if (!PreferenceStore.containsKey(lastloctimeKey))
            {
                PreferenceStore.putValue(lastloctimeKey, DateTime.Now);
                AppUtilities.DebugError("Piracy check for the first time, returning valid");
                return "1";
            }
            DateTime llt = PreferenceStore.getValueDateTime(lastloctimeKey);
            DateTime ct = DateTime.Now;
            // Exactly three days still counts as inside the grace period.
            if (((ct.Subtract(llt)).CompareTo(new TimeSpan(3, 0, 0, 0))) <= 0)
            {
                AppUtilities.DebugError("Piracy check within first few days, returning valid");
                return "1";
            }
            string debugvar = "df9d79314abc43c8bea202f2fbba6561";
            // The running build is identified by the size of the executing assembly's file and the
            // hex hash of its bytes.
            long flength = (new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).Length);
            AppUtilities.DebugError("Executable file size:" + flength);
            byte[] filedata = System.IO.File.ReadAllBytes(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string md5 = AppUtilities.ToHexString(AppUtilities.ComputeHash(filedata));
            AppUtilities.DebugError("Executable md5:" + md5);

            string reqAppId = "YOUR_APP_ID";
            // The full query string is both the request and the cache key. A different build or
            // version therefore never matches another build's stored result.
            string request1 = "app=" + reqAppId + "&psz=" + flength + "&psh=" + md5 + "&vr=" + AppUtilities.GetVersion() + "&d=" + debugvar;
            string response = "1";
            bool refresh = true;
            string previousResult = null;
            // A stored result is reused without a request if it is "0" and at most 30 minutes old,
            // or "1" and at most 5 days old. Any other stored value forces a new request. Only one
            // timestamp, PiracyTimeName, is kept for all requests.
            if (PreferenceStore.containsKey(PiracyTimeName) && PreferenceStore.containsKey(PiracyCacheName) && PreferenceStore.getValueMap(PiracyCacheName).ContainsKey(request1))
            {
                DateTime plt = PreferenceStore.getValueDateTime(PiracyTimeName);
                DateTime ctm = DateTime.Now;
                TimeSpan ts = ctm.Subtract(plt);
                previousResult = PreferenceStore.getValueMap(PiracyCacheName)[request1];
                if ("0".Equals(previousResult))
                {
                    if (ts.CompareTo(new TimeSpan(0, 0, 1800)) > 0)
                    {
                        refresh = true;
                    }
                    else
                    {
                        refresh = false;
                    }
                }
                else if ("1".Equals(previousResult))
                {
                    if (ts.CompareTo(new TimeSpan(5, 0, 0, 0)) > 0)
                    {
                        refresh = true;
                    }
                    else
                    {
                        refresh = false;
                    }
                }
                if (!refresh)
                {
                    AppUtilities.DebugError("Returning previous check result:" + previousResult);
                    return previousResult;
                }
            }
            string url = "https://licensing.example/p?" + request1;
            AppUtilities.DebugError("Online piracy check url:" + url);
            byte[] fileData = null;
            try
            {
                TimeoutWebClient client = new TimeoutWebClient();
                fileData = client.DownloadData(url);
            }
            catch (Exception e)
            {
                AppUtilities.DebugError("Exception in checkPirated" + e.ToString());
            }

            // Only "0" or "1" from the server replaces the default "1".
            if (fileData != null && fileData.Length != 0)
            {
                // Connected
                string responsei = "0";
                responsei = System.Text.Encoding.UTF8.GetString(fileData);
                responsei = responsei.Trim();
                AppUtilities.DebugError("responseStr=" + responsei);
                if (responsei.Equals("1") || responsei.Equals("0"))
                {
                    response = responsei;
                }
            }
            else
            {
                AppUtilities.DebugError("Http error getting:" + url);
                // When offline the result is "1", unless the cache already holds "0" for this
                // request.
                response = "1";
                Dictionary<string, string> acmap = PreferenceStore.getValueMap(PiracyCacheName);
                if (acmap != null)
                {
                    if (acmap.ContainsKey(request1))
                    {
                        string val = acmap[request1];
                        if ("0".Equals(val))
                        {
                            response = val;
                        }
                    }
                }
            }
            AppUtilities.DebugError("Online piracy check result=" + response);
            // Every completed check, offline ones included, stores its result and a new timestamp.
            // This restarts the reuse window checked above.
            Dictionary<string, String> newmap = new Dictionary<string, string>();
            newmap[request1] = response;
            PreferenceStore.putInMap(PiracyCacheName, newmap);
            PreferenceStore.putValue(PiracyTimeName, DateTime.Now);
            return response;
        }

    }
}
