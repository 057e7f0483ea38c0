/*
 * Editor for painting a shape mask: left-button presses and drags stamp round dots straight into
 * the owning MainWindow's EditSourceBitmap, black when drawing and white when erasing, while plain
 * mouse movement only moves the brush outline. The public fields hold the brush state that
 * ShapePreviewCanvas reads when it redraws, so each change is followed by InvalidateVisual on that
 * canvas. Set hands the edited bitmap back to the owner as the shape, and Cancel only closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace Collage
{
	public  partial class DrawShapeWindow : Window
	{
		public bool IsDrawing;
		public double BrushSize;
		public double LastPointX;
		public double LastPointY;

		public DrawShapeWindow(Window owner)
		{
			this.InitializeComponent();
			base.Owner = owner;
			// The canvas needs this back-reference before it can render; until it is set, its
			// OnRender draws nothing.
			this.ShapeCanvas.EditorWindow = this;
			this.IsDrawing = true;
			this.BrushSize = 50.0;
			// The outline starts at (60,60) on the canvas, before the mouse has moved.
			this.LastPointX = 60.0;
			this.LastPointY = 60.0;
			this.SyncControls();
			this.ShapeCanvas.InvalidateVisual();
		}

		/// <summary>
		/// Setting a radio or the slider raises its change handler, so each control is written only
		/// when it differs, which keeps those handlers from firing when nothing changed.
		/// </summary>
		private void SyncControls()
		{
			if (this.DrawRadio.IsChecked != this.IsDrawing)
			{
				this.DrawRadio.IsChecked = new bool?(this.IsDrawing);
			}
			if (this.EraseRadio.IsChecked != !this.IsDrawing)
			{
				this.EraseRadio.IsChecked = new bool?(!this.IsDrawing);
			}
			if (this.SizeSlider.Value != this.BrushSize)
			{
				this.SizeSlider.Value = this.BrushSize;
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Painted dots are already in the owner's bitmap; this applies it as the shape before closing.
		/// </summary>
		private void Set_Draw_Shape_Click(object sender, RoutedEventArgs e)
		{
			((MainWindow)this.Owner).ApplyShapeBitmap(((MainWindow)this.Owner).EditSourceBitmap, true);
			this.Close();
		}

		private void changeDrawErase(object sender, RoutedEventArgs e)
		{
			// When neither radio is checked, the mode stays as it was.
			if (this.DrawRadio.IsChecked == true)
			{
				this.IsDrawing = true;
			}
			else
			{
				if (this.EraseRadio.IsChecked == true)
				{
					this.IsDrawing = false;
				}
			}
			this.SyncControls();
			this.ShapeCanvas.InvalidateVisual();
		}

		private void changeBrushSize(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.BrushSize = this.SizeSlider.Value;
			// The slider's Minimum raises this inside InitializeComponent, before ShapeCanvas exists.
			if (this.ShapeCanvas != null)
			{
				this.ShapeCanvas.InvalidateVisual();
			}
		}

		private void drawshape_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Dragging with the left button paints at each move; any other movement only moves the
			// outline.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				this.PaintFromMouse(e);
				return;
			}
			this.TrackCursor(e);
		}

		private void PaintFromMouse(System.Windows.Input.MouseEventArgs e)
		{
			Point point = e.GetPosition(this.ShapeCanvas);
			this.PaintDot(point);
		}

		private void TrackCursor(System.Windows.Input.MouseEventArgs e)
		{
			Point point = e.GetPosition(this.ShapeCanvas);
			this.LastPointX = point.X;
			this.LastPointY = point.Y;
			this.ShapeCanvas.InvalidateVisual();
		}

		private void drawshape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point point = e.GetPosition(this.ShapeCanvas);
			this.PaintDot(point);
		}

		private void PaintDot(Point point)
		{
			// The fit rectangle is recomputed from the canvas's current size for every dot, so the
			// mapping follows the canvas when the window is resized.
			Rect fitRect = ((MainWindow)this.Owner).ComputeFitRect(new Rect(0.0, 0.0, this.ShapeCanvas.ActualWidth, this.ShapeCanvas.ActualHeight));
			this.LastPointX = point.X;
			this.LastPointY = point.Y;
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				// Canvas coordinates are mapped through the rectangle the preview draws the bitmap
				// into. For example, a 2000-pixel bitmap in a 500-wide rectangle gives scale 4, so a
				// 50 brush at (100,100) becomes a 200-pixel circle centred at (400,400).
				double scale = ((MainWindow)this.Owner).EditSourceBitmap.PixelWidth / fitRect.Width;
				Rect rect = new Rect((this.LastPointX - fitRect.X) * scale - this.BrushSize * 0.5 * scale, (this.LastPointY - fitRect.Y) * scale - this.BrushSize * 0.5 * scale, this.BrushSize * scale, this.BrushSize * scale);
				Geometry geometry = new EllipseGeometry(rect);
				// Opaque black adds to the shape and opaque white erases from it.
				System.Windows.Media.Color color = this.IsDrawing ? System.Windows.Media.Color.FromArgb(byte.MaxValue, 0, 0, 0) : System.Windows.Media.Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
				drawingContext.DrawGeometry(new SolidColorBrush(color), null, geometry);
			}
			((MainWindow)this.Owner).EditSourceBitmap.Render(drawingVisual);
			this.ShapeCanvas.InvalidateVisual();
		}

		private void drawshape_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		private void drawshape_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			this.ShapeCanvas.InvalidateVisual();
		}
	}
}
