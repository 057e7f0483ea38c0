/*
 * Preview surface for DrawShapeWindow: each render pass replaces its single child visual with the
 * owner's EditSourceBitmap drawn into the fit rectangle, plus a grey ring at the last pointer
 * position sized to the brush. Nothing is drawn until EditorWindow is set.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
namespace Collage
{
	public class ShapePreviewCanvas : FrameworkElement
	{

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (this.EditorWindow != null)
			{
				// Clearing first keeps at most one child, so repeated renders do not pile up old
				// visuals.
				this.visuals.Clear();
				Rect fitRect = ((MainWindow)this.EditorWindow.Owner).ComputeFitRect(new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight));
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext2 = drawingVisual.RenderOpen())
				{
					// The clip keeps the ring from being drawn outside the bitmap's rectangle.
					drawingContext2.PushClip(new RectangleGeometry(fitRect));
					drawingContext2.DrawImage(((MainWindow)this.EditorWindow.Owner).EditSourceBitmap, fitRect);
					// Unlike the dot in PaintDot, the ring stays in canvas coordinates, so it
					// shows the brush size on screen rather than in bitmap pixels.
					Rect rect = new Rect(this.EditorWindow.LastPointX - this.EditorWindow.BrushSize * 0.5, this.EditorWindow.LastPointY - this.EditorWindow.BrushSize * 0.5, this.EditorWindow.BrushSize, this.EditorWindow.BrushSize);
					Geometry geometry = new EllipseGeometry(rect);
					Pen pen = new Pen(new SolidColorBrush(Color.FromArgb(byte.MaxValue, 170, 170, 170)), 1.0);
					drawingContext2.DrawGeometry(null, pen, geometry);
					drawingContext2.Pop();
				}
				this.visuals.Add(drawingVisual);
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

		public DrawShapeWindow EditorWindow;
		private VisualCollection visuals;

		public ShapePreviewCanvas()
		{
			this.visuals = new VisualCollection(this);
		}

	}

}
