/*
 * Handles edits to the current text item's settings and draws two preview panes for the window.
 * Each edit handler returns at once while isUpdating is set. Otherwise it calls SaveState with two
 * flags and a label before changing the document or item, so the saved state comes before the
 * change, and then invalidates BusyOverlay. The button handlers then call UpdateFromSettings,
 * UpdateControlStates and ClearOverlay to bring the controls in line with the change. The preview
 * renderers rebuild a VisualCollection from scratch, fit the page into the pane with
 * ComputeViewBounds, and let the document draw into a clipped container.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Automation;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ColorPickerControl;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        #region Event handlers

        /// <summary>
        /// Does nothing when there is no current item, so no state is saved for an edit that has
        /// nothing to apply to.
        /// </summary>
        private void changeTextShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating)
                return;

            CanvasItem text = document.GetCurrentItem();
            if (text != null)
            {
                SaveState(
                    PackedData.ReadInt(5384) != 0,
                    PackedData.ReadInt(5388) != 0,
                    StringTable.GetString(15500));

                text.innerBorderBlur = indentSlider.Value;
                BusyOverlay.InvalidateVisual();
            }
        }

        private void rotateTextClockwise(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
                return;

            SaveState(
                PackedData.ReadInt(5392) != 0,
                PackedData.ReadInt(5396) != 0,
                StringTable.GetString(15541));

            // This calls into the document rather than the current item, so no current item is
            // needed and none is checked for.
            document.IncreaseBorderSize();
            BusyOverlay.InvalidateVisual();

            // These three calls bring the window's controls and overlay in line with the changed
            // document; the same sequence closes the other two size handlers and the color
            // handler.
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void rotateTextAntiClockwise(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
                return;

            SaveState(
                PackedData.ReadInt(5400) != 0,
                PackedData.ReadInt(5404) != 0,
                StringTable.GetString(15580));

            document.DecreaseBorderSize();
            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void rotateTextTo0(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
                return;

            SaveState(
                PackedData.ReadInt(5408) != 0,
                PackedData.ReadInt(5412) != 0,
                StringTable.GetString(15627));

            document.ResetBorderSize();
            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void changeTextBackgroundColor(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
                return;

            CanvasItem text = document.GetCurrentItem();
            if (text != null)
            {
                // The dialog opens on the item's current background, is owned by this window, and
                // blocks until it is closed.
                ColorPickerDialog d = new ColorPickerDialog();

                d.SelectedColor = text.Background;

                d.Owner = this;

                bool? result = d.ShowDialog();
                // A null or false result, such as closing the dialog without accepting, leaves the
                // item unchanged and records no state.
                if (result.HasValue)
                {
                    if (result.Value)
                    {
                        SaveState(
                            PackedData.ReadInt(5440) != 0,
                            PackedData.ReadInt(5444) != 0,
                            StringTable.GetString(15699));

                        text.Background = d.SelectedColor;
                        BusyOverlay.InvalidateVisual();

                        // The swatch gets a new brush built from the color the item now holds, so
                        // it matches what was stored.
                        backgroundPreview.Fill = new SolidColorBrush(text.Background);

                        UpdateFromSettings();
                        UpdateControlStates();
                        ClearOverlay();
                    }
                }
            }
        }

        /// <summary>
        /// The slider value goes to document.SetFontSize through the document, not the current
        /// item, so nothing here depends on an item being selected.
        /// </summary>
        private void textOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating)
                return;

            SaveState(
                PackedData.ReadInt(5448) != 0,
                PackedData.ReadInt(5452) != 0,
                StringTable.GetString(15750));

            document.SetFontSize(opacitySlider.Value);

            // BusyOverlay is null-checked here, unlike in the button handlers, so a value change
            // raised before it is assigned does not throw.
            if (BusyOverlay != null)
                BusyOverlay.InvalidateVisual();
        }

        private void textBackgroundOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating)
                return;

            SaveState(
                PackedData.ReadInt(5456) != 0,
                PackedData.ReadInt(5460) != 0,
                StringTable.GetString(15787));

            document.SetSpacing(backgroundOpacitySlider.Value);

            if (BusyOverlay != null)
                BusyOverlay.InvalidateVisual();
        }

        #endregion

        #region Misc events

        /// <summary>
        /// Fits the page's Width×Height into outerRect and returns the fitted size, offset
        /// by a gap on one axis. For example, base 100×200 in a 300-wide, 900-high area: 200/100 =
        /// 2 is below 900/300 = 3, so the size is 300×600 and the Y gap is (900 − 600) divided by a
        /// stored divisor. A zero base or outer dimension gives Infinity or NaN here, not an
        /// exception.
        /// </summary>
        public Rect ComputeViewBounds(Rect outerRect)
        {
            double pageWidth = document.Width;
            double pageHeight = document.Height;

            Point gap;
            Size neededInnerRectSize;
            // When the ratios are equal the else branch runs, the fitted width equals the area
            // width, and the X gap is zero.
            if (pageHeight / pageWidth < outerRect.Height / outerRect.Width)
            {
                neededInnerRectSize = new Size(outerRect.Width, outerRect.Width / pageWidth * pageHeight);
                gap = new Point(PackedData.ReadDouble(5464), (outerRect.Height - neededInnerRectSize.Height) / PackedData.ReadDouble(5472));
            }
            else
            {
                neededInnerRectSize = new Size(outerRect.Height / pageHeight * pageWidth, outerRect.Height);
                gap = new Point((outerRect.Width - neededInnerRectSize.Width) / PackedData.ReadDouble(5480), PackedData.ReadDouble(5488));
            }

            return new Rect(gap.X, gap.Y, neededInnerRectSize.Width, neededInnerRectSize.Height);
        }

        /// <summary>
        /// Finds where rotationOrigin falls on the page scaled by scale, then subtracts part of the
        /// fitted size (fitted size over stored divisors) and the fitted rect's position;
        /// RenderTextPreview negates the result to shift the scaled page.
        /// </summary>
        private Point ComputeRotatedOrigin(Rect outerRect)
        {
            Rect consistentOuterRect = ComputeViewBounds(outerRect);

            double wToh = consistentOuterRect.Width * scale;
            double hTow = consistentOuterRect.Height * scale;
            double halfWidth = consistentOuterRect.Width / PackedData.ReadDouble(5496);
            double halfHeight = consistentOuterRect.Height / PackedData.ReadDouble(5504);

            // rotationOrigin is a fraction of the scaled size: with a 300×600 fit, scale 2 and
            // origin (0.25, 0.5), startingPoint is (150, 600).
            Point startingPoint = new Point(
                wToh * rotationOrigin.X,
                hTow * rotationOrigin.Y
                );

            // On each axis this comes to startingPoint minus the part of the fitted size minus the
            // fitted rect's position, so a larger zoom or origin moves the offset in the positive
            // direction.
            Point offset = new Point(
                -(halfWidth - startingPoint.X) - consistentOuterRect.X,
                -(halfHeight - startingPoint.Y) - consistentOuterRect.Y
                );

            return offset;
        }

        /// <summary>
        /// Draws the zoomed page in a w×h pane: the fitted page, scaled by scale, is shifted by the
        /// negated origin offset and clipped to the pane; on the way it records in lastBounds the
        /// part of the page the pane shows.
        /// </summary>
        public void RenderTextPreview(VisualCollection children, double w, double h)
        {
            children.Clear();

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext ctx = drawingVisual.RenderOpen())
            {
                // A transparent w×h rectangle gives the visual content across the whole pane, even
                // where the document draws nothing.
                ctx.DrawRectangle(Brushes.Transparent, null, new Rect(PackedData.ReadDouble(5512), PackedData.ReadDouble(5520), w, h));
            }

            // Clipping the root visual to the pane hides the parts of the shifted page that fall
            // outside it.
            drawingVisual.Clip = new RectangleGeometry(new Rect(PackedData.ReadDouble(5528), PackedData.ReadDouble(5536), w, h));

            Point offset = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(5544), PackedData.ReadDouble(5552), w, h));

            Rect outerRect = new Rect(offset.X, offset.Y, w, h);

            Rect viewBounds = ComputeViewBounds(new Rect(PackedData.ReadDouble(5560), PackedData.ReadDouble(5568), w, h));

            double xScaleFactor = viewBounds.Width * scale;
            double yScaleFactor = viewBounds.Height * scale;

            Rect imageRect = new Rect(PackedData.ReadDouble(5576), PackedData.ReadDouble(5584), xScaleFactor, yScaleFactor);

            Rect localHoleRect = new Rect(outerRect.X, outerRect.Y, outerRect.Width, outerRect.Height);
            // When the pane and the scaled page don't overlap, Intersect makes localHoleRect
            // Rect.Empty, whose infinite fields carry into lastBounds.
            localHoleRect.Intersect(imageRect);

            // Dividing by the scaled page size makes lastBounds relative to the page: a 150-wide
            // view of a 600-wide scaled page gives a width of 0.25.
            lastBounds = new Rect(
                localHoleRect.X / xScaleFactor,
                localHoleRect.Y / yScaleFactor,
                localHoleRect.Width / xScaleFactor,
                localHoleRect.Height / yScaleFactor
                );

            // lastBounds is set before RefreshPreview runs, so any read of it there sees this
            // render's bounds.
            RefreshPreview();

            ContainerVisual rotatedImage = new ContainerVisual();
            // The page container moves by the negated offset, the opposite of where outerRect was
            // placed when finding the visible part.
            rotatedImage.Offset = new Vector(-offset.X, -offset.Y);

            ContainerVisual bitmapBackdrop = new ContainerVisual();
            // The clip matches the scaled page size, cutting off anything the document draws
            // beyond it.
            bitmapBackdrop.Clip = new RectangleGeometry(new Rect(PackedData.ReadDouble(5592), PackedData.ReadDouble(5600), xScaleFactor, yScaleFactor));

            document.Render(bitmapBackdrop, xScaleFactor, yScaleFactor, PackedData.ReadDouble(5608), yScaleFactor, PackedData.ReadInt(5616) != 0, null, PackedData.ReadDouble(5620), PackedData.ReadDouble(5628));

            rotatedImage.Children.Add(bitmapBackdrop);
            drawingVisual.Children.Add(rotatedImage);
            children.Add(drawingVisual);
        }

        /// <summary>
        /// Draws the whole page fitted into the w×h pane at its fitted position, with no zoom and
        /// clipped to the fitted size; unlike RenderTextPreview, it records no bounds.
        /// </summary>
        public void RenderBackgroundPreview(VisualCollection children, double w, double h)
        {
            children.Clear();

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext ctx = drawingVisual.RenderOpen())
            {
                ctx.DrawRectangle(Brushes.Transparent, null, new Rect(PackedData.ReadDouble(5636), PackedData.ReadDouble(5644), w, h));
            }

            Rect outerRect = ComputeViewBounds(new Rect(PackedData.ReadDouble(5652), PackedData.ReadDouble(5660), w, h));

            ContainerVisual localChildren = new ContainerVisual();
            // Offsetting by the fitted rect's position places the page at its gap inside the pane.
            localChildren.Offset = new Vector(outerRect.X, outerRect.Y);

            ContainerVisual backdrop = new ContainerVisual();
            backdrop.Clip = new RectangleGeometry(new Rect(PackedData.ReadDouble(5668), PackedData.ReadDouble(5676), outerRect.Width, outerRect.Height));

            // The layer is rendered at the fitted size rather than the pane size, matching the
            // clip set above.
            document.RenderLayer(backdrop, outerRect.Width, outerRect.Height, PackedData.ReadDouble(5684), PackedData.ReadInt(5692) != 0);

            localChildren.Children.Add(backdrop);
            drawingVisual.Children.Add(localChildren);
            children.Add(drawingVisual);
        }

        #endregion
    }
}
