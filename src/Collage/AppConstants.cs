/*
 * Holds compile-time values shared across the program. These include stored-preference keys, web
 * links, export defaults and limits, durations in seconds, layout and alignment names, save-dialog
 * labels, and many short string keys for collage, cell, photo and text properties. Because every
 * member is const, each use has the value copied in when it is compiled. A stored key string
 * therefore only finds data saved under exactly the same text, so editing one detaches whatever
 * was stored under the old spelling.
 */
namespace Collage
{
	internal static class AppConstants
	{
		public const string SamplePicturesFolder = "TeltaNor-Sample-Pictures-Dont-Modify-Or-Delete";

		public const string ShapesFolder = "Shapes";

		/// <summary>
		/// The GUID-style suffix is part of the key itself. Changing any character makes an already
		/// stored flag unreachable, so the prompt would show again.
		/// </summary>
		public const string GettingStartedHiddenKey = "dontShowGettingStarted-2FF7B523-1CFA-4D86-B94F-32B419F2348D";

		public const string HasSubscribedKey = "hasSubscribedToNl";

		public const string SubscribePromptHiddenKey = "dontShowSubscribeToNl-6CE4DA4D-6F4F-4537-A892-4A876412E940";

		/// <summary>
		/// Names a stored counter rather than a flag; it is separate from SubscribePromptHiddenKey,
		/// which stores whether the prompt is hidden.
		/// </summary>
		public const string SubscribePromptCountKey = "subscribeToNlCount-CC18B491-567D-462C-8F9F-00AE8CC23DB1";

		/// <summary>
		/// Hex text, two characters per byte. It must stay one unbroken string, since altering or
		/// dropping any digit yields a different key.
		/// </summary>
		public const string PublicKeyHex = "53c9eef88abab2af9cf018aef4f6362c9eb99327340e88c4789a9ecac70acf7bc2da7417e071a1a43c2d9bb7312b17286f8ea34e0c6855da76549bff4393c2455b232e2e1640c56ccc27698f4c717300320d11dd30674cef94594cbe22b9045bccab8d35a5865ed7e1b3e604327017261a2a9e66e519d9ff2f0d46014d568e28";

		/// <summary>
		/// The links from here to CompareEditionsUrl are absolute HTTPS addresses. Whatever opens
		/// or fetches them uses them exactly as written.
		/// </summary>
		public const string UpdateFeedUrl = "https://www.vendor.example/windowsappcast.xml";

		public const string SampleTilePicturesUrl = "https://www.vendor.example/use-sample-tile-pictures.html";

		public const string PurchaseUrl = "https://www.vendor.example/buy-windows.html";

		public const string QuickStartVideoUrl = "https://www.vendor.example/help.html#quick-start-video";

		public const string SupportUrl = "https://www.vendor.example/support.html";

		public const string HelpUrl = "https://www.vendor.example/help.html";

		public const string CreditsUrl = "https://www.vendor.example/credits-windows.txt";

		public const string UpgradeUrl = "https://www.vendor.example/upgrade.html#edition";

		public const string CompareEditionsUrl = "https://www.vendor.example/compare-editions.html";

		/// <summary>
		/// These two byte settings are plain numbers with no unit shown here.
		/// </summary>
		public const byte PrimaryByteSetting = 11;

		/// <summary>
		/// Read against MaxPercentage below: 90 of 100 percent.
		/// </summary>
		public const int QualityPercentDefault = 90;

		public const byte SecondaryByteSetting = 1;

		public const string OsVersionKey = "os_version_key";

		public const string ApplicationIdentifier = "YOUR_APPLICATION_ID";

		/// <summary>
		/// Percentages in this class, such as QualityPercentDefault, are on a 0 to 100 scale.
		/// </summary>
		public const int MaxPercentage = 100;

		public const int ThousandUnits = 1000;

		public const int ThirtySixUnits = 36;

		public const int SixHundredUnitsA = 600;

		/// <summary>
		/// Dots per inch. At 96 dpi one inch spans 96 pixels, while at 300 dpi the same inch spans
		/// 300, which is 3.125 times as many.
		/// </summary>
		public const int NinetySixDpi = 96;

		public const int OneFiftyDpi = 150;

		public const int ThreeHundredUnits = 300;

		public const int SixHundredUnitsB = 600;

		/// <summary>
		/// Selection codes are single-digit strings, not ints, so comparing them with numbers needs
		/// a parse or a string match.
		/// </summary>
		public const string SelectionCodeZero = "0";

		public const string SelectionCodeFour = "4";

		public const string SelectionCodeOne = "1";

