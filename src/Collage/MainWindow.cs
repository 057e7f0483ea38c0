/*
 * Main editor window of a collage program: it owns the collage document, the zoom and pan view
 * state, the text-shape settings, the busy indicator and the self-update flow. The constructor
 * builds a freeform document, hands the window to the render hosts, fills the layout controls and
 * may open a file passed in through application properties. Updating is a chain of asynchronous
 * callbacks: an appcast download yields a version, a setup URL and a hash, a later setup download
 * is checked against that hash, and only then can the install button launch the setup and shut the
 * application down. Export renders the whole collage to a bitmap and wraps it in a JPEG, PNG or
 * TIFF encoder. ShowBusy and HideBusy bracket long work by disabling the main grid and showing a
 * progress label.
 */
namespace Collage
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// A null path means the document has never been saved or opened; GetDocumentName then
        /// shows "Untitled".
        /// </summary>
        private string currentFilePath;
        /// <summary>
        /// The collage model that every render, export and picture edit goes through. It starts as
        /// a freeform layout whose OwnerHost points back at this window. Its IsModified flag drives
        /// the title asterisk and blocks update checks.
        /// </summary>
        private CollageBase document;
        /// <summary>
        /// Created empty in the constructor before LoadPaperSizes runs, so FillPaperSizeBox and
        /// SaveCustomPaperSize always have a list to work with.
        /// </summary>
        private System.Collections.ArrayList paperSizes;
        /// <summary>
        /// Mirrors ZoomSlider.Value. Exactly 1.0 means unzoomed, and the zoom grid is collapsed in
        /// that state.
        /// </summary>
        private double zoomFactor;
        /// <summary>
        /// Reset to (0.5, 0.5) together with zoomFactor 1.0, both in the constructor and in
        /// ResetZoom.
        /// </summary>
        private System.Windows.Point panOffset;
        private System.Windows.Rect normalizedViewport;
        private BinaryOption viewportDrag;
        private System.Windows.Point dragStart;
        private System.Windows.Point dragPoint;
        private System.Windows.Point lastDragPoint;
        private System.Windows.Rect pictureBounds;
        /// <summary>
        /// These public text settings get their defaults only at the end of the constructor, so
        /// during InitializeComponent and the refresh calls that follow they still hold null or the
        /// type's default values.
        /// </summary>
        public string ShapeText;
        public string FontFamilyName;
        public System.Windows.FontStyle TextFontStyle;
        public System.Windows.FontWeight TextFontWeight;
        public System.Windows.FontStretch TextFontStretch;
        public double TextFontSize;
        public System.Windows.TextAlignment TextAlign;
        public System.Windows.Media.Imaging.RenderTargetBitmap EditSourceBitmap;
        public System.Windows.Media.Imaging.RenderTargetBitmap ThresholdedBitmap;
        public System.Windows.Media.Imaging.RenderTargetBitmap ThresholdSourceBitmap;
        /// <summary>
        /// Set by ShowBusy and cleared by HideBusy. The delayed callback in HideBusy reads it so
        /// that it does not hide a label belonging to a newer ShowBusy.
        /// </summary>
        private bool isBusy;
        private string lastErrorDetail;
        private PicturesNotFoundWindow picturesNotFoundWindow;
        private bool picturesNotFoundShown;
        /// <summary>
        /// Remembered per check because the appcast completion handler runs later. Only a
        /// user-initiated check gets the "up to date", "newer version" and error message boxes; an
        /// automatic check stays silent.
        /// </summary>
        private bool updateCheckUserInitiated;
        /// <summary>
        /// Created in DownloadUpdate. The progress and completion handlers write its StatusLabel
        /// and InstallButton, so it must exist before either handler runs.
        /// </summary>
        private UpdateDownloadWindow downloadWindow;
        /// <summary>
        /// Taken from the appcast's shasum attribute. It is compared as an exact string against the
        /// lowercase hex SHA-1 of the downloaded setup file.
        /// </summary>
        private string expectedSetupHash;
        /// <summary>
        /// Taken from the appcast enclosure's url attribute. DownloadUpdate needs it, so an appcast
        /// must have been parsed before any download starts.
        /// </summary>
        private string setupDownloadUrl;
        /// <summary>
        /// Kept so that CancelUpdateDownload can reach the running download. It stays null until
        /// DownloadUpdate runs.
        /// </summary>
        private System.Net.WebClient setupDownloadClient;
        internal System.Windows.Controls.Grid MainGrid;
        internal System.Windows.Controls.Menu MainMenu;
        internal System.Windows.Controls.MenuItem UndoMenuItem;
        internal System.Windows.Controls.MenuItem RedoMenuItem;
        internal System.Windows.Controls.TabControl mainTabs;
        internal System.Windows.Controls.TabItem PicturesTab;
        internal System.Windows.Controls.Button AddImagesButton;
        internal System.Windows.Controls.ComboBox SamplePicturesBox;
        internal System.Windows.Controls.Button RemoveImagesButton;
        internal System.Windows.Controls.ListBox PictureList;
        internal System.Windows.Controls.Label CountLabel;
        internal System.Windows.Controls.TabItem LayoutTab;
        internal System.Windows.Controls.ComboBox PaperSizeBox;
        internal System.Windows.Controls.RadioButton HorizontalRadio;
        internal System.Windows.Controls.RadioButton VerticalRadio;
        internal System.Windows.Controls.ComboBox CollageTypeBox;
        internal System.Windows.Controls.StackPanel PlacementPanel;
        internal System.Windows.Controls.ComboBox PlacementBox;
        internal System.Windows.Controls.StackPanel PositionsPanel;
        internal System.Windows.Controls.Button IncreasePositionsButton;
        internal System.Windows.Controls.Button DecreasePositionsButton;
        internal System.Windows.Controls.Button FastIncreasePositionsButton;
        internal System.Windows.Controls.Button FastDecreasePositionsButton;
        internal System.Windows.Controls.StackPanel GridOptionsPanel;
        internal System.Windows.Controls.ComboBox CellSizeBox;
        internal System.Windows.Controls.StackPanel PhotoSizePanel;
        internal System.Windows.Controls.Slider PhotoSizeSlider;
        internal System.Windows.Controls.StackPanel PhotoRotationPanel;
        internal System.Windows.Controls.Slider PhotoRotationSlider;
        internal OverlayRenderHost shapePreview;
        internal System.Windows.Controls.Label BackgroundLabel;
        internal System.Windows.Controls.StackPanel CellSpacingPanel;
        internal System.Windows.Controls.Slider CellSpacingSlider;
        internal System.Windows.Controls.StackPanel BackgroundPanel;
        internal System.Windows.Controls.ComboBox BackgroundModeBox;
        internal System.Windows.Controls.Button BackgroundColorButton;
        internal System.Windows.Shapes.Rectangle BackgroundColorSwatch;
        internal System.Windows.Controls.StackPanel BorderPanel;
        internal System.Windows.Controls.Slider BorderWidthSlider;
        internal System.Windows.Controls.Button BorderColorButton;
        internal System.Windows.Shapes.Rectangle BorderColorSwatch;
        internal System.Windows.Controls.StackPanel ShadowPanel;
        internal System.Windows.Controls.CheckBox ShadowCheck;
        internal System.Windows.Controls.Slider ShadowXOffsetSlider;
        internal System.Windows.Controls.Slider ShadowYOffsetSlider;
        internal System.Windows.Controls.Slider ShadowBlurSlider;
        internal System.Windows.Controls.Border ToolbarBorder;
        internal System.Windows.Controls.Button ExportButton;
        internal System.Windows.Controls.Border CanvasBorder;
        internal CollageRenderHost CollageView;
        internal System.Windows.Controls.Border GenerateBorder;
        internal System.Windows.Controls.Border StatusBorder;
        internal System.Windows.Controls.Label UsageLabel;
        internal System.Windows.Controls.Button CropButton;
        internal System.Windows.Controls.Button DeleteButton;
        internal System.Windows.Controls.Button MoveUpButton;
        internal System.Windows.Controls.Button MoveDownButton;
        internal System.Windows.Controls.Grid ZoomGrid;
        internal System.Windows.Controls.Button CloseZoomButton;
        internal GuideRenderHost overlayCanvas;
        internal System.Windows.Controls.Slider ZoomSlider;
        internal System.Windows.Controls.Primitives.StatusBar StatusStrip;
        internal System.Windows.Controls.ProgressBar BusyProgress;
        internal System.Windows.Controls.Label BusyLabel;
        private bool isClosing;
        private bool isUpdatingControls = true;
        private System.Collections.Generic.List<ImageEntry> undoStack = new System.Collections.Generic.List<ImageEntry>();
        private System.Collections.Generic.List<ImageEntry> redoStack = new System.Collections.Generic.List<ImageEntry>();
        private System.DateTime lastSnapshotTime = System.DateTime.Now;

        /// <summary>
        /// The document is created before InitializeComponent, but the render hosts receive Main
        /// only afterwards, because their fields are assigned by InitializeComponent and are null
        /// before it.
        /// </summary>
        public MainWindow()
        {
            this.paperSizes = new System.Collections.ArrayList();
            this.document = new FreeformMosaicLayout();
            this.document.OwnerHost = this;
            this.zoomFactor = 1.0;
            this.panOffset = new System.Windows.Point(0.5, 0.5);
            AppUtilities.Initialize();
            this.InitializeComponent();
            this.LoadPaperSizes();
            this.RefreshImageList();
            this.CollageView.Main = this;
            this.shapePreview.Main = this;
            this.overlayCanvas.Main = this;
            // The combo box is filled only after LoadPaperSizes has populated paperSizes.
            this.FillPaperSizeBox();
            this.RefreshLayoutOptions();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
            this.UpdateTitle();
            this.ShapeText = "1";
            this.FontFamilyName = "Verdana";
            this.TextFontStyle = System.Windows.FontStyles.Normal;
            this.TextFontWeight = System.Windows.FontWeights.Normal;
            this.TextFontStretch = System.Windows.FontStretches.Normal;
            this.TextFontSize = 14.0;
            this.TextAlign = System.Windows.TextAlignment.Center;
            // A file handed over through Application.Current.Properties["FileToLoad"] is read
            // whole and opened. Any exception, whether from a missing file, a read error or
            // OpenFile itself, is logged and reported with the same corrupt-file message.
            if (System.Windows.Application.Current.Properties["FileToLoad"] != null)
            {
                string fileToLoad = System.Windows.Application.Current.Properties["FileToLoad"].ToString();
                if (fileToLoad != null)
                {
                    try
                    {
                        byte[] data = System.IO.File.ReadAllBytes(fileToLoad);
                        this.OpenFile(data, fileToLoad);
                    }
                    catch (System.Exception ex)
                    {
                        AppUtilities.Log(ex.ToString());
                        this.ShowCorruptFileError();
                    }
                }
            }
        }

        /// <summary>
        /// Restores the unzoomed state: factor 1.0, slider 1.0, pan (0.5, 0.5) and a collapsed zoom
        /// grid. It refreshes only the overlay, so callers that need the collage repainted must
        /// invalidate CollageView themselves, as closeZoomView does.
        /// </summary>
        public void ResetZoom()
        {
            this.zoomFactor = 1.0;
            this.ZoomSlider.Value = 1.0;
            this.panOffset = new System.Windows.Point(0.5, 0.5);
            this.ZoomGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.RefreshOverlayCanvas();
        }

        /// <summary>
        /// Only an exact 1.0 counts as unzoomed and routes through ResetZoom. Any other value, even
        /// 1.01, shows the zoom grid. In the 1.0 case the overlay is refreshed twice, once inside
        /// ResetZoom and once below.
        /// </summary>
        private void zoomerZoomView(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            this.zoomFactor = this.ZoomSlider.Value;
            if (this.zoomFactor == 1.0)
            {
                this.ResetZoom();
            }
            else
            {
                this.ZoomGrid.Visibility = System.Windows.Visibility.Visible;
            }
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
        }

        /// <summary>
        /// ResetZoom does not repaint the collage, so the close button invalidates CollageView
        /// here.
        /// </summary>
        private void closeZoomView(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ResetZoom();
            this.CollageView.InvalidateVisual();
        }

        private void CheckForUpdates_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.CheckForUpdates(true);
        }

        /// <summary>
        /// Runs only while the document is unmodified. A user-initiated check always proceeds; an
        /// automatic one proceeds only when the marker is more than one day old. For example, a
        /// 30-hour-old marker triggers a check and a 20-hour-old one does not. With unsaved
        /// changes, a user-initiated request is told to save first and an automatic one returns
        /// silently.
        /// </summary>
        public void CheckForUpdates(bool userInitiated)
        {
            this.updateCheckUserInitiated = userInitiated;
            if (!this.document.IsModified)
            {
                bool flag = false;
                // TimeSpan(1, 0, 0, 0) is one day, and CompareTo returning more than zero requires
                // the age to be strictly greater than that.
                if (TrialMarker.GetMarkerAge().CompareTo(new System.TimeSpan(1, 0, 0, 0)) > 0)
                {
                    flag = true;
                }
                if (this.updateCheckUserInitiated || flag)
                {
                    try
                    {
                        // The request is asynchronous, so this try only covers starting it.
                        // Network failures arrive later as e.Error in
                        // DownloadAppcastDataCompleted.
                        System.Net.WebClient webClient = new System.Net.WebClient();
                        webClient.DownloadDataCompleted += new System.Net.DownloadDataCompletedEventHandler(this.DownloadAppcastDataCompleted);
                        webClient.DownloadDataAsync(new System.Uri("https://www.photo-maker.example/windowsappcast.xml"));
                    }
                    catch (System.Exception ex)
                    {
                        AppUtilities.Log("Exception in update");
                        AppUtilities.Log(ex.ToString());
                    }
                    return;
                }
            }
            else if (this.document.IsModified && this.updateCheckUserInitiated)
            {
                System.Windows.MessageBox.Show("Please save your collage and try again.", "Save", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// WebClient raises this event on the context that started the download, which is how this
        /// handler can show dialogs owned by the window. All parse failures end in the catch below
        /// and are only logged.
        /// </summary>
        private void DownloadAppcastDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            try
            {
                // A cancelled or failed download, or a null result, produces the error box only
                // for a user-initiated check.
                if (!e.Cancelled && e.Error == null && e.Result != null)
                {
                    string @string = System.Text.Encoding.UTF8.GetString(e.Result);
                    AppUtilities.Log("=======Downloaded appcast============");
                    AppUtilities.Log(@string);
                    AppUtilities.Log("===================");
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // With a null resolver, external DTDs and entities referenced by the feed are
                    // not fetched while the XML loads.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(@string);
                    // The feed must contain an rss/channel/item with an enclosure child. If either
                    // is missing, the next line throws a NullReferenceException, which the catch
                    // logs without showing any message, even to a user who asked.
                    System.Xml.XmlNode xmlNode = xmlDocument.SelectSingleNode("rss/channel/item");
                    System.Xml.XmlNode xmlNode2 = xmlNode.SelectSingleNode("enclosure");
                    string value = xmlNode2.Attributes["sparkle:version"].Value;
                    AppUtilities.Log("Online Version:" + value);
                    // The url and hash are stored even when no update is needed; DownloadUpdate
                    // and DownloadSetupFileCompleted read them later.
                    this.setupDownloadUrl = xmlNode2.Attributes["url"].Value;
                    this.expectedSetupHash = xmlNode2.Attributes["shasum"].Value;
                    System.Xml.XmlNode xmlNode3 = xmlNode.SelectSingleNode("releaseNotesLink");
                    string releaseNotesLink = null;
                    if (xmlNode3 != null && xmlNode3.InnerText != null)
                    {
                        releaseNotesLink = xmlNode3.InnerText.Trim();
                    }
                    System.Version version = new System.Version(value);
                    System.Version version2 = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    // CreateMarker is reached only when the feed parsed through the version
                    // string; fetch or parse failures skip it.
                    TrialMarker.CreateMarker();
                    if (version2.CompareTo(version) < 0)
                    {
                        AppUtilities.Log("=================== Requires Update =============");
                        UpdateWindow updateWindow = new UpdateWindow(value, version2.ToString(), releaseNotesLink);
                        updateWindow.Owner = this;
                        updateWindow.ShowDialog();
                    }
                    else if (version2.CompareTo(version) == 0)
                    {
                        AppUtilities.Log("=================== Up to Date =============");
                        if (this.updateCheckUserInitiated)
                        {
                            System.Windows.MessageBox.Show("TeltaNor " + version2.ToString() + " is currently the newest version available.", "You're up-to-date!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                    else if (this.updateCheckUserInitiated)
                    {
                        System.Windows.MessageBox.Show("TeltaNor " + version2.ToString() + " is newer than the version available online:" + value, "You're running a newer version!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
                else if (this.updateCheckUserInitiated)
                {
                    System.Windows.MessageBox.Show("An error occured in retrieving update information. Please try again later.", "Update Error!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }
            }
            catch (System.Exception ex)
            {
                AppUtilities.Log("Exception in DownloadAppcastDataCompleted");
                AppUtilities.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Starts the setup download to the fixed local path, then blocks in a modal window.
        /// Progress and completion events are posted to the UI thread and are processed only while
        /// the dialog's message loop runs. That is after downloadWindow has been assigned, so the
        /// handlers find it set. A null setupDownloadUrl makes the Uri constructor throw; that
        /// exception is logged and no dialog appears.
        /// </summary>
        public void DownloadUpdate()
        {
            try
            {
                System.Net.WebClient webClient = this.setupDownloadClient = new System.Net.WebClient();
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.DownloadSetupFileCompleted);
                webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.DownloadSetupProgressCallback);
                string path = this.GetSetupFilePath();
                webClient.DownloadFileAsync(new System.Uri(this.setupDownloadUrl), path);
                this.downloadWindow = new UpdateDownloadWindow();
                this.downloadWindow.Owner = this;
                this.downloadWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                AppUtilities.Log("Exception in downloadUpdate");
                AppUtilities.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Divides the received byte count by 1024 until it drops below 1024 or reaches GB. For
        /// example, 5,767,168 bytes becomes 5632 KB, then 5.5 MB. Above GB it stops dividing, so 2
        /// TB shows as "2048 GB".
        /// </summary>
        private void DownloadSetupProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            string[] units = new string[]
            {
                "B",
                "KB",
                "MB",
                "GB"
            };
            double size = e.BytesReceived;
            int unitIndex = 0;
            while (size >= 1024.0)
            {
                if (unitIndex + 1 >= units.Length)
                {
                    break;
                }
                unitIndex++;
                size /= 1024.0;
            }
            // The "0.##" format keeps up to two decimals and drops trailing zeros, so 1536 bytes
            // shows as "1.5 KB" and 1024 bytes as "1 KB".
            string text = string.Format("{0:0.##} {1}", size, units[unitIndex]);
            this.downloadWindow.StatusLabel.Content = "Downloading Update... " + text + " downloaded.";
        }

        /// <summary>
        /// The download, the hash check and the launch all resolve the setup file through this one
        /// method, so they always agree on the path.
        /// </summary>
        private string GetSetupFilePath()
        {
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "TeltaNorSetup.exe");
        }

        /// <summary>
        /// The install button is enabled only when the SHA-1 of the downloaded file matches the
        /// appcast hash. A cancel, a transport error, a mismatch or any exception (including a null
        /// expected hash) sets failed and shows the error text instead.
        /// </summary>
        private void DownloadSetupFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            bool failed = false;
            try
            {
                if (!e.Cancelled && e.Error == null)
                {
                    string path = this.GetSetupFilePath();
                    string text = null;
                    using (System.IO.FileStream fileStream = System.IO.File.OpenRead(path))
                    {
                        System.Security.Cryptography.SHA1Managed sha1Managed = new System.Security.Cryptography.SHA1Managed();
                        byte[] value = sha1Managed.ComputeHash(fileStream);
                        // BitConverter yields uppercase pairs such as "AB-01"; removing the dashes
                        // and lowercasing gives "ab01…". An appcast hash written in uppercase
                        // therefore never matches the Equals test below.
                        text = System.BitConverter.ToString(value).Replace("-", string.Empty);
                        text = text.ToLower();
                        AppUtilities.Log("shasum:" + text);
                    }
                    if (this.expectedSetupHash.Equals(text))
                    {
                        this.downloadWindow.InstallButton.IsEnabled = true;
                        this.downloadWindow.StatusLabel.Content = "Downloading Update... Download Completed.";
                    }
                    else
                    {
                        failed = true;
                    }
                }
                else
                {
                    failed = true;
                }
            }
            catch (System.Exception ex)
            {
                failed = true;
                AppUtilities.Log("Exception in DownloadSetupFileCompleted");
                AppUtilities.Log(ex.ToString());
            }
            if (failed)
            {
                this.downloadWindow.StatusLabel.Content = "Download Error... Try Again Later.";
            }
        }

        /// <summary>
        /// Requires a prior DownloadUpdate call. The cancellation then reaches
        /// DownloadSetupFileCompleted as e.Cancelled, which shows the error status.
        /// </summary>
        public void CancelUpdateDownload()
        {
            this.setupDownloadClient.CancelAsync();
        }

        /// <summary>
        /// Starts the file at the same setup path that was downloaded and hashed, then shuts the
        /// application down.
        /// </summary>
        public void InstallUpdate()
        {
            System.Diagnostics.Process.Start(this.GetSetupFilePath());
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Returns the file name without its directory, or "Untitled" when nothing has been saved
        /// or opened.
        /// </summary>
        private string GetDocumentName()
        {
            if (this.currentFilePath == null)
            {
                return "Untitled";
            }
            return System.IO.Path.GetFileName(this.currentFilePath);
        }

        private void UpdateTitle()
        {
            // The document name gets a trailing asterisk while the document has unsaved changes.
            base.Title = "TeltaNor - " + this.GetDocumentName() + ((this.document.IsModified) ? "*" : "");
        }

        private void myDrawingView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            AppUtilities.Log("myDrawingView_SizeChanged" + AppUtilities.GetMemoryInfo());
        }

        /// <summary>
        /// Disabling MainGrid blocks all input while work runs. A null message hides the label so
        /// that no stale text stays visible.
        /// </summary>
        public void ShowBusy(string message)
        {
            this.isBusy = true;
            this.BusyProgress.Visibility = System.Windows.Visibility.Visible;
            if (message != null)
            {
                this.BusyLabel.Content = message;
                this.BusyLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.BusyLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.MainGrid.IsEnabled = false;
        }

        /// <summary>
        /// Re-enables the window and shows an optional final message. A background worker then runs
        /// HandlerCache.Instance.Delay off the UI thread. When it finishes, the label is hidden
        /// only if nothing has called ShowBusy since. If ShowBusy has run again, isBusy is true and
        /// the newer busy label stays.
        /// </summary>
        public void HideBusy(string message)
        {
            this.isBusy = false;
            this.MainGrid.IsEnabled = true;
            this.BusyProgress.Visibility = System.Windows.Visibility.Collapsed;
            if (message != null)
            {
                this.BusyLabel.Content = message;
                this.BusyLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.BusyLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();
            backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(HandlerCache.Instance.Delay);
            backgroundWorker.RunWorkerCompleted += delegate (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                if (!this.isBusy)
                {
                    this.BusyLabel.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Persists the size and rebuilds paperSizes. PaperSizeBox is not refilled here.
        /// </summary>
        public void SaveCustomPaperSize(PaperSize paperSize)
        {
            PaperSize.SaveCustomSize(paperSize);
            this.LoadPaperSizes();
        }

        /// <summary>
        /// Renders one horizontal strip of the collage starting at row top. The last strip is
        /// clipped to the image: with height 1000, tileHeight 400 and top 800, drawnHeight becomes
        /// 200. The -top translation moves that strip's content up so it lands at y = 0 in the tile
        /// bitmap.
        /// </summary>
        private System.Windows.Media.Imaging.RenderTargetBitmap RenderTile(int width, int height, int top, int tileHeight, System.ComponentModel.BackgroundWorker worker, double progressStart, double progressRange)
        {
            int drawnHeight = tileHeight;
            if (top + tileHeight > height)
            {
                drawnHeight = height - top;
            }
            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            drawingVisual.Transform = new System.Windows.Media.TranslateTransform
            {
                X = 0.0,
                Y = -(double)top
            };
            this.document.DrawCollage(drawingVisual, width, height, top, drawnHeight, true, worker, progressStart, progressRange);
            System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, drawnHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }

        /// <summary>
        /// Produces a bitmap of width by height pixels tagged with the document's DPI, using one of
        /// three paths. Below 96 DPI, for example at 72 DPI with 720 px, the collage is drawn at
        /// 720 × 96 / 72 = 960 DIPs, which exactly fills a 72-DPI bitmap 720 px wide. At exactly 96
        /// DPI the first render is returned as is. Above 96 DPI the collage is rendered at 96, then
        /// redrawn into a second bitmap under a scale of 96 / Resolution. Progress is passed as a
        /// start of 5 with a range of 90.
        /// </summary>
        private System.Windows.Media.Imaging.RenderTargetBitmap RenderFullImage(int width, int height, System.ComponentModel.BackgroundWorker worker)
        {
            if (this.document.Resolution < AppConstants.NinetySixDpi)
            {
                System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, this.document.Resolution, this.document.Resolution, System.Windows.Media.PixelFormats.Pbgra32);
                System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                this.document.DrawCollage(drawingVisual, width * (96.0 / this.document.Resolution), height * (96.0 / this.document.Resolution), 0.0, height * (96.0 / this.document.Resolution), true, worker, 5.0, 90.0);
                renderTargetBitmap.Render(drawingVisual);
                return renderTargetBitmap;
            }
            System.Windows.Media.DrawingVisual drawingVisual2 = new System.Windows.Media.DrawingVisual();
            this.document.DrawCollage(drawingVisual2, width, height, 0.0, height, true, worker, 5.0, 90.0);
            System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap2 = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap2.Render(drawingVisual2);
            if (this.document.Resolution == AppConstants.NinetySixDpi)
            {
                return renderTargetBitmap2;
            }
            // For example, at 300 DPI and 3000 px, the target bitmap spans 960 DIPs, and a scale
            // of 0.32 shrinks the 3000-DIP image to exactly that. The pixels come through
            // unchanged, but the output now carries the 300-DPI tag.
            System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap3 = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, this.document.Resolution, this.document.Resolution, System.Windows.Media.PixelFormats.Pbgra32);
            System.Windows.Media.DrawingVisual drawingVisual3 = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext drawingContext = drawingVisual3.RenderOpen())
            {
                drawingContext.PushTransform(new System.Windows.Media.ScaleTransform(96.0 / this.document.Resolution, 96.0 / this.document.Resolution));
                drawingContext.DrawImage(renderTargetBitmap2, new System.Windows.Rect(0.0, 0.0, width, height));
            }
            renderTargetBitmap3.Render(drawingVisual3);
            return renderTargetBitmap3;
        }

        /// <summary>
        /// Frees memory before the full-size render, which can be large. No worker is passed, so
        /// this path reports no progress.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapEncoder EncodeCollage(string format, double quality, int width, int height, bool includeMetadata)
        {
            AppUtilities.ReleaseMemory();
            return this.BuildEncoder(this.RenderFullImage(width, height, null), quality, format, includeMetadata);
        }

        /// <summary>
        /// The format label selects JPEG, PNG or TIFF; JPEG and TIFF also get application, title,
        /// subject, comment and keyword metadata. Any other label leaves bitmapEncoder null, so the
        /// Frames.Add call below throws a NullReferenceException.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapEncoder BuildEncoder(System.Windows.Media.Imaging.RenderTargetBitmap bitmap, double quality, string format, bool includeMetadata)
        {
            System.Windows.Media.Imaging.BitmapEncoder bitmapEncoder = null;
            System.Windows.Media.Imaging.BitmapMetadata bitmapMetadata = null;
            if (format.Equals(AppConstants.JpegFilterLabel))
            {
                bitmapEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                // The product is truncated toward zero and raised to at least 1, so a quality of 0
                // still encodes at level 1.
                int num = (int)(AppConstants.MaxPercentage * quality);
                if (num < 1)
                {
                    num = 1;
                }
                (bitmapEncoder as System.Windows.Media.Imaging.JpegBitmapEncoder).QualityLevel = num;
                bitmapMetadata = new System.Windows.Media.Imaging.BitmapMetadata("jpg");
                bitmapMetadata.ApplicationName = "TeltaNor from www.photo-maker.example";
                bitmapMetadata.Title = "Made using TeltaNor from www.photo-maker.example ";
                bitmapMetadata.Subject = "Made using TeltaNor from www.photo-maker.example ";
                bitmapMetadata.Comment = "Made using TeltaNor from www.photo-maker.example ";
                System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>
                {
                    "TeltaNor"
                };
                bitmapMetadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(items);
            }
            else if (format.Equals(AppConstants.PngFilterLabel))
            {
                bitmapEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                bitmapMetadata = new System.Windows.Media.Imaging.BitmapMetadata("png");
            }
            else if (format.Equals(AppConstants.TiffFilterLabel))
            {
                bitmapEncoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                (bitmapEncoder as System.Windows.Media.Imaging.TiffBitmapEncoder).Compression = System.Windows.Media.Imaging.TiffCompressOption.Default;
                bitmapMetadata = new System.Windows.Media.Imaging.BitmapMetadata("tiff");
                bitmapMetadata.ApplicationName = "TeltaNor from www.photo-maker.example";
                bitmapMetadata.Title = "Made using TeltaNor from www.photo-maker.example ";
                bitmapMetadata.Subject = "Made using TeltaNor from www.photo-maker.example ";
                bitmapMetadata.Comment = "Made using TeltaNor from www.photo-maker.example ";
                System.Collections.Generic.List<string> items2 = new System.Collections.Generic.List<string>
                {
                    "TeltaNor"
                };
                bitmapMetadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(items2);
            }
            // A color context built from Pbgra32 is attached to every frame. It stays even when
            // includeMetadata is false.
            System.Windows.Media.ColorContext item = new System.Windows.Media.ColorContext(System.Windows.Media.PixelFormats.Pbgra32);
            System.Collections.Generic.List<System.Windows.Media.ColorContext> items3 = new System.Collections.Generic.List<System.Windows.Media.ColorContext>
            {
                item
            };
            if (!includeMetadata)
            {
                // Without metadata, the frame is created with null metadata, so none of the text
                // fields above are written.
                bitmapMetadata = null;
            }
            System.Windows.Media.Imaging.BitmapFrame item2 = System.Windows.Media.Imaging.BitmapFrame.Create(bitmap, null, bitmapMetadata, new System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.ColorContext>(items3));
            bitmapEncoder.Frames.Add(item2);
            AppUtilities.ReleaseMemory();
            return bitmapEncoder;
        }

        /// <summary>
        /// Shows the option panels that fit the document's style name. Grid and hexagon layouts
        /// differ only in GridOptionsPanel; freeform swaps spacing for size, rotation, border and
        /// shadow. A style name matching none of the three leaves every panel as it was.
        /// </summary>
        public void RefreshLayoutOptions()
        {
            if (this.document.StyleName.Equals(AppConstants.GridLayoutName))
            {
                this.GridOptionsPanel.Visibility = System.Windows.Visibility.Visible;
                this.PhotoSizePanel.Visibility = System.Windows.Visibility.Collapsed;
                this.PhotoRotationPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.CellSpacingPanel.Visibility = System.Windows.Visibility.Visible;
                this.BackgroundLabel.Content = "Background Behind Picture Tiles";
                this.BorderPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.ShadowPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            if (this.document.StyleName.Equals(AppConstants.HexagonLayoutName))
            {
                this.GridOptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.PhotoSizePanel.Visibility = System.Windows.Visibility.Collapsed;
                this.PhotoRotationPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.CellSpacingPanel.Visibility = System.Windows.Visibility.Visible;
                this.BackgroundLabel.Content = "Background Behind Picture Tiles";
                this.BorderPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.ShadowPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            if (this.document.StyleName.Equals(AppConstants.FreeformLayoutName))
            {
                this.GridOptionsPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.PhotoSizePanel.Visibility = System.Windows.Visibility.Visible;
                this.PhotoRotationPanel.Visibility = System.Windows.Visibility.Visible;
                this.CellSpacingPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.BackgroundLabel.Content = "Background";
                this.BorderPanel.Visibility = System.Windows.Visibility.Visible;
                this.ShadowPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns null when the path is already in the document. The comparison is string Equals,
        /// which is case-sensitive, so "C:\a.jpg" and "c:\a.jpg" count as different pictures.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage LoadThumbnailIfNew(string path)
        {
            foreach (string objA in this.document.ImageNames)
            {
                if (objA.Equals(path))
                {
                    return null;
                }
            }
            return AppUtilities.LoadBitmapImage(path, false, 100);
        }

        /// <summary>
        /// Marks the document dirty and shows the busy state before loading starts, then runs
        /// job.LoadImages on a worker. The completion delegate runs on the UI thread, refreshes the
        /// list, view and controls, and always ends with HideBusy. It does not inspect e.Error, so
        /// a failing load still clears the busy state.
        /// </summary>
        public void AddPictures(string[] paths)
        {
            AddPicturesJob job = new AddPicturesJob();
            job.Host = this;
            job.Paths = paths;
            this.MarkDocumentDirty(true, false, "addImagesFromDirectoriesOrFiles");
            this.ShowBusy("Adding Pictures... This will take a few minutes.");
            job.Worker = new System.ComponentModel.BackgroundWorker();
            job.Worker.WorkerReportsProgress = true;
            job.Worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.AddImagesWorker_ProgressChanged);
            job.Worker.DoWork += new System.ComponentModel.DoWorkEventHandler(job.LoadImages);
            job.Worker.RunWorkerCompleted += delegate (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                this.RefreshImageList();
                this.CollageView.InvalidateVisual();
                this.UpdateControlsFromCollage();
                this.NotifyEditFinished();
                AppUtilities.ReleaseMemory();
                this.HideBusy("Added Pictures");
            };
            job.Worker.RunWorkerAsync();
        }

        private void AddImagesWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The percentage is appended without a separator, giving text such as "Adding
            // Pictures...40".
            this.BusyLabel.Content = "Adding Pictures..." + e.ProgressPercentage;
        }

        /// <summary>
        /// Runs synchronously on the UI thread. Memory is released before and after the removal.
        /// The overlay is refreshed before the list and the view.
        /// </summary>
        public void RemovePictures(System.Collections.ArrayList pictures)
        {
            AppUtilities.ReleaseMemory();
            this.MarkDocumentDirty(true, false, "removePictures");
            this.document.RemoveImages(pictures);
            this.RefreshOverlayCanvas();
            this.RefreshImageList();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
            AppUtilities.ReleaseMemory();
        }

        /// <summary>
        /// Used both for startup file-load failures and by other callers.
        /// </summary>
        public void ShowCorruptFileError()
        {
            System.Windows.MessageBox.Show("This file is corrupt and can't be opened.", "File couldn't be opened", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
    }
}
