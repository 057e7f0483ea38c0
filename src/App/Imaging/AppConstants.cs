/*
 * Gathers the imaging code's fixed values in one namespace: a byte-backed LoadState enum, a
 * two-member ToggleState enum, and the AppConstants class, whose every member is a compile-time
 * const. Nothing here runs or holds state, so there is no call order to keep. The class groups
 * settings keys, web addresses, size and time limits, file-dialog labels, layout style names,
 * single-digit strings and a long run of short tags. Const values are copied into the code that
 * uses them when it is compiled, so a change here takes effect only once every referencing
 * assembly is rebuilt.
 */
namespace App.Imaging
{
	/// <summary>
	/// Members take the implicit values 0 through 8 in declaration order, so Ready is 2 and
	/// Archived is 8. Inserting or reordering members renumbers every member after the change, so
	/// any byte stored earlier would read back as a different state. The byte backing allows at
	/// most 256 members.
	/// </summary>
	public enum LoadState : byte
	{
		Idle,
		Loading,
		Ready,
		Failed,
		Cancelled,
		Pending,
		Saved,
		Closed,
		Archived
	}

	/// <summary>
	/// Disabled is 0 and Enabled is 1 by declaration order, so default(ToggleState) is Disabled.
	/// </summary>
	internal enum ToggleState
	{
		Disabled,
		Enabled
	}

	/// <summary>
	/// Being static, the class cannot be instantiated. Being internal, its values can be read only
	/// by this assembly or by assemblies granted internal access.
	/// </summary>
	internal static class AppConstants
	{
		public const string SampleFolderName = "TeltaNor-Sample-Pictures-Dont-Modify-Or-Delete";

		public const string ShapesFolderName = "Shapes";

		/// <summary>
		/// Each key is compared as a whole string, suffix included. If a key is used to look up
		/// saved values, editing any character makes it a new key that no longer finds values saved
		/// under the old one.
		/// </summary>
		public const string DontShowGettingStartedKey = "dontShowGettingStarted-2FF7B523-1CFA-4D86-B94F-32B419F2348D";

		public const string HasSubscribedKey = "hasSubscribedToNl";

		public const string DontShowSubscribeKey = "dontShowSubscribeToNl-6CE4DA4D-6F4F-4537-A892-4A876412E940";

		public const string SubscribeCountKey = "subscribeToNlCount-CC18B491-567D-462C-8F9F-00AE8CC23DB1";

		public const string EncodedPublicKey = "53c9eef88abab2af9cf018aef4f6362c9eb99327340e88c4789a9ecac70acf7bc2da7417e071a1a43c2d9bb7312b17286f8ea34e0c6855da76549bff4393c2455b232e2e1640c56ccc27698f4c717300320d11dd30674cef94594cbe22b9045bccab8d35a5865ed7e1b3e604327017261a2a9e66e519d9ff2f0d46014d568e28";

		public const string AppCastUrl = "https://www.photo-studio.example/windowsappcast.xml";

		public const string SampleTilesUrl = "https://www.photo-studio.example/use-sample-tile-pictures.html";

		public const string PurchaseUrl = "https://www.photo-studio.example/buy.html";

		public const string QuickStartVideoUrl = "https://www.photo-studio.example/help.html#quick-start-video";

		public const string SupportUrl = "https://www.photo-studio.example/support.html";

		public const string HelpUrl = "https://www.photo-studio.example/help.html";

		public const string CreditsUrl = "https://www.photo-studio.example/credits-windows.txt";

		public const string UpgradeUrl = "https://www.photo-studio.example/upgrade.html#edition";

		public const string CompareEditionsUrl = "https://www.photo-studio.example/compare-editions.html";

		public const byte RecordTypeCode = 13;

		public const int DefaultDpi = 90;

		public const byte SchemaVersion = 1;

		public const string OsVersionKey = "os_version_key";

		public const string LicenseSeedKey = "YOUR_LICENSE_SEED";

		public const long MinimumCellSize = 100L;

		/// <summary>
		/// A binary multiple, 1024 rather than 1000. MaxUploadBytes below equals 100 × 1024 × 1024.
		/// </summary>
		public const long OneKilobyte = 1024L;

		public const long MarginUnits = 36L;

		/// <summary>
		/// PixelLimit and PreviewHeight also hold 600, though PixelLimit is an int while this is a
		/// long. They are separate constants, so changing one leaves the others at 600.
		/// </summary>
		public const long MaxCanvasDimension = 600L;

		public const long DefaultPixelsPerInch = 96L;

		public const long ThumbnailWidth = 150L;

		public const long HighResolutionDpi = 300L;

		public const long PreviewHeight = 600L;

		/// <summary>
		/// These digits are stored as text, not numbers, so comparing them with numeric values
		/// needs a parse or a ToString step first.
		/// </summary>
		public const string ZeroText = "0";

