/*
 * Builds an annotation's picture as a stack of child visuals inside a ContainerVisual. Children
 * are added in a fixed order, so later ones draw over earlier ones: content, an optional rotated
 * label pattern, a tile layer that may carry a cached-bitmap opacity mask, an optional extra
 * layer, the grid, and, for small renders, an optional repeated text pattern plus a corner image.
 * Most numbers, switches, colours and strings come from PackedData and StringTable lookups, so
 * which branches run depends on those stored values. SwapRange separately exchanges Height and
 * Width according to a direction code.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    internal abstract partial class AnnotationBase
    {
        public void Render(ContainerVisual drawingContext, double w, double h, double crop_w, double crop_h, bool small, BackgroundWorker worker, double progress_start, double progress_end)
        {
            // For small renders IsAnimating is overwritten from a stored value before anything
            // reads it, so the mask, layer and overlay checks below all see that value.
            if (small)
              IsAnimating = PackedData.ReadInt(16128) != 0;

            // Content is the first child added, so everything added afterwards is drawn on top of
            // it.
            RenderContent(drawingContext, w, h, small);

            if (small)
            {
                // The label pattern is drawn only when the edition value equals the stored number.
                if ((int)DisplayContext.GetEdition() == PackedData.ReadInt(16132))
                {
                    RenderLabel(drawingContext, w, h, small);
                }
            }

            DrawingVisual draw1 = new DrawingVisual();

            // The mask applies only in one stored Mode, only with a background image, and only
            // when not animating.
            if ((int)Mode == PackedData.ReadInt(16136) && BackgroundImage != null && !IsAnimating)
            {
                // CachedBitmap is filled lazily by RenderImage(). The second null check covers the
                // case where it stays null, and then draw1 is left unmasked.
                if (CachedBitmap == null)
                {
                    RenderImage();
                }

                if (CachedBitmap != null)
                {
                    ImageBrush brush = new ImageBrush(CachedBitmap);
                    brush.Stretch = (Stretch)PackedData.ReadInt(16140);
                    brush.ViewportUnits = (BrushMappingMode)PackedData.ReadInt(16144);
                    // The mask viewport is w by h at a stored offset, while stretch and units also
                    // come from stored values, so the mask's placement depends on all of them.
                    brush.Viewport = new Rect(PackedData.ReadDouble(16148), PackedData.ReadDouble(16156), w, h);
                    draw1.OpacityMask = brush;
                }
            }

            // Tiles go into draw1 after its mask is set, and the worker and progress range are
            // passed through unchanged.
            RenderTiles(draw1, w, h, crop_w, crop_h, small, worker, progress_start, progress_end);

            int a1 = drawingContext.Children.Add(draw1);

            // The second layer is added only for full-size, animating renders that have a
            // background image.
            if (IsAnimating && !small && BackgroundImage != null)
            {
                DrawingVisual draw2 = new DrawingVisual();

                RenderLayer(draw2, w, h, PackedData.ReadDouble(16164), small);

                int b1 = drawingContext.Children.Add(draw2);
            }

            // This calls the four-argument overload, not this method, so there is no recursion
            // here.
            Render(drawingContext, w, h, small);

            DrawingVisual draw = new DrawingVisual();

            // RenderGrid is an empty virtual in this class, so draw stays empty unless a subclass
            // overrides it.
            RenderGrid(draw, w, h, crop_w, crop_h, small);

            int a = drawingContext.Children.Add(draw);

            // This equals !small && (NotGenerated || IsAnimating).
            if ((NotGenerated && !small) || (IsAnimating && !small))
            {
                RenderLayer(drawingContext, w, h, small);
            }

            if (small)
            {
                if ((int)DisplayContext.GetEdition() == PackedData.ReadInt(16172))
                {
                    if (DisplayContext.IsRestricted())
                    {
                            string duplicated = StringTable.GetString(27584);

                            double infoSize = Math.Min(w, h);

                            // Font size grows linearly with the shorter side: with stored factor k
                            // and divisor d, a 400 by 300 render gets k * 300 / d.
                            double fontSizeV = PackedData.ReadDouble(16176) * (infoSize / PackedData.ReadDouble(16184));

                            FormattedText trueDuplicate = new FormattedText(duplicated, CultureInfo.CurrentCulture, (FlowDirection)PackedData.ReadInt(16192), new Typeface(new FontFamily(StringTable.GetString(27673)), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSizeV, new SolidColorBrush(Color.FromRgb((byte)PackedData.ReadInt(16196), (byte)PackedData.ReadInt(16200), (byte)PackedData.ReadInt(16204))));
                            // Both texts share the string, font and size and differ only in stored
                            // flow direction and colour, so either one can be drawn at any grid
                            // point.
                            FormattedText falseDuplicate = new FormattedText(duplicated, CultureInfo.CurrentCulture, (FlowDirection)PackedData.ReadInt(16208), new Typeface(new FontFamily(StringTable.GetString(27673)), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSizeV, new SolidColorBrush(Color.FromRgb((byte)PackedData.ReadInt(16212), (byte)PackedData.ReadInt(16216), (byte)PackedData.ReadInt(16220))));
                            // Columns are the number of whole text widths that fit across w, for
                            // example 400 / 90 truncates to 4.
                            int textsX = (int) (w / trueDuplicate.Width);

                        if (textsX < PackedData.ReadInt(16224))
                        {
                            textsX = PackedData.ReadInt(16228);
                        }

                        // Rows are the whole text heights that fit in h, divided by a stored
                        // number.
                        int textsY = (int)(h / trueDuplicate.Height);

                        textsY /= PackedData.ReadInt(16232);

                        // Both counts are raised to stored minimums before they are used as
                        // divisors for the cell size.
                        if (textsY < PackedData.ReadInt(16236))
                        {
                            textsY = PackedData.ReadInt(16240);
                        }

                        bool u = PackedData.ReadInt(16244) != 0;

                        for (int i = PackedData.ReadInt(16248); i < textsX; i += PackedData.ReadInt(16280))
                        {
                            for (int y = PackedData.ReadInt(16252); y < textsY; y += PackedData.ReadInt(16276))
                            {
                                DrawingVisual draw3 = new DrawingVisual();

                                using (DrawingContext drawingContext4 = draw3.RenderOpen())
                                {
                                    // Each text sits at a stored offset plus its cell index times
                                    // the cell size, which is w / textsX across and h / textsY
                                    // down.
                                    Point p = new Point(PackedData.ReadDouble(16256) + w / textsX * i, PackedData.ReadDouble(16264) + h / textsY * y);

                                    if (u)
                                    {
                                        drawingContext4.DrawText(falseDuplicate, p);
                                    }
                                    else
                                    {
                                        drawingContext4.DrawText(trueDuplicate, p);
                                    }
                                }

                                // Every text gets its own DrawingVisual child rather than sharing
                                // one.
                                int a3 = drawingContext.Children.Add(draw3);

                                // u becomes true exactly when its old value as 0 or 1 equals the
                                // stored number, so it either flips or holds depending on that
                                // number.
                                u = (u ? 1 : 0) == PackedData.ReadInt(16272);
                            }
                        }
                    }

                    // The corner image is drawn for the matching edition whether or not the
                    // restricted text was added.
                    RenderImage(drawingContext, w, h, small);
                }    
            }
        }

        public virtual void RenderGrid(ContainerVisual drawingContext, double w, double h, double crop_w, double crop_h, bool small)
        {
        }

        /// <summary>
        /// Tiles a rotated label across the area, choosing between two colourings by the position
        /// of each cell.
        /// </summary>
        public void RenderLabel(ContainerVisual drawingContext, double w, double h, bool small)
        {
            string label = StringTable.GetString(27688);

            double infoSize = Math.Min(w, h);

            double fontSizeV = PackedData.ReadDouble(16284) * (infoSize / PackedData.ReadDouble(16292));

            FormattedText darkText = new FormattedText(label, CultureInfo.CurrentCulture, (FlowDirection)PackedData.ReadInt(16300), new Typeface(new FontFamily(StringTable.GetString(27673)), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSizeV, new SolidColorBrush(Color.FromRgb((byte)PackedData.ReadInt(16304), (byte)PackedData.ReadInt(16308), (byte)PackedData.ReadInt(16312))));
            FormattedText lightText = new FormattedText(label, CultureInfo.CurrentCulture, (FlowDirection)PackedData.ReadInt(16316), new Typeface(new FontFamily(StringTable.GetString(27673)), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSizeV, new SolidColorBrush(Color.FromRgb((byte)PackedData.ReadInt(16320), (byte)PackedData.ReadInt(16324), (byte)PackedData.ReadInt(16328))));

            // Same sizing as the overlay: whole text widths across w, divided by a stored number,
            // then raised to a stored minimum.
            int textsX = (int)(w / darkText.Width);

            textsX /= PackedData.ReadInt(16332);

            if (textsX < PackedData.ReadInt(16336))
            {
                textsX = PackedData.ReadInt(16340);
            }

            int textsY = (int)(h / darkText.Height);

            textsY /= PackedData.ReadInt(16344);

            if (textsY < PackedData.ReadInt(16348))
            {
                textsY = PackedData.ReadInt(16352);
            }

            // Loop bounds are stored multiples of the counts, and the steps are stored values too.
            for (int x = PackedData.ReadInt(16356) * textsX; x < PackedData.ReadInt(16436) * textsX; x += PackedData.ReadInt(16432))
            {
                for (int y = PackedData.ReadInt(16360) * textsY; y < PackedData.ReadInt(16428) * textsY; y += PackedData.ReadInt(16424))
                {
                    bool alternate;

                    // Math.Abs keeps these remainder checks consistent when x or y is negative,
                    // because C# % keeps the sign of the dividend.
                    if (Math.Abs(x) % PackedData.ReadInt(16368) == 0 && Math.Abs(y) % PackedData.ReadInt(16372) == 0
                        || Math.Abs(x) % PackedData.ReadInt(16376) == PackedData.ReadInt(16380) && Math.Abs(y) % PackedData.ReadInt(16384) == PackedData.ReadInt(16388))
                    {
                        alternate = PackedData.ReadInt(16392) != 0;
                    }
                    else
                    {
                        alternate = PackedData.ReadInt(16396) != 0;
                    }

                    DrawingVisual draw = new DrawingVisual();

                    using (DrawingContext context = draw.RenderOpen())
                    {
                        // The rotation is about the visual's origin and is pushed before drawing,
                        // so the computed point p is rotated along with the glyphs.
                        context.PushTransform(new RotateTransform(PackedData.ReadDouble(16400)));

                        Point p = new Point(PackedData.ReadDouble(16408) + w / textsX * x, PackedData.ReadDouble(16416) + h / textsY * y);

                        if (alternate)
                        {
                            context.DrawText(lightText, p);
                        }
                        else
                        {
                            context.DrawText(darkText, p);
                        }
                    }

                    int added = drawingContext.Children.Add(draw);
                }
            }
        }

        public void RenderImage(ContainerVisual drawingContext, double w, double h, bool small)
        {
            // The image is loaded from a URI held in StringTable.
            BitmapImage logo = new BitmapImage(new Uri(StringTable.GetString(27727)));

            DrawingVisual draw = new DrawingVisual();

            using (DrawingContext context = draw.RenderOpen())
            {
                if (logo != null)
                {
                    double shortLength = Math.Min(w, h);

                    // The image width is the shorter side divided by a stored divisor.
                    double side = shortLength / PackedData.ReadDouble(16440);

                    // The height keeps the pixel aspect ratio, scaled by a stored factor: a 200 by
                    // 100 image with side 50 gives 25 times that factor.
                    double scale = side * (logo.PixelHeight * PackedData.ReadDouble(16448) / logo.PixelWidth);

                    // The image is anchored to the bottom-right corner, inset by stored margins.
                    context.DrawImage(logo, new Rect(w - PackedData.ReadDouble(16456) - side,
                        h - PackedData.ReadDouble(16464) - scale, side, scale));
                }
                else
                {
                    context.DrawRectangle(Brushes.White, null, new Rect(PackedData.ReadDouble(16472),
                        PackedData.ReadDouble(16480), w, h));
                }
            }

            int a = drawingContext.Children.Add(draw);
        }

        /// <summary>
        /// Puts Height and Width in the orientation asked for by direction; the swap is done
        /// through a long temporary.
        /// </summary>
        public virtual void SwapRange(int direction)
        {
            // The selection is cleared even when no swap happens.
            ClearSelectionIndices();

            if (direction == 0)
            {
                // Direction 0 only swaps a taller-than-wide size. Square sizes are never swapped in
                // either branch.
                if (Height > Width)
                {
                    long temp = Height;
                    Height = Width;
                    Width = temp;
                    return;
                }
            }
            else if (direction == PackedData.ReadInt(16488) && Height < Width)
            {
                // The stored direction code swaps only a wider-than-tall size, which mirrors
                // direction 0.
                long temp = Height;
                Height = Width;
                Width = temp;
            }
        }
    }
}
