#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// SubscribeWindow
    /// </summary>
    public class SubscribeWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 30 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Label HeaderLabel;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Image LogoImage;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Label IntroLabel;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Button SubscribeButton;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Button RemindLaterButton;
        
        #line default
        #line hidden
        
        
        #line 151 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.TextBlock MessageText;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\SubscribeToNlWindow.xaml"
        internal Xceed.Wpf.Toolkit.WatermarkTextBox NameTextBox;
        
        #line default
        #line hidden
        
        
        #line 54 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Label NameLabel;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\SubscribeToNlWindow.xaml"
        internal Xceed.Wpf.Toolkit.WatermarkTextBox EmailTextBox;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Label EmailErrorLabel;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.Label SubmittingLabel;
        
        #line default
        #line hidden
        
        #line 143 "..\..\SubscribeToNlWindow.xaml"
        internal System.Windows.Controls.CheckBox DontShowAgainCheckBox;
        
        #line default
        #line hidden
        private bool contentLoaded;
        
        public SubscribeWindow() {
            this.InitializeComponent();
            this.InitializeControls();
        }
        
        private void InitializeControls() {
            this.EmailErrorLabel.Visibility = System.Windows.Visibility.Hidden;  
            this.SubmittingLabel.Visibility = System.Windows.Visibility.Hidden; 
            if (PreferenceStore.GetInt(AppConstants.SubscribePromptCountKey) > 2) {
                this.DontShowAgainCheckBox.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.DontShowAgainCheckBox.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        
        private void joinList(object sender, System.Windows.RoutedEventArgs e) {
            string name = this.NameTextBox.Text;
            string email = this.EmailTextBox.Text;
            if ((email != null) && AppUtilities.IsValidEmail(email)) {
                this.EmailErrorLabel.Visibility = System.Windows.Visibility.Hidden;
                this.SubmittingLabel.Visibility = System.Windows.Visibility.Visible;
                this.RemindLaterButton.IsEnabled = false;
                this.SubscribeButton.IsEnabled = false;
                System.Collections.Generic.Dictionary<string, string> fields = new System.Collections.Generic.Dictionary<string, string>();
                fields.Add("u", "YOUR_MAILCHIMP_USER_ID");
                fields.Add("id", "YOUR_MAILCHIMP_LIST_ID");
                fields.Add("MERGE0", email);
                fields.Add("MERGE1", name);
                if (LicenseCheck.GetLicenseRecord() == PercentageChoice.Choice25) {
                    fields.Add("MERGE2", "NotPaid");
                }
                else {
                    fields.Add("MERGE2", "Paid");
                }
                fields.Add("MERGE3", System.DateTime.Now.ToString("yyyy-MM-dd"));
                fields.Add("MERGE4", "2001-01-01");
                fields.Add("MERGE5", AppUtilities.GetOsName());
                fields.Add("MERGE6", AppUtilities.GetOsVersion());
                fields.Add("MERGE7", "Online");
                fields.Add("group[10313][2]", "1");
                string queryString = AppUtilities.ToQueryString(fields);
                AppUtilities.Log("queryString: " + queryString);
                bool subscribed = false;
                try {
                    System.Net.WebRequest request = System.Net.HttpWebRequest.Create("https://google.us11.list-manage.com/subscribe/post");
                    request.Timeout = 30000;
                    request.Method = "POST";
                    //get a binary representation of the data
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(queryString);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = data.Length;        
                    using (System.IO.Stream stream = request.GetRequestStream()) {
                        stream.Write(data, 0, data.Length);
                    }
                    using (System.Net.WebResponse response = request.GetResponse()) {
                        System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)response;
                        AppUtilities.Log("Status: " + httpResponse.StatusDescription); 
                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK) {
                            subscribed = true;
                            PreferenceStore.SetBool(AppConstants.HasSubscribedKey, true);
                        }
                        else {
                            subscribed = false;
                        }
                    }
                }
                catch (System.Exception ex) {
                    AppUtilities.Log(ex.ToString());
                }
                this.Close();
                if (subscribed) {
                    ((MainWindow)this.Owner).ShowThanksMessage();
                }
                else {
                    ((MainWindow)this.Owner).ShowSubscribeError();
                }
            }
            else {
                this.EmailErrorLabel.Visibility = System.Windows.Visibility.Visible; 
            }
        }
        
        private void remindMeLater(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void dontShowAgainCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            PreferenceStore.SetBool(AppConstants.SubscribePromptHiddenKey, this.DontShowAgainCheckBox.IsChecked.Value);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/FigrCollage;component/subscribetonlwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.HeaderLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 2:
                this.LogoImage = ((System.Windows.Controls.Image)(target));
                return;
            case 3:
                this.IntroLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 4:
                this.SubscribeButton = ((System.Windows.Controls.Button)(target));
                
                #line 53 "..\..\SubscribeToNlWindow.xaml"
                this.SubscribeButton.Click += new System.Windows.RoutedEventHandler(this.joinList);
                
                #line default
                #line hidden
                return;
            case 5:
                this.RemindLaterButton = ((System.Windows.Controls.Button)(target));
                
                #line 54 "..\..\SubscribeToNlWindow.xaml"
                this.RemindLaterButton.Click += new System.Windows.RoutedEventHandler(this.remindMeLater);
                
                #line default
                #line hidden
                return;
            case 6:
                this.MessageText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 7:
                this.NameTextBox = ((Xceed.Wpf.Toolkit.WatermarkTextBox)(target));
                return;
            case 8:
                this.NameLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 9:
                this.EmailTextBox = ((Xceed.Wpf.Toolkit.WatermarkTextBox)(target));
                return;
            case 10:
                this.EmailErrorLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 11:
                this.SubmittingLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 12:
                this.DontShowAgainCheckBox = ((System.Windows.Controls.CheckBox)(target));
                
                #line 143 "..\..\SubscribeToNlWindow.xaml"
                this.DontShowAgainCheckBox.Checked += new System.Windows.RoutedEventHandler(this.dontShowAgainCheckbox_Checked);
                this.DontShowAgainCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.dontShowAgainCheckbox_Checked);
                
                #line default
                #line hidden
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
