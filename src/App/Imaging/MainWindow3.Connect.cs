#pragma warning disable 1591

namespace App.Imaging {
    
    
    public partial class MainWindow3 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId - PackedData.ReadInt(7352)) {
                case 0:
                    ((MainWindow3)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
                    ((MainWindow3)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    return;
                case 1:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.NewCmdExecuted);
                    return;
                case 2:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OpenCmdExecuted);
                    return;
                case 3:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveCmdExecuted);
                    return;
                case 4:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveAsCmdExecuted);
                    return;
                case 5:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.PrintCmdExecuted);
                    return;
                case 6:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CloseCmdExecuted);
                    return;
                case 7:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.HelpCmdExecuted);
                    return;
                case 8:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.UndoCmdExecuted);
                    return;
                case 9:
                    ((global::System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.RedoCmdExecuted);
                    return;
                case 10:
                    this.rootGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 11:
                    this.mainMenu = ((System.Windows.Controls.Menu)(target));
                    return;
                case 12:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
                    return;
                case 13:
                    this.fileMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 14:
                    this.helpMenuItem = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 15:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.QuickStartVideo_Click);
                    return;
                case 16:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.SupportWebpage_Click);
                    return;
                case 17:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.RegisterTurboCollage_Click);
                    return;
                case 18:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.PurchaseTurboCollage_Click);
                    return;
                case 19:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.CheckForUpdates_Click);
                    return;
                case 20:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Preferences_Click);
                    return;
                case 21:
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.AboutTurboCollage_Click);
                    return;
                case 22:
                    this.mainTabs = ((System.Windows.Controls.TabControl)(target));
                    return;
                case 23:
                    this.generalTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 24:
                    this.browseButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.browseButton)).Click += new System.Windows.RoutedEventHandler(this.addImagesButtonClicked);
                    return;
                case 25:
                    this.folderSelector = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.folderSelector)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.addSampleTilePictures);
                    return;
                case 26:
                    this.applyButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.applyButton)).Click += new System.Windows.RoutedEventHandler(this.removeImageButtonClicked);
                    return;
                case 27:
                    this.imageList = ((System.Windows.Controls.ListBox)(target));
                    ((System.Windows.Controls.ListBox)(this.imageList)).Drop += new System.Windows.DragEventHandler(this.imageBrowser_Drop);
                    ((System.Windows.Controls.ListBox)(this.imageList)).KeyDown += new System.Windows.Input.KeyEventHandler(this.imageBrowser_KeyDown);
                    ((System.Windows.Controls.ListBox)(this.imageList)).MouseMove += new System.Windows.Input.MouseEventHandler(this.imageBrowser_MouseMove);
                    return;
                case 28:
                    this.captionLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 29:
                    this.zoomTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 30:
                    this.FormatComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.FormatComboBox)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageSize);
                    return;
                case 31:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.setCustomSize);
                    return;
                case 32:
                    this.fitWidthRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.fitWidthRadio)).Click += new System.Windows.RoutedEventHandler(this.changeOrientation);
                    return;
                case 33:
                    this.fitPageRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.fitPageRadio)).Click += new System.Windows.RoutedEventHandler(this.changeOrientation);
                    return;
                case 34:
                    this.collageTypeComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.collageTypeComboBox)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageType);
                    return;
                case 35:
                    this.printerPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 36:
                    this.paperComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.paperComboBox)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCellPlacement);
                    return;
                case 37:
                    this.paperPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 38:
                    this.printButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.printButton)).Click += new System.Windows.RoutedEventHandler(this.increasePositions);
                    return;
                case 39:
                    this.cancelButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.cancelButton)).Click += new System.Windows.RoutedEventHandler(this.decreasePositions);
                    return;
                case 40:
                    this.okButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.okButton)).Click += new System.Windows.RoutedEventHandler(this.fastIncreasePositions);
                    return;
                case 41:
                    this.resetButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.resetButton)).Click += new System.Windows.RoutedEventHandler(this.fastDecreasePositions);
                    return;
                case 42:
                    this.HeaderPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 43:
                    this.marginComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.marginComboBox)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCellSize);
                    return;
                case 44:
                    this.FooterPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 45:
                    this.topMarginSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.topMarginSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changePilePhotoSize);
                    return;
                case 46:
                    this.ContentPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 47:
                    this.bottomMarginSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.bottomMarginSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changePilePhotoRotation);
                    return;
                case 48:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.invertShape);
                    return;
                case 49:
                    this.pageView = ((TileVisualHost)(target));
                    return;
                case 50:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.selectStandardShapeStart);
                    return;
                case 51:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.selectTextShapeStart);
                    return;
                case 52:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.selectPictureAsShapeStart);
                    return;
                case 53:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.drawEditShapeStart);
                    return;
                case 54:
                    this.StatusLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 55:
                    this.SidePanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 56:
                    this.leftMarginSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.leftMarginSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCellSpacing);
                    return;
                case 57:
                    this.rightMarginPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 58:
                    this.scaleComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.scaleComboBox)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeBackgroundIs);
                    return;
                case 59:
                    this.scaleButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.scaleButton)).Click += new System.Windows.RoutedEventHandler(this.changeBackgroundColor);
                    return;
                case 60:
                    this.previewRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 61:
                    this.PreviewPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 62:
                    this.brightnessSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.brightnessSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changePileBorderWidth);
                    return;
                case 63:
                    this.resetBrightnessButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.resetBrightnessButton)).Click += new System.Windows.RoutedEventHandler(this.changeBorderColor);
                    return;
                case 64:
                    this.contrastRectangle = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 65:
                    this.ButtonPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 66:
                    this.grayscaleCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    ((System.Windows.Controls.CheckBox)(this.grayscaleCheckBox)).Click += new System.Windows.RoutedEventHandler(this.changeDrawShadow);
                    ((System.Windows.Controls.CheckBox)(this.grayscaleCheckBox)).Unchecked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);
                    return;
                case 67:
                    this.redSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.redSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowXOffset);
                    return;
                case 68:
                    this.greenSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.greenSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowYOffset);
                    return;
                case 69:
                    this.blueSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.blueSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowBlur);
                    return;
                case 70:
                    this.aboutTab = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 71:
                    this.aboutGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 72:
                    this.footerGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 73:
                    this.applyButton2 = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.applyButton2)).Click += new System.Windows.RoutedEventHandler(this.addTextButton_Click);
                    return;
                case 74:
                    this.resetButton2 = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.resetButton2)).Click += new System.Windows.RoutedEventHandler(this.makeTextCopyButton_Click);
                    return;
                case 75:
                    this.clearButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.clearButton)).Click += new System.Windows.RoutedEventHandler(this.deleteSelectedTextButton_Click);
                    return;
                case 76:
                    this.contentScroller = ((System.Windows.Controls.ScrollViewer)(target));
                    return;
                case 77:
                    this.familyPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 78:
                    this.InputBox = ((System.Windows.Controls.TextBox)(target));
                    ((System.Windows.Controls.TextBox)(this.InputBox)).TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.contentTextBox_TextChanged);
                    return;
                case 79:
                    this.versionLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 80:
                    this.updatePanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 81:
                    this.checkUpdatesButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.checkUpdatesButton)).Click += new System.Windows.RoutedEventHandler(this.selectFontButton_Click);
                    return;
                case 82:
                    this.ScaleComboBox = ((System.Windows.Controls.ComboBox)(target));
                    ((System.Windows.Controls.ComboBox)(this.ScaleComboBox)).AddHandler(System.Windows.Controls.Primitives.TextBoxBase.TextChangedEvent, new System.Windows.Controls.TextChangedEventHandler(this.textSizeComboBox_TextChanged));
                    return;
                case 83:
                    this.alignLeftRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.alignLeftRadio)).Click += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 84:
                    this.alignCenterRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.alignCenterRadio)).Click += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 85:
                    this.alignRightRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.alignRightRadio)).Click += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 86:
                    this.alignJustifyRadio = ((System.Windows.Controls.RadioButton)(target));
                    ((System.Windows.Controls.RadioButton)(this.alignJustifyRadio)).Click += new System.Windows.RoutedEventHandler(this.changeTextAlignment);
                    return;
                case 87:
                    this.downloadButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.downloadButton)).Click += new System.Windows.RoutedEventHandler(this.changeTextColor);
                    return;
                case 88:
                    this.colorPreview = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 89:
                    this.opacitySlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.opacitySlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textOpacityChanged);
                    return;
                case 90:
                    this.opacityPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 91:
                    this.autoCheckBox = ((System.Windows.Controls.CheckBox)(target));
                    ((System.Windows.Controls.CheckBox)(this.autoCheckBox)).Click += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);
                    ((System.Windows.Controls.CheckBox)(this.autoCheckBox)).Unchecked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);
                    return;
                case 92:
                    this.intervalSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.intervalSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowXOffset);
                    return;
                case 93:
                    this.delaySlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.delaySlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowYOffset);
                    return;
                case 94:
                    this.indentSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.indentSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowBlur);
                    return;
                case 95:
                    this.intervalPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 96:
                    this.delayPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 97:
                    this.backgroundOpacitySlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.backgroundOpacitySlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textBackgroundOpacityChanged);
                    return;
                case 98:
                    this.resetVolumeButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.resetVolumeButton)).Click += new System.Windows.RoutedEventHandler(this.changeTextBackgroundColor);
                    return;
                case 99:
                    this.backgroundPreview = ((System.Windows.Shapes.Rectangle)(target));
                    return;
                case 100:
                    this.stretchPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 101:
                    this.valueLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 102:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextAntiClockwise);
                    return;
                case 103:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextClockwise);
                    return;
                case 104:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.rotateTextTo0);
                    return;
                case 105:
                    this.headerBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 106:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.addImagesButtonClickedFromToolbar);
                    return;
                case 107:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.selectStandardShapeStartCalledFromToolbar);
                    return;
                case 108:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.generateMosaicLayout);
                    return;
                case 109:
                    this.autoFitCheck = ((System.Windows.Controls.CheckBox)(target));
                    ((System.Windows.Controls.CheckBox)(this.autoFitCheck)).Click += new System.Windows.RoutedEventHandler(this.changeLockPictures);
                    ((System.Windows.Controls.CheckBox)(this.autoFitCheck)).Unchecked += new System.Windows.RoutedEventHandler(this.changeLockPictures);
                    return;
                case 110:
                    this.previewCheck = ((System.Windows.Controls.CheckBox)(target));
                    ((System.Windows.Controls.CheckBox)(this.previewCheck)).Click += new System.Windows.RoutedEventHandler(this.changeLockText);
                    ((System.Windows.Controls.CheckBox)(this.previewCheck)).Unchecked += new System.Windows.RoutedEventHandler(this.changeLockText);
                    return;
                case 111:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ExportAsCmdExecuted);
                    return;
                case 112:
                    this.exitButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.exitButton)).Click += new System.Windows.RoutedEventHandler(this.PurchaseTurboCollage_Click);
                    return;
                case 113:
                    this.footerBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 114:
                    this.BusyOverlay = ((CollageVisualHost)(target));
                    return;
                case 115:
                    this.zoomBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 116:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.generateMosaicLayout);
                    return;
                case 117:
                    this.previewBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 118:
                    this.zoomLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 119:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.generateMosaicLayout);
                    return;
                case 120:
                    this.zoomInButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.zoomInButton)).Click += new System.Windows.RoutedEventHandler(this.cropSelectedImage);
                    return;
                case 121:
                    this.zoomOutButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.zoomOutButton)).Click += new System.Windows.RoutedEventHandler(this.deleteSelectedInPileShapeCollage);
                    return;
                case 122:
                    this.zoomFitButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.zoomFitButton)).Click += new System.Windows.RoutedEventHandler(this.moveUpSelectedInPileShapeCollage);
                    return;
                case 123:
                    this.zoomResetButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.zoomResetButton)).Click += new System.Windows.RoutedEventHandler(this.moveDownSelectedInPileShapeCollage);
                    return;
                case 124:
                    this.closeZoomButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.closeZoomButton)).Click += new System.Windows.RoutedEventHandler(this.deleteSelectedImageInCollage);
                    return;
                case 125:
                    this.zoomOverlay = ((System.Windows.Controls.Grid)(target));
                    return;
                case 126:
                    this.zoomOpenButton = ((System.Windows.Controls.Button)(target));
                    ((System.Windows.Controls.Button)(this.zoomOpenButton)).Click += new System.Windows.RoutedEventHandler(this.closeZoomView);
                    return;
                case 127:
                    this.preview = ((OverlayVisualHost)(target));
                    return;
                case 128:
                    this.zoomSlider = ((System.Windows.Controls.Slider)(target));
                    ((System.Windows.Controls.Slider)(this.zoomSlider)).ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.zoomerZoomView);
                    return;
                case 129:
                    this.mainStatusBar = ((System.Windows.Controls.Primitives.StatusBar)(target));
                    return;
                case 130:
                    this.progressBar = ((System.Windows.Controls.ProgressBar)(target));
                    return;
                case 131:
                    this.StatusLabel2 = ((System.Windows.Controls.Label)(target));
                    return;
                default:
                    this.isDirty = PackedData.ReadInt(7356) != 0;
                    return;
            }
        }
    }
}

#pragma warning restore 1591
