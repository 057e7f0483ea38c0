using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
namespace App.Imaging {
    public class GettingStartedWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.CheckBox DontShowAgainCheckBox;
        
        internal System.Windows.Controls.Button CloseButton;
        
        private bool _contentLoaded;
        
        public GettingStartedWindow() {
            this.InitializeComponent();
        }
        
        private void viewQuickStart(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process process = System.Diagnostics.Process.Start(StringTable.GetString(1884));
        }
        
        private void closeGettingStarted(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void dontShowAgainCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e) {
            string key = StringTable.GetString(2142);
            System.Nullable<bool> isChecked = this.DontShowAgainCheckBox.IsChecked;
            CacheStore.SetBool(key, isChecked.Value);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = PackedData.ReadInt(1612) != 0;
            System.Uri resourceLocater = new System.Uri(StringTable.GetString(2261), ((System.UriKind)(PackedData.ReadInt(1616))));
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch ((connectionId - PackedData.ReadInt(1620))) {
            case 0:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.viewQuickStart);
                return;
            case 1:
                this.DontShowAgainCheckBox = ((System.Windows.Controls.CheckBox)(target));
                this.DontShowAgainCheckBox.Checked += new System.Windows.RoutedEventHandler(this.dontShowAgainCheckbox_Checked);
                this.DontShowAgainCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.dontShowAgainCheckbox_Checked);
                return;
            case 2:
                this.CloseButton = ((System.Windows.Controls.Button)(target));
                this.CloseButton.Click += new System.Windows.RoutedEventHandler(this.closeGettingStarted);
                return;
            }
            this._contentLoaded = PackedData.ReadInt(1624) != 0;
        }
    }
}
