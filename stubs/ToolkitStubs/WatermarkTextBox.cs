// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox (Extended WPF Toolkit), which no registry
// serves here: a text box that shows its Watermark while it is empty. Only what the program
// uses is written: the Watermark property and the toolkit's XAML namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).UpdateWatermark()));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public WatermarkTextBox()
        {
            TextChanged += (s, e) => UpdateWatermark();
            UpdateWatermark();
        }

        // While the box is empty its background shows the watermark text, greyed.
        private void UpdateWatermark()
        {
            if (string.IsNullOrEmpty(Text) && Watermark != null)
            {
                TextBlock hint = new TextBlock();
                hint.Text = Watermark.ToString();
                hint.Foreground = Brushes.Gray;
                hint.Margin = new Thickness(3, 1, 3, 1);
                VisualBrush brush = new VisualBrush(hint);
                brush.Stretch = Stretch.None;
                brush.AlignmentX = AlignmentX.Left;
                brush.AlignmentY = AlignmentY.Center;
                Background = brush;
            }
            else
            {
                Background = Brushes.White;
            }
        }
    }
}
