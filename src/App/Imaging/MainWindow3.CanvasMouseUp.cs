/*
 * Handles the left button being released over the drawing surface and the pointer leaving it, and
 * provides two index lookups over the current document. Both mouse handlers follow the same path:
 * they set document.IsAnimating, build a position from the cursor and a rotated origin, and scale
 * the view bounds by the scale field. They then pass this to document.HandleRelease and refresh
 * the overlay, settings, control states and overlay contents, in that order. GetCollageTypeIndex
 * maps the series type and shading to an index, and FindSelectedSizeIndex finds the entry in
 * formatItems that matches the document's size and resolution.
 */
using System.Windows;
using System.Windows.Input;

namespace App.Imaging
{
    public partial class MainWindow3
    {        
private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            document.IsAnimating = PackedData.ReadInt(6012) != 0;
            Point p1 = e.GetPosition(BusyOverlay);
            // Adds the rotated origin to the cursor position, which is relative to BusyOverlay, so
            // HandleRelease receives a point offset by that origin rather than the raw overlay
            // coordinate.
            Point p2 = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(6016), PackedData.ReadDouble(6024), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            Rect r1 = ComputeViewBounds(new Rect(PackedData.ReadDouble(6032), PackedData.ReadDouble(6040), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            // Each scale factor is the width or height of the view bounds multiplied by the
            // window's scale field, so a larger view or zoom gives proportionally larger values.
            double scaleX = r1.Width * scale;
            double scaleY = r1.Height * scale;
            Point p = new Point(0,0);
            p.X = p1.X + p2.X;
            p.Y = p1.Y + p2.Y;
            document.HandleRelease(BusyOverlay, p, scaleX, scaleY, e);
            // The overlay is invalidated only after HandleRelease, so the redraw reflects the
            // state after the release.
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        
        private void onScreenDrawingView_MouseLeave(object sender, MouseEventArgs e)
        {
            document.IsAnimating = PackedData.ReadInt(6048) != 0;
            Point p1 = e.GetPosition(BusyOverlay);
            Point p2 = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(6052), PackedData.ReadDouble(6060), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            Rect r1 = ComputeViewBounds(new Rect(PackedData.ReadDouble(6068), PackedData.ReadDouble(6076), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            double scaleX = r1.Width * scale;
            double scaleY = r1.Height * scale;
            Point p = new Point(0, 0);
            p.X = p1.X + p2.X;
            p.Y = p1.Y + p2.Y;
            // Passes a point read from PackedData and null event args to HandleRelease instead of
            // the cursor-based p computed above.
            document.HandleRelease(BusyOverlay, new Point(PackedData.ReadDouble(6084), PackedData.ReadDouble(6092)), scaleX, scaleY, null);
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }
        public int GetCollageTypeIndex()
        {
            if (document.SeriesType == StringTable.GetString(10771))
            {
                return PackedData.ReadInt(6100);
            }
            if (document.SeriesType == StringTable.GetString(10843))
            {
                // This cast relies on document being a ContourLayer whenever this series type
                // matches.
                int shading = (int)((ContourLayer)document).Shading;
                if (shading == 0)
                {
                    return PackedData.ReadInt(6104);
                }
                if (shading == PackedData.ReadInt(6108))
                {
                    return PackedData.ReadInt(6112);
                }
                if (shading == PackedData.ReadInt(6116))
                {
                    return PackedData.ReadInt(6120);
                }
                if (shading == PackedData.ReadInt(6124))
                {
                    return PackedData.ReadInt(6128);
                }
                if (shading == PackedData.ReadInt(6132))
                {
                    return PackedData.ReadInt(6136);
                }
            }
            else
            {
                return PackedData.ReadInt(6140);
            }
            // Reached only for the second series type when Shading matches none of the values
            // tested above; any other series type returns from the else branch.
            return PackedData.ReadInt(6144);
        }
        public int FindSelectedSizeIndex()
        {
            for (int i = PackedData.ReadInt(6148); i < formatItems.Count; i += PackedData.ReadInt(6152))
            {
                PlacedItem item = (PlacedItem)formatItems[i];
                // Accepts an item whose HeightPixels and WidthPixels match the base size in either order, so a
                // swapped orientation still counts as the same size.
                if (item.HeightPixels != document.Height || item.WidthPixels != document.Width)
                {
                    // For example, with a 800x600 document, an item with HeightPixels 800 and
                    // WidthPixels 600 fails the first test but passes both swapped checks.
                    if (item.HeightPixels != document.Width)
                    {
                        continue;
                    }
                    if (item.WidthPixels != document.Height)
                    {
                        continue;
                    }
                }
                // A size match is not enough; the scale must also equal Resolution, and the first
                // such index wins.
                if (item.Resolution == document.Resolution)
                {
                    return i;
                }
            }
            // This is the fallback when no item matches in both size and resolution.
            return PackedData.ReadInt(6156);
        }

        /// <summary>
        /// Both mouse handlers call this as their final step.
        /// </summary>
        public void ClearOverlay()
        {}

    }
}
