#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// TextShapeWindow
    /// </summary>
    public class TextShapeWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        
        #line 14 "..\..\UseTextShapeWindow.xaml"
        internal PreviewCanvas Preview;
        
        #line default
        
        #line 57 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.StackPanel TextPanel;
        
        #line default
        
        #line 58 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.TextBox ShapeTextBox;
        
        #line default
        
        #line 59 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.Label TextLabel;
        
        #line default
        
        #line 68 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.StackPanel ButtonPanel;
        
        #line default
        
        #line 70 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.Button SelectFontButton;
        
        #line default
        
        #line 86 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.RadioButton LeftAlignRadio;
        
        #line default
        
        #line 92 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.RadioButton CenterAlignRadio;
        
        #line default
        
        #line 98 "..\..\UseTextShapeWindow.xaml"
        internal System.Windows.Controls.RadioButton RightAlignRadio;
        
        #line default
        private bool contentLoaded;
        
        public TextShapeWindow(System.Windows.Window owner) {
            this.InitializeComponent();
            this.Owner = owner;
            this.Preview.ShapeWindow = this;
            this.UpdateControls();
            this.Preview.InvalidateVisual();
            this.ShapeTextBox.Focus();
        }
        
        private void UpdateControls() {
            if (!this.ShapeTextBox.Text.Equals(((MainWindow)this.Owner).ShapeText)) {
                this.ShapeTextBox.Text = ((MainWindow)this.Owner).ShapeText;
            }
            this.SelectFontButton.Content = ((MainWindow)this.Owner).FontFamilyName;
            this.SelectFontButton.FontFamily = new System.Windows.Media.FontFamily(((MainWindow)this.Owner).FontFamilyName);

            this.SelectFontButton.FontStyle = ((MainWindow)this.Owner).TextFontStyle;
            this.SelectFontButton.FontWeight = ((MainWindow)this.Owner).TextFontWeight;
            this.SelectFontButton.FontStretch = ((MainWindow)this.Owner).TextFontStretch;
            if (((MainWindow)this.Owner).TextAlign == System.Windows.TextAlignment.Left) {
                if (this.LeftAlignRadio.IsChecked != true) {
                    this.LeftAlignRadio.IsChecked = true;
                }   
                if (this.CenterAlignRadio.IsChecked != false) {
                    this.CenterAlignRadio.IsChecked = false;
                }
                if (this.RightAlignRadio.IsChecked != false) {
                    this.RightAlignRadio.IsChecked = false;
                }
            }
            else if (((MainWindow)this.Owner).TextAlign == System.Windows.TextAlignment.Center) {
                if (this.LeftAlignRadio.IsChecked != false) {   
                    this.LeftAlignRadio.IsChecked = false;
                }
                if (this.CenterAlignRadio.IsChecked != true) {
                    this.CenterAlignRadio.IsChecked = true;
                }
                if (this.RightAlignRadio.IsChecked != false) {
                    this.RightAlignRadio.IsChecked = false;
                }
            }
            else if (((MainWindow)this.Owner).TextAlign == System.Windows.TextAlignment.Right) {
                if (this.LeftAlignRadio.IsChecked != false) {  
                    this.LeftAlignRadio.IsChecked = false;
                }
                if (this.CenterAlignRadio.IsChecked != false) {
                    this.CenterAlignRadio.IsChecked = false;
                }
                if (this.RightAlignRadio.IsChecked != true) {
                    this.RightAlignRadio.IsChecked = true;
                }
            }
            else if (((MainWindow)this.Owner).TextAlign == System.Windows.TextAlignment.Justify) {
                if (this.LeftAlignRadio.IsChecked != false) {  
                    this.LeftAlignRadio.IsChecked = false;
                }
                if (this.CenterAlignRadio.IsChecked != false) {
                    this.CenterAlignRadio.IsChecked = false;
                }
                if (this.RightAlignRadio.IsChecked != false) {
                    this.RightAlignRadio.IsChecked = false;
                }
            }
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void Set_Text_Shape_Click(object sender, System.Windows.RoutedEventArgs e) {
            if ((((MainWindow)this.Owner).ShapeText != null) && (((MainWindow)this.Owner).ShapeText.Trim().Length > 0)) {
                ((MainWindow)this.Owner).ApplyShapeBitmap(((MainWindow)this.Owner).RenderTextShape(), true);
            }
            this.Close();
        }
        
        private void contentTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            ((MainWindow)this.Owner).ShapeText = this.ShapeTextBox.Text;
            this.Preview.InvalidateVisual();
        }
        
        private void changeTextAlignment(object sender, System.Windows.RoutedEventArgs e) {
            if (this.LeftAlignRadio.IsChecked == true) {
                ((MainWindow)this.Owner).TextAlign = System.Windows.TextAlignment.Left;
            }
            else if (this.CenterAlignRadio.IsChecked == true) {
                ((MainWindow)this.Owner).TextAlign = System.Windows.TextAlignment.Center;
            }
            else if (this.RightAlignRadio.IsChecked == true) {
                ((MainWindow)this.Owner).TextAlign = System.Windows.TextAlignment.Right;
            }
            this.UpdateControls();
            this.Preview.InvalidateVisual();
        }
        
        private void selectFontButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            FontChooserWindow fontChooser = new FontChooserWindow();
            fontChooser.Owner = this;
            fontChooser.FontFamily = new System.Windows.Media.FontFamily(((MainWindow)this.Owner).FontFamilyName);
            fontChooser.FontSize = 14;
            fontChooser.FontWeight = ((MainWindow)this.Owner).TextFontWeight;
            fontChooser.FontStyle = ((MainWindow)this.Owner).TextFontStyle;
            fontChooser.ShowDialog();
            if (fontChooser.DialogResult == true) { 
                ((MainWindow)this.Owner).FontFamilyName = fontChooser.FontFamily.Source;
                ((MainWindow)this.Owner).TextFontWeight = fontChooser.FontWeight;
                ((MainWindow)this.Owner).TextFontStyle = fontChooser.FontStyle;
          }
            this.UpdateControls();
            this.Preview.InvalidateVisual();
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
            System.Uri resourceLocater = new System.Uri("/FigrCollage;component/usetextshapewindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate ResolveDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.Preview = ((PreviewCanvas)(target));
                return;
            case 2:
                this.TextPanel = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 3:
                this.ShapeTextBox = ((System.Windows.Controls.TextBox)(target));
                
                #line 58 "..\..\UseTextShapeWindow.xaml"
                this.ShapeTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.contentTextBox_TextChanged);
                
                #line default
                #line hidden
                return;
            case 4:
                this.TextLabel = ((System.Windows.Controls.Label)(target));
                return;
            case 5:
                this.ButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 6:
                this.SelectFontButton = ((System.Windows.Controls.Button)(target));
                
                #line 70 "..\..\UseTextShapeWindow.xaml"
                this.SelectFontButton.Click += new System.Windows.RoutedEventHandler(this.selectFontButton_Click);
                
                #line default
                #line hidden
                return;
            case 7:
                this.LeftAlignRadio = ((System.Windows.Controls.RadioButton)(target));
                
                #line 87 "..\..\UseTextShapeWindow.xaml"
                this.LeftAlignRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                
                #line default
                #line hidden
                return;
            case 8:
                this.CenterAlignRadio = ((System.Windows.Controls.RadioButton)(target));
                
                #line 92 "..\..\UseTextShapeWindow.xaml"
                this.CenterAlignRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                
                #line default
                #line hidden
                return;
            case 9:
                this.RightAlignRadio = ((System.Windows.Controls.RadioButton)(target));
                
                #line 98 "..\..\UseTextShapeWindow.xaml"
                this.RightAlignRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                
                #line default
                #line hidden
                return;
            case 10:
                
                #line 104 "..\..\UseTextShapeWindow.xaml"
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
                
                #line default
                #line hidden
                return;
            case 11:
                
                #line 105 "..\..\UseTextShapeWindow.xaml"
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Set_Text_Shape_Click);
                
                #line default
                #line hidden
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
