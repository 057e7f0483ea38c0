/*
 * Shows the licence state and takes activation codes. UpdateLicenseState reads the stored edition
 * from LicenseCheck. If the user is unregistered, it chooses a message from the cached online
 * status for the stored code or from the trial check, and it switches between two fixed sets of
 * buttons. registerApp checks an entered code online. On success it saves the code and calls
 * UpdateLicenseState again, so the labels and buttons come from the stored record rather than from
 * the dialog's own state. The remaining handlers close the window or open the purchase page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace Collage
{
	public partial class RegisterWindow : Window
	{
		public RegisterWindow()
		{
			this.InitializeComponent();
		}
		private void Window_Closing(object sender, CancelEventArgs e)
		{
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.UpdateLicenseState();
		}
		/// <summary>
		/// Hides any earlier activation message first. For this reason registerApp must make its
		/// status text visible after calling this method, not before.
		/// </summary>
		private void UpdateLicenseState()
		{
			this.activationStatusText.Visibility = Visibility.Hidden;
			PercentageChoice edition = LicenseCheck.GetLicenseRecord();
			// Only Choice25 counts as unregistered. Any other value takes the registered layout,
			// though only Choice20, Choice28 and Choice30 change the edition label.
			if (edition != PercentageChoice.Choice25)
			{
				if (edition == PercentageChoice.Choice20)
				{
					this.editionLabel.Content = "TeltaNor Home Edition [Registered]";
				}
				else if (edition == PercentageChoice.Choice28)
				{
					this.editionLabel.Content = "TeltaNor Advanced Edition [Registered]";
				}
				else if (edition == PercentageChoice.Choice30)
				{
					this.editionLabel.Content = "TeltaNor Professional Edition [Registered]";
				}
				this.descriptionText.Text = "You are using a registered subscription to TeltaNor.\n\nYou can purchase another subscription to TeltaNor from our secure online store.";
				this.continueButton.Visibility = Visibility.Visible;
				this.registerButton.Visibility = Visibility.Collapsed;
				this.activateButton.Visibility = Visibility.Visible;
				this.trialButton.Visibility = Visibility.Collapsed;
				this.buyButton.Visibility = Visibility.Collapsed;
				return;
			}
			string registrationCode = LicenseCheck.LoadStoredRegCode();
			// The cached map links a registration code to the last status string stored under
			// LicenseCheck.ResultCacheName. If the map or the stored code is missing, text stays
			// null and the trial check decides the message.
			Dictionary<string, string> statusByCode = PreferenceStore.getValueMap(LicenseCheck.ResultCacheName);
			string text = null;
			if (statusByCode != null && registrationCode != null && statusByCode.ContainsKey(registrationCode))
			{
				text = statusByCode[registrationCode];
			}
			// The cached statuses "2" and "3" take priority over the trial check. Any other cached
			// value falls through to the trial-expired and trial branches.
			if (text != null && text.Equals("2"))
			{
				this.editionLabel.Content = "TeltaNor";
                this.descriptionText.Text = "Your existing TeltaNor subscription is in use on two computers. If you want to use TeltaNor on more than two computers, please purchase a new subscription from our secure online store.";
			}
			else if (text != null && text.Equals("3"))
			{
				this.editionLabel.Content = "TeltaNor [Subscription Expired]";
                this.descriptionText.Text = "Your TeltaNor subscription has expired. You can purchase a new subscription to TeltaNor from our secure online store.";
			}
			else if (LicenseCheck.IsTrialExpired())
			{
				this.editionLabel.Content = "TeltaNor [Trial Expired]";
                this.descriptionText.Text = string.Format("Your {0} day trial period is over. You can now purchase a subscription to TeltaNor from our secure online store.", 90);
			}
			else
			{
				this.editionLabel.Content = "TeltaNor [Trial]";
				this.descriptionText.Text = "Since you are using a trial version of TeltaNor, the exported photos will have watermarks pasted on them.\n\nIf you'd like to remove the trial limit, just purchase a subscription to TeltaNor from our secure online store.";
			}
			// Every unregistered case gets the same button set: register, trial and buy are shown,
			// continue and activate are hidden. This is the reverse of the registered layout.
			this.continueButton.Visibility = Visibility.Collapsed;
			this.registerButton.Visibility = Visibility.Visible;
			this.activateButton.Visibility = Visibility.Collapsed;
			this.trialButton.Visibility = Visibility.Visible;
			this.buyButton.Visibility = Visibility.Visible;
		}
		private void registerApp(object sender, RoutedEventArgs e)
		{
			string str = this.activationCodeTextBox.Text;
			str = AppUtilities.NormalizeCode(str);
			// A null result means the normalized code could not be parsed, and no online check is
			// made. Otherwise key "a" holds the code sent online and saved, and key "b" holds the
			// edition.
			Dictionary<string, object> dictionary = LicenseCheck.CreateLicenseDictionary(str);
			if (dictionary != null)
			{
				string text = (string)dictionary["a"];
				string status = LicenseCheck.CheckOnline(text);
				// Only the statuses "0" and "4" are accepted. "2" and "3" get their own messages,
				// and any other string is reported as an invalid code.
				if (!"0".Equals(status) && !"4".Equals(status))
				{
					if ("2".Equals(status))
					{
						this.activationStatusText.Text = "This activation code is already in use on two computers.";
					}
					else if ("3".Equals(status))
					{
						this.activationStatusText.Text = "This activation code is no longer valid because your subscription has expired. Please buy a new subscription from our website.";
					}
					else
					{
						this.activationStatusText.Text = "The activation code that you have entered is invalid.";
					}
					this.activationStatusText.Foreground = new SolidColorBrush(Colors.Red);
					this.activationStatusText.Visibility = Visibility.Visible;
					return;
				}
				// The code is saved before UpdateLicenseState runs, so the refresh reads the new
				// edition. The status text is then made visible again, after the refresh has
				// hidden it.
				LicenseCheck.SaveRegCode(text);
				this.UpdateLicenseState();
				this.activationCodeTextBox.Text = "";
				this.activationStatusText.Foreground = new SolidColorBrush(Colors.Black);
				this.activationStatusText.Visibility = Visibility.Visible;
				// Picks the success message from the edition in the parsed code, not from the
				// record UpdateLicenseState just read.
				PercentageChoice edition = (PercentageChoice)dictionary["b"];
				if (edition == PercentageChoice.Choice20)
				{
					this.activationStatusText.Text = "Congratulations, you have successfully activated TeltaNor [Home Edition].";
					return;
				}
				if (edition == PercentageChoice.Choice28)
				{
					this.activationStatusText.Text = "Congratulations, you have successfully activated TeltaNor [Advanced Edition].";
					return;
				}
				if (edition == PercentageChoice.Choice30)
				{
					this.activationStatusText.Text = "Congratulations, you have successfully activated TeltaNor [Professional Edition].";
					return;
				}
			}
			else
			{
				this.activationStatusText.Text = "The activation code that you have entered is invalid.";
				this.activationStatusText.Foreground = new SolidColorBrush(Colors.Red);
				this.activationStatusText.Visibility = Visibility.Visible;
			}
		}
		private void trial(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void continueUsingLicensed(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
		private void goToWebStore(object sender, RoutedEventArgs e)
		{
			// Opens the purchase page in the system's default handler for web addresses.
			Process.Start("https://www.vendor-store.example/buy-windows.html?source=windowsapp&utm_source=winapp&utm_medium=winapp&utm_campaign=winapp_purchasenow");
		}
	}
}
