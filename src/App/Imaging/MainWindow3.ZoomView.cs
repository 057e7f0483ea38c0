/*
 * Mouse handlers for a zoom view, working in coordinates relative to clipRect. Left button down
 * records the start, last and drag points and picks a mode by whether the click lands near the
 * zoom bar, which is lastBounds scaled to clipRect. Moves in the matching mode shift
 * rotationOrigin by the drag delta, clamp it against lastBounds and redraw BusyOverlay. Button up
 * restores the cursor and resets the mode.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace App.Imaging
{
    public partial class MainWindow3
    {
        private void HandlePanMove(MouseEventArgs e)
        {
            Point mousePoint = GetZoomPosition(e);
            // The previous drag point becomes lastPoint before dragPoint updates, so the delta
            // covers only the latest move, not the whole drag.
            lastPoint = dragPoint;
            dragPoint = mousePoint;

            // The deltas are in pixels. Dividing by clipRect size makes the origin shift
            // fractional: a 20 px move with clipRect.Width 200 moves rotationOrigin.X by 0.1.
            double totalVDistance = dragPoint.Y - lastPoint.Y;
            double totalHDistance = dragPoint.X - lastPoint.X;

            if ((int)currentMode == PackedData.ReadInt(7192))
            {
                //Keep the origin within the view while scrolling:
                rotationOrigin = new Point(rotationOrigin.X + totalHDistance / clipRect.Width, rotationOrigin.Y + totalVDistance / clipRect.Height);

                // Each axis is clamped separately, and both bounds shrink or grow with the
                // matching lastBounds width or height.
                if (rotationOrigin.X < lastBounds.Width / PackedData.ReadDouble(7196)) rotationOrigin = new Point(lastBounds.Width / PackedData.ReadDouble(7204), rotationOrigin.Y);
                if (rotationOrigin.X > PackedData.ReadDouble(7212) - lastBounds.Width / PackedData.ReadDouble(7220))
                    rotationOrigin = new Point(PackedData.ReadDouble(7228) - lastBounds.Width / PackedData.ReadDouble(7236), rotationOrigin.Y);

                if (rotationOrigin.Y < lastBounds.Height / PackedData.ReadDouble(7244)) rotationOrigin = new Point(rotationOrigin.X, lastBounds.Height / PackedData.ReadDouble(7252));
                if (rotationOrigin.Y > PackedData.ReadDouble(7260) - lastBounds.Height / PackedData.ReadDouble(7268))
                    rotationOrigin = new Point(rotationOrigin.X, PackedData.ReadDouble(7276) - lastBounds.Height / PackedData.ReadDouble(7284));

                BusyOverlay.InvalidateVisual();
            }

            e.Handled = PackedData.ReadInt(7292) != 0;
        }

        private void HandleMouseUpRelay(MouseEventArgs e)
        {
            e.Handled = PackedData.ReadInt(7296) != 0;
        }

        Point GetZoomPosition(MouseEventArgs e)
        {
            Point mousePoint = e.GetPosition(preview);
            // Subtracting the clipRect offset puts points in the same space as the zoom bar
            // rectangle built on mouse down.
            return new Point(mousePoint.X - clipRect.X, mousePoint.Y - clipRect.Y);
        }

        private void zoomView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            currentMode = (ToggleState)PackedData.ReadInt(7300);
            Point mousePoint = GetZoomPosition(e);
            dragStartPoint = mousePoint;
            lastPoint = mousePoint;
            dragPoint = mousePoint;

            // lastBounds is scaled by clipRect size, so lastBounds.X 0.25 with clipRect.Width 400
            // places the bar at x 100.
            Rect zoomBarRect = new Rect(clipRect.Width * lastBounds.X, clipRect.Height * lastBounds.Y, clipRect.Width * lastBounds.Width, clipRect.Height * lastBounds.Height);
            // Inflating the bar lets clicks just outside its edge still count as hits.
            Rect hitRect = Rect.Inflate(zoomBarRect, PackedData.ReadDouble(7304), PackedData.ReadDouble(7312));
            if (hitRect.Contains(mousePoint))
            {
                currentMode = (ToggleState)PackedData.ReadInt(7320);
                preview.Cursor = Cursors.SizeAll;
            }
            else
            {
                currentMode = (ToggleState)PackedData.ReadInt(7324);
            }

            e.Handled = PackedData.ReadInt(7328) != 0;
        }

        private void zoomView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point mousePoint = GetZoomPosition(e);
            lastPoint = dragPoint;
            dragPoint = mousePoint;

            // The arrow cursor is restored only when a mode was active, undoing the SizeAll cursor
            // set on a bar hit.
            if (currentMode != default(ToggleState))
            {
                preview.Cursor = Cursors.Arrow;
            }
            currentMode = (ToggleState)PackedData.ReadInt(7332);

            e.Handled = PackedData.ReadInt(7336) != 0;
        }

        private void zoomView_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = PackedData.ReadInt(7340) != 0;
        }
    }
}
