/*
 * Copies the state of the document's current item and the document's lock flags onto the window's
 * controls in one pass. UpdateFromSettings first sets panel visibility. When an item exists, it
 * also loads the item's text, font, alignment, color, timing and opacity values into the matching
 * controls. It then sets the action buttons and the two grids from the text lock, the child count
 * and the document's index position. It ends by mirroring the picture and text locks in two check
 * boxes, and the isUpdating field is written at the start and at the end so the two writes bracket
 * every control change in between.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        public void UpdateFromSettings()
        {
            // Assigned from a stored flag before any control is touched, so the whole sequence
            // below runs under this value until the final write at the end of the method.
            isUpdating = PackedData.ReadInt(6160) != 0;
            // A null item means no current item; then only the panel visibilities are set, and the
            // text, font, alignment and value controls keep whatever they showed before.
            var item = document.GetCurrentItem();
            if (item != null)
            {
                // Each panel is paired with its own stored Visibility value, cast from an int read
                // at a separate offset.
                InstanceHolder73.Invoke(familyPanel, (Visibility)(PackedData.ReadInt(6164)));
                InstanceHolder73.Invoke(updatePanel, (Visibility)(PackedData.ReadInt(6168)));
                InstanceHolder73.Invoke(intervalPanel, (Visibility)(PackedData.ReadInt(6172)));
                InstanceHolder73.Invoke(opacityPanel, (Visibility)(PackedData.ReadInt(6176)));
                InstanceHolder73.Invoke(stretchPanel, (Visibility)(PackedData.ReadInt(6180)));
                InstanceHolder73.Invoke(contentScroller, (Visibility)(PackedData.ReadInt(6184)));
                InstanceHolder73.Invoke(aboutGrid, (Visibility)(PackedData.ReadInt(6188)));
                InstanceHolder73.Invoke(footerGrid, (Visibility)(PackedData.ReadInt(6192)));

                SelfHolder052.Invoke(InputBox, item.Text);

                SelfHolder048.Invoke(checkUpdatesButton, item.FontName);
                // The same font name goes to checkUpdatesButton twice, once as is and once after
                // Holder109 converts it.
                InstanceHolder69.Invoke(checkUpdatesButton, Holder109.Convert(item.FontName));
                Holder141.Invoke(checkUpdatesButton, item.FontStyle);
                Holder103.Invoke(checkUpdatesButton, item.FontWeight);
                SelfHolder094.Invoke(checkUpdatesButton, item.FontStretch);
                // FontSize is passed through Holder050.Convert before it reaches ScaleComboBox.
                SingletonHolder028.Invoke(ScaleComboBox, Holder050.Convert(item.FontSize));
                // Left is tested against the enum directly, while the other three cases compare
                // the integer value of Alignment with stored numbers; if no case matches, all four
                // radio buttons keep their previous state.
                if (item.Alignment == TextAlignment.Left)
                {
                    // Each branch gives all four radio buttons a stored flag, so one matching
                    // branch sets the whole group at once.
                    SelfHolder075.Invoke(alignLeftRadio, (bool?)(PackedData.ReadInt(6196) != 0));
                    SelfHolder075.Invoke(alignCenterRadio, (bool?)(PackedData.ReadInt(6200) != 0));
                    SelfHolder075.Invoke(alignRightRadio, (bool?)(PackedData.ReadInt(6204) != 0));
                    SelfHolder075.Invoke(alignJustifyRadio, (bool?)(PackedData.ReadInt(6208) != 0));
                }
                else if ((int)item.Alignment == PackedData.ReadInt(6212))
                {
                    SelfHolder075.Invoke(alignLeftRadio, (bool?)(PackedData.ReadInt(6216) != 0));
                    SelfHolder075.Invoke(alignCenterRadio, (bool?)(PackedData.ReadInt(6220) != 0));
                    SelfHolder075.Invoke(alignRightRadio, (bool?)(PackedData.ReadInt(6224) != 0));
                    SelfHolder075.Invoke(alignJustifyRadio, (bool?)(PackedData.ReadInt(6228) != 0));
                }
                else if ((int)item.Alignment == PackedData.ReadInt(6232))
                {
                    SelfHolder075.Invoke(alignLeftRadio, (bool?)(PackedData.ReadInt(6236) != 0));
                    SelfHolder075.Invoke(alignCenterRadio, (bool?)(PackedData.ReadInt(6240) != 0));
                    SelfHolder075.Invoke(alignRightRadio, (bool?)(PackedData.ReadInt(6244) != 0));
                    SelfHolder075.Invoke(alignJustifyRadio, (bool?)(PackedData.ReadInt(6248) != 0));
                }
                else if ((int)item.Alignment == PackedData.ReadInt(6252))
                {
                    SelfHolder075.Invoke(alignLeftRadio, (bool?)(PackedData.ReadInt(6256) != 0));
                    SelfHolder075.Invoke(alignCenterRadio, (bool?)(PackedData.ReadInt(6260) != 0));
                    SelfHolder075.Invoke(alignRightRadio, (bool?)(PackedData.ReadInt(6264) != 0));
                    SelfHolder075.Invoke(alignJustifyRadio, (bool?)(PackedData.ReadInt(6268) != 0));
                }
                SelfHolder051.Invoke(colorPreview, ReedHolder.Convert(item.TextColor));
                SelfHolder075.Invoke(autoCheckBox, (bool?)(item.IsAuto));
                // Slider values are set first; the next three calls then pass item.IsAuto to the
                // same three sliders, through the same call used later for the buttons.
                SingletonHolder0152.Invoke(intervalSlider, item.Interval);
                SingletonHolder0152.Invoke(delaySlider, item.Delay);
                SingletonHolder0152.Invoke(indentSlider, item.Indent);
                SelfHolder073.Invoke(intervalSlider, item.IsAuto);
                SelfHolder073.Invoke(delaySlider, item.IsAuto);
                SelfHolder073.Invoke(indentSlider, item.IsAuto);
                SingletonHolder0152.Invoke(opacitySlider, item.Opacity);
                SingletonHolder0152.Invoke(backgroundOpacitySlider, item.BackgroundOpacity);
                SelfHolder051.Invoke(backgroundPreview, ReedHolder.Convert(item.BackgroundColor));
                SelfHolder048.Invoke(valueLabel, item.GetValueText());
            }
            else
            {
                InstanceHolder73.Invoke(familyPanel, (Visibility)(PackedData.ReadInt(6272)));
                InstanceHolder73.Invoke(updatePanel, (Visibility)(PackedData.ReadInt(6276)));
                InstanceHolder73.Invoke(intervalPanel, (Visibility)(PackedData.ReadInt(6280)));
                InstanceHolder73.Invoke(opacityPanel, (Visibility)(PackedData.ReadInt(6284)));
                InstanceHolder73.Invoke(stretchPanel, (Visibility)(PackedData.ReadInt(6288)));
                InstanceHolder73.Invoke(contentScroller, (Visibility)(PackedData.ReadInt(6292)));
            }


            // This block runs whether or not an item exists, and every path through it sets both
            // aboutGrid and footerGrid.
            if (document.TextLocked)
            {
                SelfHolder073.Invoke(applyButton2, PackedData.ReadInt(6296) != 0);
                SelfHolder073.Invoke(resetButton2, PackedData.ReadInt(6300) != 0);
                SelfHolder073.Invoke(clearButton, PackedData.ReadInt(6304) != 0);
                InstanceHolder73.Invoke(aboutGrid, (Visibility)(PackedData.ReadInt(6308)));
                InstanceHolder73.Invoke(footerGrid, (Visibility)(PackedData.ReadInt(6312)));
            }
            else
            {
                SelfHolder073.Invoke(applyButton2, PackedData.ReadInt(6316) != 0);
                // Apply gets a stored flag, while reset and clear both follow whether the
                // document's index lies before its start.
                SelfHolder073.Invoke(resetButton2, document.IsIndexBeforeStart());
                SelfHolder073.Invoke(clearButton, document.IsIndexBeforeStart());

                // aboutGrid takes the first stored value only when the child count exceeds the
                // stored threshold and the index is not before the start; a count at or below the
                // threshold goes straight to the outer else.
                if (SingletonHolder019.Invoke(document.Children) > PackedData.ReadInt(6320))
                {
                    if (!document.IsIndexBeforeStart())
                    {
                        InstanceHolder73.Invoke(aboutGrid, (Visibility)(PackedData.ReadInt(6324)));
                    }
                    else
                    {
                        // Reads the same stored value as the outer else below, so both fallback
                        // paths show aboutGrid the same way.
                        InstanceHolder73.Invoke(aboutGrid, (Visibility)(PackedData.ReadInt(6328)));
                    }
                }
                else
                {
                    InstanceHolder73.Invoke(aboutGrid, (Visibility)(PackedData.ReadInt(6328)));
                }
                InstanceHolder73.Invoke(footerGrid, (Visibility)(PackedData.ReadInt(6332)));
            }

            // Both check boxes reflect the document's lock flags and are set even when there is no
            // current item.
            SelfHolder075.Invoke(autoFitCheck, (bool?)(document.PicturesLocked));
            SelfHolder075.Invoke(previewCheck, (bool?)(document.TextLocked));

            // Closes the bracket opened at the start of the method; every control change above
            // happens before this write.
            isUpdating = PackedData.ReadInt(6336) != 0;
        }
    }
}
