#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// AboutWindow
    /// </summary>
    public class AboutWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 33 "..\..\AboutWindow.xaml"
        internal System.Windows.Controls.TextBlock VersionText;
        
        #line default
        
        #line 42 "..\..\AboutWindow.xaml"
        internal System.Windows.Controls.TextBlock EditionText;
        
        #line default
        private bool contentLoaded;
        
        public AboutWindow() {
            this.InitializeComponent();
            PercentageChoice edition = LicenseCheck.GetLicenseRecord();
            if (edition == PercentageChoice.Choice25) {
                this.EditionText.Text = "You are running trial version of FigrCollage.";
            }
            else if (edition == PercentageChoice.Choice30) {
                this.EditionText.Text = "You are using a registered copy of FigrCollage [Professional Edition].";
            }
            else if (edition == PercentageChoice.Choice28) {
                this.EditionText.Text = "You are using a registered copy of FigrCollage [Advanced Edition].";
            }
            else if (edition == PercentageChoice.Choice20) {
                this.EditionText.Text = "You are using a registered copy of FigrCollage [Home Edition].";
            }
            this.VersionText.Text = "Version " + AppUtilities.GetVersion();
        }
        
        private void credits_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.product-site.example/credits-windows.txt");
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
            System.Uri resourceLocater = new System.Uri("/FigrCollage;component/aboutwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.VersionText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 2:
                this.EditionText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 3:
                
                #line 138 "..\..\AboutWindow.xaml"
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.credits_Click);
                
                #line default
                #line hidden
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
