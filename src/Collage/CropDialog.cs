using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Collage
{
	public partial class CropDialog : Window
	{
		private BitmapSource image;
		private double aspectRatio;
		private ImagePlacement placement;
		private Dictionary<string, object> options;
		private Rect imageRect;
		private Point lastPoint;

		public CropDialog()
		{
			this.InitializeComponent();
			// Hooked here, not in the XAML: there the handler would be connected before Minimum,
			// whose coercion of Value raises ValueChanged before Open has run.
			this.ZoomSlider.ValueChanged += this.changeZoom;
		}

		/// <summary>
		/// Shows the dialog modally over the picture with a frame of aspectRatio (width over
		/// height), starting from placement (null = centred, Scale 1). On Crop the owner gets
		/// ApplyCrop(scale, placement, image, options). Cancel calls nothing. flag (true at every
		/// call site) and orientation (the hexagon picture orientation) change nothing here: the
		/// crop is defined by aspectRatio and the placement alone.
		/// </summary>
		public void Open(BitmapSource image, double aspectRatio, ImagePlacement placement, bool flag, IndexOffset orientation, Dictionary<string, object> options)
		{
			this.image = image;
			this.aspectRatio = aspectRatio;
			this.options = options;
			// A copy, so that Cancel leaves the caller's placement as it was.
			this.placement = new ImagePlacement();
			if (placement != null)
			{
				this.placement.Scale = placement.Scale;
				this.placement.CenterX = placement.CenterX;
				this.placement.CenterY = placement.CenterY;
			}
			this.CropImage.Source = image;
			this.ZoomSlider.Value = this.placement.Scale;
			MainWindow owner = (MainWindow)base.Owner;
			if (base.ShowDialog().GetValueOrDefault())
			{
				owner.ApplyCrop(this.placement.Scale, this.placement, this.image, this.options);
			}
		}

		/// <summary>
		/// Fits the picture into the canvas and places the frame where a cell of aspectRatio crops
		/// the picture (CollageBase.GetCropRect). The centre is clamped so the frame stays inside.
		/// </summary>
		private void UpdateFrame()
		{
			double pixelWidth = this.image.PixelWidth;
			double pixelHeight = this.image.PixelHeight;
			double fit = Math.Min(this.CropCanvas.ActualWidth / pixelWidth, this.CropCanvas.ActualHeight / pixelHeight);
			this.imageRect = new Rect((this.CropCanvas.ActualWidth - pixelWidth * fit) * 0.5, (this.CropCanvas.ActualHeight - pixelHeight * fit) * 0.5, pixelWidth * fit, pixelHeight * fit);
			Rect frame = CollageBase.GetCropRect(this.image, new Rect(0.0, 0.0, this.aspectRatio, 1.0), this.placement);
			this.placement.CenterX = (frame.X + frame.Width * 0.5) / pixelWidth;
			this.placement.CenterY = (frame.Y + frame.Height * 0.5) / pixelHeight;
			Canvas.SetLeft(this.CropImage, this.imageRect.X);
			Canvas.SetTop(this.CropImage, this.imageRect.Y);
			this.CropImage.Width = this.imageRect.Width;
			this.CropImage.Height = this.imageRect.Height;
			Canvas.SetLeft(this.CropFrame, this.imageRect.X + frame.X * fit);
			Canvas.SetTop(this.CropFrame, this.imageRect.Y + frame.Y * fit);
			this.CropFrame.Width = frame.Width * fit;
			this.CropFrame.Height = frame.Height * fit;
		}

		private void cropCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.UpdateFrame();
		}

		private void changeZoom(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			this.placement.Scale = this.ZoomSlider.Value;
			this.UpdateFrame();
		}

		/// <summary>
		/// One wheel notch (120) zooms by a quarter; the slider keeps the value within 1–5.
		/// </summary>
		private void cropCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			this.ZoomSlider.Value += e.Delta / 480.0;
		}

		private void cropCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.lastPoint = e.GetPosition(this.CropCanvas);
			this.CropCanvas.CaptureMouse();
		}

		/// <summary>
		/// Dragging moves the frame by the mouse's movement over the displayed picture.
		/// </summary>
		private void cropCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.CropCanvas.IsMouseCaptured)
			{
				Point point = e.GetPosition(this.CropCanvas);
				this.placement.CenterX += (point.X - this.lastPoint.X) / this.imageRect.Width;
				this.placement.CenterY += (point.Y - this.lastPoint.Y) / this.imageRect.Height;
				this.lastPoint = point;
				this.UpdateFrame();
			}
		}

		private void cropCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this.CropCanvas.ReleaseMouseCapture();
		}

		private void Crop_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = new bool?(true);
		}
	}
}
