/*
 * Keeps the window's controls in step with the current document and handles the new-document and
 * save commands. UpdateControlStates reads the document's mode, size, series type and background
 * settings and pushes them into combo boxes, sliders, radio buttons, rectangles and borders, and
 * it assigns the isUpdating flag once at the start and once at the end. SaveCmdExecuted either
 * passes this, sender and e to SelfHolder115.Call when currentFolder is null, or calls
 * SaveFileAsync. SaveFileAsync packs the window and target path into a SaveContext whose methods
 * become the background worker's work and completion handlers. GetDocumentTypeName maps a path's
 * extension to a type string, and ShowConfirmation shows a message box naming the custom path.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace App.Imaging
{
    public partial class MainWindow3 : Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Most controls are written only after the value read back from them differs from the
        /// document's value. The shadow sliders, the check box and both rectangles are written on
        /// every call.
        /// </summary>
        public void UpdateControlStates()
        {
            // This assignment comes before any control is written, and the one at the end of the
            // method is the only other assignment here. Code that reads isUpdating during this
            // pass sees the first packed value.
            isUpdating = PackedData.ReadInt(6340) != 0;

            // Each combo box is compared with the document's value before it is written, so an
            // unchanged value gets no second write.
            if (SelfHolder057.Invoke(collageTypeComboBox) != GetCollageTypeIndex())
            {
                SingletonHolder1262.Invoke(collageTypeComboBox, GetCollageTypeIndex());
            }
            if (SelfHolder057.Invoke(FormatComboBox) != FindSelectedSizeIndex())
            {
                SingletonHolder1262.Invoke(FormatComboBox, FindSelectedSizeIndex());
            }
            // The cast compares the control's int with the numeric value of document.Mode. The two
            // must use the same numbering: a Mode whose value is 2 matches a control reading 2.
            if (SelfHolder057.Invoke(paperComboBox) != (int)document.Mode)
            {
                SingletonHolder1262.Invoke(paperComboBox, (int)document.Mode);
            }

            bool? isChecked;
            bool expected;
            // This is a three-way split on aspect. 800x600 takes this branch, 600x800 takes the
            // next one, and 500x500 falls to the last. Each branch has the same shape but reads
            // its own packed values.
            if (document.Width > document.Height)
            {
                isChecked = SingletonHolder03.Invoke(fitWidthRadio);
                expected = PackedData.ReadInt(6344) != 0;
                // If the first test on isChecked equals expected, the write happens only when the
                // second test, as 0 or 1, equals a packed value. Otherwise a different packed
                // value alone decides. The fit-page block below follows the same pattern with its
                // own offsets.
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6352) ? 1 : 0)
                        : PackedData.ReadInt(6348)) != 0)
                {
                    SelfHolder075.Invoke(fitWidthRadio, new bool?(PackedData.ReadInt(6356) != 0));
                }

                isChecked = SingletonHolder03.Invoke(fitPageRadio);
                expected = PackedData.ReadInt(6360) != 0;
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6368) ? 1 : 0)
                        : PackedData.ReadInt(6364)) != 0)
                {
                    SelfHolder075.Invoke(fitPageRadio, new bool?(PackedData.ReadInt(6372) != 0));
                }
            }
            else if (document.Width < document.Height)
            {
                isChecked = SingletonHolder03.Invoke(fitWidthRadio);
                expected = PackedData.ReadInt(6376) != 0;
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6384) ? 1 : 0)
                        : PackedData.ReadInt(6380)) != 0)
                {
                    SelfHolder075.Invoke(fitWidthRadio, new bool?(PackedData.ReadInt(6388) != 0));
                }

                isChecked = SingletonHolder03.Invoke(fitPageRadio);
                expected = PackedData.ReadInt(6392) != 0;
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6400) ? 1 : 0)
                        : PackedData.ReadInt(6396)) != 0)
                {
                    SelfHolder075.Invoke(fitPageRadio, new bool?(PackedData.ReadInt(6404) != 0));
                }
            }
            else
            {
                isChecked = SingletonHolder03.Invoke(fitWidthRadio);
                expected = PackedData.ReadInt(6408) != 0;
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6416) ? 1 : 0)
                        : PackedData.ReadInt(6412)) != 0)
                {
                    SelfHolder075.Invoke(fitWidthRadio, new bool?(PackedData.ReadInt(6420) != 0));
                }

                isChecked = SingletonHolder03.Invoke(fitPageRadio);
                expected = PackedData.ReadInt(6424) != 0;
                if ((SingletonHolder024.Call(ref isChecked) == expected
                        ? ((SingletonHolder076.Call(ref isChecked) ? 1 : 0) == PackedData.ReadInt(6432) ? 1 : 0)
                        : PackedData.ReadInt(6428)) != 0)
                {
                    SelfHolder075.Invoke(fitPageRadio, new bool?(PackedData.ReadInt(6436) != 0));
                }
            }

            // The cast assumes every document whose SeriesType matches this string is a
            // WordSearchBoard. Any other type here throws InvalidCastException.
            if (SelfHolder113.Invoke(document.SeriesType, StringTable.GetString(10771)))
            {
                WordSearchBoard board = (WordSearchBoard)document;
                if (SelfHolder057.Invoke(marginComboBox) != board.GetDifficultyLevel())
                {
                    SingletonHolder1262.Invoke(marginComboBox, board.GetDifficultyLevel());
                }
            }

            // Same rule as above: a matching SeriesType must be a SplineCurve or the cast throws.
            if (SelfHolder113.Invoke(document.SeriesType, StringTable.GetString(10858)))
            {
                SplineCurve curve = (SplineCurve)document;
                if (SelfHolder072.Invoke(topMarginSlider) != curve.TileSize)
                {
                    SingletonHolder0152.Invoke(topMarginSlider, curve.TileSize);
                }
                if (SelfHolder072.Invoke(bottomMarginSlider) != curve.RotationRange)
                {
                    SingletonHolder0152.Invoke(bottomMarginSlider, curve.RotationRange);
                }
                if (SelfHolder072.Invoke(brightnessSlider) != curve.BorderWidth)
                {
                    SingletonHolder0152.Invoke(brightnessSlider, curve.BorderWidth);
                }
                // The line colour goes through ReedHolder.Call before it is applied to the
                // rectangle, the same path the background colour takes further down.
                SelfHolder051.Invoke(contrastRectangle, ReedHolder.Call(curve.LineColor));
                SelfHolder075.Invoke(grayscaleCheckBox, new bool?(curve.ShowShadow));
                SingletonHolder0152.Invoke(redSlider, curve.ShadowOffsetX);
                SingletonHolder0152.Invoke(greenSlider, curve.ShadowOffsetY);
                SingletonHolder0152.Invoke(blueSlider, curve.ShadowBlurRadius);
                // All three shadow sliders get the same ShowShadow value that was just given to
                // grayscaleCheckBox, so they track that flag together.
                SelfHolder073.Invoke(redSlider, curve.ShowShadow);
                SelfHolder073.Invoke(greenSlider, curve.ShowShadow);
                SelfHolder073.Invoke(blueSlider, curve.ShowShadow);
            }

            // This cast is unconditional, so every document must be a Shape. If it is not, the
            // exception skips the rest of the method, including the closing isUpdating assignment.
            Shape shape = (Shape)document;
            if (SelfHolder072.Invoke(leftMarginSlider) != shape.CellSpacing)
            {
                SingletonHolder0152.Invoke(leftMarginSlider, shape.CellSpacing);
            }

            if (SelfHolder057.Invoke(scaleComboBox) != document.GetBackgroundModeIndex())
            {
                SingletonHolder1262.Invoke(scaleComboBox, document.GetBackgroundModeIndex());
            }
            // The boolean is true only when the int value of BackgroundMode equals the packed
            // value.
            SelfHolder073.Invoke(scaleButton, (int)document.BackgroundMode == PackedData.ReadInt(6440));
            SelfHolder051.Invoke(previewRectangle, ReedHolder.Call(document.BackgroundColor));

            // NotGenerated picks one of two visibility pairs for the zoom and preview borders.
            // The zoom label is blanked in one case and given the document's description in the
            // other.
            if (document.NotGenerated)
            {
                InstanceHolder73.Invoke(zoomBorder, (Visibility)PackedData.ReadInt(6444));
                SelfHolder048.Invoke(zoomLabel, "");
                InstanceHolder73.Invoke(previewBorder, (Visibility)PackedData.ReadInt(6448));
            }
            else
            {
                InstanceHolder73.Invoke(zoomBorder, (Visibility)PackedData.ReadInt(6452));
                SelfHolder048.Invoke(zoomLabel, document.BuildDescription());
                InstanceHolder73.Invoke(previewBorder, (Visibility)PackedData.ReadInt(6456));
            }

            // RefreshCaption runs after the zoom label has been set for this pass.
            RefreshCaption();

            // The stacked and overlap checks are independent of each other. A document can satisfy
            // both, and each check only sets its own buttons.
            if (document.IsStackedType())
            {
                InstanceHolder73.Invoke(zoomInButton, (Visibility)PackedData.ReadInt(6460));
                InstanceHolder73.Invoke(closeZoomButton, (Visibility)PackedData.ReadInt(6464));
            }
            else
            {
                InstanceHolder73.Invoke(zoomInButton, (Visibility)PackedData.ReadInt(6468));
                InstanceHolder73.Invoke(closeZoomButton, (Visibility)PackedData.ReadInt(6472));
            }

            if (document.IsOverlapType())
            {
                InstanceHolder73.Invoke(zoomOutButton, (Visibility)PackedData.ReadInt(6476));
                InstanceHolder73.Invoke(zoomFitButton, (Visibility)PackedData.ReadInt(6480));
                InstanceHolder73.Invoke(zoomResetButton, (Visibility)PackedData.ReadInt(6484));
            }
            else
            {
                InstanceHolder73.Invoke(zoomOutButton, (Visibility)PackedData.ReadInt(6488));
                InstanceHolder73.Invoke(zoomFitButton, (Visibility)PackedData.ReadInt(6492));
                InstanceHolder73.Invoke(zoomResetButton, (Visibility)PackedData.ReadInt(6496));
            }

            // This closes the pair begun at the top of the method.
            isUpdating = PackedData.ReadInt(6500) != 0;
        }

        private MessageBoxResult ShowConfirmation()
        {
            // The message is the two table strings placed before and after the result of
            // GetCustomPath().
            string message = SharedHolder132.Call(StringTable.GetString(16247), GetCustomPath(), StringTable.GetString(16280));
            string caption = StringTable.GetString(3313);
            MessageBoxButton buttons = (MessageBoxButton)PackedData.ReadInt(6504);
            MessageBoxImage icon = (MessageBoxImage)PackedData.ReadInt(6508);
            // The box is shown with this window as owner, and the result is returned to the caller
            // unchanged.
            MessageBoxResult result = Holder064.Call(this, message, caption, buttons, icon);
            return result;
        }

        private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GeometryHelper.Refresh();
            // The location comes from SharedHolder94.Call() passed through SelfHolder036 and is
            // then handed to SharedHolder24.Call.
            string location = SelfHolder036.Invoke(SharedHolder94.Call());
            Process process = SharedHolder24.Call(location);
        }

        private void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            GeometryHelper.Refresh();
            // With no currentFolder there is no path to save to, so the command's own sender and
            // args are forwarded to SelfHolder115.Call instead.
            if (currentFolder == null)
            {
                SelfHolder115.Call(this, sender, e);
            }
            else
            {
                SaveFileAsync(currentFolder);
            }
            // GeometryHelper.Refresh runs both before and after either branch.
            GeometryHelper.Refresh();
        }

        private string GetDocumentTypeName(string filePath)
        {
            // A null path returns the same string as an unrecognised extension.
            if (filePath == null)
            {
                return StringTable.GetString(10509);
            }

            string extension = InstanceHolder107.Invoke(SingletonHolder0812.Call(filePath));
            string typeName = null;
            // Each test passes the table string first and the extension second. Two extensions map
            // to this type, one maps to the next type, and two more map to the type after that.
            if (SelfHolder113.Call(StringTable.GetString(12111), extension) || SelfHolder113.Call(StringTable.GetString(16430), extension))
            {
                typeName = StringTable.GetString(10509);
            }
            else if (SelfHolder113.Call(StringTable.GetString(12120), extension))
            {
                typeName = StringTable.GetString(10709);
            }
            else if (SelfHolder113.Call(StringTable.GetString(12129), extension) || SelfHolder113.Call(StringTable.GetString(16441), extension))
            {
                typeName = StringTable.GetString(10737);
            }
            else if (SelfHolder113.Call(StringTable.GetString(8586), extension))
            {
                typeName = StringTable.GetString(11973);
            }
            else
            {
                // Any extension not listed above falls back to the same string as a null path.
                typeName = StringTable.GetString(10509);
            }
            return typeName;
        }

        private void SaveFileAsync(string filePath)
        {
            // Each save gets a new SaveContext that carries the owner window and path to the
            // worker's handlers. Concurrent saves do not share these fields.
            SaveContext context = new SaveContext();
            context.Owner = this;
            context.FilePath = filePath;
            // The status message is set before the worker is created, so it is in place before any
            // progress events arrive.
            SetStatusMessage(StringTable.GetString(16450));

            BackgroundWorker worker = SelfHolder128.Call();
            // A packed flag is passed to the worker through InstanceHolder22 before any handler is
            // attached.
            InstanceHolder22.Invoke(worker, PackedData.ReadInt(6540) != 0);
            Holder004.Invoke(worker, new ProgressChangedEventHandler(SaveWorker_ProgressChanged));
            // The work and completion handlers are bound to this context instance, while progress
            // goes to the window's own SaveWorker_ProgressChanged.
            SelfHolder062.Invoke(worker, new DoWorkEventHandler(context.SaveImage));
            InstanceHolder106.Invoke(worker, new RunWorkerCompletedEventHandler(context.SaveCompleted));
            // All three handlers are attached before this call, so none can be missed once the
            // worker starts.
            Holder044.Invoke(worker);
        }
    }
}
