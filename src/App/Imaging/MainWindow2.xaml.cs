/*
 * Window whose Copy_Click handler copies the text of SourceTextBox to the clipboard.
 */
using System.Windows;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        public MainWindow2()
        {
            this.InitializeComponent();

        }


        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.SourceTextBox.Text);
        }
    }
}
