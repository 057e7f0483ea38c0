using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging {
	internal abstract partial class AnnotationBase {

		public Size ComputeFitSize(BitmapImage image, Point point, Size frameSize) {
			// Base height follows the image's height-to-width ratio, so only the width is fixed.
			Size baseSize = new Size(PackedData.ReadDouble(15372), SingletonHolder060.Invoke(image) * PackedData.ReadDouble(15380) / WrenHolder.Invoke(image));
			double maxWidth;
			double maxHeight;
			// The point's quadrant decides which edges bound the picture. Each limit scales with
			// the distance from the point to the edge on its side of the split.
			if (point.X <= baseSize.Width / PackedData.ReadDouble(15388) && point.Y <= baseSize.Height / PackedData.ReadDouble(15396)) {
				maxWidth = PackedData.ReadDouble(15404) * point.X;
				maxHeight = PackedData.ReadDouble(15412) * point.Y;
			} else if (point.X <= baseSize.Width / PackedData.ReadDouble(15420) && point.Y >= baseSize.Height / PackedData.ReadDouble(15428)) {
				maxWidth = PackedData.ReadDouble(15436) * point.X;
				maxHeight = PackedData.ReadDouble(15444) * (baseSize.Height - point.Y);
			} else if (point.X >= baseSize.Width / PackedData.ReadDouble(15452) && point.Y <= baseSize.Height / PackedData.ReadDouble(15460)) {
				maxWidth = PackedData.ReadDouble(15468) * (baseSize.Width - point.X);
				maxHeight = PackedData.ReadDouble(15476) * point.Y;
			} else {
				maxWidth = PackedData.ReadDouble(15484) * (baseSize.Width - point.X);
				maxHeight = PackedData.ReadDouble(15492) * (baseSize.Height - point.Y);
			}
			double width;
			double height;
			// Keeps the frame's aspect without exceeding either limit. For example, a 4x3 frame
			// with limits of 200x100 gives height 100 and width 133.3. A zero frame height yields
			// infinity or NaN, not an exception.
			if (frameSize.Width / frameSize.Height < maxWidth / maxHeight) {
				height = maxHeight;
				width = height * (frameSize.Width / frameSize.Height);
			} else {
				width = maxWidth;
				height = width * (frameSize.Height / frameSize.Width);
			}
			return new Size(width, height);
		}

		public static Rect ComputeArrangedRect(Size containerSize, Size contentSize, ImageAlignment alignment) {
			// This writes into alignment. It is a reference type, since it is null-checked
			// elsewhere, so the caller's Scale is changed by this call.
			if (alignment.Scale < PackedData.ReadDouble(15500)) {
				if (containerSize.Width / containerSize.Height > contentSize.Width / contentSize.Height) {
					// Makes the content fill the container's height. For example, a 400x200
					// container and 100x100 content give scale 0.5, width 200 and height 200.
					alignment.Scale = contentSize.Width / contentSize.Height * (containerSize.Height / containerSize.Width);
				} else {
					alignment.Scale = PackedData.ReadDouble(15508);
				}
			}
			double width = containerSize.Width * alignment.Scale;
			double height = width * (contentSize.Height / contentSize.Width);
			double x = containerSize.Width * alignment.CenterX - width / PackedData.ReadDouble(15516);
			double y = containerSize.Height * alignment.CenterY - height / PackedData.ReadDouble(15524);
			// If the placed rect overshoots the container beyond a tolerance, it is shrunk using
			// the same quadrant limits as ComputeFitSize. It is then re-anchored on the same point
			// and keeps the content's aspect.
			if (x < PackedData.ReadDouble(15532) || y < PackedData.ReadDouble(15540) || x + width > containerSize.Width + PackedData.ReadDouble(15548) || y + height > containerSize.Height + PackedData.ReadDouble(15556)) {
				double scaleX;
				double scaleY;
				if (alignment.CenterX <= PackedData.ReadDouble(15564) && alignment.CenterY <= PackedData.ReadDouble(15572)) {
					scaleX = PackedData.ReadDouble(15580) * alignment.CenterX;
					scaleY = PackedData.ReadDouble(15588) * alignment.CenterY;
				} else if (alignment.CenterX <= PackedData.ReadDouble(15596) && alignment.CenterY >= PackedData.ReadDouble(15604)) {
					scaleX = PackedData.ReadDouble(15612) * alignment.CenterX;
					scaleY = PackedData.ReadDouble(15620) * (PackedData.ReadDouble(15628) - alignment.CenterY);
				} else if (alignment.CenterX >= PackedData.ReadDouble(15636) && alignment.CenterY <= PackedData.ReadDouble(15644)) {
					scaleX = PackedData.ReadDouble(15652) * (PackedData.ReadDouble(15660) - alignment.CenterX);
					scaleY = PackedData.ReadDouble(15668) * alignment.CenterY;
				} else {
					scaleX = PackedData.ReadDouble(15676) * (PackedData.ReadDouble(15684) - alignment.CenterX);
					scaleY = PackedData.ReadDouble(15692) * (PackedData.ReadDouble(15700) - alignment.CenterY);
				}
				if (contentSize.Width / contentSize.Height < scaleX * containerSize.Width / (scaleY * containerSize.Height)) {
					height = scaleY * containerSize.Height;
					width = height * (contentSize.Width / contentSize.Height);
					x = containerSize.Width * alignment.CenterX - width / PackedData.ReadDouble(15708);
					y = containerSize.Height * alignment.CenterY - height / PackedData.ReadDouble(15716);
				} else {
					width = scaleX * containerSize.Width;
					height = width * (contentSize.Height / contentSize.Width);
					x = containerSize.Width * alignment.CenterX - width / PackedData.ReadDouble(15724);
					y = containerSize.Height * alignment.CenterY - height / PackedData.ReadDouble(15732);
				}
			}
			return new Rect(x, y, width, height);
		}

		public static Rect ComputeImageRect(BitmapSource image, Size contentSize, ImageAlignment alignment) {
			// Width and height are taken from the two holders in this order, the same as in
			// ComputeClippedRect.
			Size imageSize = new Size(WrenHolder.Invoke(image), SingletonHolder060.Invoke(image));
			return ComputeArrangedRect(imageSize, contentSize, alignment);
		}

		public static Rect ComputeClippedRect(BitmapSource image, Rect bounds, ImageAlignment alignment) {
			Size imageSize = new Size(WrenHolder.Invoke(image), SingletonHolder060.Invoke(image));
			Rect result;
			if (alignment != null) {
				result = ComputeImageRect(image, bounds.Size, alignment);
			} else {
				Rect rect = new Rect(PackedData.ReadDouble(15740), PackedData.ReadDouble(15748), imageSize.Width, imageSize.Height);
				double x;
				double y;
				// Here the image is relatively wider than the bounds, so only its width is
				// trimmed; otherwise only its height is. The offsets are negated, moving the image
				// left or up.
				if (imageSize.Height / imageSize.Width < bounds.Height / bounds.Width) {
					x = (imageSize.Width - bounds.Width * (imageSize.Height / bounds.Height)) / PackedData.ReadDouble(15756);
					y = PackedData.ReadDouble(15764);
				} else {
					x = PackedData.ReadDouble(15772);
					y = (imageSize.Height - bounds.Height * (imageSize.Width / bounds.Width)) / PackedData.ReadDouble(15780);
				}
				result = Rect.Offset(rect, -x, -y);
			}
			return result;
		}

		/// <summary>
		/// Exactly one of container and drawingContext goes to RenderTileFromPath; the other is
		/// null.
		/// </summary>
		public void DrawImage(DrawingContext drawingContext, string path, bool firstFlag, bool secondFlag, Rect bounds, ImageAlignment alignment, double firstValue, double secondValue) {
			this.RenderTileFromPath(null, drawingContext, path, firstFlag, secondFlag, bounds, alignment, firstValue, secondValue);
		}

		public void DrawImage(ContainerVisual container, string path, bool firstFlag, bool secondFlag, Rect bounds, ImageAlignment alignment, double firstValue, double secondValue) {
			this.RenderTileFromPath(container, null, path, firstFlag, secondFlag, bounds, alignment, firstValue, secondValue);
		}

		public void DrawImage(ContainerVisual container, string path, bool firstFlag, bool secondFlag, Rect bounds, ImageAlignment alignment, double firstValue) {
			this.DrawImage(container, path, firstFlag, secondFlag, bounds, alignment, firstValue, PackedData.ReadDouble(15788));
		}

		public void CropBackgroundImage() {
			ImageRenderer renderer = new ImageRenderer();
			SingletonHolder074.Invoke(renderer, ActiveToolbar);
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add(StringTable.GetString(14914), StringTable.GetString(14914));
			// The casts make the page proportion a floating-point ratio, so a zero Height gives
			// infinity or NaN rather than throwing.
			renderer.Render(this.BackgroundImage, (double)this.Width / (double)this.Height, this.BackgroundAlignment, PackedData.ReadInt(15796) != 0, (Option)PackedData.ReadInt(15800), dictionary);
		}
	}
}
