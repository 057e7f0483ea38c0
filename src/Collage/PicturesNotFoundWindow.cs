/*
 * Shows a window with a path text box whose Copy button puts that box's current text on the system
 * clipboard.
 */
using System.Windows;
using System.Windows.Controls;
namespace Collage
{
	public partial class PicturesNotFoundWindow : Window
	{
		public PicturesNotFoundWindow()
		{
			this.InitializeComponent();
		}
		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Clipboard.SetText(this.pathTextBox.Text);
		}
	}
}