		public const string SelectionCodeTwo = "2";

		public const string SelectionCodeThree = "3";

		public const string SelectionCodeOneAlt = "1";

		public const string SelectionCodeZeroAlt = "0";

		public const int SixHundredUnitsC = 600;

		/// <summary>
		/// Durations are in seconds: 432000 = 5 × 86400, i.e. five days.
		/// </summary>
		public const int FiveDaysSeconds = 432000;

		public const int FiveDaysSecondsAlt = 432000;

		/// <summary>
		/// 30 × 60 = 1800 seconds.
		/// </summary>
		public const int ThirtyMinutesSeconds = 30 * 60;

		/// <summary>
		/// 30 × 8640 = 259200 = 3 × 86400 seconds, so three days even though it is not written as 3
		/// × 86400.
		/// </summary>
		public const int ThreeDaysSeconds = 30 * 8640;

		public const string FirstTokenId = "YOUR_FIRST_TOKEN_ID";

		public const string SecondTokenId = "YOUR_SECOND_TOKEN_ID";

		/// <summary>
		/// Layout and alignment names are lowercase words. Whatever compares against them sees the
		/// exact casing given here.
		/// </summary>
		public const string GridLayoutName = "grid";

		public const string HexagonLayoutName = "hexagon";

		public const string FreeformLayoutName = "freeform";

		public const string LeftAlignment = "left";

		public const string CenterAlignment = "center";

		public const string RightAlignment = "right";

		public const string JustifiedAlignment = "justified";

		/// <summary>
		/// Labels shown in file dialogs; each names its extension in parentheses with a leading
		/// dot.
		/// </summary>
		public const string JpegFilterLabel = "JPEG (.jpg)";

		public const string PngFilterLabel = "PNG (.png)";

		public const string TiffFilterLabel = "TIFF (.tiff)";

		public const string DesignFilterLabel = "FigrCollage Collage Design (.figrcollage)";

		/// <summary>
		/// Extension without the leading dot, unlike the text inside DesignFilterLabel.
		/// </summary>
		public const string DesignFileExtension = "figrcollage";

		public const string ApplicationTitle = "TeltaNor";

		/// <summary>
		/// Size bounds in pixels or units not stated here. The range runs from 64 up to the two
		/// large values of 12000 and 24000.
		/// </summary>
		public const int MinimumSizeValue = 64;

		public const int LargeSizeA = 12000;

		public const int LargeSizeB = 24000;

		/// <summary>
		/// 100 × 1024 × 1024 = 104857600 bytes, i.e. 100 MiB.
		/// </summary>
		public const int MaxFileSizeBytes = 104857600;

		/// <summary>
		/// Reverse-domain style preference keys, unlike the GUID-suffixed keys above.
		/// </summary>
		public const string SavedSuccessAlertSuppressKey = "com.TeltaNor.mac.savedsuccessalertsuppress";

		public const string CustomSizesSettingKey = "com.TeltaNor.custom_sizes";

		/// <summary>
		/// From here the constants are short key strings for design properties. They are kept
		/// terse, and any two identical strings would collide in the same dictionary.
		/// </summary>
		public const string StyleNameKey = "cs";

		public const string ImageNamesKey = "is";

		public const string HeightKey = "h";

		public const string WidthKey = "w";

		public const string ResolutionKey = "resk";

		public const string FitTypeKey = "fitype";

		public const string ShapeImageDataKey = "bidat";

		public const string ShapeImagePathKey = "bip";

		public const string MainPlacementKey = "mipanz";

		public const string BackgroundColorKey = "bc";

		public const string IdsKey = "ids";

		public const string ShiftXKey = "sx";

		public const string ShiftYKey = "sy";

		public const string SblKey = "sbl";

		public const string BackgroundImageSetKey = "bgis";

		public const string CollageSpacingKey = "cllspa";

		public const string MiolKey = "miol";

		public const string NeedsGenerationKey = "nmreg";

		public const string ImagePlacementsKey = "impanzoodict";

		public const string CellsKey = "ppdict";

		public const string CellWidthBorderKey = "cwbh";

		public const string BackgroundModeKey = "acm";

		public const string DuplicateSpacingKey = "dupsp";

		public const string CellColorsKey = "colzl";

		public const string PscPpoKey = "pscppo";

		public const string PscCoKey = "pscco";

		public const string PscBcKey = "pscbc";

		public const string PsbWfKey = "psbwf";

		public const string PspSfKey = "pspsf";

		public const string PsmRaKey = "psmra";

		public const string PpceKey = "ppce";

		public const string PproKey = "ppro";