		public const string FourText = "4";

		public const string OneText = "1";

		public const string TwoText = "2";

		public const string ThreeText = "3";

		/// <summary>
		/// OneAlternateText and ZeroAlternateText hold exactly the same text as OneText and
		/// ZeroText. Each pair compares equal, yet each constant can be changed without affecting
		/// its twin.
		/// </summary>
		public const string OneAlternateText = "1";

		public const string ZeroAlternateText = "0";

		public const int PixelLimit = 600;

		/// <summary>
		/// 432000 seconds is 5 × 86400, or five days. The next constant repeats the same value as
		/// an independent name.
		/// </summary>
		public const int FiveDayIntervalSeconds = 432000;

		public const int FiveDayRetentionSeconds = 432000;

		/// <summary>
		/// 1800 is 30 × 60 seconds, or half an hour. The 259200 below is 3 × 86400 seconds, or
		/// three days.
		/// </summary>
		public const int HalfHourSeconds = 1800;

		public const int ThreeDaySeconds = 259200;

		public const string FirstServiceGuid = "YOUR_SERVICE_ID_1";

		public const string SecondServiceGuid = "YOUR_SERVICE_ID_2";

		/// <summary>
		/// Style names are all lowercase, and ordinary string equality is case-sensitive, so "Grid"
		/// would not match GridStyle.
		/// </summary>
		public const string GridStyle = "grid";

		public const string HexagonStyle = "hexagon";

		public const string FreeformStyle = "freeform";

		/// <summary>
		/// The alignment names follow the same lowercase rule as the style names above.
		/// </summary>
		public const string AlignLeft = "left";

		public const string AlignCenter = "center";

		public const string AlignRight = "right";

		public const string AlignJustified = "justified";

		/// <summary>
		/// Each label names its extension in parentheses with a leading dot. ProjectExtension below
		/// holds the bare extension with no dot, so code that builds a file name from it must add
		/// the dot itself.
		/// </summary>
		public const string JpegFilterName = "JPEG (.jpg)";

		public const string PngFilterName = "PNG (.png)";

		public const string TiffFilterName = "TIFF (.tiff)";

		public const string ProjectFilterName = "TeltaNor Collage Design (.teltanor)";

		public const string ProjectExtension = "teltanor";

		public const string ApplicationTitle = "TeltaNor";

		public const long MinimumFileBytes = 64L;

		/// <summary>
		/// LargeMaxPixels is exactly twice this value, since 24000 = 2 × 12000.
		/// </summary>
		public const long StandardMaxPixels = 12000L;

		public const long LargeMaxPixels = 24000L;

		/// <summary>
		/// 104857600 is 100 × 1024 × 1024 bytes, that is 100 MiB.
		/// </summary>
		public const long MaxUploadBytes = 104857600L;

		public const string SavedAlertSuppressKey = "com.TeltaNor.mac.savedsuccessalertsuppress";

		public const string CustomSizesKey = "com.TeltaNor.custom_sizes";

		/// <summary>
		/// The tags from here to LockTextKeyTag, including the two DictKey names, are short
		/// strings, and no two of them share a value. That keeps each one separate when several are
		/// used as keys in the same dictionary.
		/// </summary>
		public const string CustomSizeTag = "cs";

		public const string ImageSizeTag = "is";

		public const string HeightTag = "h";

		public const string WidthTag = "w";

		public const string ResolutionKeyTag = "resk";

		public const string FitTypeTag = "fitype";

		public const string BackgroundImageDataTag = "bidat";

		public const string BackgroundImagePathTag = "bip";

		public const string MipZoomTag = "mipanz";

		public const string BorderColorTag = "bc";

		public const string ImageIdsTag = "ids";

		public const string ShiftXTag = "sx";

		public const string ShiftYTag = "sy";

		public const string SelectionBorderTag = "sbl";

		public const string TextPositionTag = "tp";

		public const string BackgroundImageSourceTag = "bgis";

		public const string CellSpacingTag = "cllspa";

		public const string ImageOutlineTag = "miol";

		public const string NamedRegionTag = "nmreg";

		public const string ImagePanZoomDictKey = "impanzoodict";

		public const string PagePropertiesDictKey = "ppdict";

		public const string CellWidthHeightTag = "cwbh";

		public const string AutoCropModeTag = "acm";

		public const string DuplicateSpacingTag = "dupsp";

		public const string ColorLevelTag = "colzl";

		public const string PhotoPosOffsetTag = "pscppo";

		public const string PhotoColorOffsetTag = "pscco";

		public const string PhotoBorderColorTag = "pscbc";

		public const string PhotoBorderWidthTag = "psbwf";

		public const string PhotoShadowFactorTag = "pspsf";

		public const string PhotoMaskRadiusTag = "psmra";

