/*
 * Turns pointer presses, moves and releases into selection, resizing and snapped moving of the
 * items in Children. ProcessMouseDown hit-tests the item at CurrentIndex and, if no handle
 * decision is reached, picks an item under the point. MoveWithSnapping then resizes that item or
 * shifts it, and SnapPoint aligns the shifted position with the other items. ProcessMouseUp
 * restores the cursor and resets DragMode. All of these share CurrentIndex, DragMode,
 * HasHighlight, HasOverlay, UndoStack and LowerValues; the press/move/release order matters
 * because MoveWithSnapping acts on the DragMode that the last press left behind.
 */
namespace App.Imaging
{
    internal abstract partial class AnnotationBase
    {
        /// <summary>
        /// Passes Width and Height to Resize on whatever GetCurrentItem returns; when that is null
        /// the call does nothing at all.
        /// </summary>
        public void FinishDrag(
            )
        {
            CanvasItem 
                item = 
                GetCurrentItem(
                );
            if (item != 
                null)
            {
                item.Resize(
                    Width,
                    Width,
                    Height
                    );
            }
        }
        /// <summary>
        /// The press first hit-tests the current item and may set a cursor, then falls through to
        /// item picking whenever DragMode ends up equal to the second stored value. The width and
        /// height arguments are the canvas size, passed on to HitTest and FindHitIndex.
        /// </summary>
        public void ProcessMouseDown(
            CollageVisualHost 
                collagePreview,
            System.Windows.Point 
                point,
            double width,
            double height,
            System.Windows.Input.MouseButtonEventArgs 
                args
            )
        {
            // Highlight and DragMode are cleared on every press, so state left over from the last
            // gesture cannot leak into this one.
            HasHighlight = 
                PackedData.ReadInt(
                    16696) != 0;
            DragMode = 
                (Rank)PackedData.ReadInt(
                    16700);
            // Children is only indexed when CurrentIndex reaches the stored bound; below it, the
            // hit test is skipped and DragMode keeps the value just read from PackedData.
            if (CurrentIndex >= 
                PackedData.ReadInt(
                    16704))
            {
                CanvasItem 
                    item = 
                    (CanvasItem)SingletonHolder0162.Invoke(
                        Children,
                        CurrentIndex);
                // The hit test result replaces the cleared DragMode. That value decides further
                // down whether the press becomes a resize or goes on to item picking.
                DragMode = 
                    item.HitTest(
                        point,
                        width,
                        height,
                        Width,
                        Height);
                if ((int)DragMode != 
                    PackedData.ReadInt(
                        16708))
                {
                    // The cursor is derived from the handle the item reports after HitTest and is
                    // applied to collagePreview, so the pointer shape follows the handle that was
                    // hit.
                    System.Windows.Input.Cursor 
                        cursor = 
                        GeometryHelper.GetCursor(
                            item.GetHandle(
                                ));
                    HarrowHolder.Invoke(
                        collagePreview,
                        cursor);
                }
            }
            // This branch can be reached two ways: with no current item, or with a current item
            // whose HitTest returned the matching value. Either way the press goes on to picking.
            if ((int)DragMode == 
                PackedData.ReadInt(
                    16712))
            {
                int hit = 
                    FindHitIndex(
                        point,
                        width,
                        height);
                // A FindHitIndex result below the stored bound only clears the selected item and
                // ends the press; CurrentIndex and the selected image are not touched here.
                if (hit < 
                    PackedData.ReadInt(
                        16716))
                {
                    ClearSelectedItem(
                        );
                    return;
                }
                // Picking happens only when SelfHolder030 applied to args gives the stored value;
                // for any other result the method ends with nothing else changed.
                if (SelfHolder030.Invoke(
                    args) == 
                    PackedData.ReadInt(
                        16720))
                {
                    if (CurrentIndex == 
                        hit)
                    {
                        // Pressing again on the item that is already current, while
                        // SingletonHolder0892 reports true for either of two stored Key values,
                        // deselects it instead of reselecting it.
                        if (SingletonHolder0892.Run(
                            (System.Windows.Input.Key)
                                PackedData.ReadInt(
                                    16724)) || 
                            SingletonHolder0892.Run(
                                (System.Windows.Input.Key)
                                    PackedData.ReadInt(
                                        16728)))
                        {
                            ClearSelectedItem(
                                );
                            return;
                        }
                    }
                    // Both selections are cleared before CurrentIndex changes, so the new item does not
                    // inherit the old item's drag state.
                    ClearSelectedItem(
                        );
                    ClearSelectedImage(
                        );
                    CurrentIndex 
                        = hit;
                    // After CurrentIndex switches to the hit item, collagePreview gets the cursor
                    // produced by SingletonHolder118.
                    HarrowHolder.Invoke(
                        collagePreview,
                        SingletonHolder118.Run(
                            ));
                    return;
                }
            }
        }
        /// <summary>
        /// Applies one pointer step from PrevPoint to LastPoint. A grabbed handle (DragMode set)
        /// resizes the item; otherwise the item moves and is snapped.
        /// </summary>
        public void MoveWithSnapping(
            CollageVisualHost 
                collagePreview,
            System.Windows.Point 
                point,
            double width,
            double height
            )
        {
            // Each move step resets both flags and reassigns UndoStack and LowerValues from
            // Holder107 before any work, so the values a step matched are built up from scratch on
            // every step.
            HasHighlight = 
                PackedData.ReadInt(
                    16736) != 0;
            HasOverlay = 
                PackedData.ReadInt(
                    16740) != 0;
            UndoStack = 
                Holder107.Run(
                    );
            LowerValues = 
                Holder107.Run(
                    );
            CanvasItem 
                item; 
            System.Windows.Media.TransformGroup 
                transform; 
            System.Windows.Point 
                lastLocal; 
            System.Windows.Point 
                prevLocal; 
            double 
                deltaX; 
            double 
                offsetX; 
            double 
                offsetY; 
            System.Windows.Point 
                target 
                = default;
            // The same CurrentIndex bound as in ProcessMouseDown guards the lookup, so a move with
            // no current item changes only the flags and collections above.
            if (CurrentIndex >= 
                PackedData.ReadInt(
                    16744))
            {
                item 
                    = (CanvasItem)SingletonHolder0162.Invoke(
                        Children,
                        CurrentIndex);
                // DragMode is not reset here, so a handle grabbed by the last press keeps resizing
                // on every step until ProcessMouseUp resets it.
                if ((int)DragMode != 
                    PackedData.ReadInt(
                        16748))
                {
                    // Both pointer positions are mapped through values derived from the item's
                    // transform for this canvas size. This means deltaX is horizontal travel
                    // measured in that transformed frame rather than in raw canvas pixels.
                    transform 
                        = item.GetTransform(
                            width,
                            height);
                    lastLocal 
                        = SelfHolder117.Invoke(
                            Holder094.Invoke(
                                transform),
                            LastPoint);
                    prevLocal 
                        = SelfHolder117.Invoke(
                            Holder094.Invoke(
                                transform),
                            PrevPoint);
                    deltaX 
                        = SingletonHolder0972.Run(
                            ref lastLocal) - 
                        SingletonHolder0972.Run(
                            ref prevLocal);
                    // Size changes by deltaX divided by width, times one of two stored factors
                    // chosen by DragMode; with factor f, deltaX 30 and width 600 the change is f ×
                    // 0.05, and moving the pointer back gives a negative change.
                    item.Size 
                        += ((int)DragMode == 
                            PackedData.ReadInt(
                                16752) ? 
                            PackedData.ReadInt(
                                16760) : 
                            PackedData.ReadInt(
                                16756)) * deltaX 
                        / width;
                    // If Size drops below the stored minimum, it is set to a stored value and the
                    // step ends there, so the size cannot keep shrinking past that floor.
                    if (item.Size 
                        < 
                        PackedData.ReadDouble(
                            16764))
                    {
                        item.Size 
                            = PackedData.ReadDouble(
                                16772);
                        return;
                    }
                }
                else
                {
                    // Move offsets are pointer travel divided by canvas width and height, so
                    // Position is kept in canvas-relative units; 60 pixels across a 600-pixel-wide
                    // canvas adds 0.1.
                    offsetX 
                        = (SingletonHolder0972.Run(
                            ref LastPoint) - 
                        SingletonHolder0972.Run(
                            ref PrevPoint)) / 
                        width;
                    offsetY 
                        = (SharedHolder116.Run(
                            ref LastPoint) - 
                        SharedHolder116.Run(
                            ref PrevPoint)) / 
                        height;
                    // The unsnapped target is the current Position plus both offsets, written into
                    // target in place through the ref call.
                    SingletonHolder0282.Run(
                        ref target,
                        SingletonHolder0972.Run(
                            ref 
                            item.Position) + 
                            offsetX,
                        SharedHolder116.Run(
                            ref 
                            item.Position) + 
                            offsetY);
                    // SnapPoint looks up the item at CurrentIndex itself, so it must run while
                    // CurrentIndex still names the item being moved.
                    item.Position 
                        = SnapPoint(
                            target);
                }
            }
        }
        /// <summary>
        /// Returns point with its X and/or Y replaced by a nearby guide coordinate taken from the
        /// other children. Matched X guides go into UndoStack and matched Y guides into
        /// LowerValues, and any match sets HasOverlay.
        /// </summary>
        public System.Windows.Point SnapPoint(
            System.Windows.Point point
            )
        {
            CanvasItem 
                item = 
                (CanvasItem)SingletonHolder0162.Invoke(
                    Children,
                    CurrentIndex);
            // Guides are kept in HashSets, so children that share a coordinate add one guide. Both
            // centre sets are seeded with a stored value before any child is scanned.
            System.Collections.Generic.HashSet<double> 
                centerXs 
                    = Holder048.Run(
                        );
            SingletonHolder015.Invoke(
                centerXs,
                PackedData.ReadDouble(
                    16780));
            System.Collections.Generic.HashSet<double> 
                leftEdges 
                = Holder048.Run(
                    );
            System.Collections.Generic.HashSet<double> 
                rightEdges 
                = Holder048.Run(
                    );
            System.Collections.Generic.HashSet<double> 
                centerYs 
                = Holder048.Run(
                    );
            SingletonHolder015.Invoke(
                centerYs,
                PackedData.ReadDouble(
                    16788));
            double 
                snappedX;
            double snappedY;
            // The loop start and step are stored values, and the current item is skipped so that
            // it never snaps to its own coordinates.
            for (int 
                index 
                = PackedData.ReadInt(
                    16796); 
                index < 
                SingletonHolder019.Invoke(
                    Children); 
                index += 
                PackedData.ReadInt(
                    16824))
            {
                if (index != 
                    CurrentIndex)
                {
                    CanvasItem 
                        other = 
                        (CanvasItem)SingletonHolder0162.Invoke(
                            Children,
                            index);
                    SingletonHolder015.Invoke(
                        centerXs,
                        SingletonHolder0972.Run(
                            ref 
                            other.Position));
                    SingletonHolder015.Invoke(
                        centerYs,
                        SharedHolder116.Run(
                            ref 
                            other.Position));
                    // Edge guides come only from children whose Angle equals the stored value.
                    // Each edge is Position X minus or plus Size times a stored factor, so
                    // children at other angles add centre guides only.
                    if (other.Angle 
                        == PackedData.ReadDouble(
                            16800))
                    {
                        SingletonHolder015.Invoke(
                            leftEdges,
                            SingletonHolder0972.Run(
                                ref 
                                other.Position) - 
                                other.Size * 
                                PackedData.ReadDouble(
                                    16808)
                            );
                        SingletonHolder015.Invoke(
                            rightEdges,
                            SingletonHolder0972.Run(
                                ref 
                                other.Position) + 
                                other.Size * 
                                PackedData.ReadDouble(
                                    16816)
                                );
                    }
                }
            }
            // HasOverlay and both collections are reset here as well, so a SnapPoint call reports
            // only the guides matched in that call.
            HasOverlay 
                = PackedData.ReadInt(
                    16828) != 0;
            UndoStack 
                = Holder107.Run(
                    );
            LowerValues 
                = Holder107.Run(
                    );
            // snappedX and snappedY start from stored values. At the end, a coordinate is written
            // into point only if it differs from a second stored value.
            snappedX 
                = PackedData.ReadDouble(
                    16832);
            snappedY 
                = PackedData.ReadDouble(
                    16840);
            System.Collections.Generic.HashSet<double>.Enumerator 
                centerXEnumerator 
                = Holder022.Invoke(
                    centerXs);
            double centerX;
            try
            {
                // Every centre guide whose distance, as given by SingletonHolder0292, is below the
                // stored bound counts as a match. When several match, the last one enumerated
                // wins, and HashSet order does not follow value, so it need not be the nearest.
                while (SingletonHolder08.Run(
                    ref centerXEnumerator))
                {
                    centerX 
                        = SelfHolder138.Run(
                        ref centerXEnumerator);
                    if (SingletonHolder0292.Run(
                        centerX - 
                        SingletonHolder0972.Run(
                            ref point)) < 
                        PackedData.ReadDouble(
                            16848))
                    {
                        HasOverlay 
                            = PackedData.ReadInt(
                                16856) != 0;
                        snappedX 
                            = centerX;
                        SelfHolder064.Invoke(
                            UndoStack,
                            centerX);
                    }
                }
            }
            finally
            {
                centerXEnumerator.Dispose();
            }
            System.Collections.Generic.HashSet<double>.Enumerator 
                leftEnumerator =
                Holder022.Invoke(
                leftEdges);
            double leftEdge;
            try
            {
                while (SingletonHolder08.Run(
                    ref leftEnumerator))
                {
                    leftEdge 
                        = SelfHolder138.Run(
                        ref leftEnumerator);
                    // The left-edge test runs only when the moved item's own Angle equals the
                    // stored value. It compares the guide with point X shifted by Size times a
                    // factor, so the item's edge, not its centre, lines up.
                    if (item.Angle 
                        == 
                        PackedData.ReadDouble(
                            16860))
                    {
                        if (SingletonHolder0292.Run(
                            leftEdge - 
                            (SingletonHolder0972.Run(
                            ref point) - 
                                item.Size * 
                                PackedData.ReadDouble(
                                16868))) < PackedData.ReadDouble(
                                    16876))
                        {
                            HasOverlay 
                                = PackedData.ReadInt(
                                    16884) != 0;
                            // Snapping puts the item's edge on the guide. For guide 0.2, Size 0.3
                            // and factor f, snappedX becomes 0.2 + 0.3f. Because this loop runs
                            // after the centre loop, an edge match overrides a centre match on X.
                            snappedX 
                                = leftEdge + 
                                item.Size * 
                                PackedData.ReadDouble(
                                16888);
                            SelfHolder064.Invoke(
                                UndoStack,
                                leftEdge);
                        }
                    }
                }
            }
            finally
            {
                leftEnumerator.Dispose();
            }
            System.Collections.Generic.HashSet<double>.Enumerator 
                rightEnumerator = 
                Holder022.Invoke(
                    rightEdges);
            double rightEdge;
            try
            {
                while (SingletonHolder08.Run(
                    ref rightEnumerator))
                {
                    rightEdge 
                        = SelfHolder138.Run(
                        ref rightEnumerator);
                    // The right-edge test mirrors the left one with the opposite sign. It runs
                    // last of the X loops, so its match takes precedence over both centre and
                    // left-edge matches.
                    if (item.Angle == 
                        PackedData.ReadDouble(
                            16896))
                    {
                        if (SingletonHolder0292.Run(
                            rightEdge - 
                                (SingletonHolder0972.Run(
                                ref point) + 
                                item.Size * 
                                    PackedData.ReadDouble(
                                    16904))) < PackedData.ReadDouble(
                                        16912))
                        {
                            HasOverlay 
                                = PackedData.ReadInt(
                                    16920) != 0;
                            snappedX 
                                = rightEdge - 
                                    item.Size * 
                                    PackedData.ReadDouble(
                                    16924);
                            SelfHolder064.Invoke(
                                    UndoStack,
                                    rightEdge);
                        }
                    }
                }
            }
            finally
            {
                rightEnumerator.Dispose();
            }
            System.Collections.Generic.HashSet<double>.Enumerator 
                centerYEnumerator = 
                Holder022.Invoke(
                    centerYs);
            try
            {
                while (SingletonHolder08.Run(
                    ref centerYEnumerator))
                {
                    double centerY = 
                        SelfHolder138.Run(
                        ref centerYEnumerator);
                    // Y has only centre guides. Matches go into LowerValues, while all X matches
                    // go into UndoStack.
                    if (SingletonHolder0292.Run(
                        centerY - 
                        SharedHolder116.Run(
                            ref point)) < 
                        PackedData.ReadDouble(
                            16932))
                    {
                        HasOverlay 
                            = PackedData.ReadInt(
                                16940) != 0;
                        snappedY 
                            = centerY;
                        SelfHolder064.Invoke(
                            LowerValues,
                                centerY);
                    }
                }
            }
            finally
            {
                centerYEnumerator.Dispose();
            }
            // Nothing is written back unless some loop set HasOverlay. X and Y are then replaced
            // independently, so a step can snap on one axis and leave the other as moved.
            if (HasOverlay)
            {
                if (snappedX != 
                    PackedData.ReadDouble(
                        16944))
                {
                    SingletonHolder036.Run(
                        ref point,
                        snappedX);
                }
                if (snappedY != 
                    PackedData.ReadDouble(
                        16952))
                {
                    SingletonHolder1072.Run(
                        ref point,
                        snappedY);
                }
            }
            // point is a struct parameter, so the changes above reach the caller only through this
            // return value.
            return point;
        }
        public void ProcessMouseUp(
            CollageVisualHost 
                collagePreview,
            System.Windows.Point 
                point,
            double width,
            double height,
            System.Windows.Input.MouseButtonEventArgs 
                args
            )
        {
            // A release clears the highlight and overlay flags and reassigns both collections, so
            // no snap guides stay visible after the gesture ends.
            HasHighlight = 
                PackedData.ReadInt(
                    16960) != 0;
            HasOverlay = 
                PackedData.ReadInt(
                    16964) != 0;
            UndoStack = 
                Holder107.Run(
                    );
            LowerValues = 
                Holder107.Run(
                    );
            // The cursor is reset through MarshHolder only when an item is current; with no item
            // the cursor is left as it is.
            if (CurrentIndex >= 
                PackedData.ReadInt(
                    16968))
            {
                HarrowHolder.Invoke(
                    collagePreview,
                    MarshHolder.Run(
                        ));
            }
            // DragMode is reset so the next move without a fresh press on a handle is treated as
            // a move and not a resize.
            DragMode 
                = (Rank)PackedData.ReadInt(
                    16972);
        }
        /// <summary>
        /// Draws a single handle as a rectangle placed relative to point, using stored offsets,
        /// stored extents and a stored double passed on with the drawing values.
        /// </summary>
        public void DrawHandle(
            System.Windows.Point 
                point,
            System.Windows.Media.DrawingContext 
                drawingContext
            )
        {
            System.Windows.Rect 
                handleRect 
                = default;
            // handleRect is filled in place from point's coordinates minus two stored offsets,
            // plus two stored extents. If each offset were half its extent, the rectangle would be
            // centred on point.
            Holder036.Run(
                ref handleRect,
                SingletonHolder0972.Run(
                    ref point) - 
                    PackedData.ReadDouble(
                        16976),
                SharedHolder116.Run(
                    ref point) - 
                    PackedData.ReadDouble(
                        16984),
                PackedData.ReadDouble(
                    16992),
                PackedData.ReadDouble(
                    17000)
                    );
            // The drawing values come from KestrelHolder and from Holder057 applied to Holder052
            // and a stored double. Nothing here depends on the item, so every handle drawn this
            // way looks the same.
            SelfHolder116.Invoke(
                drawingContext,
                KestrelHolder.Run(
                    ),
                Holder057.Run(
                    Holder052.Run(
                        ),
                    PackedData.ReadDouble(
                        17008)),
                handleRect
                );
        }
    }
}
