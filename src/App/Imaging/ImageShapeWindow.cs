using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
namespace App.Imaging {
    public partial class ImageShapeWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        public bool ShowThresholdControls;
        
        internal BitmapPreview Preview;
        
        internal System.Windows.Controls.CheckBox ThresholdCheckBox;
        
        internal System.Windows.Controls.StackPanel ThresholdPanel;
        
        internal System.Windows.Controls.Slider ThresholdSlider;
        
        private bool _contentLoaded;

        public double Threshold = PackedData.ReadDouble(1672);
        
        public ImageShapeWindow(System.Windows.Window owner, bool useThreshold) {
            this.InitializeComponent();
            this.Owner = owner;
            this.Preview.Options = this;
            this.Threshold = PackedData.ReadDouble(1680);
            this.ShowThresholdControls = useThreshold;
            this.UpdateControls();
            this.Preview.InvalidateVisual();
        }
        
        private void UpdateControls() {
            // set the checkbox state
            System.Nullable<bool> isChecked = this.ThresholdCheckBox.IsChecked;
            bool showControls = this.ShowThresholdControls;
            if (((isChecked.GetValueOrDefault() == showControls 
                        ? ((isChecked.HasValue ? 1 : 0) == PackedData.ReadInt(1632) ? 1 : 0) 
                        : PackedData.ReadInt(1628)) 
                        != 0)) {
                this.ThresholdCheckBox.IsChecked = new System.Nullable<bool>(this.ShowThresholdControls);
            }
            if ((this.ThresholdSlider.Value != this.Threshold)) {
                this.ThresholdSlider.Value = this.Threshold;
            }
            if (this.ShowThresholdControls) {
                this.ThresholdPanel.Visibility = ((System.Windows.Visibility)(PackedData.ReadInt(1636)));
            }
            else {
                this.ThresholdPanel.Visibility = ((System.Windows.Visibility)(PackedData.ReadInt(1640)));
            }
        }
        
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        private void Set_Image_Shape_Click(object sender, System.Windows.RoutedEventArgs e) {
            ((MainWindow3)(this.Owner)).ApplyShapeBitmap(((MainWindow3)(this.Owner)).PreviewBitmap, PackedData.ReadInt(1644) != 0);
            this.Close();
        }
        
        private void changeThreshholdLevel(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            this.Threshold = this.ThresholdSlider.Value;
            this.Preview.InvalidateVisual();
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
            this._contentLoaded = PackedData.ReadInt(1656) != 0;
            System.Uri resourceLocater = new System.Uri(StringTable.GetString(2358), ((System.UriKind)(PackedData.ReadInt(1660))));
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch ((connectionId - PackedData.ReadInt(1664))) {
            case 0:
                this.Preview = ((BitmapPreview)(target));
                return;
            case 1:
                this.ThresholdCheckBox = ((System.Windows.Controls.CheckBox)(target));
                this.ThresholdCheckBox.Checked += new System.Windows.RoutedEventHandler(this.changeThreshholdOn);
                this.ThresholdCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.changeThreshholdOn);
                return;
            case 2:
                this.ThresholdPanel = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 3:
                this.ThresholdSlider = ((System.Windows.Controls.Slider)(target));
                this.ThresholdSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeThreshholdLevel);
                return;
            case 4:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
                return;
            case 5:
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Set_Image_Shape_Click);
                return;
            }
            this._contentLoaded = PackedData.ReadInt(1668) != 0;
        }
    }
}
