/*
 * Event handlers and rendering entry points on the main window that change the collage document,
 * covering background and selected-image placement, item removal, grid rows and text items. Nearly
 * every handler returns at once while isUpdating is set, calls SaveState with a tag before
 * changing the document, and then runs a fixed refresh sequence of
 * SelfHolder099.Invoke(BusyOverlay), UpdateFromSettings, UpdateControlStates and ClearOverlay. The
 * two render methods compose a bitmap into the document's scaled render target, store it in
 * RenderedBitmap and then call ShowBitmapCheckDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        /// <summary>
        /// Rebuilds the caption from the document's item collection each time it is called, so it
        /// should run after any change to the items.
        /// </summary>
        public void RefreshCaption()
        {
            // The literal text comes before the invoked result.
            captionLabel.Content = "Collage size: " +
                        SingletonHolder019.Invoke(document.Items);
        }
        /// <summary>
        /// Acts only when the memento holds the "plainBitmapMemento" key; a null memento or any
        /// other key leaves everything unchanged and opens no dialog.
        /// </summary>
        public void RenderPicture(BitmapSource bitmap, Dictionary<string, object> memento)
        {
            if (memento != null)
            {
                if (memento.ContainsKey("plainBitmapMemento"))
                {
                    // The document's scaled render supplies both the target surface and the output
                    // size in pixels.
                    RenderTargetBitmap render = document.RenderScaledBitmap();
                    DrawingVisual visual = new DrawingVisual();
                    DrawingContext drawingContext = visual.RenderOpen();
                    try
                    {
                        // The ellipse's bounding box is the whole render; for an 800x600 render it
                        // is centred at (400,300) with radii 400 and 300.
                        EllipseGeometry clipArea = new EllipseGeometry(new Rect(0.0, 0.0, render.PixelWidth, render.PixelHeight));
                        drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), null, clipArea);
                        // The bitmap is stretched to exactly the render's pixel size, whatever its
                        // own size or aspect ratio.
                        drawingContext.DrawImage(bitmap, new Rect(0.0, 0.0, render.PixelWidth, render.PixelHeight));
                    }
                    finally
                    {
                        // Closing the context ends the drawing, and the finally block makes sure
                        // it is closed even if a draw call throws.
                        drawingContext.Close();
                    }
                    // RenderTargetBitmap.Render draws on top of the pixels the render already
                    // holds rather than clearing them first.
                    render.Render(visual);
                    RenderedBitmap = render;
                    ShowBitmapCheckDialog();
                }
            }
        }

        /// <summary>
        /// Picks one of three paths: a background alignment for the two-grid memento, a
        /// crop-and-render for the plain memento, or otherwise an alignment of the selected image.
        /// Only the last path uses zoom.
        /// </summary>
        public void RenderCroppedPicture(double zoom, ImageAlignment alignment, BitmapSource bitmap, Dictionary<string, object> memento)
        {
            if (memento != null)
            {
                // The two-grid key is checked first, so a memento holding both keys takes this
                // branch and returns before any cropping.
                if (memento.ContainsKey("plainBitmapPlusTwoGridsMemento"))
                {
                    // The snapshot is saved before SetBackgroundAlignment so that restoring it brings back the
                    // layout from before the drop.
                    SaveState(true, false, "workspace_drop");
                    document.SetBackgroundAlignment(alignment);
                    RefreshPageView();
                    RefreshPreview();
                    SelfHolder099.Invoke(BusyOverlay);
                    UpdateFromSettings();
                    UpdateControlStates();
                    ClearOverlay();
                    return;
                }
            }

            if (memento != null)
            {
                if (memento.ContainsKey("plainBitmapMemento"))
                {
                    RenderTargetBitmap render = document.RenderScaledBitmap();
                    // Chooses the part of the source bitmap to keep from the render's full
                    // rectangle and the requested alignment.
                    Rect cropRectangle = AnnotationBase.ComputeClippedRect(bitmap, new Rect(0.0, 0.0, render.PixelWidth, render.PixelHeight), alignment);

                    /// Crop image
                    CroppedBitmap croppedBitmap = new CroppedBitmap(bitmap,
                        new Int32Rect((int)cropRectangle.X, (int)cropRectangle.Y, (int)cropRectangle.Width, (int)cropRectangle.Height));

                    DrawingVisual visual = new DrawingVisual();
                    DrawingContext drawingContext = visual.RenderOpen();
                    try
                    {
                        EllipseGeometry clipArea = new EllipseGeometry(new Rect(0.0, 0.0, render.PixelWidth, render.PixelHeight));
                        drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), null, clipArea);
                        // The cropped region is stretched over the full render, in the same way as
                        // the uncropped path in RenderPicture.
                        drawingContext.DrawImage(croppedBitmap, new Rect(0.0, 0.0, render.PixelWidth, render.PixelHeight));
                    }
                    finally
                    {
                        drawingContext.Close();
                    }
                    render.Render(visual);
                    RenderedBitmap = render;
                    ShowBitmapCheckDialog();

                    return;
                }
            }

            // Reached only without a matching memento. A SelectedImageIndex of 0 or below changes
            // nothing and saves no snapshot.
            if (document.SelectedImageIndex >= 1)
            {
                SaveState(true, false, "workspace_drop");
                document.SetSelectedImageAlignment(zoom, alignment);
                SelfHolder099.Invoke(BusyOverlay);
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }
        private void removeSelectedPictureOrText(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            // The snapshot is taken before DeleteSelectedItem so that the deleted item is still
            // inside it.
            SaveState(true, false, "remove");

            document.DeleteSelectedItem();

            // The image list is rebuilt before the general refresh so that later updates do not
            // see the deleted entry.
            RebuildImageList();
            SelfHolder099.Invoke(BusyOverlay);
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }
        private void increaseRowCount(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            // Rows change only when the SelfHolder113 check on SeriesType and "pixel" passes, but
            // the refresh calls after the block run in either case.
            if (SelfHolder113.Invoke(document.SeriesType, "pixel"))
            {
                SaveState(true, false, "grid_size_up");
                // The new count is the current count plus one, so 3 rows become 4.
                int rowCount = document.RowCount + 1;
                document.SetRowCount(rowCount);
                RefreshPreview();
                SelfHolder099.Invoke(BusyOverlay);
            }

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }
        private void decreaseRowCount(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            if (SelfHolder113.Invoke(document.SeriesType, "pixel"))
            {
                SaveState(true, false, "grid_size_down");
                // The current count minus one is passed to SetRowCount, so 4 rows become 3.
                int rowCount = document.RowCount - 1;
                document.SetRowCount(rowCount);
                RefreshPreview();
                SelfHolder099.Invoke(BusyOverlay);
            }

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void addTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            SaveState(true, false, "add_text");

            document.AddTextItem();

            // The return value is stored in focused but not read again in this handler.
            bool focused = SingletonHolder134.Invoke(InputBox);

            SelfHolder099.Invoke(BusyOverlay);
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }
        private void makeTextCopyButton_Click(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            // Without a current item the handler does nothing, and no snapshot or refresh happens.
            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                SaveState(true, false, "make_text_copy");

                document.CopyCurrentItem();

                bool focused = SingletonHolder134.Invoke(InputBox);

                SelfHolder099.Invoke(BusyOverlay);
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }
        private void deleteSelectedTextButton_Click(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                // The snapshot is saved before RemoveCurrentItem so that the removed item can be
                // restored.
                SaveState(true, false, "make_text_copy");

                document.RemoveCurrentItem();

                SelfHolder099.Invoke(BusyOverlay);
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }
        private void sizeToFitSelectedText(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                SaveState(true, false, "size_of_image");

                // The snapshot tagged "size_of_image" is taken before FinishDrag changes the
                // document.
                document.FinishDrag();

                SelfHolder099.Invoke(BusyOverlay);
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }
        private void contentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                // Each text change saves its own snapshot, so typing a word adds one per
                // keystroke.
                SaveState(true, false, "txt_content");

                item.Text = SingletonHolder0452.Invoke(InputBox);
            }

            // Called even when no item is current, unlike the item update above.
            SelfHolder099.Invoke(BusyOverlay);
        }
        private void textSizeComboBox_TextChanged(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                /// Prevent callback from being called twice
                double previousSize = item.FontSize;

                string sizeText = InstanceHolder85.Invoke(ScaleComboBox);
                double newSize = 0.0;
                try
                {
                    // Any exception from parsing is swallowed, which leaves newSize at 0.0, and
                    // the check below then ignores the input.
                    newSize = SelfHolder039.Create(Holder099.Invoke(sizeText));
                }
                catch (Exception)
                {
                }

                // Non-positive or unchanged sizes do nothing. If the font is 12 and "12" is
                // entered, no snapshot is saved and nothing is redrawn.
                if (newSize > 0.0 && newSize != previousSize)
                {
                    SaveState(true, false, "txt_size");

                    item.FontSize = newSize;

                    SelfHolder099.Invoke(BusyOverlay);
                }
            }
        }
        private void changeTextColor(object sender, RoutedEventArgs e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                ColorPickerControl.ColorPickerDialog colorDialog = new ColorPickerControl.ColorPickerDialog();
                // The dialog is given the item's current color before it is shown.
                SingletonHolder0482.Invoke(colorDialog, item.TextColor);
                colorDialog.Owner = this;

                // ShowDialog returns a nullable bool, so only an explicit true applies the color,
                // and cancelling changes nothing.
                if (colorDialog.ShowDialog() == true)
                {
                    SaveState(true, false, "txt_color");

                    item.TextColor = SingletonHolder016.Invoke(colorDialog);
                    SelfHolder099.Invoke(BusyOverlay);
                    // The swatch is updated straight from the item's new TextColor so that it
                    // matches what was stored.
                    colorPreview.Fill = new SolidColorBrush(item.TextColor);

                    UpdateFromSettings();
                    UpdateControlStates();
                    ClearOverlay();
                }
            }
        }
        private void changeTextShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                SaveState(true, false, "txt_shadow_offset_x");

                // The offset is read from intervalSlider.Value rather than from the event
                // arguments, and every change event saves a separate snapshot.
                item.ShadowOffsetX = intervalSlider.Value;
                SelfHolder099.Invoke(BusyOverlay);
            }
        }
        private void changeTextShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUpdating) { return; }

            CanvasItem item = document.GetCurrentItem();
            if (item != null)
            {
                SaveState(true, false, "txt_shadow_offset_y");

                // The Y offset is read from delaySlider.Value, and like the X offset each change
                // saves its own snapshot.
                item.ShadowOffsetY = delaySlider.Value;
                SelfHolder099.Invoke(BusyOverlay);
            }
        }
    }
}
