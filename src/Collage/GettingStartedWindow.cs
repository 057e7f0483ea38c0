/*
 * Welcome window with a link to a quick-start video, a close button, and a check box whose state
 * is stored in PreferenceStore under GettingStartedHiddenKey.
 */
using System.Windows;
using System.Windows.Controls;
namespace Collage
{
	public partial class GettingStartedWindow : Window
	{
		public GettingStartedWindow()
		{
			InitializeComponent();
		}

		private void viewQuickStart(object sender, RoutedEventArgs e)
		{
			// Process.Start receives the address and opens it with the system's default handler.
			System.Diagnostics.Process.Start("https://www.photoapp.example/help.html?utm_source=winapp&utm_medium=fg2winapp&utm_campaign=fg2winapp_quickstart#quick-start-video");
		}

		private void closeGettingStarted(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Handles both Checked and Unchecked, so the stored value follows the check box.
		/// </summary>
		private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			PreferenceStore.SetBool(AppConstants.GettingStartedHiddenKey, this.DontShowCheckBox.IsChecked.Value);
		}
	}
}
