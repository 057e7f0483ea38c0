using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
	public partial class ShapeDrawingWindow : Window, IComponentConnector
	{
		public bool IsEraseMode;
		public double BrushSize;
		public double LastPointX;
		public double LastPointY;
		public List<int> PathCommands;
		internal ShapeHost DrawShape;
		internal StackPanel OptionsPanel;
		internal RadioButton DrawModeRadio;
		internal RadioButton EraseModeRadio;
		internal Slider BrushSizeSlider;
		private bool contentLoaded;
		public ShapeDrawingWindow(Window owner)
		{
			InitializeComponent();
			Owner = owner;
			DrawShape.Shape = this;
			IsEraseMode = PackedData.ReadInt(1496) != 0;
			BrushSize = PackedData.ReadDouble(1500);
			LastPointX = PackedData.ReadDouble(1508);
			LastPointY = PackedData.ReadDouble(1516);
			PathCommands = new List<int>();
			UpdateControls();
			DrawShape.InvalidateVisual();
		}

		private void UpdateControls()
		{
			bool? a = DrawModeRadio.IsChecked;
			bool b = IsEraseMode;
			if (a.GetValueOrDefault() == b ? (a.HasValue ? 1 : 0) == PackedData.ReadInt(1140) : PackedData.ReadInt(1136) != 0)
			{
				DrawModeRadio.IsChecked = IsEraseMode;
			}
			a = EraseModeRadio.IsChecked;
			b = (IsEraseMode ? 1 : 0) == PackedData.ReadInt(1144);
			if (a.GetValueOrDefault() == b ? (a.HasValue ? 1 : 0) == PackedData.ReadInt(1152) : PackedData.ReadInt(1148) != 0)
			{
				EraseModeRadio.IsChecked = (IsEraseMode ? 1 : 0) == PackedData.ReadInt(1156);
			}
			if (BrushSizeSlider.Value != BrushSize)
			{
				BrushSizeSlider.Value = BrushSize;
			}
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			PathCommands.Clear();
			Close();
		}

		private void Set_Draw_Shape_Click(object sender, RoutedEventArgs e)
		{
			ApplyPendingCommands();
			((MainWindow3)Owner).ApplyShapeBitmap(((MainWindow3)Owner).ThumbnailBitmap, PackedData.ReadInt(1160) != 0);
			Close();
		}

		private void changeBrushSize(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			BrushSize = BrushSizeSlider.Value;
			DrawShape.InvalidateVisual();
		}

		private void drawshape_MouseMove(object sender, MouseEventArgs e)
		{
			if ((int)e.LeftButton == PackedData.ReadInt(1188))
			{
				DrawAtMouse(e);
			}
			else
			{
				TrackMouse(e);
			}
		}

		private void DrawAtMouse(MouseEventArgs e)
		{
			Point a = e.GetPosition(DrawShape);
			PaintAt(a);
		}

		private void TrackMouse(MouseEventArgs e)
		{
			Point a = e.GetPosition(DrawShape);
			LastPointX = a.X;
			LastPointY = a.Y;
			DrawShape.InvalidateVisual();
		}

		private Point GetShapePosition(MouseEventArgs e)
		{
			return e.GetPosition(DrawShape);
		}

		private void drawshape_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Point a = e.GetPosition(DrawShape);
			PaintAt(a);
		}

		private void ApplyPendingCommands()
		{
			if (PathCommands.Count > PackedData.ReadInt(1192))
			{
				RenderTargetBitmap a = ((MainWindow3)Owner).GetRenderedBitmap();
				DrawingVisual b = new DrawingVisual();
				using (DrawingContext e = b.RenderOpen())
				{
					e.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(1196), (byte)PackedData.ReadInt(1200), (byte)PackedData.ReadInt(1204), (byte)PackedData.ReadInt(1208))), null, new RectangleGeometry(new Rect(PackedData.ReadDouble(1212), PackedData.ReadDouble(1220), a.PixelWidth, a.PixelHeight)));
					RenderShapes(e, new Rect(PackedData.ReadDouble(1228), PackedData.ReadDouble(1236), a.PixelWidth, a.PixelHeight));
				}
				a.Render(b);
				PathCommands.Clear();
				((MainWindow3)Owner).ThumbnailBitmap = a;
			}
		}

		public void RenderShapes(DrawingContext context, Rect bounds)
		{
			TransformGroup a = new TransformGroup();
			foreach (int e in PathCommands)
			{
				if (e == PackedData.ReadInt(1244))
				{
					a.Children.Add(new TranslateTransform(bounds.Width * PackedData.ReadDouble(1248), PackedData.ReadDouble(1256)));
				}
				else if (e == 0)
				{
					a.Children.Add(new TranslateTransform(-bounds.Width * PackedData.ReadDouble(1264), PackedData.ReadDouble(1272)));
				}
				else if (e == PackedData.ReadInt(1280))
				{
					a.Children.Add(new TranslateTransform(PackedData.ReadDouble(1284), -bounds.Height * PackedData.ReadDouble(1292)));
				}
				else if (e == PackedData.ReadInt(1300))
				{
					a.Children.Add(new TranslateTransform(PackedData.ReadDouble(1304), bounds.Height * PackedData.ReadDouble(1312)));
				}
				else if (e == PackedData.ReadInt(1320))
				{
					a.Children.Add(new ScaleTransform(PackedData.ReadDouble(1324), PackedData.ReadDouble(1332), bounds.Width * PackedData.ReadDouble(1340), bounds.Height * PackedData.ReadDouble(1348)));
				}
				else if (e == PackedData.ReadInt(1356))
				{
					a.Children.Add(new ScaleTransform(PackedData.ReadDouble(1360), PackedData.ReadDouble(1368), bounds.Width * PackedData.ReadDouble(1376), bounds.Height * PackedData.ReadDouble(1384)));
				}
			}
			context.PushTransform(a);
			context.DrawImage(((MainWindow3)Owner).ThumbnailBitmap, bounds);
			context.Pop();
		}

		private void PaintAt(Point position)
		{
			ApplyPendingCommands();
			((MainWindow3)Owner).ComputeCropRect(new Rect(PackedData.ReadDouble(1392), PackedData.ReadDouble(1400), DrawShape.ActualWidth, DrawShape.ActualHeight));
			LastPointX = position.X;
			LastPointY = position.Y;
			DrawingVisual b = new DrawingVisual();
			double i;
			Rect j;
			using (DrawingContext e = b.RenderOpen())
			{
				i = ((MainWindow3)Owner).ThumbnailBitmap.Width / DrawShape.ActualWidth;
				j = new Rect(LastPointX * i - BrushSize * PackedData.ReadDouble(1408) * i, LastPointY * i - BrushSize * PackedData.ReadDouble(1416) * i, BrushSize * i, BrushSize * i);
				Geometry k = new EllipseGeometry(j);
				Color l = IsEraseMode ? Color.FromArgb((byte)PackedData.ReadInt(1440), (byte)PackedData.ReadInt(1444), (byte)PackedData.ReadInt(1448), (byte)PackedData.ReadInt(1452)) : Color.FromArgb((byte)PackedData.ReadInt(1424), (byte)PackedData.ReadInt(1428), (byte)PackedData.ReadInt(1432), (byte)PackedData.ReadInt(1436));
				e.DrawGeometry(new SolidColorBrush(l), null, k);
			}
			((MainWindow3)Owner).ThumbnailBitmap.Render(b);
			DrawShape.InvalidateVisual();
		}

		private void drawshape_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
		}

		private void drawshape_MouseLeave(object sender, MouseEventArgs e)
		{
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeMoveUp(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1456));
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeMoveLeft(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1460));
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeMoveRight(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1464));
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeMoveDown(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1468));
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeExpand(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1472));
			DrawShape.InvalidateVisual();
		}

		private void drawEditShapeContract(object sender, RoutedEventArgs e)
		{
			PathCommands.Add(PackedData.ReadInt(1476));
			DrawShape.InvalidateVisual();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (contentLoaded)
			{
				return;
			}
			contentLoaded = PackedData.ReadInt(1480) != 0;
			Uri a = new Uri(StringTable.GetString(1789), (UriKind)PackedData.ReadInt(1484));
			Application.LoadComponent(this, a);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal Delegate CreateEventDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId - PackedData.ReadInt(1488))
			{
			case 0:
				DrawShape = (ShapeHost)target;
				break;
			case 1:
				OptionsPanel = (StackPanel)target;
				break;
			case 2:
				DrawModeRadio = (RadioButton)target;
				DrawModeRadio.Checked += new RoutedEventHandler(changeDrawErase);
				break;
			case 3:
				EraseModeRadio = (RadioButton)target;
				EraseModeRadio.Checked += new RoutedEventHandler(changeDrawErase);
				break;
			case 4:
				BrushSizeSlider = (Slider)target;
				BrushSizeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(changeBrushSize);
				break;
			case 5:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeMoveUp);
				break;
			case 6:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeMoveLeft);
				break;
			case 7:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeMoveRight);
				break;
			case 8:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeMoveDown);
				break;
			case 9:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeExpand);
				break;
			case 10:
				((Button)target).Click += new RoutedEventHandler(drawEditShapeContract);
				break;
			case 11:
				((Button)target).Click += new RoutedEventHandler(Cancel_Click);
				break;
			case 12:
				((Button)target).Click += new RoutedEventHandler(Set_Draw_Shape_Click);
				break;
			default:
				contentLoaded = PackedData.ReadInt(1492) != 0;
				break;
			}
		}
	}
}
