/*
 * Handles the main window's canvas, drag-and-drop and style controls, applying each user action to
 * the shared collage document and then redrawing. GetPictureRect fits the document's aspect ratio
 * inside a view rectangle, and GetPictureOffset adds zoom and pan on top of that fit. The mouse
 * and drop handlers use the two to turn a view point into a point on the zoomed canvas before they
 * forward it to the document. Edits follow one pattern: MarkDocumentDirty, change the document,
 * InvalidateVisual, UpdateControlsFromCollage, then NotifyEditFinished. BuildZoomedPictureVisual
 * writes normalizedViewport, and BuildSelectionVisual reads it, so the selection frame reflects
 * the most recent zoomed build.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
	public partial class MainWindow : Window, IComponentConnector
	{
		void IComponentConnector.Connect(int connectionId, object target) { }
		/// <summary>
		/// Turning the shadow on or off also enables or disables the three shadow sliders to match
		/// the layout's flag. The casts assume the document is a FreeformMosaicLayout; any other
		/// layout throws InvalidCastException here.
		/// </summary>
		private void changeDrawShadow(object sender, RoutedEventArgs e)
		{
			// While isUpdatingControls is set, this handler and the others guarded the same way
			// change nothing.
			if (isUpdatingControls)
			{
				return;
			}
			MarkDocumentDirty(true, false, "changeDrawShadow");
			FreeformMosaicLayout layout = (FreeformMosaicLayout)document;
			// IsChecked is a nullable bool, so an indeterminate (null) check box counts as off.
			layout.ShadowEnabled = ShadowCheck.IsChecked == true;
			CollageView.InvalidateVisual();
			ShadowXOffsetSlider.IsEnabled = ((FreeformMosaicLayout)document).ShadowEnabled;
			ShadowYOffsetSlider.IsEnabled = ((FreeformMosaicLayout)document).ShadowEnabled;
			ShadowBlurSlider.IsEnabled = ((FreeformMosaicLayout)document).ShadowEnabled;
		}

		/// <summary>
		/// Runs on every value change, including each step of a slider drag. The slider value is
		/// written to the layout unchanged, so the slider's own minimum and maximum are the only
		/// range applied.
		/// </summary>
		private void changeShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (isUpdatingControls)
			{
				return;
			}
			MarkDocumentDirty(true, true, "changeShadowXOffset");
			((FreeformMosaicLayout)document).ShadowOffsetX = ShadowXOffsetSlider.Value;
			CollageView.InvalidateVisual();
		}

		private void changeShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (isUpdatingControls)
			{
				return;
			}
			MarkDocumentDirty(true, true, "changeShadowYOffset");
			((FreeformMosaicLayout)document).ShadowOffsetY = ShadowYOffsetSlider.Value;
			CollageView.InvalidateVisual();
		}

		private void changeShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (isUpdatingControls)
			{
				return;
			}
			MarkDocumentDirty(true, true, "changeShadowBlur");
			((FreeformMosaicLayout)document).ShadowBlurScale = ShadowBlurSlider.Value;
			CollageView.InvalidateVisual();
		}

		/// <summary>
		/// The image list is refreshed after the removal so it matches the document. The controls
		/// are synced last, after the view has been invalidated.
		/// </summary>
		private void removeSelectedPictureOrText(object sender, RoutedEventArgs e)
		{
			if (!isUpdatingControls)
			{
				MarkDocumentDirty(true, false, "removeSelectedPictureOrText");
				document.RemoveSelectedItem();
				RefreshImageList();
				CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
		}

		public void UpdatePictureCountLabel()
		{
			// The text always ends in "Pictures": 3 names give "3 Pictures", and 1 gives "1
			// Pictures".
			CountLabel.Content = document.ImageNames.Count + " Pictures";
		}

		/// <summary>
		/// Acts only when options contain CropNewShapeImageKey. The whole source is stretched,
		/// without keeping its aspect, over a working bitmap from the document, and that bitmap is
		/// then handed to the threshold dialog through ThresholdSourceBitmap.
		/// </summary>
		public void RenderShapeCropImage(BitmapSource sourceImage, Dictionary<string, object> options)
		{
			if (options != null && options.ContainsKey(AppConstants.CropNewShapeImageKey))
			{
				RenderTargetBitmap renderTargetBitmap = document.CreateWorkingBitmap();
				System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					System.Windows.Media.Geometry geometry = new RectangleGeometry(new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
					// The opaque white fill goes down first, so transparent parts of the image
					// come out white in the bitmap.
					drawingContext.DrawGeometry(new SolidColorBrush(System.Windows.Media.Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue)), null, geometry);
					drawingContext.DrawImage(sourceImage, new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
				}
				// The using block has already closed the drawing context. WPF commits a
				// DrawingVisual's content only on close, so rendering inside the block would
				// capture nothing.
				renderTargetBitmap.Render(drawingVisual);
				ThresholdSourceBitmap = renderTargetBitmap;
				OpenThresholdDialog();
			}
		}

		/// <summary>
		/// The options keys are checked in a fixed order: CropMainPhotoKey first, then
		/// CropNewShapeImageKey, and only then the selected item. If both keys are present, the
		/// main-photo branch wins. With no options and no selection (SelectedImagePos -1), nothing
		/// happens.
		/// </summary>
		public void ApplyCrop(double placementValue, ImagePlacement placement, BitmapSource sourceImage, Dictionary<string, object> options)
		{
			if (options != null && options.ContainsKey(AppConstants.CropMainPhotoKey))
			{
				MarkDocumentDirty(true, false, "cropSelectedTo");
				document.SetMainPlacement(placement);
				RefreshShapePreview();
				RefreshOverlayCanvas();
				CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
			else if (options != null && options.ContainsKey(AppConstants.CropNewShapeImageKey))
			{
				RenderTargetBitmap renderTargetBitmap = document.CreateWorkingBitmap();
				// GetCropRect picks the source region for the placement, and the int casts
				// truncate it: an X of 10.7 becomes 10. That region is then stretched over the
				// full working bitmap on a white background, the same way RenderShapeCropImage
				// does it.
				Rect cropRect = CollageBase.GetCropRect(sourceImage, new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight), placement);
				CroppedBitmap croppedImage = new CroppedBitmap(sourceImage, new Int32Rect((int)cropRect.X, (int)cropRect.Y, (int)cropRect.Width, (int)cropRect.Height));
				System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					System.Windows.Media.Geometry geometry = new RectangleGeometry(new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
					drawingContext.DrawGeometry(new SolidColorBrush(System.Windows.Media.Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue)), null, geometry);
					drawingContext.DrawImage(croppedImage, new Rect(0.0, 0.0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
				}
				renderTargetBitmap.Render(drawingVisual);
				ThresholdSourceBitmap = renderTargetBitmap;
				OpenThresholdDialog();
			}
			else if (document.SelectedImagePos >= 0)
			{
				MarkDocumentDirty(true, false, "cropSelectedTo");
				document.ApplyPlacement(placementValue, placement);
				CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
		}

		/// <summary>
		/// Row count changes only for the grid layout, but the controls are synced for any style.
		/// No bound is checked here: the current count plus one goes to SetRowCount as it is.
		/// </summary>
		private void increaseRowCount(object sender, RoutedEventArgs e)
		{
			if (isUpdatingControls)
			{
				return;
			}
			if (document.StyleName.Equals(AppConstants.GridLayoutName))
			{
				MarkDocumentDirty(true, true, "increaseRowCount");
				int rowCount = ((MosaicGridLayout)document).GridRowCount + 1;
				((MosaicGridLayout)document).SetRowCount(rowCount);
				RefreshOverlayCanvas();
				CollageView.InvalidateVisual();
			}
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}

		private void decreaseRowCount(object sender, RoutedEventArgs e)
		{
			if (isUpdatingControls)
			{
				return;
			}
			if (document.StyleName.Equals(AppConstants.GridLayoutName))
			{
				MarkDocumentDirty(true, true, "decreaseRowCount");
				// For a grid with 1 row, this passes 0 to SetRowCount; any lower limit has to come
				// from SetRowCount or the controls.
				int rowCount = ((MosaicGridLayout)document).GridRowCount - 1;
				((MosaicGridLayout)document).SetRowCount(rowCount);
				RefreshOverlayCanvas();
				CollageView.InvalidateVisual();
			}
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}

		/// <summary>
		/// The chooser opens with the item's family, weight and style, but its size is always 14
		/// points; the item's own size is never read or changed. Cancelling leaves the item and the
		/// dirty state untouched, yet the view and controls are still refreshed.
		/// </summary>
		private void selectFontButton_Click(object sender, RoutedEventArgs e)
		{
			if (!isUpdatingControls)
			{
				CollageItem item = document.GetSelectedItem();
				if (item != null)
				{
					FontChooserWindow fontChooser = new FontChooserWindow();
					fontChooser.Owner = this;
					fontChooser.FontFamily = new System.Windows.Media.FontFamily(item.FontFamilyName);
					fontChooser.FontSize = 14.0;
					fontChooser.FontWeight = item.FontWeight;
					fontChooser.FontStyle = item.FontStyle;
					fontChooser.ShowDialog();
					if (fontChooser.DialogResult == true)
					{
						MarkDocumentDirty(true, false, "selectFontButton_Click");
						// FontFamily.Source is the family name string the dialog was given or
						// picked, and it is stored back on the item.
						item.FontFamilyName = fontChooser.FontFamily.Source;
						item.FontWeight = fontChooser.FontWeight;
						item.FontStyle = fontChooser.FontStyle;
					}
					CollageView.InvalidateVisual();
					UpdateControlsFromCollage();
					NotifyEditFinished();
				}
			}
		}

		/// <summary>
		/// Letterboxes the document inside bounds, keeping its aspect. Example: a 1000x500 document
		/// in 800x600 bounds has ratio 0.5, which is below 0.75, so width limits the fit. That
		/// gives an 800x400 rect at (0,100). Otherwise height limits the fit and the rect is
		/// centred horizontally. A zero size gives Infinity or NaN, because double division does
		/// not throw.
		/// </summary>
		public Rect GetPictureRect(Rect bounds)
		{
			double x = document.Width;
			double y = document.Height;
			Point origin;
			Size fitSize;
			if (y / x < bounds.Height / bounds.Width)
			{
				Size size = new Size(bounds.Width, bounds.Width / x * y);
				fitSize = size;
				origin = new Point(0.0, (bounds.Height - size.Height) / 2.0);
			}
			else
			{
				origin = new Point((bounds.Width - bounds.Height / y * x) / 2.0, 0.0);
				fitSize = new Size(bounds.Height / y * x, bounds.Height);
			}
			return new Rect(origin.X, origin.Y, fitSize.Width, fitSize.Height);
		}

		/// <summary>
		/// At zoom 1 with pan (0.5,0.5), scaled size equals fitted size, so the result is (-X,-Y).
		/// A view point then maps straight onto the unzoomed fitted picture.
		/// </summary>
		private Point GetPictureOffset(Rect bounds)
		{
			Rect pictureRect = GetPictureRect(bounds);
			double scaledWidth = pictureRect.Width * zoomFactor;
			double scaledHeight = pictureRect.Height * zoomFactor;
			double halfWidth = pictureRect.Width / 2.0;
			double halfHeight = pictureRect.Height / 2.0;
			Point point = new Point(scaledWidth * panOffset.X, scaledHeight * panOffset.Y);
			// Maps view coordinates to zoomed-canvas coordinates: adding the result to a view
			// point gives the canvas point. panOffset is the fraction of the zoomed picture that
			// sits at the view centre. Example: pictureRect 800x400 at (0,100), zoomFactor 2,
			// panOffset (0.5,0.5) gives (400,100), so the view centre (400,300) maps to (800,400),
			// the middle of the 1600x800 canvas.
			return new Point(0.0 - (halfWidth - point.X) - pictureRect.X, 0.0 - (halfHeight - point.Y) - pictureRect.Y);
		}

		/// <summary>
		/// Rebuilds the view from nothing: a light gray background clipped to the view, plus the
		/// whole collage drawn at zoomed size and shifted so the canvas point at the offset lands
		/// at the view's top-left.
		/// </summary>
		public void BuildZoomedPictureVisual(VisualCollection visuals, double width, double height)
		{
			visuals.Clear();
			System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
			DrawingContext drawingContext;
			using (drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.DrawRectangle(Brushes.LightGray, null, new Rect(0.0, 0.0, width, height));
			}
			drawingVisual.Clip = new RectangleGeometry(new Rect(0.0, 0.0, width, height));
			Point point = GetPictureOffset(new Rect(0.0, 0.0, width, height));
			Rect rect = new Rect(point.X, point.Y, width, height);
			Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, width, height));
			double zoomedWidth = pictureRect.Width * zoomFactor;
			double zoomedHeight = pictureRect.Height * zoomFactor;
			Rect rect2 = new Rect(0.0, 0.0, zoomedWidth, zoomedHeight);
			Rect rect3 = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
			// The view rectangle in canvas coordinates is cut down to the canvas itself. With no
			// overlap, Intersect leaves Rect.Empty, whose X and Y are +Infinity, and that carries
			// into normalizedViewport.
			rect3.Intersect(rect2);
			// Stores the visible part as fractions of the zoomed canvas. Example: a 1600x800
			// canvas with a view at (400,100) of size 800x600 gives (0.25,0.125,0.5,0.75). It is
			// set before RefreshOverlayCanvas, and BuildSelectionVisual reads it later.
			normalizedViewport = new Rect(rect3.X / zoomedWidth, rect3.Y / zoomedHeight, rect3.Width / zoomedWidth, rect3.Height / zoomedHeight);
			RefreshOverlayCanvas();
			ContainerVisual containerVisual = new ContainerVisual();
			// The offset is negated because the offset is where the view's origin falls on the
			// canvas, and the canvas has to move the other way to line up.
			containerVisual.Offset = new System.Windows.Vector(0.0 - point.X, 0.0 - point.Y);
			ContainerVisual containerVisual2 = new ContainerVisual();
			containerVisual2.Clip = new RectangleGeometry(new Rect(0.0, 0.0, zoomedWidth, zoomedHeight));
			document.DrawCollage(containerVisual2, zoomedWidth, zoomedHeight, 0.0, zoomedHeight, false, null, 0.0, 100.0);
			containerVisual.Children.Add(containerVisual2);
			drawingVisual.Children.Add(containerVisual);
			visuals.Add(drawingVisual);
		}

		/// <summary>
		/// Draws only the main image, fitted without zoom or pan, on a white background, and clips
		/// it to the fitted rectangle.
		/// </summary>
		public void BuildFitPictureVisual(VisualCollection visuals, double width, double height)
		{
			visuals.Clear();
			System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.DrawRectangle(Brushes.White, null, new Rect(0.0, 0.0, width, height));
			}
			Rect rect = GetPictureRect(new Rect(0.0, 0.0, width, height));
			ContainerVisual containerVisual = new ContainerVisual();
			containerVisual.Offset = new System.Windows.Vector(rect.X, rect.Y);
			ContainerVisual containerVisual2 = new ContainerVisual();
			containerVisual2.Clip = new RectangleGeometry(new Rect(0.0, 0.0, rect.Width, rect.Height));
			document.DrawMainImage(containerVisual2, rect.Width, rect.Height, 1.0, false);
			containerVisual.Children.Add(containerVisual2);
			drawingVisual.Children.Add(containerVisual);
			visuals.Add(drawingVisual);
		}

		/// <summary>
		/// Draws the fitted main image and marks which part the zoomed view shows. pictureBounds is
		/// updated here on every build. Example: a 400x200 fit with viewport (0.25,0.125,0.5,0.75)
		/// frames (100,25) at size 200x150.
		/// </summary>
		public void BuildSelectionVisual(VisualCollection visuals, double width, double height)
		{
			visuals.Clear();
			System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
			Rect rect = GetPictureRect(new Rect(0.0, 0.0, width, height));
			pictureBounds = rect;
			Rect rect2 = new Rect(0.0, 0.0, rect.Width, rect.Height);
			ContainerVisual containerVisual = new ContainerVisual();
			containerVisual.Offset = new System.Windows.Vector(rect.X, rect.Y);
			ContainerVisual containerVisual2 = new ContainerVisual();
			containerVisual2.Clip = new RectangleGeometry(new Rect(0.0, 0.0, rect.Width, rect.Height));
			document.DrawMainImage(containerVisual2, rect.Width, rect.Height, 1.0, false);
			System.Windows.Media.DrawingVisual drawingVisual2 = new System.Windows.Media.DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual2.RenderOpen())
			{
				Rect selectionRect = new Rect(rect2.Width * normalizedViewport.X, rect2.Height * normalizedViewport.Y, rect2.Width * normalizedViewport.Width, rect2.Height * normalizedViewport.Height);
				System.Windows.Media.Geometry geometry = new RectangleGeometry(rect2);
				System.Windows.Media.Geometry geometry2 = new RectangleGeometry(selectionRect);
				// Exclude subtracts the visible area from the full picture, leaving a frame.
				// Filling it black at alpha 180 of 255 darkens everything outside the view.
				System.Windows.Media.Geometry maskGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, geometry, geometry2);
				drawingContext.DrawGeometry(new SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 0, 0, 0)), null, maskGeometry);
				drawingContext.DrawRectangle(null, new System.Windows.Media.Pen(Brushes.Yellow, 3.0), selectionRect);
			}
			containerVisual.Children.Add(containerVisual2);
			containerVisual.Children.Add(drawingVisual2);
			drawingVisual.Children.Add(containerVisual);
			visuals.Add(drawingVisual);
		}

		/// <summary>
		/// Accepts only string data that starts with "GGGGG,", the format imageBrowser_MouseMove
		/// produces. Every field after the first is parsed as a list index. Any field that fails to
		/// parse throws, and the catch drops the whole drop silently. Example: "GGGGG,0,2" gives
		/// indexes [0,2].
		/// </summary>
		private void onScreenDrawingView_Drop(object sender, DragEventArgs e)
		{
			if (!e.Data.GetDataPresent(DataFormats.StringFormat))
			{
				return;
			}
			string text = (string)e.Data.GetData(DataFormats.StringFormat);
			if (text == null || text.Length <= 0 || !text.StartsWith("GGGGG,"))
			{
				return;
			}
			AppUtilities.Log(text);
			string[] array = text.Split(',');
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = array[i].Trim();
			}
			// A payload of just "GGGGG," splits into two fields, and the empty second one makes
			// int.Parse throw, which the catch absorbs.
			if (array.Length < 2)
			{
				return;
			}
			try
			{
				List<int> list = new List<int>();
				for (int j = 1; j < array.Length; j++)
				{
					int item = int.Parse(array[j]);
					list.Add(item);
				}
				Point position = e.GetPosition(CollageView);
				AppUtilities.Log("dropPosition.X=" + position.X + " dropPosition.Y=" + position.Y);
				HandleImageDrop(list, position, CollageView.ActualWidth, CollageView.ActualHeight);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Starts a drag while the left button is held and something is selected. The payload holds
		/// the selected indices in list order: selecting items 1 and 3 sends "GGGGG,1,3".
		/// DragDrop.DoDragDrop does not return until the drag ends.
		/// </summary>
		private void imageBrowser_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (sender == null || e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			ListBox listBox = (ListBox)sender;
			if (listBox != null && listBox.SelectedIndex != -1)
			{
				List<int> list = new List<int>();
				string text = "";
				for (int i = 0; i < listBox.Items.Count; i++)
				{
					object item = listBox.Items[i];
					if (listBox.SelectedItems.Contains(item))
					{
						list.Add(i);
						text = text + "," + i;
					}
				}
				DragDrop.DoDragDrop(listBox, "GGGGG" + text, DragDropEffects.Copy);
			}
		}

		/// <summary>
		/// Works only once the document no longer needs generating; before that it shows a message
		/// and changes nothing. The drop point goes through the same view-to-canvas mapping as the
		/// mouse handlers, using the view's current ActualWidth and ActualHeight.
		/// </summary>
		private void HandleImageDrop(List<int> indexes, Point dropPoint, double width, double height)
		{
			if (!document.NeedsGeneration)
			{
				MarkDocumentDirty(true, false, "imageDraggedFromImagesCollectionViewIndexes");
				Point offset = GetPictureOffset(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
				Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
				double zoomedWidth = pictureRect.Width * zoomFactor;
				double zoomedHeight = pictureRect.Height * zoomFactor;
				Point canvasPoint = new Point(dropPoint.X + offset.X, dropPoint.Y + offset.Y);
				document.DropImages(canvasPoint, zoomedWidth, zoomedHeight, indexes);
				CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
			else
			{
				System.Windows.MessageBox.Show(this, "Please generate the collage.", "Generate Collage", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// Setting IsPreviewing starts a drag, and onScreenDrawingView_MouseMove needs it before it
		/// sends moves to OnMouseMove. Every press marks the document dirty, whether or not the
		/// press changes anything.
		/// </summary>
		private void onScreenDrawingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			MarkDocumentDirty(true, false, "onScreenDrawingView_MouseLeftButtonDown");
			document.IsPreviewing = true;
			Point position = e.GetPosition(CollageView);
			Point offset = GetPictureOffset(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			double zoomedWidth = pictureRect.Width * zoomFactor;
			double zoomedHeight = pictureRect.Height * zoomFactor;
			Point canvasPoint = new Point(position.X + offset.X, position.Y + offset.Y);
			document.OnMouseDown(CollageView, canvasPoint, zoomedWidth, zoomedHeight, e);
			CollageView.InvalidateVisual();
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}

		private void onScreenDrawingView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			Point position = e.GetPosition(CollageView);
			Point offset = GetPictureOffset(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			double zoomedWidth = pictureRect.Width * zoomFactor;
			double zoomedHeight = pictureRect.Height * zoomFactor;
			Point canvasPoint = new Point(position.X + offset.X, position.Y + offset.Y);
			// A drag that the pointer leaving the view ended stays ended until the next press.
			if (e.LeftButton == MouseButtonState.Pressed && document.IsPreviewing)
			{
				// Called for each move event during a drag, so the dirty marking repeats many
				// times in a single drag.
				MarkDocumentDirty(false, true, "onScreenDrawingView_MouseMove");
				document.OnMouseMove(CollageView, canvasPoint, zoomedWidth, zoomedHeight);
				CollageView.InvalidateVisual();
			}
			else
			{
				// Moving with the left button up, or outside a drag, goes to OnMouseHover, not
				// to OnMouseMove.
				document.OnMouseHover(CollageView, canvasPoint, zoomedWidth, zoomedHeight);
			}
		}

		/// <summary>
		/// IsPreviewing is cleared before the release is forwarded, so any later move with the
		/// button up counts as a hover.
		/// </summary>
		private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			document.IsPreviewing = false;
			Point position = e.GetPosition(CollageView);
			Point offset = GetPictureOffset(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			double zoomedWidth = pictureRect.Width * zoomFactor;
			double zoomedHeight = pictureRect.Height * zoomFactor;
			Point canvasPoint = new Point(position.X + offset.X, position.Y + offset.Y);
			document.OnMouseUp(CollageView, canvasPoint, zoomedWidth, zoomedHeight, e);
			CollageView.InvalidateVisual();
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}

		/// <summary>
		/// Leaving the view ends any drag. It sends OnMouseUp with a point a million units above
		/// and left of the origin, far outside the canvas, and with null event args, so OnMouseUp
		/// has to accept null args.
		/// </summary>
		private void onScreenDrawingView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			document.IsPreviewing = false;
			Rect pictureRect = GetPictureRect(new Rect(0.0, 0.0, CollageView.ActualWidth, CollageView.ActualHeight));
			double zoomedWidth = pictureRect.Width * zoomFactor;
			double zoomedHeight = pictureRect.Height * zoomFactor;
			document.OnMouseUp(CollageView, new Point(-1000000.0, -1000000.0), zoomedWidth, zoomedHeight, null);
			CollageView.InvalidateVisual();
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}

		/// <summary>
		/// The Collage Type combo index of the layout: grid 1, hexagon 2 to 6 by its shape. Any other
		/// style or unknown shape gives 0.
		/// </summary>
		public int GetCollageTypeIndex()
		{
			if (document.StyleName.Equals(AppConstants.GridLayoutName))
			{
				return 1;
			}
			if (document.StyleName.Equals(AppConstants.HexagonLayoutName))
			{
				// The index does not follow the enum order: Value2 gives 2, Value0 gives 3, Value1
				// gives 4, Value3 gives 5 and Value4 gives 6.
				if (((MosaicGenerator)document).Shape == FiveLevelMode.Value0)
				{
					return 3;
				}
				if (((MosaicGenerator)document).Shape == FiveLevelMode.Value1)
				{
					return 4;
				}
				if (((MosaicGenerator)document).Shape == FiveLevelMode.Value2)
				{
					return 2;
				}
				if (((MosaicGenerator)document).Shape == FiveLevelMode.Value3)
				{
					return 5;
				}
				if (((MosaicGenerator)document).Shape == FiveLevelMode.Value4)
				{
					return 6;
				}
				return 0;
			}
			return 0;
		}

		/// <summary>
		/// Returns the index of the first paper size whose pixel size matches the document in
		/// either orientation, with an equal resolution, or -1 if none does. Example: a 2400x3000
		/// paper matches a 3000x2400 document at the same resolution.
		/// </summary>
		public int FindPaperSizeIndex()
		{
			for (int i = 0; i < paperSizes.Count; i++)
			{
				PaperSize paperSize = (PaperSize)paperSizes[i];
				if (((paperSize.HeightPixels == document.Height && paperSize.WidthPixels == document.Width) || (paperSize.HeightPixels == document.Width && paperSize.WidthPixels == document.Height)) && paperSize.Resolution == document.Resolution)
				{
					return i;
				}
			}
			return -1;
		}

		public void NotifyEditFinished()
		{
		}
	}
}
