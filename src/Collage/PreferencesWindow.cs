/*
 * Lets the user turn the getting-started display on or off and delete all saved custom sizes,
 * writing each change to PreferenceStore as soon as the control is used.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace Collage
{
	public partial class PreferencesWindow : Window
	{
		public PreferencesWindow()
		{
			this.InitializeComponent();
			// The box shows the opposite of the stored flag: checked means the getting-started
			// display is not hidden.
			this.gettingStartedCheckBox.IsChecked = new bool?(!PreferenceStore.GetBool(AppConstants.GettingStartedHiddenKey));
			this.customSizesStatusText.Visibility = Visibility.Hidden;
		}
		private void changeGettingStartedCheckbox(object sender, RoutedEventArgs e)
		{
			bool hidden = !(this.gettingStartedCheckBox.IsChecked == true);
			// The setting is saved on every checkbox change, not when the window closes, so there
			// is no cancel.
			PreferenceStore.SetBool(AppConstants.GettingStartedHiddenKey, hidden);
		}
		private void deleteAllCustomSizesButton_Click(object sender, RoutedEventArgs e)
		{
			// Removes the whole custom-sizes entry in one call, not single sizes, then shows the
			// status text that was hidden at construction.
			PreferenceStore.Remove(AppConstants.CustomSizesSettingKey);
			this.customSizesStatusText.Visibility = Visibility.Visible;
		}
	}
}
