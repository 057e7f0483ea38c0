/*
 * Renders the annotation's child items into a ContainerVisual and answers several index and type
 * queries for the annotation. Render walks Children by index. For each item it builds one
 * DrawingVisual for a filled rectangle and one for the item's formatted text, which also carries
 * any selection or highlight outline. If the item has a shadow, each visual gets a
 * DropShadowEffect scaled by the output width, and the two visuals are then passed to the
 * container, fill first. When HasHighlight and HasOverlay are both set outside export, a last
 * visual draws lines at positions taken from UndoStack and LowerValues. The boolean helpers
 * compare CurrentIndex and SelectedImageIndex with values read from PackedData, and
 * BuildDescription combines the counts from Items, CountDistinctNames and CountEntries into one
 * text.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace App.Imaging
{
    internal abstract partial class AnnotationBase
    {
        /// <summary>
        /// width and height are the output size, while each item's bounds and text also use the
        /// annotation's own Width and Height. forExport suppresses the selection outline, handles,
        /// highlight and grid, and picks the export RenderingBias for shadows.
        /// </summary>
        public void Render(ContainerVisual container, double width, double height, bool forExport)
        {
            Rect textRect = default(Rect);
            // Returns before any visual is created when SingletonHolder019 on Children gives no
            // more than the stored bound; the loop below uses the same call as its upper limit.
            if (SingletonHolder019.Call(Children) <= PackedData.ReadInt(17016))
            {
                return;
            }
            for (int index = PackedData.ReadInt(17020); index < SingletonHolder019.Call(Children); index += PackedData.ReadInt(17264))
            {
                CanvasItem item = (CanvasItem)SingletonHolder0162.Call(Children, index);
                Rect bounds = item.GetBounds(width, Width, Height, forExport);
                TransformGroup transform = item.GetTransform(width, height);
                // The horizontal and vertical inflate amounts share one negated sum of two
                // measures of bounds and differ only in their stored factors, so fillRect follows
                // the item's bounds.
                Rect fillRect = GeometryHelper.Inflate(bounds, (0.0 - (PrismHolder.Invoke(ref bounds) + SelfHolder066.Invoke(ref bounds))) * PackedData.ReadDouble(17024) * PackedData.ReadDouble(17032), (0.0 - (PrismHolder.Invoke(ref bounds) + SelfHolder066.Invoke(ref bounds))) * PackedData.ReadDouble(17040) * PackedData.ReadDouble(17048));
                DrawingVisual textVisual = Holder025.Invoke();
                DrawingVisual fillVisual = Holder025.Invoke();
                // The fill context is opened before the text context, and the nested finally
                // blocks call SingletonHolder094 on the text context first and then the fill
                // context, even when drawing throws.
                DrawingContext fillContext = InstanceHolder38.Call(fillVisual);
                try
                {
                    DrawingContext textContext = InstanceHolder38.Call(textVisual);
                    try
                    {
                        // Both contexts get the same transform, so the fill rectangle and the text
                        // stay aligned under the item's rotation or scaling.
                        IvoryHolder.Call(textContext, transform);
                        IvoryHolder.Call(fillContext, transform);
                        FormattedText text = item.GetFormattedText(width, Width, Height);
                        InstanceHolder42.Call(textContext, text, new Point(SharedHolder17.Invoke(ref bounds), SharedHolder28.Invoke(ref bounds)));
                        Holder036.Invoke(ref textRect, 0.0 - SingletonHolder097.Call(text) / PackedData.ReadDouble(17056), 0.0 - SingletonHolder0042.Call(text) / PackedData.ReadDouble(17064), SingletonHolder097.Call(text), SingletonHolder0042.Call(text));
                        // fillRect is drawn from item.FillColor with null as the third argument.
                        // The selection outline below passes null as the second argument instead.
                        SelfHolder116.Call(fillContext, ReedHolder.Invoke(item.FillColor), null, fillRect);
                        Rect selectionRect = item.GetSelectionBounds(bounds);
                        // Only the item at CurrentIndex gets the selection outline, and only
                        // outside export. Other items get the dashed-style highlight outline only
                        // when HasHighlight is set.
                        if (!forExport && CurrentIndex == index)
                        {
                            SelfHolder116.Call(textContext, null, Holder057.Invoke(SelfHolder078.Invoke(), PackedData.ReadDouble(17072)), selectionRect);
                            // Handles also need CurrentIndex at or above the stored minimum, and
                            // they are left out while HasHighlight is set and DragMode equals the
                            // stored mode.
                            if (CurrentIndex >= PackedData.ReadInt(17080) && !forExport && (!HasHighlight || (int)DragMode != PackedData.ReadInt(17084)))
                            {
                                // leftX takes the larger and rightX the smaller of X and X plus
                                // the width measure. For X 10 and measure 30, leftX is 40 and
                                // rightX is 10. With a measure of -30, leftX is 10 and rightX is
                                // -20.
                                double leftX = (SharedHolder17.Invoke(ref selectionRect) < SharedHolder17.Invoke(ref selectionRect) + PrismHolder.Invoke(ref selectionRect)) ? (SharedHolder17.Invoke(ref selectionRect) + PrismHolder.Invoke(ref selectionRect)) : (SharedHolder17.Invoke(ref selectionRect));
                                double rightX = (SharedHolder17.Invoke(ref selectionRect) > SharedHolder17.Invoke(ref selectionRect) + PrismHolder.Invoke(ref selectionRect)) ? (SharedHolder17.Invoke(ref selectionRect) + PrismHolder.Invoke(ref selectionRect)) : (SharedHolder17.Invoke(ref selectionRect));
                                // Both handles share this vertical position: the top of
                                // selectionRect plus its height measure divided by the stored
                                // value.
                                double middleY = SharedHolder28.Invoke(ref selectionRect) + SelfHolder066.Invoke(ref selectionRect) / PackedData.ReadDouble(17088);
                                DrawHandle(new Point(leftX, middleY), textContext);
                                DrawHandle(new Point(rightX, middleY), textContext);
                            }
                        }
                        else if (HasHighlight && !forExport)
                        {
                            // The highlight pen gets a stored thickness and is then passed with
                            // SingletonHolder004 to SingletonHolder0062 before it draws the
                            // selection rectangle.
                            Pen highlightPen = Holder057.Invoke(Holder009.Invoke(), PackedData.ReadDouble(17096));
                            SingletonHolder0062.Call(highlightPen, SingletonHolder004.Invoke());
                            SelfHolder116.Call(textContext, null, highlightPen, selectionRect);
                        }
                    }
                    finally
                    {
                        if (textContext != null)
                        {
                            SingletonHolder094.Call(textContext);
                        }
                    }
                }
                finally
                {
                    if (fillContext != null)
                    {
                        SingletonHolder094.Call(fillContext);
                    }
                }
                // Each visual gets its own DropShadowEffect. The text and fill shadows are built
                // the same way, but every factor comes from its own PackedData slot, so the two
                // can differ.
                if (item.HasShadow)
                {
                    DropShadowEffect textShadow = null;
                    textShadow = Holder093.Invoke();
                    // The blur is proportional to width divided by a stored reference and to
                    // item.ShadowBlur, so doubling the output width doubles the value passed.
                    InstanceHolder57.Call(textShadow, PackedData.ReadDouble(17104) * (width / PackedData.ReadDouble(17112)) * item.ShadowBlur);
                    Holder095.Call(textShadow, PackedData.ReadDouble(17120));
                    double offsetX = PackedData.ReadDouble(17128) * item.ShadowOffsetX * (width * PackedData.ReadDouble(17136) / PackedData.ReadDouble(17144));
                    double offsetY = PackedData.ReadDouble(17152) * item.ShadowOffsetY * (width * PackedData.ReadDouble(17160) / PackedData.ReadDouble(17168));
                    // Direction and depth both come from the same offset pair. For offsets 3 and
                    // 4, the value passed to SingletonHolder003 for the depth is 9 + 16 = 25.
                    SingletonHolder046.Call(textShadow, SelfHolder060.Invoke(offsetY, offsetX) * PackedData.ReadDouble(17176));
                    Holder069.Call(textShadow, SingletonHolder003.Invoke(offsetX * offsetX + offsetY * offsetY));
                    // Export and on-screen rendering read different RenderingBias values.
                    if (forExport)
                    {
                        SelfHolder023.Call(textShadow, (RenderingBias)PackedData.ReadInt(17184));
                    }
                    else
                    {
                        SelfHolder023.Call(textShadow, (RenderingBias)PackedData.ReadInt(17188));
                    }
                    PikeHolder.Call(textVisual, textShadow);
                    DropShadowEffect fillShadow = null;
                    fillShadow = Holder093.Invoke();
                    InstanceHolder57.Call(fillShadow, PackedData.ReadDouble(17192) * (width / PackedData.ReadDouble(17200)) * item.ShadowBlur);
                    Holder095.Call(fillShadow, PackedData.ReadDouble(17208));
                    // Unlike the text shadow, the fill offsets use a single width ratio and one
                    // factor each, but they feed the same direction and depth steps.
                    double fillOffsetX = item.ShadowOffsetX * (width / PackedData.ReadDouble(17216)) * PackedData.ReadDouble(17224);
                    double fillOffsetY = item.ShadowOffsetY * (width / PackedData.ReadDouble(17232)) * PackedData.ReadDouble(17240);
                    SingletonHolder046.Call(fillShadow, SelfHolder060.Invoke(fillOffsetY, fillOffsetX) * PackedData.ReadDouble(17248));
                    Holder069.Call(fillShadow, SingletonHolder003.Invoke(fillOffsetX * fillOffsetX + fillOffsetY * fillOffsetY));
                    if (forExport)
                    {
                        SelfHolder023.Call(fillShadow, (RenderingBias)PackedData.ReadInt(17256));
                    }
                    else
                    {
                        SelfHolder023.Call(fillShadow, (RenderingBias)PackedData.ReadInt(17260));
                    }
                    PikeHolder.Call(fillVisual, fillShadow);
                }
                // item.Opacity is applied to fillVisual only; textVisual gets no such call.
                SingletonHolder0952.Call(fillVisual, item.Opacity);
                // fillVisual is passed to the container before textVisual, so within each item the
                // text comes after its fill.
                InstanceHolder62.Call(SingletonHolder031.Call(container), fillVisual);
                InstanceHolder62.Call(SingletonHolder031.Call(container), textVisual);
            }
            // The overlay lines are drawn once, after all items, and only on screen with both
            // HasHighlight and HasOverlay set.
            if (HasHighlight && HasOverlay && !forExport)
            {
                DrawingVisual gridVisual = Holder025.Invoke();
                DrawingContext gridContext = InstanceHolder38.Call(gridVisual);
                try
                {
                    Pen gridPen = Holder057.Invoke(SingletonHolder080.Invoke(), PackedData.ReadDouble(17268));
                    if (UndoStack != null)
                    {
                        // Each UndoStack entry is cast to double and multiplied by width, and a
                        // vertical line spans the height plus stored margins. A position of 0.25
                        // with width 800 draws at x = 200.
                        IEnumerator enumerator = JuncoHolder.Call(UndoStack);
                        try
                        {
                            while (SingletonHolder13.Call(enumerator))
                            {
                                double position = (double)SingletonHolder123.Call(enumerator);
                                Holder014.Call(gridContext, gridPen, new Point(width * position, PackedData.ReadDouble(17276)), new Point(width * position, height + PackedData.ReadDouble(17284)));
                            }
                        }
                        finally
                        {
                            // As with foreach, the enumerator is passed to SingletonHolder094 only
                            // when it implements IDisposable, even if drawing a line throws.
                            IDisposable disposable = enumerator as IDisposable;
                            if (disposable != null)
                            {
                                SingletonHolder094.Call(disposable);
                            }
                        }
                    }
                    if (LowerValues != null)
                    {
                        IEnumerator lowerEnumerator = JuncoHolder.Call(LowerValues);
                        try
                        {
                            while (SingletonHolder13.Call(lowerEnumerator))
                            {
                                double lowerPosition = (double)SingletonHolder123.Call(lowerEnumerator);
                                // LowerValues entries are scaled by height instead and give
                                // horizontal lines across the width plus stored margins.
                                Holder014.Call(gridContext, gridPen, new Point(PackedData.ReadDouble(17292), height * lowerPosition), new Point(width + PackedData.ReadDouble(17300), height * lowerPosition));
                            }
                        }
                        finally
                        {
                            IDisposable disposable = lowerEnumerator as IDisposable;
                            if (disposable != null)
                            {
                                SingletonHolder094.Call(disposable);
                            }
                        }
                    }
                }
                finally
                {
                    if (gridContext != null)
                    {
                        SingletonHolder094.Call(gridContext);
                    }
                }
                // The overlay visual is passed after every item's visuals.
                InstanceHolder62.Call(SingletonHolder031.Call(container), gridVisual);
            }
        }

        /// <summary>
        /// Once SelectedImageIndex reaches the stored threshold, the result is a fixed flag.
        /// Otherwise it is true when the comparison of CurrentIndex with the stored value matches
        /// the stored flag.
        /// </summary>
        public bool IsAtSegmentEnd()
        {
            if (SelectedImageIndex >= PackedData.ReadInt(17308))
            {
                return PackedData.ReadInt(17320) != 0;
            }
            return CurrentIndex < PackedData.ReadInt(17312) == (PackedData.ReadInt(17316) != 0);
        }

        public bool IsBeforeStart()
        {
            // The result is true when the comparison of SelectedImageIndex with the stored value
            // equals the stored flag.
            return SelectedImageIndex < PackedData.ReadInt(17324) == (PackedData.ReadInt(17328) != 0);
        }

        public bool IsIndexBeforeStart()
        {
            // This uses the same pattern as IsBeforeStart, but it tests CurrentIndex against its
            // own stored value and flag.
            return CurrentIndex < PackedData.ReadInt(17332) == (PackedData.ReadInt(17336) != 0);
        }

        public CanvasItem GetCurrentItem()
        {
            // A CurrentIndex equal to the stored value yields null. Any other value indexes
            // Children directly, with no range check here.
            if (CurrentIndex != PackedData.ReadInt(17340))
            {
                return (CanvasItem)SingletonHolder0162.Call(Children, CurrentIndex);
            }
            return null;
        }

        public string BuildDescription()
        {
            // Before the collage is generated the summary is empty.
            if (NotGenerated)
            {
                return "";
            }
            // The three counts are taken once and reused in whichever format is chosen below.
            int itemCount = SingletonHolder019.Call(Items);
            int distinctCount = CountDistinctNames();
            int entryCount = CountEntries();
            string description;
            // When itemCount equals distinctCount, distinctCount is left out of the text.
            // Otherwise the text starts with distinctCount and then itemCount. Both forms follow
            // with entryCount and end with the same closing string.
            if (itemCount == distinctCount)
            {
                // The array size and each slot position are read from PackedData, and the filled
                // array is passed to SingletonHolder0322 to produce the text.
                object[] parts = new object[PackedData.ReadInt(17344)];
                parts[PackedData.ReadInt(17348)] = StringTable.GetString(27830);
                parts[PackedData.ReadInt(17352)] = itemCount;
                parts[PackedData.ReadInt(17356)] = StringTable.GetString(27839);
                parts[PackedData.ReadInt(17360)] = entryCount;
                parts[PackedData.ReadInt(17364)] = StringTable.GetString(27894);
                description = SingletonHolder0322.Invoke(parts);
            }
            else
            {
                object[] parts = new object[PackedData.ReadInt(17368)];
                parts[PackedData.ReadInt(17372)] = distinctCount;
                parts[PackedData.ReadInt(17376)] = StringTable.GetString(27909);
                parts[PackedData.ReadInt(17380)] = itemCount;
                parts[PackedData.ReadInt(17384)] = StringTable.GetString(27946);
                parts[PackedData.ReadInt(17388)] = entryCount;
                parts[PackedData.ReadInt(17392)] = StringTable.GetString(27894);
                description = SingletonHolder0322.Invoke(parts);
            }
            return description;
        }

        public bool IsStackedType()
        {
            // Only these two series types depend on SelectedImageIndex. Every other type returns the fixed
            // flag.
            if (SelfHolder113.Call(SeriesType, StringTable.GetString(10771)) || SelfHolder113.Call(SeriesType, StringTable.GetString(10843)))
            {
                // For those two types, the result is whether the comparison of SelectedImageIndex
                // with the stored value matches the stored flag.
                return SelectedImageIndex >= PackedData.ReadInt(17396) == (PackedData.ReadInt(17400) != 0);
            }
            return PackedData.ReadInt(17404) != 0;
        }

        public bool IsOverlapType()
        {
            // The overlap answer depends on both the series type and SelectedImageIndex. Any other combination
            // returns the fixed flag.
            if (SelfHolder113.Call(SeriesType, StringTable.GetString(10858)) && SelectedImageIndex >= PackedData.ReadInt(17408))
            {
                // Both branches return fixed flags read from PackedData. Only which slot is read
                // depends on the type and index test.
                return PackedData.ReadInt(17412) != 0;
            }
            return PackedData.ReadInt(17416) != 0;
        }
    }
}
