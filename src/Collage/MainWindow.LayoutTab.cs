/*
 * Builds the collage's shape image and handles the layout-tab controls that change the document.
 * Shape sources are a picture file, typed text, a drawing or a cropped photo. Each is drawn on
 * white, cropped to its non-white content, letterboxed into a working bitmap sized by the
 * document, and handed to ApplyShapeImage as PNG bytes. Most control handlers return at once while
 * isUpdatingControls is set and call MarkDocumentDirty before changing this.document. The
 * discrete-edit handlers then refresh the overlay, invalidate CollageView, resync the controls and
 * call NotifyEditFinished. Orientation and paper-size changes also refit any existing shape to the
 * new canvas through RedrawShape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Collage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the bounding box of the non-white pixels, widened by about 1% on each side and
        /// clamped to the bitmap, or the whole bitmap when no such pixel exists. FitBitmapToCanvas
        /// reaches it through CropToContent.
        /// </summary>
        private Rect FindContentBounds(RenderTargetBitmap source)
        {
            // Each pixel takes four bytes in the order noted, so offset +2 within a pixel is its
            // red byte.
            byte[] colourBytesBgra = AppUtilities.GetPixelBytes(source);   //B, G, R, A
            // Rows are assumed to be packed with no padding, so the stride is exactly width times
            // 4.
            int rowLengthBytes = source.PixelWidth * 4;

            // Min bounds start at the largest index and max bounds at 0, so the first content
            // pixel sets all four. With no content, maxx - minx + 1 works out to 2 - PixelWidth,
            // which is not positive for any bitmap at least two pixels wide, so the fallback at
            // the end is used.
            int minx = source.PixelWidth - 1;
            int maxx = 0;
            int miny = source.PixelHeight - 1;
            int maxy = 0;
            //find minx
            for (int x = 0; x < source.PixelWidth; x++) {
                // Both loops cover every pixel, so one pass sets all four bounds, not only minx.
                for (int y = 0; y < source.PixelHeight; y++) {
                    int xByteIndex = y * rowLengthBytes + x * 4;
                    double red = colourBytesBgra[xByteIndex + 2] / 256.0;
                    // A pixel counts as content only when its red byte is 230 or less, since
                    // 230/256 ≈ 0.898 and 231/256 ≈ 0.902. Green and blue are never tested, so a
                    // pure red pixel (255,0,0) is treated as background.
                    if (red < 0.9) {
                        if (x < minx) { minx = x; }
                        if (x > maxx) { maxx = x; }
                        if (y < miny) { miny = y; }
                        if (y > maxy) { maxy = y; }
                    }
                }
            }

            AppUtilities.Log("findShapeContainingRect x:" + minx + " y:" + miny + " width:" + (maxx - minx + 1) + " height:" + (maxy - miny + 1));
            if ((maxx - minx + 1) > 0 && (maxy - miny + 1) > 0) {
                int x1 = minx;
                int y1 = miny;
                int width1 = (maxx - minx + 1);
                int height1 = (maxy - miny + 1);
                //expand othe image to catch more
                x1 = (int)(x1 - 0.01 * width1);
                if (x1 < 0) {
                    x1 = 0;
                }
                // Width grows by 2% after x1 moved left by 1%, which leaves roughly a 1% margin on
                // the right too. Continuing the example, the width becomes 204 and the right edge
                // is 302 instead of 300. The check below trims the width if it would pass the
                // bitmap's edge.
                width1 = (int)(width1 * 1.02);
                if ((width1 + x1) > source.PixelWidth) {
                    width1 = source.PixelWidth - x1;
                }
                //--height
                y1 = (int)(y1 - 0.01 * height1);
                if (y1 < 0) {
                    y1 = 0;
                }
                height1 = (int)(height1 * 1.02);
                if ((height1 + y1) > source.PixelHeight) {
                    height1 = source.PixelHeight - y1;
                } //--height

                return new Rect(x1, y1, width1, height1);
            }

            AppUtilities.Log("no shape");
            // The fallback keeps the full bitmap, so callers always get a crop rectangle that lies
            // inside the source.
            return new Rect(0.0, 0.0, source.PixelWidth, source.PixelHeight);
        } //region FindContentBounds
        /// <summary>
        /// Crops the source to its content bounds, then centres the crop on a white bitmap 10%
        /// larger in each dimension. Example: a 200×100 crop gives a 220×110 bitmap with the crop
        /// drawn at (10, 5). The padding keeps the shape off the edges when FitBitmapToCanvas
        /// scales it to the canvas.
        /// </summary>
        private RenderTargetBitmap CropToContent(RenderTargetBitmap source)
        {
            Rect rect_shape = FindContentBounds(source);
            CroppedBitmap croppedBitmap = new CroppedBitmap(source, new Int32Rect((int)rect_shape.X, (int)rect_shape.Y, (int)rect_shape.Width, (int)rect_shape.Height));

            int bitmap_width = (int)(croppedBitmap.PixelWidth * 1.1);
            int bitmap_height = (int)(croppedBitmap.PixelHeight * 1.1);
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(bitmap_width, bitmap_height, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen()) {
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
                // The offsets use rect_shape's size, which equals the crop's pixel size because
                // the bounds are whole numbers.
                drawingContext.DrawImage(croppedBitmap, new Rect((bitmap_width - rect_shape.Width) * 0.5, (bitmap_height - rect_shape.Height) * 0.5, rect_shape.Width, rect_shape.Height));
            }
            renderTargetBitmap.Render(visual);
            return renderTargetBitmap;
        } //region CropToContent
        /// <summary>
        /// Scales the cropped and padded content to fit inside the document's working bitmap,
        /// keeping its aspect ratio and centring it on white. If the content is narrower than the
        /// canvas relative to height, it fills the height; otherwise it fills the width. Example:
        /// content 110×220 (ratio 0.5) on a 400×300 canvas (ratio 1.33) is drawn 150×300 at x =
        /// 125.
        /// </summary>
        private RenderTargetBitmap FitBitmapToCanvas(RenderTargetBitmap source)
        {
            RenderTargetBitmap renderTargetBitmap = CropToContent(source);
            // The output bitmap comes from the document, so its size follows the current paper
            // size and orientation.
            RenderTargetBitmap renderTargetBitmap2 = this.document.CreateWorkingBitmap();
            Rect rect = default(Rect);
            if (((double)renderTargetBitmap.PixelWidth / renderTargetBitmap.PixelHeight) < ((renderTargetBitmap2.PixelWidth * 1.0) / renderTargetBitmap2.PixelHeight)) {
                rect.Y = 0.0;
                rect.Height = renderTargetBitmap2.PixelHeight;
                rect.Width = renderTargetBitmap2.PixelHeight * ((double)renderTargetBitmap.PixelWidth / renderTargetBitmap.PixelHeight);
                rect.X = (renderTargetBitmap2.PixelWidth - rect.Width) * 0.5;
            }
            else {
                rect.X = 0.0;
                rect.Width = renderTargetBitmap2.PixelWidth;
                rect.Height = renderTargetBitmap2.PixelWidth * ((double)renderTargetBitmap.PixelHeight / renderTargetBitmap.PixelWidth);
                rect.Y = (renderTargetBitmap2.PixelHeight - rect.Height) * 0.5;
            }
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen()) {
                Geometry geometry = new RectangleGeometry(new Rect(0.0, 0.0, renderTargetBitmap2.PixelWidth, renderTargetBitmap2.PixelHeight));
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, geometry);
                drawingContext.DrawImage(renderTargetBitmap, rect);
            }
            renderTargetBitmap2.Render(visual);
            return renderTargetBitmap2;
        } //region FitBitmapToCanvas
        /// <summary>
        /// Lets code outside this class get a blank canvas of the document's current working size.
        /// </summary>
        public RenderTargetBitmap CreateWorkingBitmap()
        {
            return this.document.CreateWorkingBitmap();
        } //region CreateWorkingBitmap
        /// <summary>
        /// Encodes the bitmap as PNG in memory and passes the bytes and markDirty to
        /// ApplyShapeImage.
        /// </summary>
        public void ApplyShapeBitmap(RenderTargetBitmap bitmap, bool markDirty)
        {
            // The frame carries PNG metadata and a Pbgra32 colour context, matching the pixel
            // format the callers render with.
            BitmapEncoder bitmapEncoder = new PngBitmapEncoder();
            BitmapMetadata metadata = new BitmapMetadata("png");
            ColorContext value = new ColorContext(PixelFormats.Pbgra32);
            List<ColorContext> list = new List<ColorContext>();
            list.Add(value);

            BitmapFrame item = BitmapFrame.Create(bitmap, null, metadata, new ReadOnlyCollection<ColorContext>(list));
            bitmapEncoder.Frames.Add(item);
            // Any exception from encoding or from ApplyShapeImage stops here and never
            // reaches the caller.
            try {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                bitmapEncoder.Save(memoryStream);
                memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
                // The bytes are copied out of the stream before it is closed, so ApplyShapeImage
                // receives an array of its own.
                byte[] bitmapData = memoryStream.ToArray();
                memoryStream.Close();
                this.ApplyShapeImage(bitmapData, markDirty);
            }
            catch (Exception) {
            }
        } //region ApplyShapeBitmap

        /// <summary>
        /// Switches mainTabs to index 1 before opening the picker, so this toolbar route ends with
        /// that tab selected.
        /// </summary>
        private void selectStandardShapeStartCalledFromToolbar(object obj, RoutedEventArgs ea)
        {
            this.mainTabs.SelectedIndex = 1;
            this.selectStandardShapeStart(obj, ea);
        } //region selectStandardShapeStartCalledFromToolbar

        private void selectStandardShapeStart(object obj, RoutedEventArgs ea)
        {
            // Every handler in this window returns at once while isUpdatingControls is true, so
            // controls do nothing during that time.
            if (this.isUpdatingControls) { return; }
            // The dialog is modal and owned by this window, and its result is not read here.
            SelectStandardShapeWindow editSelectShape = new SelectStandardShapeWindow();
            editSelectShape.Owner = this;
            editSelectShape.ShowDialog();
        } //region selectStandardShapeStart
        /// <summary>
        /// Draws the file's image on white at its own pixel size, then letterboxes it into the
        /// canvas and applies it as the shape with markDirty true.
        /// </summary>
        public void ApplyShapeFile(string fileName)
        {
            // A null result is not checked on this path, unlike in selectPictureAsShapeStart.
            BitmapImage bitmapImage = AppUtilities.LoadBitmapImage(fileName, false, 1000);
            RenderTargetBitmap bitmapRep = new RenderTargetBitmap(bitmapImage.PixelWidth, bitmapImage.PixelHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen()) {
                // The white underlay turns transparent areas white, so FindContentBounds treats
                // them as background rather than content.
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, new RectangleGeometry(new Rect(0.0, 0.0, bitmapImage.PixelWidth, bitmapImage.PixelHeight)));
                drawingContext.DrawImage(bitmapImage, new Rect(0.0, 0.0, bitmapImage.PixelWidth, bitmapImage.PixelHeight));
            }
            bitmapRep.Render(visual);
            // FitBitmapToCanvas crops to the ink and then letterboxes, so blank margins in the
            // file do not shrink the shape.
            RenderTargetBitmap bitmap = this.FitBitmapToCanvas(bitmapRep);
            this.ApplyShapeBitmap(bitmap, true);
        } //region ApplyShapeFile
        private void selectTextShapeStart(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) {
                return;
            }

            // The dialog gets this window as an argument, and its result is not read here.
            TextShapeWindow textShapeWindow = new TextShapeWindow(this);
            textShapeWindow.ShowDialog();
        } //region selectTextShapeStart
        /// <summary>
        /// With no text, returns the blank working bitmap as created. Otherwise draws the text in
        /// black on white, scaled to nearly fill the canvas, then crops and refits it.
        /// </summary>
        public RenderTargetBitmap RenderTextShape()
        {
            RenderTargetBitmap tempBitmapRep = this.document.CreateWorkingBitmap();
            // Null, empty and whitespace-only text all skip drawing, so the blank bitmap is
            // returned.
            if (this.ShapeText != null && this.ShapeText.Trim().Length > 0) {
                tempBitmapRep = this.document.CreateWorkingBitmap();
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext drawingContext = visual.RenderOpen()) {
                    drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, new RectangleGeometry(new Rect(0.0, 0.0, tempBitmapRep.PixelWidth, tempBitmapRep.PixelHeight)));

                    // The string in ShapeText is the text drawn, FontFamilyName picks the
                    // face, and Verdana is the fallback face.
                    FormattedText formattedText = new FormattedText(this.ShapeText, CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily(this.FontFamilyName), this.TextFontStyle, this.TextFontWeight, this.TextFontStretch, new FontFamily("Verdana")), this.TextFontSize, new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)));
                    formattedText.TextAlignment = this.TextAlign;
                    AppUtilities.Log("p formattedText.Width:" + formattedText.Width + " formattedText.Height: " + formattedText.Height);
                    // If the text overflows either dimension, the font shrinks in 1% steps until
                    // both fit. Otherwise it grows in 1% steps until either dimension reaches 95%
                    // of the canvas. Example: 1200 units wide on a 1000-pixel canvas needs about
                    // 19 steps if width scales with size, since 0.99^19 ≈ 0.826. TextFontSize
                    // itself is rewritten, so the next call starts from the fitted size.
                    if (formattedText.Width > tempBitmapRep.PixelWidth || formattedText.Height > tempBitmapRep.PixelHeight) {
                        while (formattedText.Width > tempBitmapRep.PixelWidth || formattedText.Height > tempBitmapRep.PixelHeight) {
                            this.TextFontSize = 0.99 * this.TextFontSize;
                            formattedText.SetFontSize(this.TextFontSize);
                        }
                    }
                    else {
                        while (formattedText.Width < 0.95 * tempBitmapRep.PixelWidth && formattedText.Height < 0.95 * tempBitmapRep.PixelHeight) {
                            this.TextFontSize = 1.01 * this.TextFontSize;
                            formattedText.SetFontSize(this.TextFontSize);
                        }
                    }
                    AppUtilities.Log("a formattedText.Width:" + formattedText.Width + " formattedText.Height: " + formattedText.Height);

                    AppUtilities.Log("a tempBitmapRep.PixelWidth:" + tempBitmapRep.PixelWidth + " tempBitmapRep.PixelHeight: " + tempBitmapRep.PixelHeight);

                    // This default centres the text block for Left and Justify alignment. With
                    // Center, origin.X is the canvas midpoint, around which WPF centres unbounded
                    // text. With Right, origin.X is the right edge of a centred block. The block
                    // ends up centred in all cases, with lines aligned inside it.
                    Point origin = new Point((tempBitmapRep.PixelWidth - formattedText.Width) / 2.0, (tempBitmapRep.PixelHeight - formattedText.Height) / 2.0);
                    if (this.TextAlign == TextAlignment.Center) {
                        origin = new Point(tempBitmapRep.PixelWidth / 2.0, (tempBitmapRep.PixelHeight - formattedText.Height) / 2.0);
                    }
                    else {
                        if (this.TextAlign == TextAlignment.Right) {
                            origin = new Point(tempBitmapRep.PixelWidth - (tempBitmapRep.PixelWidth - formattedText.Width) / 2.0, (tempBitmapRep.PixelHeight - formattedText.Height) / 2.0);
                        }
                    }
                    drawingContext.DrawText(formattedText, origin);
                }
                tempBitmapRep.Render(visual);
                // The refit crops to the drawn ink and letterboxes it again, so the 95% target
                // only sets a rough starting scale.
                tempBitmapRep = this.FitBitmapToCanvas(tempBitmapRep);
            }
            return tempBitmapRep;
        } //region RenderTextShape
        private void drawEditShapeStart(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // EditSourceBitmap is filled before the dialog opens. The shape image is
            // stretched to the full canvas, not aspect-fitted.
            this.EditSourceBitmap = this.document.CreateWorkingBitmap();
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawingContext = visual.RenderOpen()) {
                Geometry geometry = new RectangleGeometry(new Rect(0.0, 0.0, this.EditSourceBitmap.PixelWidth, this.EditSourceBitmap.PixelHeight));
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, geometry);
                // With no shape image, the edit source stays plain white.
                if (this.document.ShapeImage != null) {
                    drawingContext.DrawImage(this.document.ShapeImage, new Rect(0.0, 0.0, this.EditSourceBitmap.PixelWidth, this.EditSourceBitmap.PixelHeight));
                }
            }
            this.EditSourceBitmap.Render(visual);

            // The dialog gets this window, through which it can reach the EditSourceBitmap
            // prepared above.
            DrawShapeWindow shapingWindow = new DrawShapeWindow(this);
            shapingWindow.ShowDialog();
        } //region drawEditShapeStart
        private void selectPictureAsShapeStart(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) {
                return;
            }
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openFileDialog.Title = "Select Background Photo";

            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Multiselect = false;
            openFileDialog.ValidateNames = true;

            // ShowDialog returns a nullable bool, so comparing with true also rejects a null
            // result.
            if (openFileDialog.ShowDialog() == true && openFileDialog.FileNames.Length != 0) {
                BitmapImage bitmapImage = AppUtilities.LoadBitmapImage(openFileDialog.FileName, false, 1000);
                if (bitmapImage != null) {
                    RenderTargetBitmap bmp = this.document.CreateWorkingBitmap();
                    DrawingVisual visual = new DrawingVisual();
                    using (DrawingContext drawingContext = visual.RenderOpen()) {
                        drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, new RectangleGeometry(new Rect(0.0, 0.0, bmp.PixelWidth, bmp.PixelHeight)));
                        double width;
                        double height;
                        // Fits the picture inside the canvas using its DIP Width and Height.
                        // Example: a 4000×3000 picture on a 1000×1000 canvas is drawn 1000×750 at
                        // y = 125, leaving white bands above and below.
                        if (bitmapImage.Width / bitmapImage.Height > (1.0 * bmp.PixelWidth / bmp.PixelHeight)) {
                            width = bmp.PixelWidth;
                            height = width * (bitmapImage.Height / bitmapImage.Width);
                        } else {
                            height = bmp.PixelHeight;
                            width = height * (bitmapImage.Width / bitmapImage.Height);
                        }
                        drawingContext.DrawImage(bitmapImage, new Rect((bmp.PixelWidth - width) * 0.5, (bmp.PixelHeight - height) * 0.5, width, height));
                    }
                    bmp.Render(visual);

                    CropDialog cropWindow = new CropDialog();
                    cropWindow.Owner = this;
                    // The dictionary maps CropNewShapeImageKey to itself, so only the key's
                    // presence is passed to the crop dialog.
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add(AppConstants.CropNewShapeImageKey, AppConstants.CropNewShapeImageKey);
                    // The double cast keeps the document's aspect ratio in floating point when it
                    // is passed to the crop dialog.
                    cropWindow.Open(bmp, ((double)this.document.Width / this.document.Height), null, true, IndexOffset.ValueMinus1, parameters);
                }
            }
        } //region selectPictureAsShapeStart
        /// <summary>
        /// Public entry to the threshold dialog, which gets this window as an argument. It keeps
        /// the same isUpdatingControls guard as the event handlers.
        /// </summary>
        public void OpenThresholdDialog()
        {
            if (this.isUpdatingControls) { return; }
            ThresholdWindow thresholdWindow = new ThresholdWindow(this);
            thresholdWindow.ShowDialog();
        } //region OpenThresholdDialog

        /// <summary>
        /// Raises DuplicateSpacing by one with no upper bound in this method. ResetAll runs after
        /// the change and before the view refreshes.
        /// </summary>
        private void increaseDuplicateSpacing(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            this.MarkDocumentDirty(true, false, "increaseDuplicateSpacing");
            this.document.DuplicateSpacing = this.document.DuplicateSpacing + 1;
            this.document.ResetAll();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region increaseDuplicateSpacing

        private void decreaseDuplicateSpacing(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            this.MarkDocumentDirty(true, false, "decreaseDuplicateSpacing");
            // Spacing is clamped at 0, so clicking at 0 still marks the document dirty and resets
            // it without changing the value.
            int newValue = this.document.DuplicateSpacing - 1;
            if (newValue < 0) {
                newValue = 0;
            }
            this.document.DuplicateSpacing = newValue;
            this.document.ResetAll();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region decreaseDuplicateSpacing

        private void changeOrientation(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            this.MarkDocumentDirty(true, false, "changeOrientation");
            // Horizontal maps to orientation 0 and vertical to 1. If neither radio is checked, the
            // orientation stays the same but the shape is still redrawn.
            if (this.HorizontalRadio.IsChecked == true) {
                this.document.SetOrientation(0);
            }
            else {
                if (this.VerticalRadio.IsChecked == true) {
                    this.document.SetOrientation(1);
                }
            }
            // Called with markDirty false after the size change, so the shape image is refitted to
            // the reoriented canvas.
            this.RedrawShape(false);
            this.RefreshShapePreview();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeOrientation

        private void changeCollageSize(object obj, SelectionChangedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // A negative index means nothing is selected, which can happen while the items change,
            // so nothing is applied.
            if (this.PaperSizeBox.SelectedIndex < 0) { return; }
            // paperSizes is indexed by the combo box selection, so its order must match the box's
            // items.
            PaperSize paperSize = (PaperSize)this.paperSizes[this.PaperSizeBox.SelectedIndex];
            // Choosing the custom entry opens the size dialog instead of applying a preset.
            if (paperSize.IsCustomSize) {
                this.OpenCustomSizeDialog();
            }
            else {
                this.ApplyPaperSize(paperSize);
            }
        } //region changeCollageSize

        private void setCustomSize(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            this.OpenCustomSizeDialog();
        } //region setCustomSize

        /// <summary>
        /// Seeds the dialog with the document's current width, height and resolution. If the dialog
        /// is cancelled, the controls are resynced from the unchanged document. If it is accepted,
        /// this method does nothing further.
        /// </summary>
        private void OpenCustomSizeDialog()
        {
            CustomSizeWindow customSize = new CustomSizeWindow(this.document.Width, this.document.Height, this.document.Resolution);
            customSize.Owner = this;
            if (customSize.ShowDialog() != true) {
                this.UpdateControlsFromCollage();
                this.NotifyEditFinished();
                return;
            }
        } //region OpenCustomSizeDialog

        /// <summary>
        /// The size is applied before RedrawShape because FitBitmapToCanvas takes its canvas size
        /// from the document.
        /// </summary>
        public void ApplyPaperSize(PaperSize paperSize)
        {
            this.MarkDocumentDirty(true, false, "changeCollageSizeTo");
            this.document.ApplyImageSize(paperSize);
            this.RedrawShape(false);
            this.RefreshShapePreview();
            this.CollageView.InvalidateVisual();
            this.RefreshOverlayCanvas();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region ApplyPaperSize

        /// <summary>
        /// Does nothing without a shape image. Otherwise it refits that image to the current
        /// canvas and reapplies it through ApplyShapeBitmap with the given markDirty.
        /// </summary>
        private void RedrawShape(bool markDirty)
        {
            if (this.document.ShapeImage != null) {
                // RenderOnWhiteBackground flattens the stored image onto white, and
                // FitBitmapToCanvas then crops it back to its ink. The earlier fit's white padding
                // is removed each time, so repeated redraws do not add up margins.
                this.ApplyShapeBitmap(this.FitBitmapToCanvas(AppUtilities.RenderOnWhiteBackground(this.document.ShapeImage)), markDirty);
            }
        } //region RedrawShape

        private void changeCellSize(object obj, SelectionChangedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // The document must be a MosaicGridLayout, otherwise the cast throws. The combo box
            // index is passed straight through as the preset number.
            if (this.CellSizeBox.SelectedIndex < 0) { return; }
            this.MarkDocumentDirty(true, false, "changeCellSize");
            ((MosaicGridLayout)this.document).SetAspectRatioPreset(this.CellSizeBox.SelectedIndex);

            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeCellSize

        private void changeCellPlacement(object obj, SelectionChangedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            if (this.PlacementBox.SelectedIndex < 0) { return; }
            // Reselecting the current placement returns before MarkDocumentDirty, so it neither
            // dirties nor resets the layout.
            if (this.PlacementBox.SelectedIndex == (int)this.document.FillStyle)
                return;
            this.MarkDocumentDirty(true, false, "changeCellPlacement");
            // Indexes 0, 1 and 2 map to TripleState Value0, Value1 and Value2. Any other index
            // still marks the document dirty and resets it, but leaves FillStyle unchanged.
            if (this.PlacementBox.SelectedIndex == 0) {
                this.document.FillStyle = TripleState.Value0;
            }
            else {
                if (this.PlacementBox.SelectedIndex == 1) {
                    this.document.FillStyle = TripleState.Value1;
                }
                else {
                    if (this.PlacementBox.SelectedIndex == 2) {
                        this.document.FillStyle = TripleState.Value2;
                    }
                }
            }
            this.document.ResetAll();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeCellPlacement

        private void fastIncreasePositions(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // Makes five GrowGrid calls under a single dirty mark and a single refresh, so the
            // whole jump is one edit.
            this.MarkDocumentDirty(true, true, "fastIncreasePositions");
            this.document.GrowGrid();
            this.document.GrowGrid();
            this.document.GrowGrid();
            this.document.GrowGrid();
            this.document.GrowGrid();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region fastIncreasePositions

        private void increasePositions(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // Makes one GrowGrid call, the single-step form of fastIncreasePositions.
            this.MarkDocumentDirty(true, true, "increasePositions");
            this.document.GrowGrid();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region increasePositions

        private void fastDecreasePositions(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // Makes five ShrinkGrid calls under a single dirty mark and a single refresh. Any
            // lower limit lies in ShrinkGrid, not here.
            this.MarkDocumentDirty(true, true, "fastDecreasePositions");
            this.document.ShrinkGrid();
            this.document.ShrinkGrid();
            this.document.ShrinkGrid();
            this.document.ShrinkGrid();
            this.document.ShrinkGrid();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region fastDecreasePositions

        private void decreasePositions(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            // Makes one ShrinkGrid call, the single-step form of fastDecreasePositions.
            this.MarkDocumentDirty(true, true, "decreasePositions");
            this.document.ShrinkGrid();
            this.RefreshOverlayCanvas();
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region decreasePositions

        private void changePilePhotoSize(object obj, RoutedPropertyChangedEventArgs<double> ea)
        {
            if (this.isUpdatingControls) { return; }
            // The document must be a FreeformMosaicLayout. This slider handler only invalidates
            // the view and skips UpdateControlsFromCollage and NotifyEditFinished, unlike the
            // discrete-edit handlers.
            this.MarkDocumentDirty(true, true, "changePilePhotoSize");
            ((FreeformMosaicLayout)this.document).PictureSizeFactor = this.PhotoSizeSlider.Value;
            this.CollageView.InvalidateVisual();
        } //region changePilePhotoSize

        private void changePilePhotoRotation(object obj, RoutedPropertyChangedEventArgs<double> ea)
        {
            if (this.isUpdatingControls) { return; }
            // RotationRange is set before RandomizeRotations so the new angles use the new range.
            // Every change of the slider value re-randomizes the rotations.
            this.MarkDocumentDirty(true, true, "changePilePhotoRotation");
            ((FreeformMosaicLayout)this.document).RotationRange = (int)this.PhotoRotationSlider.Value;
            ((FreeformMosaicLayout)this.document).RandomizeRotations();
            this.CollageView.InvalidateVisual();
        } //region changePilePhotoRotation

        #region Border And Background

        private void changePileBorderWidth(object obj, RoutedPropertyChangedEventArgs<double> ea)
        {
            if (this.isUpdatingControls) { return; }
            // Like the other pile sliders, this writes the value to the FreeformMosaicLayout and
            // only invalidates the view.
            this.MarkDocumentDirty(true, true, "changePileBorderWidth");
            ((FreeformMosaicLayout)this.document).BorderWidthFactor = this.BorderWidthSlider.Value;
            this.CollageView.InvalidateVisual();
        } //region changePileBorderWidth

        private void changeBorderColor(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }

            // The document is marked dirty before the picker opens, whether or not a colour is
            // chosen.
            this.MarkDocumentDirty(true, false, "changeBackgroundColor");

            ColorPickerControl.ColorPickerDialog colorPicker = new ColorPickerControl.ColorPickerDialog();
            colorPicker.StartingColor = ((FreeformMosaicLayout)this.document).BorderColor;
            colorPicker.Owner = this;

            if (colorPicker.ShowDialog() == true) {
                ((FreeformMosaicLayout)this.document).BorderColor = colorPicker.SelectedColor;
                this.CollageView.InvalidateVisual();
                // The swatch is refreshed from the document's stored colour, so it shows what was
                // actually applied.
                this.BorderColorSwatch.Fill = new SolidColorBrush(((FreeformMosaicLayout)this.document).BorderColor);
            }
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeBorderColor

        private void changeCellSpacing(object obj, RoutedPropertyChangedEventArgs<double> ea)
        {
            if (this.isUpdatingControls) { return; }
            // The cast needs a GridLayoutBase document, and only the view is invalidated.
            this.MarkDocumentDirty(true, true, "changeCellSpacing");
            ((GridLayoutBase)this.document).CellSpacing = this.CellSpacingSlider.Value;
            this.CollageView.InvalidateVisual();
        } //region changeCellSpacing

        private void changeBackgroundIs(object obj, SelectionChangedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }
            if (this.BackgroundModeBox.SelectedIndex < 0) { return; }
            this.MarkDocumentDirty(true, false, "changeBackgroundIs");
            // Index 0 selects AlternatingMode.Value1 and index 1 selects Value3. Any other index
            // leaves the mode as it is.
            if (this.BackgroundModeBox.SelectedIndex == 0) {
                this.document.CurrentBackgroundMode = AlternatingMode.Value1;
            }
            else {
                if (this.BackgroundModeBox.SelectedIndex == 1) {
                    this.document.CurrentBackgroundMode = AlternatingMode.Value3;
                }
            }
            this.CollageView.InvalidateVisual();
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeBackgroundIs

        private void changeBackgroundColor(object obj, RoutedEventArgs ea)
        {
            if (this.isUpdatingControls) { return; }

            // As with the border colour, the document is marked dirty before the picker opens,
            // whether or not a colour is chosen.
            this.MarkDocumentDirty(true, false, "changeBackgroundColor");
            ColorPickerControl.ColorPickerDialog colorPicker = new ColorPickerControl.ColorPickerDialog();
            colorPicker.StartingColor = this.document.BackgroundColor;
            colorPicker.Owner = this;

            bool? isSelected = colorPicker.ShowDialog();
            // The nullable result is checked for both HasValue and true, so a closed or cancelled
            // picker leaves the colour unchanged.
            if (isSelected.HasValue && isSelected.Value) {
                this.document.BackgroundColor = colorPicker.SelectedColor;
                this.CollageView.InvalidateVisual();
                this.BackgroundColorSwatch.Fill = new SolidColorBrush(this.document.BackgroundColor);
            }
            this.UpdateControlsFromCollage();
            this.NotifyEditFinished();
        } //region changeBackgroundColor
        #endregion
    }
}
