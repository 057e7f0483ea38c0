#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// UpdateWindow
    /// </summary>
    public class UpdateWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 29 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.Label HeaderLabel;
        
        #line default
        
        #line 30 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.WebBrowser ReleaseNotesBrowser;
        
        #line default
        
        #line 36 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.Image LogoImage;
        
        #line default
        
        #line 43 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.Label IntroLabel;
        
        #line default
        
        #line 54 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.Button InstallButton;
        
        #line default
        
        #line 55 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.Button RemindLaterButton;
        
        #line default
        
        #line 57 "..\..\UpdateWindow.xaml"
        internal System.Windows.Controls.TextBlock MessageText;
        
        #line default
        private bool contentLoaded;
        
        public UpdateWindow(string newVersion, string currentVersion, string releaseNotesUrl) {
            this.InitializeComponent();
            this.MessageText.Text = string.Concat(new string[] {
                        "FigrCollage ",
                        newVersion,
                        " is now available -- you have ",
                        currentVersion,
                        ". Would you like to install the update now?"});
            if (releaseNotesUrl != null) {
                this.ReleaseNotesBrowser.Source = new System.Uri(releaseNotesUrl);
            }
        }
        
        public UpdateWindow() {
            this.InitializeComponent();
        }
        
        private void installUpdate(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
            ((MainWindow)this.Owner).DownloadUpdate();
        }
        
        private void remindMeLater(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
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
            System.Uri resourceLocater = new System.Uri("/FigrCollage;component/updatewindow.xaml", System.UriKind.Relative);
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
                this.ReleaseNotesBrowser = ((System.Windows.Controls.WebBrowser)(target));
                return;
            case 3:
                this.LogoImage = ((System.Windows.Controls.Image)(target));
                return;
            case 4:
                this.IntroLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 5:
                this.InstallButton = ((System.Windows.Controls.Button)(target));
                
                #line 54 "..\..\UpdateWindow.xaml"
                this.InstallButton.Click += new System.Windows.RoutedEventHandler(this.installUpdate);
                
                #line default
                #line hidden
                return;
            case 6:
                this.RemindLaterButton = ((System.Windows.Controls.Button)(target));
                
                #line 55 "..\..\UpdateWindow.xaml"
                this.RemindLaterButton.Click += new System.Windows.RoutedEventHandler(this.remindMeLater);
                
                #line default
                #line hidden
                return;
            case 7:
                this.MessageText = ((System.Windows.Controls.TextBlock)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
