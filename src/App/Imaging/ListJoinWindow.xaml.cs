/*
 * Shows a sign-up form that checks the email address and builds form fields from string-table
 * entries, the entered name and email, the purchase state, a UTC timestamp, the machine name and
 * the user agent. It POSTs them synchronously on the UI thread. An HTTP 200 reply sets a cached
 * flag. The window then closes and asks its owner, which must be a MainWindow3, to show one of two
 * dialogs. At construction a cached integer decides whether the checkbox is shown, and ticking the
 * checkbox stores its state in the cache.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows;

namespace App.Imaging
{
    public partial class ListJoinWindow : Window
    {
        public ListJoinWindow()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because it reads and sets named controls that
            // only exist after that call.
            configureWindowBasedOnWhatsNew();
        }
        private void configureWindowBasedOnWhatsNew()
        {
            this.errorLabel.Visibility = Visibility.Hidden;
            this.successLabel.Visibility = Visibility.Hidden;
            // Any cached value above zero hides the checkbox, and zero or a negative value shows
            // it.
            int noInternet = CacheStore.GetInt(StringTable.GetString(6387));
            if (noInternet > 0)
            {
                this.dontShowAgainCheckbox.Visibility = Visibility.Hidden;
            }
            else
            {
                this.dontShowAgainCheckbox.Visibility = Visibility.Visible;
            }
        }

        private void joinList(object sender, RoutedEventArgs e)
        {
            string nameToJoin = this.nameTextBox.Text;
            string emailToJoin = this.emailTextBox.Text;
            // An invalid or null email only shows the error and returns, so both buttons stay
            // enabled for another try.
            if (emailToJoin == null || !GeometryHelper.IsValidEmail(emailToJoin))
            {
                this.errorLabel.Visibility = Visibility.Visible;
                return;
            }

            this.errorLabel.Visibility = Visibility.Hidden;
            this.successLabel.Visibility = Visibility.Visible;
            // Both buttons are disabled before the request starts, so the form cannot be sent
            // twice while the window is open.
            this.remindMeLaterButton.IsEnabled = false;
            this.joinButton.IsEnabled = false;
            // Dictionary.Add throws on a duplicate key, so every key here must resolve to
            // different text. This code runs outside the try block.
            Dictionary<string, string> dictionaryWithPostInfo = new Dictionary<string, string>();
            dictionaryWithPostInfo.Add(StringTable.GetString(6498), StringTable.GetString(6501));
            dictionaryWithPostInfo.Add(StringTable.GetString(6552), StringTable.GetString(6557));
            dictionaryWithPostInfo.Add(StringTable.GetString(6578), emailToJoin);
            dictionaryWithPostInfo.Add(StringTable.GetString(6591), nameToJoin);
            // The purchase state only picks which of two values goes under the same key.
            if (DisplayContext.DetermineIfUserHasBoughtTheApp() == PurchaseState.Purchased)
            {
                dictionaryWithPostInfo.Add(StringTable.GetString(6604), StringTable.GetString(6617));
            }
            else
            {
                dictionaryWithPostInfo.Add(StringTable.GetString(6604), StringTable.GetString(6632));
            }

            DateTime localDate = DateTime.UtcNow;
            string nowstring = localDate.ToString(StringTable.GetString(6641));
            dictionaryWithPostInfo.Add(StringTable.GetString(6662), nowstring);
            dictionaryWithPostInfo.Add(StringTable.GetString(6675), StringTable.GetString(6688));
            dictionaryWithPostInfo.Add(StringTable.GetString(6709), GeometryHelper.GetMachineName());
            dictionaryWithPostInfo.Add(StringTable.GetString(6722), GeometryHelper.GetUserAgent());
            dictionaryWithPostInfo.Add(StringTable.GetString(6735), StringTable.GetString(6748));
            dictionaryWithPostInfo.Add(StringTable.GetString(6761), StringTable.GetString(6792));
            // The helper flattens the dictionary into the request body, which is sent as
            // form-urlencoded data.
            string postParameters = GeometryHelper.GetHttpPostPatternAndConnectDictionary(dictionaryWithPostInfo);
            GeometryHelper.WriteMessage(StringTable.GetString(6795) + postParameters);
            bool visibilityOfConfirmButton = false;
            try
            {
                WebRequest webRequestToPost = WebRequest.Create(StringTable.GetString(6822));
                // WebRequest.Timeout is in milliseconds.
                webRequestToPost.Timeout = PackedData.ReadInt(2136);
                webRequestToPost.Method = "POST";
                byte[] byteArrayToPost = Encoding.UTF8.GetBytes(postParameters);
                webRequestToPost.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must be the UTF-8 byte count, not the character count. For
                // example, "é" is one character but two bytes.
                webRequestToPost.ContentLength = byteArrayToPost.Length;
                using (System.IO.Stream dataStream = webRequestToPost.GetRequestStream())
                {
                    dataStream.Write(byteArrayToPost, 0, byteArrayToPost.Length);
                }
                // HttpWebRequest.GetResponse throws WebException for error statuses such as 404.
                // Those go to the catch block with the flag still false.
                WebResponse response = webRequestToPost.GetResponse();
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)response;
                GeometryHelper.WriteMessage(StringTable.GetString(6997) + myHttpWebResponse.StatusDescription);
                // Only an exact 200 counts as success, so a 201 would take the else branch.
                if ((int)myHttpWebResponse.StatusCode == 200)
                {
                    visibilityOfConfirmButton = true;
                    CacheStore.SetBool(StringTable.GetString(7014), true);
                }
                else
                {
                    visibilityOfConfirmButton = false;
                }
                response.Close();
            }
            catch (Exception exception)
            {
                GeometryHelper.WriteMessage(exception.ToString());
            }

            // The window closes before the owner is called. If Owner is unset or is not a
            // MainWindow3, the cast below throws.
            Close();
            if (visibilityOfConfirmButton)
            {
                ((MainWindow3)Owner).ShowWarningDialog();
            }
            else
            {
                ((MainWindow3)Owner).ShowInfoDialog();
            }
        }

        private void remindMeLater(object sender, RoutedEventArgs e)
        {
            // Closes the window without writing anything to the cache, unlike the checkbox
            // handler.
            this.Close();
        }

        private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            string dontShowAgainOption = StringTable.GetString(7049);
            bool? valueToAdd = this.dontShowAgainCheckbox.IsChecked;
            // A null IsChecked, meaning the box is in its indeterminate state, is stored as false.
            CacheStore.SetBool(dontShowAgainOption, valueToAdd.GetValueOrDefault());
        }
    }
}
