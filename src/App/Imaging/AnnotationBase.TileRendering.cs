/*
 * Draws a bitmap into a rectangle, either as a new DrawingVisual handed to a container or straight
 * onto a caller's DrawingContext, and exactly one of the two must be supplied. Both render methods
 * size and place the image so that the region returned by ComputeClippedRect lands on bounds, then
 * draw into target. RenderTileFromPath also chooses its bitmap (BackgroundImage or LoadImage), may
 * reload it at a decode size, and applies a corner radius. The rest of the class part copies state
 * from another annotation, loads bitmaps from file or ImageCache, and serializes the map built by
 * ToDictionary to JSON and bytes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
	internal abstract partial class AnnotationBase
	{
		private void RenderTileFromPath(ContainerVisual container, DrawingContext context, string path, bool fromFile, bool useBackground, Rect bounds, ImageAlignment alignment, double opacity, double cornerRadius)
		{
            // Callers must pick exactly one output: both arguments set throws here, and neither
            // set throws below, so the later branches can rely on exactly one being non-null.
            if (container != null && context != null)
            {
                throw CrestHolder.Invoke(
                    StringTable.GetString(26733));
            }

            if (container == null && context == null)
            {
                throw CrestHolder.Invoke(
                    StringTable.GetString(26836));
            }

            BitmapImage bitmapImage = null;
            if (useBackground)
            {
                bitmapImage = BackgroundImage;
            }
            else
            {
                // Any path-based load here comes before layout, so target is measured from this
                // bitmap even if it is reloaded further down.
                bitmapImage = LoadImage(path,
                    PackedData.ReadInt(15804) != 0,
                    PackedData.ReadInt(15808));
            }

            // A null bitmap makes the method draw nothing and return without error.
            if (bitmapImage != null)
            {
                Rect clipped = ComputeClippedRect(bitmapImage, bounds,
                    alignment);
                // width scales the image so the clipped region fills bounds: with
                // PrismHolder(bounds)=200, PrismHolder(clipped)=50 and WrenHolder(image)=100,
                // width = 200 / 0.5 = 400.
                double width = PrismHolder.Invoke(ref bounds) / (
                                PrismHolder.Invoke(ref clipped) /
                                WrenHolder.Call(bitmapImage));
                // height keeps the image's own SingletonHolder060-to-WrenHolder ratio; with 80 and
                // 100 and width 400 this gives 320.
                double height = width * (SingletonHolder060.Call(bitmapImage) /
                                     WrenHolder.Call(bitmapImage));
                // The clipped offset is scaled by width / WrenHolder and subtracted, shifting the
                // image so the region starts at bounds: bounds 10, clipped 25, width 400,
                // WrenHolder 100 gives 10 - 100 = -90.
                var x =
                    SharedHolder17.Invoke(ref
                        bounds) - SharedHolder17.Invoke(
                        ref clipped) *
                    width / WrenHolder.Call(bitmapImage);
                var y =
                    SharedHolder28.Invoke(ref
                        bounds) - SharedHolder28.Invoke(
                        ref clipped) *
                    height / SingletonHolder060.Call(bitmapImage);
                Rect target = default(Rect);
                Holder036.Invoke(ref target, x,
                    y, width, height);
                // The reload uses the computed height as its decode size but does not change
                // target, which was already fixed from the first bitmap.
                if (fromFile)
                {
                    bitmapImage = LoadImage(path,
                        PackedData.ReadInt(15812) != 0, (int)height);
                }

                // The constant radius is replaced by cornerRadius only when cornerRadius reaches
                // the threshold read next.
                double radius = PackedData.ReadDouble(15816);
                if (cornerRadius >= PackedData.ReadDouble(15824))
                {
                    radius = cornerRadius;
                }

                // On this path opacity is applied to the new visual; the direct-context path below
                // never uses opacity.
                if (container != null)
                {
                    DrawingVisual drawingVisual = Holder025.Invoke();
                    DrawingContext drawingContext = InstanceHolder38.Call(drawingVisual);
                    try
                    {
                        // The value built from bounds and radius goes on the context before the
                        // image is drawn, and InstanceHolder66 follows the drawing, so the two
                        // calls stay paired around it.
                        SingletonHolder0422.Call(drawingContext,
                            SharedHolder103.Invoke(bounds,
                                radius, radius));
                        ElmHolder.Call(drawingContext, bitmapImage,
                            target);
                        InstanceHolder66.Call(drawingContext);
                    }
                    finally
                    {
                        // The finally block runs the closing call even when drawing throws, so the
                        // visual's context is not left open.
                        if (drawingContext != null)
                        {
                            SingletonHolder094.Call(drawingContext);
                        }
                    }

                    SingletonHolder0952.Call(drawingVisual,
                        opacity);
                    InstanceHolder62.Call(
                        SingletonHolder031.Call(container),
                        drawingVisual);
                }
				else
				{
					if (context != null)
					{
						SingletonHolder0422.Call(context,
							SharedHolder103.Invoke(bounds,
								radius, radius));
						ElmHolder.Call(context, bitmapImage,
							target);
						InstanceHolder66.Call(context);
					}
				}
			}
		}

        /// <summary>
        /// Same layout as RenderTileFromPath, but with no radius step or reload; the image is taken
        /// as given and is not null-checked before ComputeClippedRect.
        /// </summary>
        private void RenderTileImage(ContainerVisual container, DrawingContext context, BitmapImage image, Rect bounds, ImageAlignment alignment, double opacity)
        {
            if (container != null && context != null)
            {
                throw CrestHolder.Invoke(
                    StringTable.GetString(26931));
            }

            if (container == null && context == null)
            {
                throw CrestHolder.Invoke(
                    StringTable.GetString(27038));
            }

            Rect clipped = ComputeClippedRect(image, bounds,
                alignment);
            double width = PrismHolder.Invoke(ref bounds) / (
                            PrismHolder.Invoke(ref clipped) /
                            WrenHolder.Call(image));
            double height = width * (SingletonHolder060.Call(image) /
                                 WrenHolder.Call(image));
            double x = SharedHolder17.Invoke(ref bounds) -
                         SharedHolder17.Invoke(ref clipped) * width /
                         WrenHolder.Call(
                             image);
            double y = SharedHolder28.Invoke(ref bounds) -
                         SharedHolder28.Invoke(ref clipped) * height /
                         SingletonHolder060.Call(
                             image);
            Rect target = default(Rect);
            Holder036.Invoke(ref target, x, y, width, height);
            if (container != null)
            {
                DrawingVisual drawingVisual = Holder025.Invoke();
                DrawingContext drawingContext = InstanceHolder38.Call(drawingVisual);
                try
                {
                    ElmHolder.Call(drawingContext, image,
                        target);
                }
                finally
                {
                    if (drawingContext != null)
                    {
                        SingletonHolder094.Call(drawingContext);
                    }
                }

                SingletonHolder0952.Call(drawingVisual,
                    opacity);
                InstanceHolder62.Call(
                    SingletonHolder031.Call(container),
                    drawingVisual);
            }
            else
            {
                if (context != null)
                {
                    ElmHolder.Call(context, image, target);
                }
            }
        }

        /// <summary>
        /// Routes to the shared method with no container, so drawing goes straight onto context and
        /// opacity is ignored.
        /// </summary>
        public void RenderTileImage(DrawingContext context, BitmapImage image, Rect bounds, ImageAlignment alignment, double opacity)
        {
            RenderTileImage(null, context, image, bounds, alignment, opacity);
        }

        /// <summary>
        /// Routes to the shared method with no context, so a new visual carrying opacity is added
        /// through container.
        /// </summary>
        public void RenderTileImage(ContainerVisual container, BitmapImage image, Rect bounds, ImageAlignment alignment, double opacity)
        {
            RenderTileImage(container, null, image, bounds, alignment, opacity);
        }

        public Rect ComputeClipRect(Rect bounds)
        {
            // The IconHelp-based rectangle is returned only when bounds exceed IconHelp by the
            // margins in both checks; otherwise the fixed rectangle at the end is used.
            if (PrismHolder.Invoke(ref bounds)
                > WrenHolder.Call(IconHelp)
                + PackedData.ReadDouble(15832))
            {
                if (SelfHolder066.Invoke(ref bounds)
                    > SingletonHolder060.Call(IconHelp)
                    + PackedData.ReadDouble(15840))
                {
                    // The y value is bounds' y plus SelfHolder066(bounds) minus a margin and the
                    // IconHelp measure, which places the rectangle against the far edge of bounds,
                    // with x moved in by a constant.
                    return new Rect(
                        SharedHolder17.Invoke(ref
                            bounds) +
                        PackedData.ReadDouble(15848),
                        SharedHolder28.Invoke(ref
                            bounds) +
                        SelfHolder066.Invoke(ref
                            bounds) -
                        PackedData.ReadDouble(15856) -
                        SingletonHolder060.Call(IconHelp),
                        WrenHolder.Call(IconHelp),
                        SingletonHolder060.Call(IconHelp)
                    );
                }
            }

            return new Rect(
                PackedData.ReadDouble(15864),
                PackedData.ReadDouble(15872), PackedData.ReadDouble(15880), PackedData.ReadDouble(15888));
        }

		/// <summary>
		/// source is dereferenced without a check, so a null source throws NullReferenceException;
		/// both objects must also be Shape for the final cast.
		/// </summary>
		public void CopyFrom(AnnotationBase source)
		{
			IsDirty = source.IsDirty;
			BackgroundColor = source.BackgroundColor;
			ImageBytes = source.ImageBytes;
			BackgroundImage = source.BackgroundImage;
			CachedBitmap = source.CachedBitmap;
			BackgroundAlignment = source.BackgroundAlignment;
			BackgroundMode = source.BackgroundMode;
			Height = source.Height;
			Width = source.Width;
			Resolution = source.Resolution;
			Children = source.Children;
			((Shape)this).CellSpacing = ((Shape)source).CellSpacing;
		}

		/// <summary>
		/// decodeSize is used only on the file path; the cache lookup goes by path alone.
		/// </summary>
		public BitmapImage LoadImage(string path, bool fromFile, int decodeSize)
		{
			if (fromFile)
			{
				BitmapImage result = GeometryHelper.LoadBitmap(path, PackedData.ReadInt(15896) != 0, decodeSize);
				return result;
			}
			return InstanceHolder88.Call(ImageCache, path);
		}

		public string SerializeToJson(bool full)
		{
			// The map is rebuilt on each call, so the JSON reflects current state, and the
			// Formatting value comes from packed data.
			Dictionary<object, object> value = BuildSettingsMap(full);
			string result = SharedHolder50.Invoke(value, (Newtonsoft.Json.Formatting)PackedData.ReadInt(15900));
			return result;
		}

		private Dictionary<object, object> BuildSettingsMap(bool full)
		{
			// ToDictionary fills this fresh, empty dictionary, and full decides what it contains.
			Dictionary<object, object> dictionary = new Dictionary<object, object>();
			return ToDictionary(dictionary, full);
		}

		public byte[] SerializeToBytes()
		{
			// The full flag is fixed by packed data here, so callers of this method cannot choose
			// it.
			string value = SerializeToJson(PackedData.ReadInt(15904) != 0);
			return Holder082.Call(YonderHolder.Invoke(), value);
		}
	}
}
