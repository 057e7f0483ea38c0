#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application {
        private bool contentLoaded;
        
        public App() {
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeApp() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            this.SessionEnding += new System.Windows.SessionEndingCancelEventHandler(this.App_SessionEnding);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/FigrCollage;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        private void App_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e) {
            ((MainWindow)this.MainWindow).HandleSessionEnding(e);
        }
        
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {          
            string message = "Error details have been copied to your clipboard, please share with support@vendor.example\n";
            string details = "FigrCollage Software Version: " + AppUtilities.GetVersion() + "\n";
            if ((e != null) && (e.Exception != null)) {
                details = details + e.Exception.ToString();
            }
            System.Windows.Clipboard.SetText(details);
            System.Windows.MessageBox.Show(message, "An error occured", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);    
        }
        
        protected override void OnStartup(System.Windows.StartupEventArgs e) {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length > 1) {
                string file = args[1];
                if (file.EndsWith(".figrcollage")) {
                    this.Properties["FileToLoad"] = file;
                }
            }
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main() {
            App app = new App();
            app.InitializeApp();
            app.Run();
        }
    }
}

#pragma warning restore 1591
