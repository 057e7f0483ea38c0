using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Collage
{
    /// <summary>
    /// The collage document: size, pictures, cells, background and shape, saving and loading,
    /// drawing, and the canvas mouse entry points that the layouts handle.
    /// </summary>
    internal abstract class CollageBase
    {
        /// <summary>
        /// Row stride for packing (row, column) into one cell key; must exceed GridColumnCount + 3.
        /// </summary>
        public const int CellKeyRowStride = 100000;

        public string StyleName;
        public int Width;
        public int Height;
        public int Resolution;
        public object OwnerHost;
        public ArrayList ImageNames = new ArrayList();
        public Dictionary<string, BitmapImage> ImageCache = new Dictionary<string, BitmapImage>();
        public Dictionary<string, ImagePlacement> ImagePlacements = new Dictionary<string, ImagePlacement>();
        public Dictionary<int, CellBase> Cells = new Dictionary<int, CellBase>();
        public Dictionary<int, PaletteParameters> CellColors = new Dictionary<int, PaletteParameters>();
        public List<int> CellsToFill = new List<int>();
        public Dictionary<int, bool> CellsToFillSet = new Dictionary<int, bool>();
        public int SelectedImagePos = -1;
        public int DuplicateSpacing;
        public OrdinalPosition CurrentDragMode;
        public bool IsPanning;
        /// <summary>
        /// True while the left button is down on the canvas; the shape is then shown over the
        /// collage.
        /// </summary>
        public bool IsPreviewing;
        /// <summary>
        /// The unsaved-changes flag. It is never written to the design file.
        /// </summary>
        public bool IsModified;
        /// <summary>
        /// True until the collage is generated; ResetAll sets it again.
        /// </summary>
        public bool NeedsGeneration;
        /// <summary>
        /// Placement mode: Value0 fill, Value1 outline, Value2 fill with the 0.99 threshold.
        /// </summary>
        public TripleState FillStyle;
        public AlternatingMode CurrentBackgroundMode;
        public Color BackgroundColor;
        public BitmapImage ShapeImage;
        public byte[] ShapeImageData;
        public string ShapeImagePath;
        public RenderTargetBitmap MaskBitmap;
        public ImagePlacement MainPlacement;
        public double OffsetLimit = 0.75;
        public Point PressPoint;
        public Point LastPoint;
        public Point PreviousPoint;
        public double PressRotation;
        public double PressCropCenterY;
        public int PickerIndex;
        public Point CropTranslateButtonPos;
        public Point CropZoomButtonPos;
        public Point RotateButtonPos;
        public Point ScaleButtonPos;
        public ImageSource ScaleIcon;
        public ImageSource RotateIcon;
        public ImageSource CropTranslateIcon;
        public ImageSource CropZoomIcon;
        public ImageSource PlusIcon;

        public CollageBase()
        {
            Width = PaperSize.GetPreviewDimension();
            Height = PaperSize.GetThumbnailDimension();
            Resolution = 300;
            BackgroundColor = Colors.White;
            CurrentBackgroundMode = AlternatingMode.Value1;
            NeedsGeneration = true;
            ScaleIcon = LoadIcon("ScaleIcon");
            RotateIcon = LoadIcon("RotateIcon");
            CropTranslateIcon = LoadIcon("CropTranslateIcon");
            CropZoomIcon = LoadIcon("CropZoomIcon");
            PlusIcon = LoadIcon("PlusIcon");
        }

        private static BitmapImage LoadIcon(string name)
        {
            return new BitmapImage(new Uri("pack://application:,,,/FigrCollage;component/Images/" + name + ".png"));
        }

        #region Layout hooks

        public abstract CellBase CreateCell();
        public abstract void SetOrientation(int orientation);
        public abstract void FitGridToCellCount(bool keepCount);
        /// <summary>
        /// Grows the grid by one step.
        /// </summary>
        public abstract void GrowGrid();
        /// <summary>
        /// Shrinks the grid by one step.
        /// </summary>
        public abstract void ShrinkGrid();
        public abstract void DropImages(Point point, double width, double height, List<int> imageIndices);
        public abstract Dictionary<string, string> Generate(BackgroundWorker worker);
        public abstract void DrawGridGuides(ContainerVisual container, double width, double height, bool forExport);
        public abstract void DrawContent(ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool forExport, BackgroundWorker worker, double progressStart, double progressRange);
        public abstract void OnCanvasMouseDown(CollageRenderHost host, Point point, double width, double height, MouseButtonEventArgs e);
        public abstract void OnCanvasMouseMove(CollageRenderHost host, Point point, double width, double height);
        public abstract void OnCanvasMouseUp(CollageRenderHost host, Point point, double width, double height, MouseButtonEventArgs e);
        /// <summary>
        /// Opens the crop dialog for the selected cell's picture.
        /// </summary>
        public abstract void OpenCellCropDialog();
        public abstract void ApplyPlacement(double scale, ImagePlacement placement);

        public virtual void DrawCellOverlays(ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool forExport)
        {
        }

        public virtual void PlaceToolButtons(double width, double height)
        {
        }

        /// <summary>
        /// Distinct pictures shown by cells that are not hidden; empty before generation.
        /// </summary>
        public virtual HashSet<string> GetUsedImageNames()
        {
            HashSet<string> names = new HashSet<string>();
            if (!NeedsGeneration)
            {
                foreach (CellBase cell in Cells.Values)
                {
                    if (!cell.IsTemporaryHidden())
                    {
                        names.Add(cell.ImageName);
                    }
                }
            }
            return names;
        }

        public virtual int CountUsedImages()
        {
            return GetUsedImageNames().Count;
        }

        public virtual int CountCells()
        {
            return Cells.Count;
        }

        /// <summary>
        /// Keeps the current orientation unless the size says it matters.
        /// </summary>
        public virtual void ApplyImageSize(PaperSize paperSize)
        {
            ClearSelectionIndices();
            if (paperSize.OrientationMatters)
            {
                Width = paperSize.WidthPixels;
                Height = paperSize.HeightPixels;
            }
            else
            {
                int longSide = Math.Max(paperSize.WidthPixels, paperSize.HeightPixels);
                int shortSide = Math.Min(paperSize.WidthPixels, paperSize.HeightPixels);
                if (Height > Width)
                {
                    Width = shortSide;
                    Height = longSide;
                }
                else
                {
                    Width = longSide;
                    Height = shortSide;
                }
            }
            Resolution = paperSize.Resolution;
        }

        /// <summary>
        /// Discards the generated collage.
        /// </summary>
        public virtual void ResetAll()
        {
            NeedsGeneration = true;
            ClearSelectionIndices();
            Cells.Clear();
            CellColors.Clear();
        }

        #endregion

        #region Selection

        public void ClearSelectedImage()
        {
            SelectedImagePos = -1;
        }

        /// <summary>
        /// The document holds no text items, so there is no item selection to clear.
        /// </summary>
        public void ClearSelectedItem()
        {
        }

        public void ClearSelectionIndices()
        {
            SelectedImagePos = -1;
        }

        /// <summary>
        /// The document holds no text items, so nothing is selected.
        /// </summary>
        public CollageItem GetSelectedItem()
        {
            return null;
        }

        /// <summary>
        /// Removes the selected text item; the document holds none, so there is nothing to remove.
        /// </summary>
        public void RemoveSelectedItem()
        {
        }

        public bool HasSelectedGridCell()
        {
            return (StyleName.Equals(AppConstants.GridLayoutName) || StyleName.Equals(AppConstants.HexagonLayoutName)) && SelectedImagePos >= 0;
        }

        public bool HasSelectedTile()
        {
            return StyleName.Equals(AppConstants.FreeformLayoutName) && SelectedImagePos >= 0;
        }

        #endregion

        #region Pictures

        public void AddImages(ArrayList names, Dictionary<string, BitmapImage> cache, Dictionary<string, ImagePlacement> placements)
        {
            if (placements != null)
            {
                foreach (KeyValuePair<string, ImagePlacement> entry in placements)
                {
                    ImagePlacements.Add(entry.Key, entry.Value);
                }
            }
            if (names == null)
            {
                return;
            }
            foreach (string name in names)
            {
                ImageNames.Add(name);
                ImageCache[name] = cache[name];
            }
        }

        /// <summary>
        /// Removes the pictures at the given indices. The collage is reset only when a removed
        /// picture is in use; an index out of range cancels the whole removal.
        /// </summary>
        public void RemoveImages(ArrayList indices)
        {
            if (indices == null || indices.Count == 0)
            {
                return;
            }
            indices.Sort();
            if ((int)indices[indices.Count - 1] >= ImageNames.Count)
            {
                return;
            }
            ClearSelectionIndices();
            ArrayList names = new ArrayList();
            foreach (int index in indices)
            {
                names.Add(ImageNames[index]);
            }
            foreach (string name in GetUsedImageNames())
            {
                if (names.Contains(name))
                {
                    ResetAll();
                    break;
                }
            }
            foreach (string name in names)
            {
                ImageNames.Remove(name);
                ImageCache.Remove(name);
            }
        }

        /// <summary>
        /// With fromFile the picture is decoded from its file at maxSize (null if that fails);
        /// otherwise its thumbnail is taken from ImageCache.
        /// </summary>
        public BitmapImage GetCachedImage(string imageName, bool fromFile, int maxSize)
        {
            if (fromFile)
            {
                return AppUtilities.LoadBitmapImage(imageName, false, maxSize);
            }
            BitmapImage image;
            ImageCache.TryGetValue(imageName, out image);
            return image;
        }

        /// <summary>
        /// Copies the settings kept when the layout type changes; pictures follow via AddImages.
        /// </summary>
        public void CopyFrom(CollageBase other)
        {
            IsModified = other.IsModified;
            BackgroundColor = other.BackgroundColor;
            ShapeImageData = other.ShapeImageData;
            ShapeImage = other.ShapeImage;
            MaskBitmap = other.MaskBitmap;
            MainPlacement = other.MainPlacement;
            CurrentBackgroundMode = other.CurrentBackgroundMode;
            Height = other.Height;
            Width = other.Width;
            Resolution = other.Resolution;
            ((GridLayoutBase)this).CellSpacing = ((GridLayoutBase)other).CellSpacing;
        }

        public void SortCellsToFill()
        {
            SizeEntryComparer comparer = new SizeEntryComparer();
            comparer.SetEntries(CellColors);
            CellsToFill.Sort(comparer);
        }

        public string GetUsageText()
        {
            if (NeedsGeneration)
            {
                return "";
            }
            int used = CountUsedImages();
            if (used == ImageNames.Count)
            {
                return "All " + ImageNames.Count + " pictures used in " + CountCells() + " tiles";
            }
            return used + " of " + ImageNames.Count + " pictures used in " + CountCells() + " tiles";
        }

        #endregion

        #region Background and main photo

        /// <summary>
        /// Combo index of the background mode: 0 colour, 1 transparent.
        /// </summary>
        public int GetBackgroundModeIndex()
        {
            return CurrentBackgroundMode == AlternatingMode.Value3 ? 1 : 0;
        }

        /// <summary>
        /// Takes encoded picture bytes as the new shape. Undecodable bytes leave the shape as it
        /// was. The bytes now stand for the shape, so a path read from an older file is dropped.
        /// </summary>
        public void SetShapeImage(byte[] imageBytes)
        {
            BitmapImage image = AppUtilities.LoadBitmapImage(imageBytes);
            if (image != null)
            {
                ShapeImageData = imageBytes;
                ShapeImagePath = null;
                ShapeImage = image;
                UpdateMask();
            }
        }

        /// <summary>
        /// Builds MaskBitmap from the shape drawn over white: each pixel becomes black with the
        /// inverted alpha of the shape pixel.
        /// </summary>
        public void UpdateMask()
        {
            if (ShapeImage == null)
            {
                MaskBitmap = null;
                return;
            }
            RenderTargetBitmap bitmap = CreateWorkingBitmap();
            Rect rect = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, rect);
                dc.DrawImage(ShapeImage, rect);
            }
            bitmap.Render(visual);
            byte[] pixels = AppUtilities.GetPixelBytes(bitmap);
            byte[] mask = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                mask[i + 3] = (byte)(255 - pixels[i + 3]);
            }
            BitmapSource maskSource = BitmapSource.Create(bitmap.PixelWidth, bitmap.PixelHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32, null, mask, bitmap.PixelWidth * 4);
            RenderTargetBitmap maskBitmap = CreateWorkingBitmap();
            DrawingVisual maskVisual = new DrawingVisual();
            using (DrawingContext dc = maskVisual.RenderOpen())
            {
                dc.DrawImage(maskSource, rect);
            }
            maskBitmap.Render(maskVisual);
            MaskBitmap = maskBitmap;
        }

        public void SetMainPlacement(ImagePlacement placement)
        {
            MainPlacement = placement;
            ResetAll();
        }

        public void OpenCropDialog()
        {
            Dictionary<string, object> options = new Dictionary<string, object>();
            options.Add(AppConstants.CropMainPhotoKey, AppConstants.CropMainPhotoKey);
            new CropDialog { Owner = (Window)OwnerHost }.Open(ShapeImage, Width / (double)Height, MainPlacement, true, IndexOffset.ValueMinus1, options);
        }

        #endregion

        #region Saving and loading

        /// <summary>
        /// Writes the common state into state and returns it. Without excludeSelection the
        /// selected cell is written too (undo snapshots). The layouts Add their own keys after
        /// this, so none of theirs may be written here.
        /// </summary>
        public virtual Dictionary<object, object> FillStateDictionary(Dictionary<object, object> state, bool excludeSelection)
        {
            if (!excludeSelection)
            {
                state[AppConstants.SelectedImagePosKey] = SelectedImagePos;
            }
            state[AppConstants.StyleNameKey] = StyleName;
            state[AppConstants.ImageNamesKey] = ImageNames;
            state[AppConstants.HeightKey] = Height;
            state[AppConstants.WidthKey] = Width;
            state[AppConstants.ResolutionKey] = Resolution;
            state[AppConstants.FitTypeKey] = (int)FillStyle;
            if (MainPlacement != null)
            {
                state[AppConstants.MainPlacementKey] = MainPlacement.ToDictionary();
            }
            state[AppConstants.BackgroundModeKey] = (int)CurrentBackgroundMode;
            if (ShapeImageData != null && ShapeImageData.Length > 0)
            {
                state[AppConstants.ShapeImageDataKey] = Convert.ToBase64String(ShapeImageData);
            }
            if (ShapeImagePath != null)
            {
                state[AppConstants.ShapeImagePathKey] = ShapeImagePath;
            }
            state[AppConstants.BackgroundColorKey] = AppUtilities.GetColorInfo(BackgroundColor);
            Dictionary<string, Dictionary<object, object>> cells = new Dictionary<string, Dictionary<object, object>>();
            foreach (KeyValuePair<int, CellBase> entry in Cells)
            {
                cells[entry.Key.ToString()] = entry.Value.SaveState(new Dictionary<object, object>());
            }
            state[AppConstants.CellsKey] = cells;
            state[AppConstants.DuplicateSpacingKey] = DuplicateSpacing;
            Dictionary<string, Dictionary<object, object>> overlays = new Dictionary<string, Dictionary<object, object>>();
            foreach (KeyValuePair<int, PaletteParameters> entry in CellColors)
            {
                overlays[entry.Key.ToString()] = entry.Value.ToDictionary();
            }
            state[AppConstants.CellColorsKey] = overlays;
            state[AppConstants.NeedsGenerationKey] = NeedsGeneration;
            Dictionary<string, Dictionary<object, object>> placements = new Dictionary<string, Dictionary<object, object>>();
            foreach (KeyValuePair<string, ImagePlacement> entry in ImagePlacements)
            {
                placements[entry.Key] = entry.Value.ToDictionary();
            }
            state[AppConstants.ImagePlacementsKey] = placements;
            return state;
        }

        /// <summary>
        /// Reads the keys FillStateDictionary writes from a Json.NET result: integers come as
        /// long, objects as JObject and lists as JArray.
        /// </summary>
        public virtual void LoadStateDictionary(Dictionary<object, object> state)
        {
            ImageNames.Clear();
            JArray names = (JArray)state[AppConstants.ImageNamesKey];
            if (names != null)
            {
                foreach (JToken name in names)
                {
                    ImageNames.Add(name.ToObject<string>());
                }
            }
            if (state.ContainsKey(AppConstants.HeightKey))
            {
                Height = (int)(long)state[AppConstants.HeightKey];
            }
            if (state.ContainsKey(AppConstants.WidthKey))
            {
                Width = (int)(long)state[AppConstants.WidthKey];
            }
            if (state.ContainsKey(AppConstants.ResolutionKey))
            {
                Resolution = (int)(long)state[AppConstants.ResolutionKey];
            }
            if (state.ContainsKey(AppConstants.FitTypeKey))
            {
                FillStyle = (TripleState)(int)(long)state[AppConstants.FitTypeKey];
            }
            MainPlacement = null;
            if (state.ContainsKey(AppConstants.MainPlacementKey))
            {
                MainPlacement = ImagePlacement.FromDictionary(((JObject)state[AppConstants.MainPlacementKey]).ToObject<Dictionary<object, object>>());
            }
            if (state.ContainsKey(AppConstants.BackgroundModeKey))
            {
                CurrentBackgroundMode = (AlternatingMode)(int)(long)state[AppConstants.BackgroundModeKey];
            }
            if (state.ContainsKey(AppConstants.ShapeImageDataKey))
            {
                ShapeImageData = Convert.FromBase64String((string)state[AppConstants.ShapeImageDataKey]);
            }
            if (state.ContainsKey(AppConstants.ShapeImagePathKey))
            {
                ShapeImagePath = (string)state[AppConstants.ShapeImagePathKey];
            }
            if (state.ContainsKey(AppConstants.BackgroundColorKey))
            {
                BackgroundColor = AppUtilities.GetAsColor(((JObject)state[AppConstants.BackgroundColorKey]).ToObject<Dictionary<object, object>>());
            }
            Cells.Clear();
            if (state.ContainsKey(AppConstants.CellsKey))
            {
                foreach (KeyValuePair<string, JToken> entry in (JObject)state[AppConstants.CellsKey])
                {
                    CellBase cell = CreateCell();
                    cell.LoadState(((JObject)entry.Value).ToObject<Dictionary<object, object>>());
                    Cells[int.Parse(entry.Key)] = cell;
                }
            }
            if (state.ContainsKey(AppConstants.DuplicateSpacingKey))
            {
                DuplicateSpacing = (int)(long)state[AppConstants.DuplicateSpacingKey];
            }
            CellColors.Clear();
            if (state.ContainsKey(AppConstants.CellColorsKey))
            {
                foreach (KeyValuePair<string, JToken> entry in (JObject)state[AppConstants.CellColorsKey])
                {
                    CellColors[int.Parse(entry.Key)] = PaletteParameters.FromDictionary(((JObject)entry.Value).ToObject<Dictionary<object, object>>());
                }
            }
            if (state.ContainsKey(AppConstants.NeedsGenerationKey))
            {
                NeedsGeneration = (bool)state[AppConstants.NeedsGenerationKey];
            }
            SelectedImagePos = -1;
            if (state.ContainsKey(AppConstants.SelectedImagePosKey))
            {
                SelectedImagePos = (int)(long)state[AppConstants.SelectedImagePosKey];
            }
            ImagePlacements.Clear();
            if (state.ContainsKey(AppConstants.ImagePlacementsKey))
            {
                foreach (KeyValuePair<string, JToken> entry in (JObject)state[AppConstants.ImagePlacementsKey])
                {
                    ImagePlacements[entry.Key] = ImagePlacement.FromDictionary(((JObject)entry.Value).ToObject<Dictionary<object, object>>());
                }
            }
        }

        public string ToJson(bool excludeSelection)
        {
            return JsonConvert.SerializeObject(FillStateDictionary(new Dictionary<object, object>(), excludeSelection));
        }

        /// <summary>
        /// UTF-8 JSON of the design file; the selection is not saved.
        /// </summary>
        public byte[] ToJsonBytes()
        {
            return Encoding.UTF8.GetBytes(ToJson(true));
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Source-pixel rectangle, inside the source, with the aspect ratio of bounds: the largest
        /// such crop divided by placement.Scale and centred on (CenterX, CenterY) as far as the
        /// source allows. A null placement gives the centred largest crop.
        /// </summary>
        public static Rect GetCropRect(BitmapSource source, Rect bounds, ImagePlacement placement)
        {
            double sourceWidth = source.PixelWidth;
            double sourceHeight = source.PixelHeight;
            double width = sourceWidth;
            double height = sourceWidth * bounds.Height / bounds.Width;
            if (height > sourceHeight)
            {
                height = sourceHeight;
                width = sourceHeight * bounds.Width / bounds.Height;
            }
            double centerX = 0.5;
            double centerY = 0.5;
            if (placement != null)
            {
                width = width / placement.Scale;
                height = height / placement.Scale;
                centerX = placement.CenterX;
                centerY = placement.CenterY;
            }
            double x = Math.Min(Math.Max(sourceWidth * centerX - width / 2, 0), sourceWidth - width);
            double y = Math.Min(Math.Max(sourceHeight * centerY - height / 2, 0), sourceHeight - height);
            return new Rect(x, y, width, height);
        }

        /// <summary>
        /// Draws the picture (the shape when useShape) cropped per placement to fill bounds,
        /// clipped to bounds with cornerRadius. An export decodes the picture again from its file
        /// at the drawn height.
        /// </summary>
        public void DrawImageOnContext(DrawingContext dc, string imageName, bool forExport, bool useShape, Rect bounds, ImagePlacement placement, double opacity, double cornerRadius)
        {
            BitmapImage image = useShape ? ShapeImage : GetCachedImage(imageName, false, -1);
            if (image == null)
            {
                return;
            }
            Rect crop = GetCropRect(image, bounds, placement);
            double width = bounds.Width / (crop.Width / image.PixelWidth);
            double height = width * image.PixelHeight / image.PixelWidth;
            Rect target = new Rect(bounds.X - crop.X * width / image.PixelWidth, bounds.Y - crop.Y * height / image.PixelHeight, width, height);
            if (forExport && !useShape)
            {
                image = GetCachedImage(imageName, true, (int)height);
            }
            dc.PushClip(new RectangleGeometry(bounds, cornerRadius, cornerRadius));
            dc.DrawImage(image, target);
            dc.Pop();
        }

        public void DrawImageOnVisualTop(ContainerVisual container, string imageName, bool forExport, bool useShape, Rect bounds, ImagePlacement placement, double opacity)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                DrawImageOnContext(dc, imageName, forExport, useShape, bounds, placement, opacity, 0);
            }
            visual.Opacity = opacity;
            container.Children.Add(visual);
        }

        /// <summary>
        /// Draws the shape cropped per MainPlacement into width x height at the given opacity.
        /// </summary>
        public void DrawMainImage(ContainerVisual container, double width, double height, double opacity, bool forExport)
        {
            DrawImageOnVisualTop(container, null, forExport, true, new Rect(0, 0, width, height), MainPlacement, opacity);
        }

        /// <summary>
        /// Empty bitmap with the document's aspect ratio and a long side of longSide pixels. The
        /// default is the working size that generation renders the shape at.
        /// </summary>
        public RenderTargetBitmap CreateWorkingBitmap(int longSide = 1024)
        {
            if (Width > Height)
            {
                return new RenderTargetBitmap(longSide, (int)(longSide * (Height / (double)Width)), AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32);
            }
            return new RenderTargetBitmap((int)(longSide * (Width / (double)Height)), longSide, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32);
        }

        /// <summary>
        /// The shape alone at the document's aspect ratio with its long side of size pixels.
        /// </summary>
        public RenderTargetBitmap RenderPreviewBitmap(int size)
        {
            RenderTargetBitmap bitmap = CreateWorkingBitmap(size);
            DrawingVisual visual = new DrawingVisual();
            DrawMainImage(visual, bitmap.PixelWidth, bitmap.PixelHeight, 1.0, true);
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Draws the whole collage. Children are added bottom to top: background, the shape
        /// before generation, the pictures, the shape while the button is down, the layout's
        /// overlays, its guides (screen only, before generation or while the button is down), and
        /// on an export from an unregistered copy the trial watermark.
        /// </summary>
        public void DrawCollage(ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool forExport, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (CurrentBackgroundMode == AlternatingMode.Value1)
            {
                DrawingVisual background = new DrawingVisual();
                using (DrawingContext dc = background.RenderOpen())
                {
                    dc.DrawRectangle(new SolidColorBrush(BackgroundColor), null, new Rect(0, 0, width, height));
                }
                container.Children.Add(background);
            }
            if (NeedsGeneration && !forExport && ShapeImage != null)
            {
                DrawMainImage(container, width, height, 1.0, false);
            }
            DrawContent(container, width, height, visibleTop, visibleHeight, forExport, worker, progressStart, progressRange);
            if (IsPreviewing && !forExport && ShapeImage != null)
            {
                DrawMainImage(container, width, height, 0.5, false);
            }
            DrawCellOverlays(container, width, height, visibleTop, visibleHeight, forExport);
            if ((NeedsGeneration || IsPreviewing) && !forExport)
            {
                DrawGridGuides(container, width, height, forExport);
            }
            if (forExport && LicenseCheck.GetLicenseRecord() == PercentageChoice.Choice25)
            {
                DrawWatermark(container, width, height);
            }
        }

        /// <summary>
        /// Repeats the trial text over the picture in a light and a dark brush, alternating, so
        /// it shows on any content.
        /// </summary>
        private void DrawWatermark(ContainerVisual container, double width, double height)
        {
            string text = AppConstants.ApplicationTitle + " Trial";
            Typeface typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
            double fontSize = Math.Min(width, height) / 20;
            FormattedText light = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, new SolidColorBrush(Color.FromArgb(128, 255, 255, 255)), 1.0);
            FormattedText dark = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), 1.0);
            int columns = Math.Max(1, (int)(width / (2 * light.Width)));
            int rows = Math.Max(1, (int)(height / (4 * light.Height)));
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                for (int column = 0; column < columns; column++)
                {
                    for (int row = 0; row < rows; row++)
                    {
                        dc.DrawText((column + row) % 2 == 0 ? light : dark, new Point(width / columns * column, height / rows * row));
                    }
                }
            }
            container.Children.Add(visual);
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Angle of point around center in radians, counter-clockwise on screen, so that
        /// press angle minus current angle is the clockwise turn of a rotate drag.
        /// </summary>
        public double GetAngle(Point center, Point point)
        {
            return Math.Atan2(center.Y - point.Y, point.X - center.X);
        }

        public void OnMouseDown(CollageRenderHost host, Point point, double width, double height, MouseButtonEventArgs e)
        {
            PressPoint = point;
            PreviousPoint = point;
            LastPoint = point;
            OnCanvasMouseDown(host, point, width, height, e);
        }

        public void OnMouseMove(CollageRenderHost host, Point point, double width, double height)
        {
            PreviousPoint = LastPoint;
            LastPoint = point;
            OnCanvasMouseMove(host, point, width, height);
        }

        /// <summary>
        /// Also called when the pointer leaves the canvas, with a far-away point and e null.
        /// </summary>
        public void OnMouseUp(CollageRenderHost host, Point point, double width, double height, MouseButtonEventArgs e)
        {
            PreviousPoint = LastPoint;
            LastPoint = point;
            OnCanvasMouseUp(host, point, width, height, e);
        }

        /// <summary>
        /// Pointer moving with the button up. No layout reacts to hovering, and the drag points
        /// are left as the last drag set them.
        /// </summary>
        public void OnMouseHover(CollageRenderHost host, Point point, double width, double height)
        {
        }

        #endregion
    }
}
