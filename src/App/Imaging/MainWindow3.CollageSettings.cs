/*
 * Handles the collage settings controls of the main window: combo boxes, buttons, sliders and
 * color dialogs each change one setting on document. Most handlers follow the same path. Each
 * returns at once while isUpdating is true, then calls SaveState before touching document and
 * applies one change. It then invalidates BusyOverlay, and many also call UpdateFromSettings,
 * UpdateControlStates and ClearOverlay to bring the controls back in line. Several handlers cast
 * document to WordSearchBoard, SplineCurve or Shape, so they rely on document being of that type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ColorPickerControl;

namespace App.Imaging {
    public partial class MainWindow3 : Window {

        /// <summary>
        /// Runs when a different format is picked. It either opens the custom size dialog or
        /// applies the preset through updatePileCanvasSize, which saves its own state.
        /// </summary>
        private void changeCollageSize(object sender, SelectionChangedEventArgs e) {
            // While isUpdating is true, the handler does nothing, so it saves no state and makes
            // no change.
            if (isUpdating) {
                return;
            }

            // Selections below the index read from PackedData are ignored, so they never reach
            // formatItems.
            if (FormatComboBox.SelectedIndex < PackedData.ReadInt(4788)) {
                return;
            }

            // formatItems is indexed by the same position as the combo box. The cast throws if the
            // entry there is not a PlacedItem.
            PlacedItem data = (PlacedItem)formatItems[FormatComboBox.SelectedIndex];

            // The custom-size entry opens the custom size dialog instead of applying a preset range.
            if (data.IsCustomSize) {
                setCustomSize();
            } else {
                updatePileCanvasSize(data);
            }
        }

        /// <summary>
        /// Button entry point that keeps the isUpdating guard and then shares the dialog logic with
        /// the combo box path.
        /// </summary>
        private void setCustomSize(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }

            setCustomSize();
        }

        private void setCustomSize() {
            // The dialog gets the document's current width, height and resolution as its starting
            // values.
            MainWindow cs = new MainWindow(document.Width, document.Height, document.Resolution);
            cs.Owner = this;
            var res = cs.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true refreshes the
            // controls. Null or false leaves the window as it was.
            if ((res.HasValue == true) && (res.Value == true)) {
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }

        /// <summary>
        /// Public and unguarded by isUpdating, so any caller applies the range at once. SaveState
        /// runs first so the state it records is from before ApplyRange changes the document. The
        /// background is then refitted to the new size before the page view and preview are
        /// redrawn.
        /// </summary>
        public void updatePileCanvasSize(PlacedItem data) {
            SaveState(PackedData.ReadInt(4804) != 0, PackedData.ReadInt(4808) != 0, StringTable.GetString(14123));
            document.ApplyRange(data);
            updateBackgroundImage(PackedData.ReadInt(4812) != 0);
            RefreshPageView();

            BusyOverlay.InvalidateVisual();
            RefreshPreview();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        /// <summary>
        /// Skips documents with no background image. Otherwise the image is rendered, fitted to the
        /// current size and applied, with redraw passed through to ApplyShapeBitmap.
        /// </summary>
        private void updateBackgroundImage(bool redraw) {
            if (document.BackgroundImage != null) {
                ApplyShapeBitmap(RenderFittedBitmap(GeometryHelper.RenderImage(document.BackgroundImage)), redraw);
            }
        }

        private void changeCellSize(object sender, SelectionChangedEventArgs e) {
            if (isUpdating) {
                return;
            }

            // Indices below the value read from PackedData are ignored, like in changeCollageSize.
            if (marginComboBox.SelectedIndex < PackedData.ReadInt(4816)) {
                return;
            }

            // The selected index is passed straight to SetScaleLevel, so the combo box order must
            // match the scale levels. The cast throws unless document is a WordSearchBoard.
            SaveState(PackedData.ReadInt(4820) != 0, PackedData.ReadInt(4824) != 0, StringTable.GetString(14162));
            ((WordSearchBoard)document).SetScaleLevel(marginComboBox.SelectedIndex);
            RefreshPreview();

            // Update collage image
            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void changeCellPlacement(object sender, SelectionChangedEventArgs e) {
            if (isUpdating) {
                return;
            }

            if (paperComboBox.SelectedIndex < PackedData.ReadInt(4828)) {
                return;
            }

            // The index is compared with the numeric value of the current Mode. Picking the entry
            // that matches it saves no state and redraws nothing.
            if (paperComboBox.SelectedIndex != (int)document.Mode) {
                SaveState(PackedData.ReadInt(4832) != 0, PackedData.ReadInt(4836) != 0, StringTable.GetString(14191));

                // Only index 0 and the two indices read from PackedData set a new Mode. Any other
                // index leaves Mode as it is but still runs ResetState and the redraw.
                if (paperComboBox.SelectedIndex == 0) {
                    document.Mode = (Phase)PackedData.ReadInt(4840);
                } else if (paperComboBox.SelectedIndex == PackedData.ReadInt(4844)) {
                    document.Mode = (Phase)PackedData.ReadInt(4848);
                } else if (paperComboBox.SelectedIndex == PackedData.ReadInt(4852)) {
                    document.Mode = (Phase)PackedData.ReadInt(4856);
                }
                document.ResetState();
                RefreshPreview();

                // Update collage image
                BusyOverlay.InvalidateVisual();

                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
            }
        }

        private void fastIncreasePositions(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }
            SaveState(PackedData.ReadInt(4860) != 0, PackedData.ReadInt(4864) != 0, StringTable.GetString(14230));

            // A fast increase is five single GrowGrid steps, where increasePositions takes one.
            document.GrowGrid();
            document.GrowGrid();
            document.GrowGrid();
            document.GrowGrid();
            document.GrowGrid();

            RefreshPreview();
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void increasePositions(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }
            SaveState(PackedData.ReadInt(4868) != 0, PackedData.ReadInt(4872) != 0, StringTable.GetString(14273));

            // One grid step per click. The same refresh sequence as the fast version follows.
            document.GrowGrid();
            RefreshPreview();
            // Update collage image
            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void fastDecreasePositions(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }
            SaveState(PackedData.ReadInt(4876) != 0, PackedData.ReadInt(4880) != 0, StringTable.GetString(14308));

            // A fast decrease is five single steps, matching the five GrowGrid calls in
            // fastIncreasePositions.
            document.ShrinkGrid();
            document.ShrinkGrid();
            document.ShrinkGrid();
            document.ShrinkGrid();
            document.ShrinkGrid();

            RefreshPreview();
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void decreasePositions(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }
            SaveState(PackedData.ReadInt(4884) != 0, PackedData.ReadInt(4888) != 0, StringTable.GetString(14351));

            // One ShrinkGrid step per click, mirroring increasePositions.
            document.ShrinkGrid();
            RefreshPreview();
            // Update collage image
            BusyOverlay.InvalidateVisual();

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        // Change photo size
        private void changePilePhotoSize(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Slider handlers like this one only invalidate BusyOverlay. They skip
            // UpdateFromSettings and ClearOverlay, so the other controls are not refreshed while
            // the slider moves.
            if (isUpdating) {
                return;
            }

            // SaveState runs on each value change the slider reports, and the cast throws unless
            // document is a SplineCurve.
            SaveState(PackedData.ReadInt(4892) != 0, PackedData.ReadInt(4896) != 0, StringTable.GetString(14386));
            ((SplineCurve)document).TileSize = topMarginSlider.Value;

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changePilePhotoSize

        // Change photo roation
        private void changePilePhotoRotation(object sender, RoutedPropertyChangedEventArgs<double> e) {

            if (isUpdating) {
                return;
            }

            // The cast to int truncates the slider value, so 2.7 becomes 2. UpdatePointValues must
            // run after RotationRange is set so the points use the new value.
            SaveState(PackedData.ReadInt(4900) != 0, PackedData.ReadInt(4904) != 0, StringTable.GetString(14425));
            ((SplineCurve)document).RotationRange = (int)bottomMarginSlider.Value;
            ((SplineCurve)document).UpdatePointValues();

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changePilePhotoRotation

        // Change photo border width
        private void changePileBorderWidth(object sender, RoutedPropertyChangedEventArgs<double> e) {

            if (isUpdating) {
                return;
            }

            // The slider value is stored as the border width without rounding, unlike the rotation
            // handler.
            SaveState(PackedData.ReadInt(4908) != 0, PackedData.ReadInt(4912) != 0, StringTable.GetString(14472));
            ((SplineCurve)document).BorderWidth = brightnessSlider.Value;

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changePileBorderWidth

        // Change border color
        private void changeBorderColor(object sender, RoutedEventArgs e) {

            if (isUpdating) {
                return;
            }

            // SaveState runs before the dialog opens, so a state is recorded even when the dialog
            // is cancelled.
            SaveState(PackedData.ReadInt(4916) != 0, PackedData.ReadInt(4920) != 0, StringTable.GetString(14515));
            ColorPickerDialog cpd = new ColorPickerDialog();
            // The dialog starts on the current line color, so confirming without a change writes
            // the same color back.
            cpd.StartingColor = ((SplineCurve)document).LineColor;
            cpd.Owner = this;
            var result = cpd.ShowDialog();
            if ((result.HasValue == true) && (result.Value == true)) {
                ((SplineCurve)document).LineColor = cpd.SelectedColor;
                BusyOverlay.InvalidateVisual();
                // The swatch rectangle is repainted from the document value, so it shows the color
                // the document now holds.
                contrastRectangle.Fill = new SolidColorBrush(((SplineCurve)document).LineColor);
            }

            // These refresh calls run whether or not the dialog was confirmed.
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        // Change cell spacing
        private void changeCellSpacing(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isUpdating) {
                return;
            }

            // This handler casts document to Shape rather than SplineCurve.
            SaveState(PackedData.ReadInt(4924) != 0, PackedData.ReadInt(4928) != 0, StringTable.GetString(14558));
            ((Shape)document).CellSpacing = leftMarginSlider.Value;

            BusyOverlay.InvalidateVisual();
        }

        // Change background type
        private void changeBackgroundIs(object sender, SelectionChangedEventArgs e) {
            if (isUpdating) {
                return;
            }

            // Indices below the value read from PackedData are ignored before any state is saved.
            if (scaleComboBox.SelectedIndex < PackedData.ReadInt(4932)) {
                return;
            }

            SaveState(PackedData.ReadInt(4936) != 0, PackedData.ReadInt(4940) != 0, StringTable.GetString(14593));

            // Only index 0 and the index read from PackedData change BackgroundMode. Any other valid
            // index still saves a state and redraws.
            if (scaleComboBox.SelectedIndex == 0) {
                document.BackgroundMode = (Choice)PackedData.ReadInt(4944);
            } else if (scaleComboBox.SelectedIndex == PackedData.ReadInt(4948)) {
                document.BackgroundMode = (Choice)PackedData.ReadInt(4952);
            }
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        // Change background color
        private void changeBackgroundColor(object sender, RoutedEventArgs e) {
            if (isUpdating) {
                return;
            }

            // Uses the same StringTable entry as changeBorderColor for its SaveState label.
            SaveState(PackedData.ReadInt(4956) != 0, PackedData.ReadInt(4960) != 0, StringTable.GetString(14515));
            ColorPickerDialog cpd = new ColorPickerDialog();
            cpd.StartingColor = document.BackgroundColor;
            cpd.Owner = this;
            var result = cpd.ShowDialog();
            if ((result.HasValue == true) && (result.Value == true)) {
                // The picked color is written to document.BackgroundColor, and previewRectangle is
                // then filled from that property.
                document.BackgroundColor = cpd.SelectedColor;
                BusyOverlay.InvalidateVisual();
                previewRectangle.Fill = new SolidColorBrush(document.BackgroundColor);
            }

            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        private void changeShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e) {

            if (isUpdating) {
                return;
            }

            // redSlider drives the horizontal shadow offset. greenSlider and blueSlider drive the
            // vertical offset and the blur in the two handlers below.
            SaveState(PackedData.ReadInt(5036) != 0, PackedData.ReadInt(5040) != 0, StringTable.GetString(14729));
            ((SplineCurve)document).ShadowOffsetX = redSlider.Value;

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changeShadowXOffset

        private void changeShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e) {

            if (isUpdating) {
                return;
            }

            SaveState(PackedData.ReadInt(5044) != 0, PackedData.ReadInt(5048) != 0, StringTable.GetString(14768));
            ((SplineCurve)document).ShadowOffsetY = greenSlider.Value;

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changeShadowYOffset

        private void changeShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isUpdating) {
                return;
            }
            // blueSlider's value becomes the shadow blur radius as is, with no clamping or
            // rounding here.
            SaveState(PackedData.ReadInt(5052) != 0, PackedData.ReadInt(5056) != 0, StringTable.GetString(14807));
            ((SplineCurve)document).ShadowBlurRadius = blueSlider.Value;

            // Update collage image
            BusyOverlay.InvalidateVisual();
        } // End changeShadowBlur
    }
}
