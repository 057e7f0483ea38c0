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
            if (this.ParentWindow != null)
            {
                this.visuals.Clear();
                Rect rect = ((MainWindow)this.ParentWindow.Owner).ComputeFitRect(new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight));
                byte[] array = AppUtilities.GetPixelBytes(((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap);
                int num = ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth * 4;
                for (int i = 0; i < ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth; i++)
                {
                    for (int j = 0; j < ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelHeight; j++)
                    {
                        int num2 = j * num + 4 * i;
                        double num3 = array[num2 + 2] / 256.0;
                        double num4 = array[num2 + 1] / 256.0;
                        double num5 = array[num2] / 256.0;
                        double num7 = 0.3 * num3 + 0.59 * num4 + 0.11 * num5;
                        byte b = 255;
                        if (num7 < this.ParentWindow.Threshold)
                        {
                            b = 0;
                        }
                        else
                        {
                            b = 255;
                        }
                        array[num2 + 2] = b;
                        array[num2 + 1] = b;
                        array[num2] = b;
                        array[num2 + 3] = 255;
                    }
                }
                System.Windows.Media.Imaging.BitmapSource source = System.Windows.Media.Imaging.BitmapSource.Create(((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelWidth, ((MainWindow)this.ParentWindow.Owner).ThresholdSourceBitmap.PixelHeight, AppConstants.NinetySixDpi, AppConstants.NinetySixDpi, PixelFormats.Pbgra32, null, array, num);
                ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap = ((MainWindow)this.ParentWindow.Owner).CreateWorkingBitmap();
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext2 = drawingVisual.RenderOpen())
                {
                    Rect rect2 = new Rect(0.0, 0.0, ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.PixelWidth, ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.PixelHeight);
                    Geometry geometry = new RectangleGeometry(rect2);
                    drawingContext2.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), null, geometry);
                    drawingContext2.DrawImage(source, rect2);
                }
                ((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap.Render(drawingVisual);
                DrawingVisual value = new DrawingVisual();
                using (DrawingContext drawingContext3 = value.RenderOpen())
                {
                    drawingContext3.DrawImage(((MainWindow)this.ParentWindow.Owner).ThresholdedBitmap, rect);
                }
                this.visuals.Add(value);
            }
        }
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
