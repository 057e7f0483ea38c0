/*
 * Draws a black-and-white preview of the owning MainWindow's ThresholdSourceBitmap. Each pixel
 * becomes pure black or white by comparing its weighted luminance with ParentWindow.Threshold. The
 * result is stored as the owner's ThresholdedBitmap, which ThresholdWindow later hands to
 * ApplyShapeBitmap, so that bitmap always reflects the last render. The preview is scaled into the
 * owner's fit rectangle. It is kept as a single DrawingVisual child that is rebuilt on every
 * render.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    public class ThresholdPreview : FrameworkElement
    {
        public ThresholdWindow ParentWindow;
        private VisualCollection visuals;
        public ThresholdPreview()
        {
            this.visuals = new VisualCollection(this);
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn until ThresholdWindow sets ParentWindow. Its Owner must be a
            // MainWindow.
            if (this.ParentWindow != null)
            {
                // Clearing first keeps at most one preview visual as a child.
                this.visuals.Clear();
                Rect fitRect = ((MainWindow)this.ParentWindow.Owner).ComputeFitRect(new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight));
                byte[] pixels = AppUtilities.GetPixelBytes(((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap);
                int stride = ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth * 4;
                for (int i = 0; i < ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth; i++)
                {
                    for (int j = 0; j < ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelHeight; j++)
                    {
                        // Pixels are four bytes in blue, green, red, alpha order. For example, x=2
                        // and y=1 in a 10-pixel-wide image gives offset 1*40+8=48.
                        int offset = j * stride + 4 * i;
                        // Each channel is divided by 256, so a channel ranges from 0 to 255/256.
                        // The 0.3/0.59/0.11 weights make luminance range from 0 up to about 0.996.
                        double red = pixels[offset + 2] / 256.0;
                        double green = pixels[offset + 1] / 256.0;
                        double blue = pixels[offset] / 256.0;
                        double luminance = 0.3 * red + 0.59 * green + 0.11 * blue;
                        byte b = 255;
                        // The test is a strict less-than. A grey of 128 gives exactly 0.5, so at
                        // the default threshold of 0.5 it turns white.
                        if (luminance < this.ParentWindow.Threshold)
                        {
                            b = 0;
                        }
                        else
                        {
                            b = 255;
                        }
                        pixels[offset + 2] = b;
                        pixels[offset + 1] = b;
                        pixels[offset] = b;
                        // Alpha is forced to 255 so the Pbgra32 bitmap is fully opaque and the
                        // black and white values are stored unscaled.
                        pixels[offset + 3] = 255;
                    }
                }
                System.Windows.Media.Imaging.BitmapSource source = System.Windows.Media.Imaging.BitmapSource.Create(((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth, ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32, null, pixels, stride);
                ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap = ((MainWindow)this.ParentWindow.Owner).CreateWorkingBitmap();
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext2 = drawingVisual.RenderOpen())
                {
                    Rect bitmapRect = new Rect(0.0, 0.0, ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.PixelWidth, ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.PixelHeight);
                    Geometry geometry = new RectangleGeometry(bitmapRect);
                    // Fills the bitmap rectangle with white before drawing the thresholded image
                    // on top.
                    drawingContext2.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, geometry);
                    drawingContext2.DrawImage(source, bitmapRect);
                }
                ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.Render(drawingVisual);
                DrawingVisual previewVisual = new DrawingVisual();
                using (DrawingContext drawingContext3 = previewVisual.RenderOpen())
                {
                    drawingContext3.DrawImage(((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap, fitRect);
                }
                this.visuals.Add(previewVisual);
            }
        }
        /// <summary>
        /// WPF renders only the children reported here, so the preview visual shows only because
        /// visuals is exposed through this count and GetVisualChild.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return this.visuals.Count;
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            return this.visuals[index];
        }
    }
}