		public const string PscaKey = "ppsca";

		public const string CepmiKey = "cepmi";

		public const string CepoirdwcKey = "cepoirdwc";

		public const string MaimganaKey = "maimgana";

		public const string TextContentKey = "tcon";

		public const string TextWidthKey = "twidth";

		public const string TextCenterKey = "tcen";

		public const string TextRotationKey = "tr";

		public const string TextFontKey = "tf";

		public const string TextFontFactorKey = "tfact";

		public const string TextFontSizeKey = "tfs";

		public const string TextFontSizeAdjustKey = "tfsa";

		public const string TextFontNameKey = "tfn";

		public const string TextFontFamilyKey = "tff";

		public const string TextFontStyleKey = "tfsty";

		public const string TextFontWeightKey = "tfwe";

		public const string TextFontStringKey = "tfstr";

		public const string TextOffsetKey = "to";

		public const string TextColorKey = "tco";

		public const string TextAlignKey = "tal";

		public const string TextIdsKey = "tids";

		public const string TextShiftXKey = "tsx";

		public const string TextShiftYKey = "tsy";

		public const string TextBlurKey = "tsb";

		public const string TextUnderlineKey = "tu";

		public const string TextUnderlineColorKey = "tuc";

		public const string TextStrokeKey = "tstr";

		public const string TextStrokeColorKey = "tstrc";

		public const string TextBackgroundColorKey = "tbaco";

		public const string TextBackgroundOpacityKey = "tbaop";

		public const string TextStrokeFillKey = "tstfill";

		public const string TextStrokeColorValueKey = "tstcolor";

		public const string TextStrokeWidthKey = "tstwid";

		/// <summary>
		/// Keys for grid row and column counts and hexagon-layout options.
		/// </summary>
		public const string GridRowCountKey = "grc";

		public const string GridColumnCountKey = "gcc";

		public const string HexPotKey = "hxpot";

		public const string HexExShKey = "hxexsh";

		public const string HexCircKey = "hexcirc";

		/// <summary>
		/// Per-photo keys: file path and crop settings, with crop center and scale further down.
		/// </summary>
		public const string PhotoPathKey = "pppath";

		public const string CropSettingsKey = "panz";

		/// <summary>
		/// Color channel keys, one letter per channel including alpha.
		/// </summary>
		public const string RedKey = "r";

		public const string GreenKey = "g";

		public const string BlueKey = "b";

		public const string AlphaKey = "a";

		/// <summary>
		/// Position and rounded-rectangle keys: x, y, width and height.
		/// </summary>
		public const string PosXKey = "pox";

		public const string PosYKey = "poy";

		public const string RoundXKey = "rox";

		public const string RoundYKey = "roy";

		public const string RoundWidthKey = "rwi";

		public const string RoundHeightKey = "rhe";

		public const string PhotoCenterXKey = "panzcx";

		public const string PhotoCenterYKey = "panzcy";

		public const string PhotoScaleKey = "panzl";

		/// <summary>
		/// Unlike the terse property keys, these are readable words.
		/// </summary>
		public const string VersionKey = "version";

		public const string DescriptionKey = "description";

		public const string PsIpkKey = "psipk";

		public const string PsIpkVersionKey = "psipkv";

		public const string SelectedImagePosKey = "selectedimagepos";

		/// <summary>
		/// These uppercase strings are lookup identifiers, not user-facing text.
		/// </summary>
		public const string MosaicErrorTitleKey = "GENERATE_MOSAIC_ERROR_TITLE_KEY";

		public const string MosaicErrorMessageKey = "GENERATE_MOSAIC_ERROR_MESSAGE_KEY";

		/// <summary>
		/// Double defaults. The zero-valued pairs and the two 0.3 values each sit under separate
		/// names, so each can change on its own.
		/// </summary>
		public const double TwelveValue = 12.0;

		public const double ZeroValueA = 0.0;

		public const double ThreeTenthsA = 0.3;

		public const double ZeroValueB = 0.0;

		public const double ThreeTenthsB = 0.3;

		public const double ZeroValueC = 0.0;

		public const double TwoTenthsValue = 0.2;

		public const double ZeroValueD = 0.0;

		public const double HalfValue = 0.5;

		/// <summary>
		/// Two more uppercase identifier strings, in the same style as the mosaic error keys.
		/// </summary>
		public const string CropMainPhotoKey = "TC_CROP_MAIN_PHOTO_KEY";

		public const string CropNewShapeImageKey = "TC_CROP_NEW_IMAGE_TO_USE_AS_SHAPE_KEY";
	}
}
