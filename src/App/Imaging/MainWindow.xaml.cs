/*
 * A modal WPF dialog where the user enters a width, a height, a unit and a dpi, and the entries
 * are checked against pixel limits before they are passed back to the owning window. The current
 * unit is kept in activeUnit. changeUnit uses it to rewrite the width and height boxes in a newly
 * chosen unit, and validation uses it to turn the boxes into pixel counts for the range and area
 * checks. Set_Click runs validation first, then builds a PlacedItem from the boxes and hands it to
 * the owner, which must be a MainWindow3.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace App.Imaging
{
    /// <summary>
    /// Settings interaction logic
    /// </summary>

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Unit in which the width and height boxes are currently expressed. changeUnit reads it as
        /// the old unit before replacing it, and validation and Set_Click read the box text in it.
        /// </summary>
        private Stage activeUnit;

        /// <summary>
        /// The dpi is shown in precisionBox, and width and height go into valueBox and toleranceBox
        /// as plain numbers, in whatever unit activeUnit is set to here.
        /// </summary>
        public MainWindow(long width,long height, long dpi)
        {
            InitializeComponent();

            // The starting unit comes from stored data, not from the combo box selection set on
            // the next line.
            activeUnit = (Stage)PackedData.ReadInt(1108);
            unitComboBox.SelectedIndex = PackedData.ReadInt(1112);

            valueBox.Text = Convert.ToString(width);
            toleranceBox.Text = Convert.ToString(height);
            precisionBox.Text = Convert.ToString(dpi);
            errorPanel.Visibility = (Visibility)PackedData.ReadInt(1116);
        }

        /// <summary>
        /// Changes the unit in the Width and Height text boxes with new unit to make sure that
        /// the old values make sense with the new unit.
        /// </summary>
        private void changeUnit(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This is the fallback unit, kept when the selected index matches none of the branches
            // below.
            Stage newUnit = (Stage)PackedData.ReadInt(676);
            if (unitComboBox.SelectedIndex == 0)
            {
                newUnit = (Stage)PackedData.ReadInt(680);
            }
            else if (unitComboBox.SelectedIndex == PackedData.ReadInt(684))
            {
                newUnit = (Stage)PackedData.ReadInt(688);
            }
            else if (unitComboBox.SelectedIndex == PackedData.ReadInt(692))
            {
                newUnit = (Stage)PackedData.ReadInt(696);
            }
            else if (unitComboBox.SelectedIndex == PackedData.ReadInt(700))
            {
                newUnit = (Stage)PackedData.ReadInt(704);
            }

            // Conversion is skipped when the selection resolves to the unit already in use, so
            // reselecting does not rewrite the boxes.
            if (newUnit != activeUnit)
            {
                double width = PackedData.ReadDouble(708);
                double height = PackedData.ReadDouble(716);
                long dpi = PackedData.ReadInt(724);

                try
                {
                    // The cast truncates a fractional dpi toward zero, so "150.7" becomes 150.
                    // Text that is not a number throws and skips both conversions.
                    dpi = (int)Convert.ToDouble(precisionBox.Text);
                    if (dpi >= PackedData.ReadInt(728) && dpi <= PackedData.ReadInt(732))
                    {
                        try {
                            // The width goes through an integer pixel count, old unit to pixels to
                            // new unit, so the new value is that whole-pixel amount expressed in
                            // the new unit. Each side has its own try, so a bad width still lets
                            // the height convert.
                            width = Convert.ToDouble(valueBox.Text);
                            long widthPixel = PlacedItem.ToPixels(width, activeUnit, dpi);
                            width = PlacedItem.FromPixels(widthPixel, newUnit, dpi);
                            valueBox.Text = GeometryHelper.FormatMeasure(width);
                        } catch(Exception) {}

                        try {
                            height = Convert.ToDouble(toleranceBox.Text);
                            long heightPixel = PlacedItem.ToPixels(height, activeUnit, dpi);
                            height = PlacedItem.FromPixels(heightPixel, newUnit, dpi);
                            toleranceBox.Text = GeometryHelper.FormatMeasure(height);
                        } catch(Exception) {}
                    }
                }
                catch (Exception) {}
            }

            // This runs whether or not the boxes were converted, so later reads treat the box text
            // as being in the newly chosen unit.
            activeUnit = newUnit;
        }

        /// <summary>
        /// Rebuilds messageBlock and errorPanel from the current boxes. Each early exit returns a
        /// flag read from stored data, and Set_Click proceeds only when the flag is nonzero.
        /// </summary>
        private bool validation()
        {
            string acceptedMaxSize = StringTable.GetString(427);
            messageBlock.Text = "";
            errorPanel.Visibility = Visibility.Collapsed;

            long maxDpi = PackedData.ReadInt(740);
            long dpi = PackedData.ReadInt(744);

            try
            {
                // The dpi is parsed the same way as in changeUnit. A parse failure lands in the
                // outer catch, which shows the same dpi range message as an out-of-range value.
                dpi = (int)Convert.ToDouble(precisionBox.Text);

                if (dpi >= PackedData.ReadInt(748) && dpi <= maxDpi)
                {
                    double width = PackedData.ReadDouble(752);
                    double height = PackedData.ReadDouble(760);
                    long widthPixel = PackedData.ReadInt(768);
                    long heightPixel = PackedData.ReadInt(772);

                    try
                    {
                        // If the width text does not parse, widthPixel keeps its stored default,
                        // and the range check below judges that default.
                        width = Convert.ToDouble(valueBox.Text);
                        widthPixel = PlacedItem.ToPixels(width, activeUnit, dpi);
                    }
                    catch (Exception) {}

                    try
                    {
                        height = Convert.ToDouble(toleranceBox.Text);
                        heightPixel = PlacedItem.ToPixels(height, activeUnit, dpi);
                    }
                    catch (Exception) {}

                    double minMeasure = PlacedItem.FromPixels(PackedData.ReadInt(776), activeUnit, dpi);
                    // GetSideMargin gives a single pixel maximum that bounds both width and
                    // height. minHeight and maxHeight are copies of the width bounds, so both
                    // sides report the same limits.
                    long maxPixel = PlacedItem.GetSideMargin();
                    double maxMeasure = PlacedItem.FromPixels(maxPixel, activeUnit, dpi);

                    double minHeight = minMeasure;
                    double maxHeight = maxMeasure;

                    string dpiInfo = StringTable.GetString(494) + dpi + StringTable.GetString(535);

                    if (widthPixel < PackedData.ReadInt(780) || widthPixel > maxPixel)
                    {
                        // For one stored unit value the message reports the bounds as raw numbers
                        // and maxPixel. For any other unit it converts the bounds into the active
                        // unit and adds its suffix and the dpi.
                        if ((int)activeUnit != PackedData.ReadInt(784))
                        {
                            messageBlock.Text = StringTable.GetString(560) + GeometryHelper.FormatMeasure(minMeasure) + StringTable.GetString(611) + PlacedItem.GetUnitSuffix(activeUnit) + StringTable.GetString(614) + GeometryHelper.FormatMeasure(maxMeasure) + StringTable.GetString(611) + PlacedItem.GetUnitSuffix(activeUnit) + dpiInfo + acceptedMaxSize;
                        }
                        else
                        {
                            messageBlock.Text = StringTable.GetString(560) + PackedData.ReadInt(844) + StringTable.GetString(625) + maxPixel + StringTable.GetString(640) + acceptedMaxSize;
                        }

                        errorPanel.Visibility = Visibility.Visible;
                        return PackedData.ReadInt(868) != 0;
                    }

                    // The height is only checked once the width has passed, so at most one side's
                    // error is shown per call.
                    if (heightPixel < PackedData.ReadInt(872) || heightPixel > maxPixel)
                    {
                        if ((int)activeUnit != PackedData.ReadInt(876))
                        {
                            messageBlock.Text = StringTable.GetString(645) + GeometryHelper.FormatMeasure(minHeight) + StringTable.GetString(611) + PlacedItem.GetUnitSuffix(activeUnit) + StringTable.GetString(614) + GeometryHelper.FormatMeasure(maxHeight) + StringTable.GetString(611) + PlacedItem.GetUnitSuffix(activeUnit) + dpiInfo + acceptedMaxSize;
                        }
                        else
                        {
                            messageBlock.Text = StringTable.GetString(645) + PackedData.ReadInt(936) + StringTable.GetString(625) + maxPixel + StringTable.GetString(640) + acceptedMaxSize;
                        }

                        errorPanel.Visibility = Visibility.Visible;
                        return PackedData.ReadInt(960) != 0;
                    }

                    messageBlock.Text = "";

                    // The pixel area is compared against stored thresholds in order, and the first
                    // one exceeded picks the message. For example, 800 by 600 pixels gives 480000,
                    // and later thresholds are not tested once one matches. These messages do not
                    // make errorPanel visible.
                    if ((widthPixel * heightPixel) > PackedData.ReadInt(964))
                    {
                        messageBlock.Text = StringTable.GetString(698);
                    }
                    else if ((widthPixel * heightPixel) > PackedData.ReadInt(968))
                    {
                        messageBlock.Text = StringTable.GetString(809);
                    }
                    else if ((widthPixel * heightPixel) > PackedData.ReadInt(972))
                    {
                        messageBlock.Text = StringTable.GetString(918);
                    }
                    else if ((widthPixel * heightPixel) > PackedData.ReadInt(976))
                    {
                        messageBlock.Text = StringTable.GetString(1027);
                    }
                    else
                    {
                        messageBlock.Text = "";
                    }

                    return PackedData.ReadInt(980) != 0;
                }

                // Reached when the dpi parsed but fell outside the accepted range. The message
                // embeds a stored lower value and maxDpi.
                errorPanel.Visibility = Visibility.Visible;
                messageBlock.Text = StringTable.GetString(1136) + PackedData.ReadInt(1000) + StringTable.GetString(1197) + maxDpi + StringTable.GetString(1230);
                return PackedData.ReadInt(1016) != 0;
            }
            catch (Exception)
            {
                errorPanel.Visibility = Visibility.Visible;
                messageBlock.Text = StringTable.GetString(1136) + PackedData.ReadInt(1036) + StringTable.GetString(1197) + maxDpi + StringTable.GetString(1230);
                return PackedData.ReadInt(1052) != 0;
            }
        }

        private void Set_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is applied or closed unless validation returns true. The user has then
            // already seen the reason in messageBlock.
            if (!validation())
            {
                return;
            }

            double width = PackedData.ReadDouble(1056);
            double height = PackedData.ReadDouble(1064);

            try
            {
                // Width or height text that does not parse falls back to a stored default instead
                // of aborting.
                width = Convert.ToDouble(valueBox.Text);
            }
            catch (Exception) {}

            try
            {
                height = Convert.ToDouble(toleranceBox.Text);
            }
            catch (Exception) {}

            string color = formulaBox.Text;

            // formulaBox text longer than a stored length is cut to a substring whose start and
            // length come from stored data.
            if (color.Length > PackedData.ReadInt(1072))
            {
                color = color.Substring(PackedData.ReadInt(1076), PackedData.ReadInt(1080));
            }

            int dpi = (int)Convert.ToDouble(precisionBox.Text);
            Stage unit = activeUnit;
            // The unit is whatever activeUnit holds now, as last set by changeUnit. ApplyArgs runs
            // on the owner before resizeSpace with the same PlacedItem.
            PlacedItem settings = new PlacedItem(width, height, unit, dpi, PackedData.ReadInt(1084) != 0, color);
            ((MainWindow3)Owner).ApplyArgs(settings);
            ((MainWindow3)Owner).resizeSpace(settings);
            // In WPF, setting DialogResult on a window shown with ShowDialog ends the dialog and
            // passes true back to the caller.
            DialogResult = true;
            Close();
        }

        private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e)
        {
            // Hands a string table entry to Process.Start. The same pattern opens a different
            // entry for the upgrade button.
            Process.Start(StringTable.GetString(1255));
        }

        private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e)
        {
            Process.Start(StringTable.GetString(1433));
        }

        private void validateOn_LostFocus(object sender, RoutedEventArgs e)
        {
            // The result is discarded. The call is made only for its effect on messageBlock and
            // errorPanel, so the user sees errors when a box loses focus.
            bool valid = validation();
        }
    }
}
