/*
 * Builds a grayscale or black-and-white preview of the owner window's RenderedBitmap and hosts it
 * as this element's single visual child. On each render it clears its children, reads the owner's
 * pixels as Bgra32 bytes and replaces each pixel with a luma gray, or with pure black or white
 * when threshold controls are shown. It then paints the result over white into the owner's
 * PreviewBitmap and draws that into the owner's crop rectangle. Options.Owner must be a
 * MainWindow3. With Options null, the children are left unchanged.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public class BitmapPreview : FrameworkElement
    {
        /// <summary>
        /// Supplies the threshold settings and, through its Owner, the source and target bitmaps.
        /// It is read on each render.
        /// </summary>
        public ImageShapeWindow Options;

        private VisualCollection children;


        public BitmapPreview()
        {
            this.children = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {


            if (Options != null)
            {
                // Without this clear, each render would stack another visual on top of the old
                // ones.
                this.children.Clear();
                Rect rect = ((MainWindow3)Options.Owner).ComputeCropRect(new Rect(1, 1, (double)base.ActualWidth, (double)base.ActualHeight));
                byte[] pixelsbit = GeometryHelper.GetPixelBytes(((MainWindow3)Options.Owner).RenderedBitmap);
                // This stride assumes four bytes per pixel and no row padding, which matches the
                // Bgra32 format used when the bitmap is rebuilt below.
                int stride = ((MainWindow3)Options.Owner).RenderedBitmap.PixelWidth * 4;
                for (int x = 0; x < ((MainWindow3)Options.Owner).RenderedBitmap.PixelWidth; x++)
                {
                    for (int y = 0; y < ((MainWindow3)Options.Owner).RenderedBitmap.PixelHeight; y++)
                    {
                        // For a 100-pixel-wide image the stride is 400, so pixel (2, 3) starts at
                        // 3*400+8 = 1208.
                        int index = (y * stride) + (x * 4);
                        double channel1 = pixelsbit[index + 1] / 255.0;
                        double channel2 = pixelsbit[index + 2] / 255.0;
                        double channel0 = pixelsbit[index] / 255.0;
                        double alpha = pixelsbit[index + 3] / 255.0;

                        // These are the Rec. 709 luma weights applied to Bgra32 bytes, where
                        // index+2 is red, index+1 is green and index is blue. The weights sum to
                        // 1, so luminance stays within 0..1.
                        double luminance = (0.2126 * channel2) + (0.7152 * channel1) + (0.0722 * channel0);
                        byte value;

                        if (Options.ShowThresholdControls)
                        {
                            // With a Threshold of 0.5, a luminance of 0.3 becomes black and a
                            // luminance of 0.5 becomes white.
                            if (luminance < Options.Threshold)
                            {
                                value = 0;
                            }
                            else
                            {
                                value = 0xff;
                            }
                        }
                        else
                        {
                            // This truncates rather than rounds, so a luminance of 0.5 gives 127.
                            var level = (int)(luminance * 0xff);
                            if (level > 0xff)
                            {
                                level = 0xff;
                            }

                            value = (byte)level;
                        }


                        // These writes overwrite pixelsbit in place and force every pixel to full
                        // opacity.
                        pixelsbit[index + 1] = value;
                        pixelsbit[index + 2] = value;
                        pixelsbit[index] = value;
                        pixelsbit[index + 3] = 0xff;
                    }
                }
                var bitmapSource = BitmapSource.Create(((MainWindow3)Options.Owner).RenderedBitmap.PixelWidth, ((MainWindow3)Options.Owner).RenderedBitmap.PixelHeight, 96.0, 96.0, PixelFormats.Bgra32, null, pixelsbit, stride);
                ((MainWindow3)Options.Owner).PreviewBitmap = ((MainWindow3)Options.Owner).GetRenderedBitmap();
                DrawingVisual background = new DrawingVisual();
                DrawingContext backgroundContext = background.RenderOpen();
                Rect bounds = default(Rect);
                try
                {
                    // The background is sized in PreviewBitmap's pixels, and white is filled
                    // before the gray image is drawn over it.
                    bounds = new Rect(0.0, 0.0, ((MainWindow3)Options.Owner).PreviewBitmap.PixelWidth, ((MainWindow3)Options.Owner).PreviewBitmap.PixelHeight);
                    Geometry geometry = new RectangleGeometry(bounds);
                    backgroundContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, geometry);
                    backgroundContext.DrawImage(bitmapSource, bounds);
                }
                finally
                {
                    // Closing the context commits the drawing to the visual, and the finally block
                    // closes it even if drawing throws.
                    if (backgroundContext != null)
                    {
                        backgroundContext.Close();
                    }
                }
                ((MainWindow3)Options.Owner).PreviewBitmap.Render(background);

                DrawingVisual item = new DrawingVisual();
                DrawingContext itemContext = item.RenderOpen();
                try
                {
                    // Draws the finished PreviewBitmap scaled into the crop rect from
                    // ComputeCropRect.
                    itemContext.DrawImage(((MainWindow3)Options.Owner).PreviewBitmap, rect);
                }
                finally
                {
                    if (itemContext != null)
                    {
                        itemContext.Close();
                    }
                }
                int childIndex = this.children.Add(item);
            }
        }

        /// <summary>
        /// WPF calls this override and GetVisualChild to find and render the hosted visuals.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return this.children.Count;
            }
        }


        protected override Visual GetVisualChild(int index)
        {
            return this.children[index];
        }
    }
}
