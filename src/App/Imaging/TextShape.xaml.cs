/*
 * A dialog that edits the owning main window's label text and applies it as a rendered shape
 * image. The constructor connects the view model to this window, copies the owner's title, font
 * and alignment into the controls, then refreshes the view model. Each text edit writes straight
 * back to the owner and refreshes again. Set renders the owner's annotated bitmap and hands it
 * back before closing, while Cancel only closes. The owner holds all the text state and must be a
 * MainWindow3, or each cast throws.
 */
#pragma warning disable CS1591

namespace App.Imaging
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;



    /// <summary>
    /// Interaction logic for TextShape.xaml
    /// </summary>
    public partial class TextShapeWindow : System.Windows.Window
    {
        public TextShapeWindow(System.Windows.Window parent)
        {
            this.InitializeComponent();
            // Owner has to be assigned before UpdateContentTextBox runs, because that method reads
            // every value through this.Owner.
            this.Owner = parent;
            ViewModel.ImageSource = this;
            // The controls are filled from the owner before the first Refresh, so that refresh
            // sees the owner's current settings.
            UpdateContentTextBox();
            ViewModel.Refresh();
            ContentTextBox.Focus();
        }

        private void UpdateContentTextBox()
        {
            // string.Equals compares ordinally, so a title that differs only in letter case is
            // still copied into the box.
            if (!string.Equals(ContentTextBox.Text, ((MainWindow3)(this.Owner)).AppTitle))
            {
                ContentTextBox.Text = ((MainWindow3)(this.Owner)).AppTitle;
            }
            SelectFontButton.Content = ((MainWindow3)(this.Owner)).FontName;
            // The button shows the font's name drawn in that same font, with the owner's style,
            // weight and stretch.
            SelectFontButton.FontFamily = new FontFamily(((MainWindow3)(this.Owner)).FontName);
            SelectFontButton.FontStyle = ((MainWindow3)(this.Owner)).LabelFontStyle;
            SelectFontButton.FontWeight = ((MainWindow3)(this.Owner)).LabelFontWeight;
            SelectFontButton.FontStretch = ((MainWindow3)(this.Owner)).LabelFontStretch;
            // Each radio is changed only when its state differs from the owner's alignment; for
            // example, Center clears Left and Right and checks Center.
            if (((MainWindow3)(this.Owner)).LabelAlignment == TextAlignment.Left)
            {
                if (LeftAlignRadio.IsChecked != true)
                {
                    LeftAlignRadio.IsChecked = true;
                }
                if (CenterAlignRadio.IsChecked != false)
                {
                    CenterAlignRadio.IsChecked = false;
                }
                if (RightAlignRadio.IsChecked != false)
                {
                    RightAlignRadio.IsChecked = false;
                }
            }
            else if (((MainWindow3)(this.Owner)).LabelAlignment == TextAlignment.Center)
            {
                if (LeftAlignRadio.IsChecked != false)
                {
                    LeftAlignRadio.IsChecked = false;
                }
                if (CenterAlignRadio.IsChecked != true)
                {
                    CenterAlignRadio.IsChecked = true;
                }
                if (RightAlignRadio.IsChecked != false)
                {
                    RightAlignRadio.IsChecked = false;
                }
            }
            else if (((MainWindow3)(this.Owner)).LabelAlignment == TextAlignment.Right)
            {
                if (LeftAlignRadio.IsChecked != false)
                {
                    LeftAlignRadio.IsChecked = false;
                }
                if (CenterAlignRadio.IsChecked != false)
                {
                    CenterAlignRadio.IsChecked = false;
                }
                if (RightAlignRadio.IsChecked != true)
                {
                    RightAlignRadio.IsChecked = true;
                }
            }
            else if (((MainWindow3)(this.Owner)).LabelAlignment == TextAlignment.Justify)
            {
                // Justify has no radio of its own, so all three radios are cleared.
                if (LeftAlignRadio.IsChecked != false)
                {
                    LeftAlignRadio.IsChecked = false;
                }
                if (CenterAlignRadio.IsChecked != false)
                {
                    CenterAlignRadio.IsChecked = false;
                }
                if (RightAlignRadio.IsChecked != false)
                {
                    RightAlignRadio.IsChecked = false;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Set_Text_Shape_Click(object sender, RoutedEventArgs e)
        {
            // A null or empty title skips rendering, and the dialog still closes, so nothing is
            // applied to the owner.
            if (((MainWindow3)(this.Owner)).AppTitle != null)
            {
                if (((MainWindow3)(this.Owner)).AppTitle.Length > 0)
                {
                    // The bitmap is built from the owner's current state, which already holds the
                    // typed text because the text-changed handler copies each edit to the owner.
                    System.Windows.Media.Imaging.RenderTargetBitmap testTextbox_rtb = ((MainWindow3)(this.Owner)).RenderAnnotatedBitmap();
                    ((MainWindow3)(this.Owner)).ApplyShapeBitmap(testTextbox_rtb, true);
                }
            }
            this.Close();
        }

        private void contentTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((MainWindow3)(this.Owner)).AppTitle = ContentTextBox.Text;
            // Refresh runs after the owner's title is updated, so the view model works from the
            // new text.
            ViewModel.Refresh();
        }
    }
}
