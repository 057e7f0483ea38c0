/*
 * Defines MainWindow3's state, its constructor and the zoom and update-check handlers. The fields
 * hold the edited document, zoom and drag geometry, rendered bitmaps, label font settings,
 * bookkeeping for the update download, and the controls named in XAML. Numeric defaults and flags
 * are read from PackedData and user-visible text from StringTable. CheckForUpdates records whether
 * the user asked for the check and starts the feed download that DownloadAppcastDataCompleted
 * handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System.Windows.Ink;
using System.Windows.Shapes;
using BitMiracle.LibJpeg;
using System.Management;

namespace App.Imaging
{
	public partial class MainWindow3 : Window
	{
		private string currentFolder;
		/// <summary>
		/// Created as a SplineCurve in the constructor. Its IsDirty flag blocks update checks and
		/// adds the unsaved mark to the title.
		/// </summary>
		private AnnotationBase document;
		private ArrayList formatItems;

		private double scale;					// Zoom factor of the preview
		private Point rotationOrigin;
		private Rect lastBounds;
		private ToggleState currentMode;
		private Point dragStartPoint;
		private Point dragPoint;
		private Point lastPoint;
		private Rect clipRect;

		public string AppTitle;
		public string FontName;
		public FontStyle LabelFontStyle;
		public FontWeight LabelFontWeight;
		public FontStretch LabelFontStretch;
		/// <summary>
		/// The new modifier hides the inherited FontSize dependency property, so writes to this
		/// field do not change the window's own font size.
		/// </summary>
		public new double FontSize;
		public TextAlignment LabelAlignment;
		public RenderTargetBitmap ThumbnailBitmap;
		public RenderTargetBitmap PreviewBitmap;
		public RenderTargetBitmap RenderedBitmap;

		private bool isUpdating = PackedData.ReadInt(7392) != 0;
		private bool forceClose;

		private List<ImageCacheData> pageEntries = new List<ImageCacheData>();
		private List<ImageCacheData> pendingEntries = new List<ImageCacheData>();

		private string lastError;
		private MainWindow2 currentItem;
		private bool isSessionRestored;
		/// <summary>
		/// Set on every CheckForUpdates call. When false, the update handlers show no message boxes
		/// for failures, up-to-date or newer-than-feed results.
		/// </summary>
		private bool checkRequested;
		/// <summary>
		/// Replaced by each DownloadSetup call, and written by the download progress and completion
		/// handlers.
		/// </summary>
		private ProgressDialog appSettings;
		/// <summary>
		/// Holds the feed item attribute that is compared with the downloaded setup file's
		/// uppercase SHA-1 text.
		/// </summary>
		private string appcastUrl;
		/// <summary>
		/// Holds the feed item attribute that DownloadSetup uses as the setup file's address.
		/// </summary>
		private string lastError2;

		private DateTime lastAutoSave = DateTime.Now;

		internal Grid rootGrid;
		internal Menu mainMenu;
		internal MenuItem fileMenuItem;
		internal MenuItem helpMenuItem;
		internal TabControl mainTabs;
		internal TabItem generalTab;
		internal Button browseButton;
		internal ComboBox folderSelector;
		internal Button applyButton;
		internal ListBox imageList;
		internal Label captionLabel;
		internal TabItem zoomTab;
		internal ComboBox FormatComboBox;
		internal RadioButton fitWidthRadio;
		internal RadioButton fitPageRadio;
		internal ComboBox collageTypeComboBox;
		internal StackPanel printerPanel;
		internal ComboBox paperComboBox;
		internal StackPanel paperPanel;
		internal Button printButton;
		internal Button cancelButton;
		internal Button okButton;
		internal Button resetButton;
		internal StackPanel HeaderPanel;
		internal ComboBox marginComboBox;
		internal StackPanel FooterPanel;
		internal Slider topMarginSlider;
		internal StackPanel ContentPanel;
		internal Slider bottomMarginSlider;
		internal TileVisualHost pageView;
		internal Label StatusLabel;
		internal StackPanel SidePanel;
		internal Slider leftMarginSlider;
		internal StackPanel rightMarginPanel;
		internal ComboBox scaleComboBox;
		internal Button scaleButton;
		internal Rectangle previewRectangle;
		internal StackPanel PreviewPanel;
		internal Slider brightnessSlider;
		internal Button resetBrightnessButton;
		internal Rectangle contrastRectangle;
		internal StackPanel ButtonPanel;
		internal CheckBox grayscaleCheckBox;
		internal Slider redSlider;
		internal Slider greenSlider;
		internal Slider blueSlider;
		internal TabItem aboutTab;
		internal Grid aboutGrid;
		internal Grid footerGrid;
		internal Button applyButton2;
		internal Button resetButton2;
		internal Button clearButton;
		internal ScrollViewer contentScroller;
		internal StackPanel familyPanel;
		internal TextBox InputBox;
		internal Label versionLabel;
		internal StackPanel updatePanel;
		internal Button checkUpdatesButton;
		internal ComboBox ScaleComboBox;
		internal RadioButton alignLeftRadio;
		internal RadioButton alignCenterRadio;
		internal RadioButton alignRightRadio;
		internal RadioButton alignJustifyRadio;
		internal Button downloadButton;
		internal Rectangle colorPreview;
		internal Slider opacitySlider;
		internal StackPanel opacityPanel;
		internal CheckBox autoCheckBox;
		internal Slider intervalSlider;
		internal Slider delaySlider;
		internal Slider indentSlider;
		internal StackPanel intervalPanel;
		internal StackPanel delayPanel;
		internal Slider backgroundOpacitySlider;
		internal Button resetVolumeButton;
		internal Rectangle backgroundPreview;
		internal StackPanel stretchPanel;
		internal Label valueLabel;
		internal Border headerBorder;
		internal CheckBox autoFitCheck;
		internal CheckBox previewCheck;
		internal Button exitButton;
		internal Border footerBorder;
		internal CollageVisualHost BusyOverlay;
		internal Border zoomBorder;
		internal Border previewBorder;
		internal Label zoomLabel;
		internal Button zoomInButton;
		internal Button zoomOutButton;
		internal Button zoomFitButton;
		internal Button zoomResetButton;
		internal Button closeZoomButton;
		internal Grid zoomOverlay;
		internal Button zoomOpenButton;
		internal OverlayVisualHost preview;
		internal Slider zoomSlider;
		internal StatusBar mainStatusBar;
		internal ProgressBar progressBar;
		internal Label StatusLabel2;

		private bool isDirty;

		/// <summary>
		/// The document is created and linked to this window before InitializeComponent. The
		/// XAML-backed controls are used only after InitializeComponent, because they are null
		/// until it runs.
		/// </summary>
		public MainWindow3()
		{
			formatItems = new ArrayList();
			document = new SplineCurve();
			document.ActiveToolbar = this;
			scale = PackedData.ReadDouble(7396);
			rotationOrigin = new Point(PackedData.ReadDouble(7404), PackedData.ReadDouble(7412));
			GeometryHelper.Initialize();
			InitializeComponent();
			PopulateComboBoxes();
			RebuildImageList();
			// The three visual hosts get this window as owner, so their rendering can reach its
			// state.
			BusyOverlay.Owner = this;
			pageView.Owner = this;
			preview.Owner = this;
			FillFormatComboBox();
			FillScaleComboBox();
			UpdatePanelVisibility();
			UpdateFromSettings();
			UpdateControlStates();
			ClearOverlay();
			// The title is built here, once document exists, so its IsDirty check has a value.
			ShowCustomMessage();
			AppTitle = StringTable.GetString(6792);
			FontName = StringTable.GetString(13702);
			LabelFontStyle = FontStyles.Normal;
			LabelFontWeight = FontWeights.Normal;
			LabelFontStretch = FontStretches.Normal;
			FontSize = PackedData.ReadDouble(7420);
			LabelAlignment = (TextAlignment)PackedData.ReadInt(7428);

			// Open a file handed over at start-up
			if (Application.Current.Properties[StringTable.GetString(8611)] != null)
			{
				// An application property set before the window opens can name a file to open.
				// That file's bytes are read and passed to OpenFile.
				string fileName = Application.Current.Properties[StringTable.GetString(8611)].ToString();
				if (fileName != null)
				{
					try
					{
						byte[] data = File.ReadAllBytes(fileName);
						OpenFile(data, fileName);
					}
					catch (Exception ex)
					{
						GeometryHelper.Log(ex.ToString());
						// A failed start-up open is logged and rethrown, which aborts construction
						// of the window.
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// Restores scale, slider value, rotation origin and overlay visibility from packed
		/// defaults, then redraws the preview.
		/// </summary>
		public void ResetZoom()
		{
			scale = PackedData.ReadDouble(2572);
			zoomSlider.Value = PackedData.ReadDouble(2580);
			rotationOrigin = new Point(PackedData.ReadDouble(2588), PackedData.ReadDouble(2596));
			zoomOverlay.Visibility = (Visibility)PackedData.ReadInt(2604);
			RefreshPreview();
		}

		/// <summary>
		/// Follows the zoom slider. When the value equals a packed reset value the full reset runs,
		/// otherwise the overlay's visibility is set from another packed value. The preview and
		/// busy overlay are redrawn either way.
		/// </summary>
		private void zoomerZoomView(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			scale = zoomSlider.Value;
			if (scale == PackedData.ReadDouble(2608))
			{
				ResetZoom();
			}
			else
			{
				zoomOverlay.Visibility = (Visibility)PackedData.ReadInt(2616);
			}
			RefreshPreview();
			BusyOverlay.InvalidateVisual();
		}

		private void closeZoomView(object sender, RoutedEventArgs e)
		{
			ResetZoom();
			BusyOverlay.InvalidateVisual();
		}

		private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
		{
			// The button passes a packed flag as the requested argument, and that flag decides
			// whether result messages appear.
			CheckForUpdates(PackedData.ReadInt(2620) != 0);
		}

		public void CheckForUpdates(bool requested)
		{
			checkRequested = requested;
			// With unsaved changes no download starts, and a message box appears only for a
			// requested check.
			if (!document.IsDirty)
			{
				// due starts from a packed flag and is overwritten when the cache file's age
				// passes a packed limit.
				bool due = PackedData.ReadInt(2624) != 0;
				TimeSpan age = CacheFileMaintenance.GetAge();
				// The four-argument TimeSpan is days, hours, minutes and seconds. CompareTo
				// returns a negative, zero or positive value, which is then compared with a packed
				// threshold.
				if (age.CompareTo(new TimeSpan(PackedData.ReadInt(2628), PackedData.ReadInt(2632), PackedData.ReadInt(2636), PackedData.ReadInt(2640))) > PackedData.ReadInt(2644))
				{
					due = PackedData.ReadInt(2648) != 0;
				}
				if (checkRequested || due)
				{
					try
					{
						// Only a failure to build the Uri or start the request is caught here.
						// Network errors arrive later in the completion handler's e.Error.
						WebClient client = new WebClient();
						client.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadAppcastDataCompleted);
						client.DownloadDataAsync(new Uri(StringTable.GetString(8726)));
					}
					catch (Exception ex)
					{
						GeometryHelper.Log(StringTable.GetString(8819));
						GeometryHelper.Log(ex.ToString());
					}
				}
			}
			else if (document.IsDirty && checkRequested)
			{
				string caption = StringTable.GetString(8858);
				string text = StringTable.GetString(8867);
				MessageBoxButton buttons = (MessageBoxButton)PackedData.ReadInt(2652);
				MessageBoxImage icon = (MessageBoxImage)PackedData.ReadInt(2656);
				MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, buttons, icon);
			}
		}
	}
}
