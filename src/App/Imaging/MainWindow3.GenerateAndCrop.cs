/*
 * Handles several window commands for the imaging document: reordering the selected item, starting
 * a background mosaic job, loading new layout bytes, cropping, and producing trimmed and fitted
 * bitmaps of a rendering. The three click handlers do nothing while isUpdating is set. Reordering
 * and mosaic generation call SaveState before changing the document, and ApplyLoadedImage does so
 * only when asked. After a change, the handlers resync the overlay, the settings and the control
 * states. Numbers and UI text come from PackedData and StringTable rather than literals. The
 * bitmap path runs FindContentBounds, then CropToContent, then RenderFittedBitmap, each working on
 * the previous result.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {

        //Moves image down in the layers
        private void moveDownSelectedInPileShapeCollage(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {

                // The action applies only when the document's SeriesType matches this string-table
                // entry; the SplineCurve cast below relies on this check having passed.
                if (document.SeriesType == StringTable.GetString(10858))
                {
                    // The snapshot is taken before the reorder so that undo restores the previous
                    // order; both flags are read from PackedData and passed straight to SaveState.
                    SaveState(PackedData.ReadInt(3836) != 0, PackedData.ReadInt(3840) != 0, null);
                    ((SplineCurve)document).MoveSelectedPointToFront();
                    // After the change, the overlay is redrawn and the settings panel and control
                    // enablement are resynced to the modified document.
                    BusyOverlay.InvalidateVisual();
                    UpdateFromSettings();
                    UpdateControlStates();
                    ClearOverlay();
                }

            }

        }


        //Starts generating a mosaic layout in the background
        private void generateMosaicLayout(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                // The job holds the window as its owner and, below, its own BackgroundWorker.
                MosaicJob mosaicJob = new MosaicJob();
                mosaicJob.owner = this;

                // The state is saved before the selection is cleared, so undo returns to the
                // pre-mosaic layout.
                SaveState(PackedData.ReadInt(3844) != 0, PackedData.ReadInt(3848) != 0, StringTable.GetString(13358));
                document.ClearSelectionIndices();
                SetStatusMessage(StringTable.GetString(13399));

                mosaicJob.worker = new BackgroundWorker();
                // If this flag reads false, BackgroundWorker throws InvalidOperationException on
                // any ReportProgress call, and the progress handler is never raised.
                mosaicJob.worker.WorkerReportsProgress = PackedData.ReadInt(3852) != 0;
                // ReadSettings runs on a thread-pool thread. ProgressChanged and
                // RunWorkerCompleted are raised back on the UI thread because the worker is
                // started from it, so those handlers may touch controls.
                mosaicJob.worker.DoWork += mosaicJob.ReadSettings;
                mosaicJob.worker.ProgressChanged += GenerateMosaicWorker_ProgressChanged;
                mosaicJob.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnMosaicJobCompleted);
                // RunWorkerAsync returns at once. A busy worker would throw if started again, but
                // each click creates a new job with a new worker.
                mosaicJob.worker.RunWorkerAsync();
            }

        }


        //Progresses generation of mosaic layout box in GUI
        private void GenerateMosaicWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread; the label shows prefix text, the integer percentage, then
            // suffix text, all from the string table.
            StatusLabel2.Content = string.Concat(StringTable.GetString(13502), (object)e.ProgressPercentage, StringTable.GetString(13547));
        }


        //Loads the generated layout data into the document
        private void ApplyLoadedImage(byte[] newCanvasLayout, bool saveUndoState)
        {
            //Record the current state first if requested
            if (saveUndoState)
            {
                // The snapshot must come before LoadImage, otherwise the undo entry would hold the
                // new layout instead of the old one.
                SaveState(PackedData.ReadInt(3856) != 0, PackedData.ReadInt(3860) != 0, StringTable.GetString(13550));
            }

            document.LoadImage(newCanvasLayout);

            // After loading, BackgroundAlignment is set to null and the document state is reset
            // before the previews are rebuilt from the new data.
            document.BackgroundAlignment = null;

            document.ResetState();
            // The preview and page view are rebuilt first; then the overlay, settings and controls
            // resync in the same order as in the reorder handler.
            RefreshPreview();
            RefreshPageView();

            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();

        }


        //Crops main image contents to current viewport
        private void cropMainPhoto(object sender, RoutedEventArgs e)
        {
            if (!isUpdating)
            {
                // Cropping is delegated entirely to the document; no undo snapshot is recorded
                // here.
                document.CropBackgroundImage();
            }
        }


        /// <summary>
        /// Builds a rectangle from the document's aspect ratio. It keeps the crop area's width when
        /// the document is wider than tall and its height otherwise, and scales the other side by
        /// the document ratio times a PackedData factor. Example: a 2000×1000 document and a crop
        /// width of 500 give a height of 500 × (1000 × f / 2000) = 250 × f. The origin comes from
        /// one of two PackedData pairs, chosen by whether the result is wider than tall.
        /// </summary>
        public System.Windows.Rect ComputeCropRect(System.Windows.Rect cropAreaOnPicture)
        {

            // cropFramePunchHeight has no initial value; both branches below assign it, which
            // satisfies definite assignment.
            double cropFramePunchHeight, cropFramePunchWidth = 0;

            if (document.Width > document.Height)
            {
                cropFramePunchWidth = cropAreaOnPicture.Width;
                cropFramePunchHeight = cropFramePunchWidth * ((document.Height * PackedData.ReadDouble(3864)) / document.Width);

            }
            //Scale based on y
            else
            {

                cropFramePunchHeight = cropAreaOnPicture.Height;
                cropFramePunchWidth = cropFramePunchHeight * ((document.Width * PackedData.ReadDouble(3872)) / document.Height);

            }

            System.Windows.Rect resultsize = new System.Windows.Rect();

            if (cropFramePunchWidth > cropFramePunchHeight)
            {
                resultsize = new System.Windows.Rect(PackedData.ReadDouble(3880), PackedData.ReadDouble(3888), cropFramePunchWidth, cropFramePunchHeight);
            }
            else
            {
                resultsize = new System.Windows.Rect(PackedData.ReadDouble(3896), PackedData.ReadDouble(3904), cropFramePunchWidth, cropFramePunchHeight);

            }

            return resultsize;
        }


        //Gets image boundaries from a rendered bitmap (removes excess padding)
        private System.Windows.Rect FindContentBounds(RenderTargetBitmap layoutRendering)
        {
            // Pixel bytes are read into a flat array. rowLength is the pixel width times a
            // bytes-per-pixel value, and alphaPosition picks a row, then a pixel within it; an
            // offset then selects the alpha byte.
            byte[] pixelSquish = GeometryHelper.convertRenderTargetBitmapToByteArray(layoutRendering);
            int rowLength = layoutRendering.PixelWidth * PackedData.ReadInt(3912);

            // The extremes start from opposite ends: left and top near the far edges, right and
            // bottom near the origin. The first qualifying pixel moves all four, and later ones
            // only widen the box. If no pixel qualifies, they keep these starting values for the
            // check below.
            int left = layoutRendering.PixelWidth - PackedData.ReadInt(3916);
            int top = layoutRendering.PixelHeight - PackedData.ReadInt(3924);
            int right = PackedData.ReadInt(3920);
            int bottom = PackedData.ReadInt(3928);

            //Loop over the pixels, find the smallest rectangle around those below the alpha threshold
            for (int y = PackedData.ReadInt(3936); y < layoutRendering.PixelHeight; y += PackedData.ReadInt(3996))
            {
                // Both loop steps come from PackedData, so the scan may sample every pixel or skip
                // some; the bounds are only as fine as that step.
                for (int x = PackedData.ReadInt(3932); x < layoutRendering.PixelWidth; x += PackedData.ReadInt(4000))
                {

                    int alphaPosition = (y * rowLength) + (PackedData.ReadInt(3940) * x);
                    // The alpha byte is divided by a PackedData scale before it is compared with
                    // the threshold.
                    double alpha = pixelSquish[alphaPosition + PackedData.ReadInt(3944)] / PackedData.ReadDouble(3948);

                    if (alpha < PackedData.ReadDouble(3988))
                    {
                        if (x < left)
                        {
                            left = x;
                        }

                        if (x > right)
                        {
                            right = x;
                        }

                        if (y < top)
                        {
                            top = y;
                        }

                        if (y > bottom)
                        {
                            bottom = y;
                        }
                    }
                }
            }

            // The bounds are logged before the fallback check, so the log shows the raw values
            // even when they are rejected.
            GeometryHelper.WriteLog(string.Concat(new object[]
            {
                StringTable.GetString(13593), left,
                StringTable.GetString(13646), top,
                StringTable.GetString(13653), right - left + PackedData.ReadInt(4032),
                StringTable.GetString(13668), bottom - top + PackedData.ReadInt(4044)
            }));

            //No usable area was found
            if (right - left + PackedData.ReadInt(4048) <= PackedData.ReadInt(4052) || bottom - top + PackedData.ReadInt(4056) <= PackedData.ReadInt(4060))
            {
                //Something must be wrong, return the whole rendering
                GeometryHelper.WriteLog(StringTable.GetString(13685));
                // The fallback spans the whole rendering from a PackedData origin, so callers
                // always get a rectangle.
                return new Rect(PackedData.ReadDouble(4064), PackedData.ReadDouble(4072), layoutRendering.PixelWidth, layoutRendering.PixelHeight);
            }
            else
            {
                //Take measurements
                int cropLeft = left;
                int cropTop = top;
                // Width and height are spans computed as right minus left, or bottom minus top,
                // plus a PackedData offset.
                int width = right - left + PackedData.ReadInt(4080);
                int height = bottom - top + PackedData.ReadInt(4084);

                //Widen the crop slightly in case there are edges that didn't quite fit
                cropLeft = (int)(cropLeft - PackedData.ReadDouble(4088) * width);
                // Widening moves the left edge out by a fraction of the width. The edge is then
                // clamped to a lower bound, and the widened width is clamped to the rendering's
                // right edge. Example: in a rendering 1000 wide, a cropLeft of 950 and a widened
                // width of 80 give a width of 1000 − 950 = 50.
                if (cropLeft < PackedData.ReadInt(4096))
                {
                    cropLeft = PackedData.ReadInt(4100);
                }

                width = (int)(width * PackedData.ReadDouble(4104));

                // This clamp keeps left plus width inside the bitmap, which the CroppedBitmap in
                // CropToContent requires.
                if (width + cropLeft > layoutRendering.PixelWidth)
                {
                    width = layoutRendering.PixelWidth - cropLeft;
                }

                // Vertical widening and clamping mirror the horizontal steps.
                cropTop = (int)(cropTop - PackedData.ReadDouble(4112) * height);
                if (cropTop < PackedData.ReadInt(4120))
                {
                    cropTop = PackedData.ReadInt(4124);
                }

                height = (int)(height * PackedData.ReadDouble(4128));

                if (height + cropTop > layoutRendering.PixelHeight)
                {
                    height = layoutRendering.PixelHeight - cropTop;
                }

                return new Rect((double)cropLeft, (double)cropTop, (double)width, (double)height);

            }
        }


        //Returns a render target bitmap with actual whitespace trimmed away
        private RenderTargetBitmap CropToContent(RenderTargetBitmap layoutRendering)
        {
            //Find the area on the big image that we actually want
            Rect cropAreaOnPicture = FindContentBounds(layoutRendering);

            // The Rect values are truncated to integers for Int32Rect.
            CroppedBitmap cropBitmap = new CroppedBitmap(layoutRendering,
                new Int32Rect((int)cropAreaOnPicture.X,
                (int)cropAreaOnPicture.Y,
                (int)cropAreaOnPicture.Width,
                (int)cropAreaOnPicture.Height));

            //Resized height and width of rendering
            int dvWidth = (int)(cropBitmap.PixelWidth * PackedData.ReadDouble(4136));
            // The output size is the cropped size scaled per axis by PackedData factors; the DPI
            // values also come from PackedData.
            int dvHeight = (int)(cropBitmap.PixelHeight * PackedData.ReadDouble(4144));

            RenderTargetBitmap croppedImage = new RenderTargetBitmap(dvWidth, dvHeight, 
                PackedData.ReadDouble(4152),
                PackedData.ReadDouble(4160),
                PixelFormats.Pbgra32);

            // The visual paints a solid fill over the whole output, then draws the cropped image
            // offset by a fraction of the size difference, so any extra space becomes padding
            // around it.
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                //Draw background to pad
                drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4168),
                    (byte)PackedData.ReadInt(4172),
                    (byte)PackedData.ReadInt(4176),
                    (byte)PackedData.ReadInt(4180))),
                    null,
                    new Rect(PackedData.ReadDouble(4184), 
                    PackedData.ReadDouble(4192),
                    dvWidth,
                    dvHeight));

                //Draw rendering
                drawingContext.DrawImage(cropBitmap, new Rect(((dvWidth - cropAreaOnPicture.Width) * PackedData.ReadDouble(4200)),
                    ((dvHeight - cropAreaOnPicture.Height) * PackedData.ReadDouble(4208)),
                    cropAreaOnPicture.Width,
                    cropAreaOnPicture.Height));
            }

            // The drawing context is closed at the end of the using block, which commits its
            // content; only then does Render draw the visual into croppedImage.
            croppedImage.Render(drawingVisual);
            return croppedImage;
        }


        //Trims whitespace off the render and fits it into a rendering of the document
        private RenderTargetBitmap RenderFittedBitmap(RenderTargetBitmap layoutRendering)
        {
            // CropToContent runs first. document.RenderScaledBitmap supplies the canvas, whose
            // size sets the output size.
            RenderTargetBitmap trimmedImage = CropToContent(layoutRendering);
            RenderTargetBitmap fittedImage = document.RenderScaledBitmap();

            Rect targetArea = new Rect();

            // Compares aspect ratios. A relatively taller trimmed image fills the canvas height
            // and is shifted horizontally by a factor of the leftover width; otherwise it fills
            // the width. Example: a 400×200 trimmed image on a canvas 300 pixels high, when it
            // takes the first branch, gets a width of 300 × 2 = 600.
            if ((double)trimmedImage.PixelWidth / (double)trimmedImage.PixelHeight < fittedImage.PixelWidth * PackedData.ReadDouble(4216) / fittedImage.PixelHeight)
            {
                targetArea.Y = PackedData.ReadDouble(4224);
                targetArea.Height = fittedImage.PixelHeight;
                targetArea.Width = fittedImage.PixelHeight * ((double)trimmedImage.PixelWidth / (double)trimmedImage.PixelHeight);
                targetArea.X = (fittedImage.PixelWidth - targetArea.Width) * PackedData.ReadDouble(4232);
            }
            else
            {
                targetArea.X = PackedData.ReadDouble(4240);
                targetArea.Width = fittedImage.PixelWidth;
                targetArea.Height = fittedImage.PixelWidth * ((double)trimmedImage.PixelHeight / (double)trimmedImage.PixelWidth);
                targetArea.Y = (fittedImage.PixelHeight - targetArea.Height) * PackedData.ReadDouble(4248);
            }

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // clipGeometry is not used as a clip; it is filled with a solid colour as the
                // backdrop for the whole canvas.
                Geometry clipGeometry = new RectangleGeometry(new Rect(PackedData.ReadDouble(4256), 
                    PackedData.ReadDouble(4264),
                    fittedImage.PixelWidth, (double)fittedImage.PixelHeight));

                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4272),
                        (byte)PackedData.ReadInt(4276),
                        (byte)PackedData.ReadInt(4280),
                        (byte)PackedData.ReadInt(4284))), 
                    null, 
                    clipGeometry);

                drawingContext.DrawImage(trimmedImage, targetArea);

            }

            // Render composites onto the pixels fittedImage already holds from RenderScaledBitmap,
            // so the fill's alpha decides whether that render shows through.
            fittedImage.Render(drawingVisual);
            return fittedImage;
        }
        public RenderTargetBitmap GetRenderedBitmap()
        {
            // Each call renders the document anew; nothing is cached here.
            return document.RenderScaledBitmap();
        }

    }
}
