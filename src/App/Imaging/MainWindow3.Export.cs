namespace App.Imaging
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Interaction logic for MainWindow3.xaml
    /// </summary>
    public partial class MainWindow3 : Window
    {
        #region Save/Export code
        /// <summary>
        /// Renders one horizontal band of the collage into a bitmap.
        /// </summary>
        /// <param name="width">Width of the collage</param>
        /// <param name="height">Height of the collage</param>
        /// <param name="y">The y coordinate start of the band</param>
        /// <param name="pixelHeight">Height of the band</param>
        /// <param name="worker">If not null, the background worker to report on</param>
        /// <param name="operationPercent">Off original on percent</param>
        /// <param name="operationOf">Of original on percent</param>
        /// <returns>The bitmap.</returns>
        private RenderTargetBitmap RenderTiledPage(long width, long height, long y, long pixelHeight, BackgroundWorker worker, double operationPercent, double operationOf)
        {
            // The last band is clipped to the collage. For example, with height 1000, band height
            // 300 and y 900, only 100 rows are rendered.
            long innerMaxY = pixelHeight;
            if (y + pixelHeight > height)
            {
                innerMaxY = height - y;
            }

            DrawingVisual drawingvisual = new DrawingVisual();
            // The visual is shifted up by y so the band's top row lands on row 0 of the band
            // bitmap.
            drawingvisual.Transform = new TranslateTransform(0, -y);
            this.document.Render(drawingvisual, width, height, y, innerMaxY, true, worker, operationPercent, operationOf);

            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)width, (int)innerMaxY, AppConstants.DefaultPixelsPerInch, AppConstants.DefaultPixelsPerInch, PixelFormats.Pbgra32);
            bitmap.Render(drawingvisual);

            return bitmap;
        }

        /// <summary>
        /// Renders the whole collage into a bitmap.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="worker">The worker.</param>
        /// <returns>The bitmap.</returns>
        private RenderTargetBitmap RenderSinglePage(long width, long height, BackgroundWorker worker)
        {
            if (this.document.Resolution < AppConstants.DefaultPixelsPerInch)
            {
                RenderTargetBitmap imageAsBitmap2 = new RenderTargetBitmap((int)width, (int)height, this.document.Resolution, this.document.Resolution, PixelFormats.Pbgra32);
                DrawingVisual drawingVisual2 = new DrawingVisual();
                // Below 96, Resolution is used as the bitmap DPI, so the content is drawn larger by
                // 96/Resolution to keep the same pixel size. For example, Resolution 48 with width 1000
                // draws 2000 units into a 1000-pixel bitmap.
                this.document.Render(drawingVisual2, width * (96.0 / this.document.Resolution), height * (96.0 / this.document.Resolution), 0, height * (96.0 / this.document.Resolution), true, worker, 0, 0);
                imageAsBitmap2.Render(drawingVisual2);
                return imageAsBitmap2;
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            this.document.Render(drawingVisual, width, height, 0, height, true, worker, 0, 0);
            RenderTargetBitmap imageAsBitmap = new RenderTargetBitmap((int)width, (int)height, AppConstants.DefaultPixelsPerInch, AppConstants.DefaultPixelsPerInch, PixelFormats.Pbgra32);
            imageAsBitmap.Render(drawingVisual);
            // Exactly 96 needs no resampling, so the plain render is returned as it is.
            if (this.document.Resolution == AppConstants.DefaultPixelsPerInch)
            {
                return imageAsBitmap;
            }

            // Above 96, the 96-DPI render is copied into a bitmap tagged with Resolution DPI. The
            // 96/Resolution scale cancels the DPI change, so the pixel size stays width by height.
            // For example, Resolution 192 gives a scale of 0.5.
            RenderTargetBitmap drawInformationAsRenderTargetBitmap = new RenderTargetBitmap((int)width, (int)height, this.document.Resolution, this.document.Resolution, PixelFormats.Pbgra32);
            DrawingVisual drawInformationVisual = new DrawingVisual();
            using (DrawingContext dc = drawInformationVisual.RenderOpen())
            {
                dc.PushTransform(new ScaleTransform(96.0 / this.document.Resolution, 96.0 / this.document.Resolution));
                dc.DrawImage(imageAsBitmap, new Rect(0, 0, width, height));
            }

            drawInformationAsRenderTargetBitmap.Render(drawInformationVisual);
            return drawInformationAsRenderTargetBitmap;
        }

        /// <summary>
        /// Exports the page.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="maintainQuality">if set to <c>true</c> [maintain quality].</param>
        /// <returns>The encoder</returns>
        public BitmapEncoder ExportPage(string filename, double scale, int width, int height, bool maintainQuality)
        {
            // Collects memory before the full-size bitmap is allocated.
            GeometryHelper.CollectMemory();
            // A null worker means no progress is reported.
            RenderTargetBitmap imageAsBitmap = this.RenderSinglePage(width, height, null);
            return this.EncodeBitmap(imageAsBitmap, scale, filename, maintainQuality);
        }

        /// <summary>
        /// Encodes the bitmap.
        /// </summary>
        /// <param name="imageAsBitmap">The image as bitmap.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="maintainQuality">if set to <c>true</c> [maintain quality].</param>
        /// <returns>The encoder</returns>
        public BitmapEncoder EncodeBitmap(RenderTargetBitmap imageAsBitmap, double scale, string filename, bool maintainQuality)
        {
            BitmapEncoder encoder = null;
            BitmapMetadata metadata = null;

            // The extension match ignores case, and .jpeg and .tiff count as .jpg and .tif. The
            // first matching branch chooses both the encoder and the metadata format.
            string lowerName = filename.ToLowerInvariant();
            if (lowerName.EndsWith(".jpg") || lowerName.EndsWith(".jpeg"))
            {
                encoder = new JpegBitmapEncoder();
                // Quality follows scale but never goes below 70. For example, scale 0.5 gives 50,
                // which is raised to 70, while scale 0.9 gives 90.
                int quality = (int)(100 * scale);
                if (quality < 70)
                {
                    quality = 70;
                }

                ((JpegBitmapEncoder)encoder).QualityLevel = quality;
                metadata = new BitmapMetadata("jpg");
                metadata.Copyright = "Copyright: Northwind Image Trust";
                metadata.Title = "Creator: Northwind Image Trust";
                metadata.Subject = "Creator: Northwind Image Trust";
                metadata.Comment = "Creator: Northwind Image Trust";
                List<string> authors = new List<string>();
                authors.Add("Created with Lorneria Strip Collage tool");
                List<string> p = authors;

                metadata.Author = new ReadOnlyCollection<string>(p);
            }
            else if (lowerName.EndsWith(".png"))
            {
                encoder = new PngBitmapEncoder();
                metadata = new BitmapMetadata("png");
            }
            else if (lowerName.EndsWith(".tif") || lowerName.EndsWith(".tiff"))
            {
                encoder = new TiffBitmapEncoder();
                ((TiffBitmapEncoder)encoder).Compression = TiffCompressOption.None;
                metadata = new BitmapMetadata("tiff");
                metadata.Copyright = "Copyright: Northwind Image Trust";
                metadata.Title = "Creator: Northwind Image Trust";
                metadata.Subject = "Creator: Northwind Image Trust";
                metadata.Comment = "Creator: Northwind Image Trust";
                List<string> authors = new List<string>();
                authors.Add("Created with Lorneria Strip Collage tool");
                List<string> p = authors;
                metadata.Author = new ReadOnlyCollection<string>(p);
            }

            ColorContext sRGB = new ColorContext(PixelFormats.Pbgra32);
            List<ColorContext> fixedColor = new List<ColorContext>();
            fixedColor.Add(sRGB);
            if (!maintainQuality)
            {
                metadata = null;
            }

            // The frame always carries the single Pbgra32 color context built above.
            BitmapFrame source = BitmapFrame.Create(imageAsBitmap, null, metadata, new ReadOnlyCollection<ColorContext>(fixedColor));

            encoder.Frames.Add(source);
            // Collects memory again once the frame is queued. The encoder is returned unsaved, so
            // the caller writes it to a stream.
            GeometryHelper.CollectMemory();

            return encoder;
        }

        /// <summary>
        /// Updates the visibility of the panels for the current mode.
        /// </summary>
        public void UpdatePanelVisibility()
        {
            // The modes are tested in order, and the first suffix match wins. If no mode matches,
            // every panel keeps its current visibility.
            if (this.document.SeriesType.EndsWith(Properties.Resources.Mode1))
            {
                this.HeaderPanel.Visibility = Visibility.Visible;
                this.FooterPanel.Visibility = Visibility.Visible;
                this.ContentPanel.Visibility = Visibility.Collapsed;
                this.SidePanel.Visibility = Visibility.Collapsed;
                this.StatusLabel.Content = Properties.Resources.ManualEditing;
                this.PreviewPanel.Visibility = Visibility.Visible;
                this.ButtonPanel.Visibility = Visibility.Collapsed;
                return;
            }

            if (this.document.SeriesType.EndsWith(Properties.Resources.Mode2))
            {
                // This mode hides every panel, including the preview, and only the status text
                // changes.
                this.HeaderPanel.Visibility = Visibility.Collapsed;
                this.FooterPanel.Visibility = Visibility.Collapsed;
                this.ContentPanel.Visibility = Visibility.Collapsed;
                this.SidePanel.Visibility = Visibility.Collapsed;
                this.StatusLabel.Content = Properties.Resources.ManualEditing;
                this.PreviewPanel.Visibility = Visibility.Collapsed;
                this.ButtonPanel.Visibility = Visibility.Collapsed;
                return;
            }

            if (this.document.SeriesType.EndsWith(Properties.Resources.Mode3))
            {
                this.HeaderPanel.Visibility = Visibility.Collapsed;
                this.FooterPanel.Visibility = Visibility.Collapsed;
                this.ContentPanel.Visibility = Visibility.Collapsed;
                this.SidePanel.Visibility = Visibility.Collapsed;
                this.StatusLabel.Content = Properties.Resources.AddExtraPieces;
                this.PreviewPanel.Visibility = Visibility.Visible;
                this.ButtonPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the source from filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>Source of file</returns>
        private BitmapImage FindImage(string filename)
        {
            // The filename is matched as a suffix of each item path. The first matching item is
            // loaded, and null is returned when none match.
            foreach (string image in this.document.Items)
            {
                if (image.EndsWith(filename))
                {
                    return GeometryHelper.LoadImage(image, false, 0);
                }
            }

            return null;
        }
        #endregion
    }
}
