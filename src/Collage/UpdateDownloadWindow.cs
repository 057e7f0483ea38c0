/*
 * Small dialog whose buttons pass cancel or install to the owning MainWindow and then close; Owner
 * must be a MainWindow or the cast throws.
 */
using System.Windows;
using System.Windows.Controls;
namespace Collage
{
	public partial class UpdateDownloadWindow : Window
	{
		public UpdateDownloadWindow()
		{
			this.InitializeComponent();
		}

		private void CancelDownload(object sender, RoutedEventArgs e)
		{
			((MainWindow)this.Owner).CancelUpdateDownload();
			this.Close();
		}

		private void InstallUpdate(object sender, RoutedEventArgs e)
		{
			((MainWindow)this.Owner).InstallUpdate();
			this.Close();
		}
	}
}
