// Stand-in for ColorPickerControl.ColorPickerDialog (an outside colour-picker library that no
// registry serves here): a small modal window that starts from StartingColor, lets the user
// set red, green and blue, and hands the colour back in SelectedColor when OK is pressed.
// ShowDialog answers true on OK and false on Cancel.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPickerControl
{
    public class ColorPickerDialog : Window
    {
        private readonly Slider red = NewSlider();
        private readonly Slider green = NewSlider();
        private readonly Slider blue = NewSlider();
        private readonly Rectangle preview = new Rectangle();
        private Color startingColor = Colors.White;

        public Color SelectedColor { get; private set; }

        public Color StartingColor
        {
            get { return startingColor; }
            set
            {
                startingColor = value;
                SelectedColor = value;
                red.Value = value.R;
                green.Value = value.G;
                blue.Value = value.B;
                UpdatePreview();
            }
        }

        public ColorPickerDialog()
        {
            Title = "Select Color";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            preview.Height = 40;
            preview.Stroke = Brushes.Gray;
            preview.Margin = new Thickness(0, 0, 0, 8);
            panel.Children.Add(preview);
            AddRow(panel, "Red", red);
            AddRow(panel, "Green", green);
            AddRow(panel, "Blue", blue);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.HorizontalAlignment = HorizontalAlignment.Right;
            buttons.Margin = new Thickness(0, 8, 0, 0);
            Button ok = new Button();
            ok.Content = "OK";
            ok.IsDefault = true;
            ok.Width = 75;
            ok.Margin = new Thickness(0, 0, 5, 0);
            ok.Click += (s, e) => { SelectedColor = CurrentColor(); DialogResult = true; };
            Button cancel = new Button();
            cancel.Content = "Cancel";
            cancel.IsCancel = true;
            cancel.Width = 75;
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            panel.Children.Add(buttons);
            Content = panel;

            red.ValueChanged += (s, e) => UpdatePreview();
            green.ValueChanged += (s, e) => UpdatePreview();
            blue.ValueChanged += (s, e) => UpdatePreview();
            UpdatePreview();
        }

        private static Slider NewSlider()
        {
            Slider slider = new Slider();
            slider.Minimum = 0;
            slider.Maximum = 255;
            slider.Width = 200;
            slider.IsSnapToTickEnabled = true;
            slider.TickFrequency = 1;
            return slider;
        }

        private static void AddRow(Panel panel, string label, Slider slider)
        {
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            TextBlock text = new TextBlock();
            text.Text = label;
            text.Width = 50;
            row.Children.Add(text);
            row.Children.Add(slider);
            panel.Children.Add(row);
        }

        private Color CurrentColor()
        {
            return Color.FromArgb(startingColor.A, (byte)red.Value, (byte)green.Value, (byte)blue.Value);
        }

        private void UpdatePreview()
        {
            preview.Fill = new SolidColorBrush(CurrentColor());
        }
    }
}
