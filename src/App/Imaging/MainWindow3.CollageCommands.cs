/*
 * Event handlers on the MainWindow3 partial class that switch the window's document to another
 * layout type and run edit commands on it. Each handler returns at once while isUpdating is set.
 * Handlers that change the document call SaveState before the change, then invalidate BusyOverlay
 * and refresh settings, control states and the overlay. A layout switch builds a new
 * AnnotationBase, fills it from the current document and passes it to InitializeEditor, which
 * replaces the shared document field. invertShape renders the background image into a bitmap,
 * reads its pixels back and redraws each sampled pixel with inverted color channels.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow3
    {
        /// <summary>
        /// Maps the combo box index to a layout by comparing it with values read from PackedData,
        /// tested in order. If the document already has the chosen type, and for ContourLayer the
        /// same Shading, the method returns before SaveState, so choosing the current layout
        /// changes nothing. Several indexes all produce a ContourLayer and differ only in the
        /// Shading they assign.
        /// </summary>
        private void changeCollageType(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            int selectedIndex = collageTypeComboBox.SelectedIndex;
            AnnotationBase newLayout;

            if (selectedIndex == PackedData.ReadInt(3432))
            {
                if (document.SeriesType == StringTable.GetString(10771))
                {
                    return;
                }
                // SaveState runs before the new layout exists, so the state it records comes from
                // the document being replaced.
                SaveState(PackedData.ReadInt(3436) != 0, PackedData.ReadInt(3440) != 0, StringTable.GetString(13261));
                newLayout = new WordSearchBoard();
            }
            else if (selectedIndex == PackedData.ReadInt(3444))
            {
                // When SeriesType matches this string, document is cast to ContourLayer to compare
                // Shading. A document with that SeriesType must therefore be a ContourLayer, or
                // the cast throws InvalidCastException.
                if (document.SeriesType != StringTable.GetString(10843))
                {
                    SaveState(PackedData.ReadInt(3448) != 0, PackedData.ReadInt(3452) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3456) };
                }
                else if ((int)((ContourLayer)document).Shading != 0)
                {
                    SaveState(PackedData.ReadInt(3460) != 0, PackedData.ReadInt(3464) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3468) };
                }
                else
                {
                    return;
                }
            }
            else if (selectedIndex == PackedData.ReadInt(3472))
            {
                // Same pattern as the branch above: a new ContourLayer is built when the document
                // is another type or has a different Shading. Otherwise the handler returns.
                if (document.SeriesType != StringTable.GetString(10843))
                {
                    SaveState(PackedData.ReadInt(3476) != 0, PackedData.ReadInt(3480) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3484) };
                }
                else if ((int)((ContourLayer)document).Shading != PackedData.ReadInt(3488))
                {
                    SaveState(PackedData.ReadInt(3492) != 0, PackedData.ReadInt(3496) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3500) };
                }
                else
                {
                    return;
                }
            }
            else if (selectedIndex == PackedData.ReadInt(3504))
            {
                if (document.SeriesType != StringTable.GetString(10843))
                {
                    SaveState(PackedData.ReadInt(3508) != 0, PackedData.ReadInt(3512) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3516) };
                }
                else if ((int)((ContourLayer)document).Shading != PackedData.ReadInt(3520))
                {
                    SaveState(PackedData.ReadInt(3524) != 0, PackedData.ReadInt(3528) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3532) };
                }
                else
                {
                    return;
                }
            }
            else if (selectedIndex == PackedData.ReadInt(3536))
            {
                if (document.SeriesType != StringTable.GetString(10843))
                {
                    SaveState(PackedData.ReadInt(3540) != 0, PackedData.ReadInt(3544) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3548) };
                }
                else if ((int)((ContourLayer)document).Shading != PackedData.ReadInt(3552))
                {
                    SaveState(PackedData.ReadInt(3556) != 0, PackedData.ReadInt(3560) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3564) };
                }
                else
                {
                    return;
                }
            }
            else if (selectedIndex == PackedData.ReadInt(3568))
            {
                if (document.SeriesType != StringTable.GetString(10843))
                {
                    SaveState(PackedData.ReadInt(3572) != 0, PackedData.ReadInt(3576) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3580) };
                }
                else if ((int)((ContourLayer)document).Shading != PackedData.ReadInt(3584))
                {
                    SaveState(PackedData.ReadInt(3588) != 0, PackedData.ReadInt(3592) != 0, StringTable.GetString(13261));
                    newLayout = new ContourLayer { Shading = (ModeKind)PackedData.ReadInt(3596) };
                }
                else
                {
                    return;
                }
            }
            else if (selectedIndex == 0)
            {
                // Index 0 selects SplineCurve. Its SeriesType string is the same one the
                // pile-shape delete and move handlers below require.
                if (document.SeriesType == StringTable.GetString(10858))
                {
                    return;
                }
                SaveState(PackedData.ReadInt(3600) != 0, PackedData.ReadInt(3604) != 0, StringTable.GetString(13261));
                newLayout = new SplineCurve();
            }
            else
            {
                // An index that matches no branch leaves the document unchanged.
                return;
            }

            // These steps read from the old document, which is still held in the document field.
            // CopyFrom runs first, then Restore takes the old items, image cache and attributes,
            // and RebuildGrid runs last. InitializeEditor must come after all three, because it
            // overwrites the field.
            newLayout.CopyFrom(document);
            newLayout.Restore(document.Items, document.ImageCache, document.Attributes);
            newLayout.RebuildGrid(PackedData.ReadInt(3608) != 0);
            InitializeEditor(newLayout);
        }

        /// <summary>
        /// Sets the window as the editor's ActiveToolbar and assigns document before any refresh
        /// call. Any of those calls that reads document therefore sees the new editor.
        /// </summary>
        private void InitializeEditor(AnnotationBase editor)
        {
            editor.ActiveToolbar = this;
            document = editor;
            RebuildImageList();
            UpdatePanelVisibility();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
            RefreshPreview();
            BusyOverlay.InvalidateVisual();
            RefreshPageView();
        }

        private void todo(object sender, RoutedEventArgs e)
        {
        }

        private void invertShape(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            // Without a background image there is nothing to invert. The user gets a message box,
            // whose button and icon values come from PackedData, and no state is saved.
            if (document.BackgroundImage == null)
            {
                MessageBox.Show(this, StringTable.GetString(13296), StringTable.GetString(13313), (MessageBoxButton)PackedData.ReadInt(3612), (MessageBoxImage)PackedData.ReadInt(3616));
                return;
            }

            // Builds the mask by filling a rectangle the size of the bitmap with a solid color and
            // then drawing the background image over it. Areas the image leaves transparent keep
            // that fill color in the pixels read below.
            RenderTargetBitmap mask = document.RenderScaledBitmap();
            DrawingVisual maskVisual = new DrawingVisual();
            using (DrawingContext context = maskVisual.RenderOpen())
            {
                Geometry bounds = new RectangleGeometry(new Rect(PackedData.ReadDouble(3620), PackedData.ReadDouble(3628), mask.PixelWidth, mask.PixelHeight));
                Color fill = Color.FromArgb((byte)PackedData.ReadInt(3636), (byte)PackedData.ReadInt(3640), (byte)PackedData.ReadInt(3644), (byte)PackedData.ReadInt(3648));
                context.DrawGeometry(new SolidColorBrush(fill), null, bounds);
                // Inside this block BackgroundImage was already checked above. Drawing happens
                // only on the visual, and nothing reaches the bitmap until mask.Render runs after
                // the context is disposed.
                if (document.BackgroundImage != null)
                {
                    context.DrawImage(document.BackgroundImage, new Rect(PackedData.ReadDouble(3652), PackedData.ReadDouble(3660), mask.PixelWidth, mask.PixelHeight));
                }
            }
            mask.Render(maskVisual);

            // The pixels come from the rendered mask. The row stride is the pixel width multiplied
            // by a value from PackedData. Each offset indexes row y by this stride and column x by
            // a further per-pixel factor.
            byte[] pixels = GeometryHelper.GetPixels(mask);
            int stride = mask.PixelWidth * PackedData.ReadInt(3668);

            // A second bitmap from RenderScaledBitmap receives the inverted output, so the mask
            // bitmap stays unchanged while its pixels are read.
            RenderTargetBitmap result = document.RenderScaledBitmap();
            DrawingVisual resultVisual = new DrawingVisual();
            using (DrawingContext context = resultVisual.RenderOpen())
            {
                // Columns form the outer loop and rows the inner one. Both start and step by
                // values from PackedData, and each sample becomes one filled rectangle at (x, y).
                for (int x = PackedData.ReadInt(3672); x < mask.PixelWidth; x += PackedData.ReadInt(3804))
                {
                    for (int y = PackedData.ReadInt(3676); y < mask.PixelHeight; y += PackedData.ReadInt(3800))
                    {
                        int offset = y * stride + PackedData.ReadInt(3680) * x;
                        // Each color channel is read at the offset plus a fixed index and divided
                        // to give a fraction. Alpha keeps that fraction as it is.
                        double red = pixels[offset + PackedData.ReadInt(3684)] / PackedData.ReadDouble(3688);
                        double green = pixels[offset + PackedData.ReadInt(3696)] / PackedData.ReadDouble(3700);
                        double blue = pixels[offset] / PackedData.ReadDouble(3708);
                        double alpha = pixels[offset + PackedData.ReadInt(3716)] / PackedData.ReadDouble(3720);
                        // Inversion subtracts each color fraction from a constant and scales the
                        // result back to a byte. The byte cast truncates rather than rounds.
                        double invertedRed = PackedData.ReadDouble(3728) - red;
                        double invertedGreen = PackedData.ReadDouble(3736) - green;
                        double invertedBlue = PackedData.ReadDouble(3744) - blue;
                        Color pixel = Color.FromArgb(
                            (byte)(alpha * PackedData.ReadDouble(3752)),
                            (byte)(invertedRed * PackedData.ReadDouble(3760)),
                            (byte)(invertedGreen * PackedData.ReadDouble(3768)),
                            (byte)(invertedBlue * PackedData.ReadDouble(3776)));
                        // A new SolidColorBrush is created for every sampled pixel, so drawing
                        // cost grows with the number of samples.
                        context.DrawRectangle(new SolidColorBrush(pixel), null, new Rect(new Point(x, y), new Size(PackedData.ReadDouble(3784), PackedData.ReadDouble(3792))));
                    }
                }
            }
            // The result is rendered once, after all rectangles are recorded, and handed to
            // ApplyShapeBitmap with a flag read from PackedData.
            result.Render(resultVisual);
            ApplyShapeBitmap(result, PackedData.ReadInt(3808) != 0);
        }

        /// <summary>
        /// Cropping applies only to the two SeriesType values tested here, and other layouts ignore
        /// it. No SaveState call precedes CropSelectedImage.
        /// </summary>
        private void cropSelectedImage(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            if (document.SeriesType == StringTable.GetString(10771) || document.SeriesType == StringTable.GetString(10843))
            {
                document.CropSelectedImage();
            }
        }

        /// <summary>
        /// Calls SaveState with a null third argument before editing. The cast to Shape assumes the
        /// current document is a Shape and throws InvalidCastException otherwise.
        /// </summary>
        private void deleteSelectedImageInCollage(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            SaveState(PackedData.ReadInt(3812) != 0, PackedData.ReadInt(3816) != 0, null);
            ((Shape)document).IsReady();
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        /// <summary>
        /// Runs only for the SeriesType that changeCollageType gives to SplineCurve, which makes
        /// the cast to SplineCurve hold. The state is saved before IsReady is called.
        /// </summary>
        private void deleteSelectedInPileShapeCollage(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            if (document.SeriesType == StringTable.GetString(10858))
            {
                SaveState(PackedData.ReadInt(3820) != 0, PackedData.ReadInt(3824) != 0, null);
                ((SplineCurve)document).IsReady();
                BusyOverlay.InvalidateVisual();
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }

        /// <summary>
        /// Has the same guard and SaveState-first order as the delete handler above. It then calls
        /// MoveSelectedPointToEnd and refreshes the overlay and controls.
        /// </summary>
        private void moveUpSelectedInPileShapeCollage(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            if (document.SeriesType == StringTable.GetString(10858))
            {
                SaveState(PackedData.ReadInt(3828) != 0, PackedData.ReadInt(3832) != 0, null);
                ((SplineCurve)document).MoveSelectedPointToEnd();
                BusyOverlay.InvalidateVisual();
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }
    }
}
