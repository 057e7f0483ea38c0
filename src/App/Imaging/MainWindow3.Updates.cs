/*
 * Checks a remote appcast feed for a newer build, then downloads, verifies and launches its setup
 * file, and also keeps the window title and status bar current. CheckForUpdates sets
 * checkRequested and starts the feed download, whose result arrives in
 * DownloadAppcastDataCompleted. That method stores two item attributes in shared fields:
 * lastError2, which DownloadSetup uses as the download address, and appcastUrl, which
 * DownloadSetupFileCompleted compares with the file's SHA-1. DownloadSetup must therefore run
 * after a successful feed parse. Every setup step goes through GetSetupFilePath, so the download,
 * the hash check and the launch all use one file location.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;

namespace App.Imaging
{
    /// <summary>
    /// Логика взаимодействия для MainWindow3.xaml
    /// </summary>
    public partial class MainWindow3
    {

        #region Update

        /// <summary>
        /// Handles the finished appcast download: it logs the raw feed, reads the first item's
        /// version and two attributes, and shows an update dialog or a message box depending on how
        /// the feed's version compares with the running assembly's. Failures are only logged.
        /// </summary>
        private void DownloadAppcastDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            try
            {
                // A cancelled, failed or empty download skips parsing and goes to the else branch,
                // which warns only when the user asked for the check.
                if (!(e.Cancelled) && (e.Error == null) && (e.Result != null))
                {
                    string str = System.Text.Encoding.UTF8.GetString(e.Result);
                    GeometryHelper.WriteLog(StringTable.GetString(8946));
                    GeometryHelper.WriteLog(str);
                    GeometryHelper.WriteLog(StringTable.GetString(9021));
                    XmlDocument appcastXML = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities that
                    // the feed might reference.
                    appcastXML.XmlResolver = null;
                    appcastXML.LoadXml(str);
                    XmlNode channel = appcastXML.SelectSingleNode(StringTable.GetString(9060));
                    // If the channel or item node or any of the looked-up attributes is missing, a
                    // NullReferenceException is thrown here or below. The catch block only logs
                    // it, so even a requested check then shows no message.
                    XmlNode item = channel.SelectSingleNode(StringTable.GetString(9093));
                    string versionText = item.Attributes[StringTable.GetString(9112)].Value;
                    GeometryHelper.WriteLog(StringTable.GetString(9143) + versionText);
                    // These two fields are read later: lastError2 becomes the Uri in
                    // DownloadSetup, and appcastUrl is the expected hash in
                    // DownloadSetupFileCompleted.
                    lastError2 = item.Attributes[StringTable.GetString(9174)].Value;
                    appcastUrl = item.Attributes[StringTable.GetString(9181)].Value;

                    XmlNode releaseNotes = channel.SelectSingleNode(StringTable.GetString(9194));
                    string releaseNotesString = null;
                    if (releaseNotes != null)
                    {
                        if (releaseNotes.InnerText != null)
                        {
                            //Replace@"&gt;" и "&lt;"
                            releaseNotesString = System.Net.WebUtility.HtmlDecode(releaseNotes.InnerText);
                        }
                    }

                    // A malformed version string makes the Version constructor throw, and the
                    // catch below logs it. Here appVersion is the feed's version and updateVersion
                    // is the running assembly's.
                    Version appVersion = new Version(versionText);
                    Version updateVersion = Assembly.GetExecutingAssembly().GetName().Version;

                    // The cache file is deleted after every parse that gets this far, whatever the
                    // comparison below decides.
                    CacheFileMaintenance.Delete();
                    if (updateVersion.CompareTo(appVersion) < 0)
                    {
                        GeometryHelper.WriteLog(StringTable.GetString(9227));
                        UpdateDialog window = new UpdateDialog(versionText, updateVersion.ToString(), releaseNotesString);
                        window.Owner = this;
                        bool? result = window.ShowDialog();
                    }
                    else if (updateVersion.CompareTo(appVersion) == 0)
                    {
                        GeometryHelper.WriteLog(StringTable.GetString(9326));
                        // Both outcomes that find no update stay silent unless the user asked for
                        // the check.
                        if (checkRequested)
                        {
                            string caption1 = StringTable.GetString(9415);
                            string text1 = string.Concat(StringTable.GetString(7342), updateVersion.ToString(), StringTable.GetString(9452));
                            MessageBoxButton button1 = MessageBoxButton.OK;
                            MessageBoxImage icon1 = MessageBoxImage.Information;
                            MessageBoxResult result1 = MessageBox.Show(text1, caption1, button1, icon1);
                        }
                    }
                    else
                    {
                        if (checkRequested)
                        {
                            string messageBoxText2 = StringTable.GetString(9539);
                            string text = string.Concat(StringTable.GetString(7342), updateVersion.ToString(), StringTable.GetString(9602), versionText);
                            MessageBoxButton button2 = MessageBoxButton.OK;
                            MessageBoxImage icon2 = MessageBoxImage.Asterisk;
                            MessageBoxResult result2 = MessageBox.Show(text, messageBoxText2, button2, icon2);
                        }
                    }
                }
                else
                {
                    if (checkRequested)
                    {
                        string caption3 = StringTable.GetString(9691);
                        string messageBoxText3 = StringTable.GetString(9718);
                        MessageBoxButton button3 = MessageBoxButton.OK;
                        MessageBoxImage icon3 = MessageBoxImage.Warning;
                        MessageBoxResult result3 = MessageBox.Show(messageBoxText3, caption3, button3, icon3);
                    }
                }
            }
            catch (Exception ex)
            {
                GeometryHelper.WriteLog(StringTable.GetString(9868));
                GeometryHelper.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Shows the download's total size, not its progress so far, scaled to the largest fitting
        /// unit. For example, 5,242,880 bytes is divided by 1024 twice to give 5 with the third
        /// unit label. When the server sends no length the total is -1, so the loop never runs and
        /// the first unit is used.
        /// </summary>
        void DownloadSetupProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            string[] sizes = { StringTable.GetString(10006), StringTable.GetString(10009), StringTable.GetString(10014), StringTable.GetString(10019) };
            double len = e.TotalBytesToReceive;
            int order = 0;
            // The order + 1 < sizes.Length test stops scaling at the last unit label, so
            // sizes[order] never goes out of range.
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }

            string updateSetupString = string.Format(StringTable.GetString(10024), len, sizes[order]);
            appSettings.UpdateLoadingText.Content = string.Concat(StringTable.GetString(10049), updateSetupString, StringTable.GetString(10094));
        }

        string GetSetupFilePath()
        {
            // The setup file goes into the user's Documents folder under a fixed name.
            // Downloading, hashing and launching all call this method so that they agree on that
            // path.
            string myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string updateSetupCachePath = System.IO.Path.Combine(myDocsPath, StringTable.GetString(10119));
            return updateSetupCachePath;
        }

        void DownloadSetupFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            bool hasError = false;
            try
            {
                if (!(e.Cancelled) && (e.Error == null))
                {
                    string updateSetupCachePath = GetSetupFilePath();

                    string hash = null;
                    // FileMode.Open throws if the file is missing. The catch below turns that into
                    // the error message.
                    using (FileStream fileStream = new FileStream(updateSetupCachePath, FileMode.Open))
                    {
                        SHA1Managed sha1 = new SHA1Managed();
                        byte[] hashBytes = sha1.ComputeHash(fileStream);
                        // BitConverter.ToString gives hex pairs joined by hyphens. A table string
                        // is removed from that text and the result uppercased, so the comparison
                        // below needs appcastUrl in exactly that form.
                        hash = BitConverter.ToString(hashBytes)
                        .Replace(StringTable.GetString(10160), string.Empty);
                        hash = hash.ToUpper();
                        GeometryHelper.WriteLog(StringTable.GetString(10163) + hash);
                    }

                    // String.Equals is ordinal and case-sensitive. A null appcastUrl never matches
                    // a computed hash, so it also leads to the error message.
                    if (String.Equals(appcastUrl, hash))
                    {
                        appSettings.InstallButton.IsEnabled = true;
                        appSettings.UpdateLoadingText.Content = StringTable.GetString(10178);
                    }
                    else
                    {
                        hasError = true;
                    }
                }
                else
                {
                    hasError = true;
                }
            }
            catch (Exception ex)
            {
                hasError = true;
                GeometryHelper.WriteLog(StringTable.GetString(10261));
                GeometryHelper.WriteLog(ex.ToString());
            }

            // Cancellation, a download error, a hash mismatch and an exception all end in the same
            // progress-dialog message.
            if (hasError)
            {
                appSettings.UpdateLoadingText.Content = StringTable.GetString(10340);
            }
        }

        /// <summary>
        /// Starts an asynchronous download of the setup file, then blocks on a modal
        /// ProgressDialog. The progress and completion handlers update that same dialog through
        /// appSettings.
        /// </summary>
        public void DownloadSetup()
        {
            try
            {
                System.Net.WebClient client = new System.Net.WebClient();
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadSetupFileCompleted);
                client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(DownloadSetupProgressCallback);

                string updateSetupCachePath = GetSetupFilePath();
                // A null or invalid lastError2 makes the Uri constructor throw before any dialog
                // is shown. The exception is only logged.
                client.DownloadFileAsync(new Uri(lastError2), updateSetupCachePath);

                // A new dialog replaces appSettings on each call, and the callbacks always write
                // to the latest one.
                appSettings = new ProgressDialog();
                appSettings.Owner = this;
                bool? result = appSettings.ShowDialog();
            }
            catch (Exception ex)
            {
                GeometryHelper.WriteLog(StringTable.GetString(9951));
                GeometryHelper.WriteLog(ex.ToString());
            }
        }

        public void LaunchSetup()
        {
            String processPath = GetSetupFilePath();

            // The setup process is started and the application shuts down immediately, without
            // waiting for the setup to finish.
            Process process = Process.Start(processPath);
            Application.Current.Shutdown();

        }

        public void ReservedHook()
        {
        }

        /// <summary>
        /// Returns the last path segment of currentFolder, or a table string when no folder is set.
        /// </summary>
        private string GetCustomPath()
        {
            if (currentFolder == null) return StringTable.GetString(10409);
            return Path.GetFileName(currentFolder);
        }

        /// <summary>
        /// Builds the window title from a prefix and the folder name, and appends a mark only while
        /// the document reports unsaved changes.
        /// </summary>
        private void ShowCustomMessage()
        {
            MainWindow3 window = this;
            string prefix = StringTable.GetString(10426);
            string path = GetCustomPath();
            string dirtyMark;
            if (!document.IsDirty)
            {
                dirtyMark = "";
            }
            else
            {
                dirtyMark = StringTable.GetString(10455);
            }
            window.Title = string.Concat(prefix, path, dirtyMark);
        }

        /// <summary>
        /// Only writes a timestamped log line on each size change of the drawing view.
        /// </summary>
        private void myDrawingView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			GeometryHelper.WriteLog(String.Format(StringTable.GetString(10458), GeometryHelper.GetTimeStamp()));
        }

		/// <summary>
		/// Puts the window into a busy state: it shows the progress bar and disables rootGrid. A
		/// null message hides the status label instead of clearing it.
		/// </summary>
		public void SetStatusMessage(String message)
		{
			forceClose = false;
			progressBar.Visibility = Visibility.Visible;
			if (message != null)
			{
				StatusLabel2.Content = message;
				StatusLabel2.Visibility = Visibility.Visible;
			}
			else
			{
				StatusLabel2.Visibility = Visibility.Collapsed;
			}
			rootGrid.IsEnabled = false;
		}

		/// <summary>
		/// Restores the interactive state (grid enabled, progress bar hidden), then runs a
		/// BackgroundWorker that only sleeps one second before OnPreloadCompleted runs. Because the
		/// worker is started from the UI thread, that completion handler is raised back on it.
		/// </summary>
		public void StartBackgroundWork(String message)
		{
			forceClose = false;
			rootGrid.IsEnabled = true;
			progressBar.Visibility = Visibility.Collapsed;
			if (message != null)
			{
				StatusLabel2.Content = message;
				StatusLabel2.Visibility = Visibility.Visible;
			}
			else
			{
				StatusLabel2.Visibility = Visibility.Collapsed;
			}
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler((object doWorkSender, DoWorkEventArgs doWorkArgs) =>
			{
				Thread.Sleep(1000);
			}
			);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnPreloadCompleted);
			worker.RunWorkerAsync();
		}

        /// <summary>
        /// Saves the item first so that PopulateComboBoxes rebuilds the lists with it included.
        /// </summary>
        public void ApplyArgs(PlacedItem item)
        {
            PlacedItem.SaveItem(item);
            PopulateComboBoxes();
        }


        #endregion

    }
}