		public const string PageCenterTag = "ppce";

		public const string PageRotationTag = "ppro";

		public const string PageScaleTag = "ppsca";

		public const string CellEdgePaddingTag = "cepmi";

		public const string CellEdgeOuterWidthTag = "cepoirdwc";

		public const string ImageGapTag = "maimgana";

		public const string TextContentTag = "tcon";

		public const string TextWidthTag = "twidth";

		public const string TextCenterTag = "tcen";

		public const string TextRotationTag = "tr";

		public const string TextFontTag = "tf";

		public const string TextFontActiveTag = "tfact";

		public const string TextFontSizeTag = "tfs";

		public const string TextFontSizeAutoTag = "tfsa";

		public const string TextFontNameTag = "tfn";

		public const string TextFontFamilyTag = "tff";

		public const string TextFontStyleTag = "tfsty";

		public const string TextFontWeightTag = "tfwe";

		public const string TextFontStretchTag = "tfstr";

		public const string TextOffsetTag = "to";

		public const string TextColorTag = "tco";

		public const string TextAlignTag = "tal";

		public const string TextIdsTag = "tids";

		public const string TextShiftXTag = "tsx";

		public const string TextShiftYTag = "tsy";

		public const string TextShadowBlurTag = "tsb";

		public const string TextUnderlineTag = "tu";

		public const string TextUnderlineColorTag = "tuc";

		public const string TextStrokeTag = "tstr";

		public const string TextStrokeColorTag = "tstrc";

		public const string TextBackgroundColorTag = "tbaco";

		public const string TextBackgroundOpacityTag = "tbaop";

		public const string TextStrokeFillTag = "tstfill";

		public const string TextStrokeColorValueTag = "tstcolor";

		public const string TextStrokeWidthTag = "tstwid";

		public const string GridRowCountTag = "grc";

		public const string GridColumnCountTag = "gcc";

		public const string HexPointyTopTag = "hxpot";

		public const string HexExteriorShapeTag = "hxexsh";

		public const string HexCircumradiusTag = "hexcirc";

		public const string PhotoPathTag = "pppath";

		public const string PanZoomTag = "panz";

		/// <summary>
		/// These one-letter color channel tags do not clash with longer tags that begin with the
		/// same letters, because keys match on the whole string.
		/// </summary>
		public const string RedTag = "r";

		public const string GreenTag = "g";

		public const string BlueTag = "b";

		public const string AlphaTag = "a";

		public const string PhotoOffsetXTag = "pox";

		public const string PhotoOffsetYTag = "poy";

		public const string RotationOriginXTag = "rox";

		public const string RotationOriginYTag = "roy";

		public const string RotationWidthTag = "rwi";

		public const string RotationHeightTag = "rhe";

		public const string PanZoomCenterXTag = "panzcx";

		public const string PanZoomCenterYTag = "panzcy";

		public const string PanZoomLevelTag = "panzl";

		/// <summary>
		/// Unlike the abbreviated tags around them, these two are whole words.
		/// </summary>
		public const string VersionTag = "version";

		public const string DescriptionTag = "description";

		public const string ProductIdKeyTag = "psipk";

		public const string ProductIdKeyValueTag = "psipkv";

		public const string SelectedTextPosTag = "selectedtextpos";

		public const string SelectedImagePosTag = "selectedimagepos";

		public const string LockPickTag = "lockpick";

		public const string LockTextKeyTag = "locktxtk";

		public const string MosaicErrorTitleKey = "GENERATE_MOSAIC_ERROR_TITLE_KEY";

		public const string MosaicErrorMessageKey = "GENERATE_MOSAIC_ERROR_MESSAGE_KEY";

		/// <summary>
		/// The four 0.0 constants are separate names for the same value, as are ShadowOpacity and
		/// HoverOpacity at 0.3. Changing one leaves its twins unchanged.
		/// </summary>
		public const double DefaultInset = 12.0;

		public const double ZeroPadding = 0.0;

		public const double ShadowOpacity = 0.3;

		public const double ZeroBorder = 0.0;

		public const double HoverOpacity = 0.3;

		public const double ZeroGap = 0.0;

		public const double LowOpacity = 0.2;

		public const double ZeroMargin = 0.0;

		public const double HalfScale = 0.5;

		public const string CropMainPhotoKey = "TC_CROP_MAIN_PHOTO_KEY";

		public const string CropNewShapeImageKey = "TC_CROP_NEW_IMAGE_TO_USE_AS_SHAPE_KEY";

		/// <summary>
		/// The ints run 0 through 5, and each name spells out its own value.
		/// </summary>
		public const int ModeZero = 0;

		public const int ModeOne = 1;

		public const int ModeTwo = 2;

		public const int ModeThree = 3;

		public const int ModeFour = 4;

		public const int ModeFive = 5;
	}
}
