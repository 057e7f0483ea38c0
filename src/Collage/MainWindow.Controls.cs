/*
 * Runs the main window's startup dialogs, keeps undo/redo history, pans the zoom view's viewport
 * by mouse, builds the whole UI in code, and loads picture thumbnails on background workers. Each
 * undo or redo entry is an ImageEntry snapshot: the document's JSON plus its thumbnail cache,
 * shape image and mask bitmap. MarkDocumentDirty pushes a snapshot and clears redo; Undo and Redo
 * move the current state onto the opposite list and rebuild a collage from the popped entry. The
 * zoom handlers share dragStart, dragPoint, lastDragPoint and viewportDrag across press, move and
 * release. InitializeComponent creates every control field these methods touch and subscribes all
 * handlers, including Window_Loaded, so it has to run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Newtonsoft.Json;

namespace Collage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows its modal dialogs one after another in a fixed order: registration (only in the
        /// Choice25 license state), the getting-started window unless its preference is set, and
        /// then the pending pictures-not-found window. After those it runs the update check with
        /// false.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppUtilities.Log("Window_Loaded Start");
            // ExportButton is the toolbar's "Buy" button, which opens the purchase handler. It is
            // visible only in this license state and collapsed otherwise.
            if (LicenseCheck.GetLicenseRecord() == PercentageChoice.Choice25)
            {
                this.ExportButton.Visibility = Visibility.Visible;
                RegisterWindow registerWindow = new RegisterWindow();
                registerWindow.Owner = this;
                registerWindow.ShowDialog();
            }
            else
            {
                this.ExportButton.Visibility = Visibility.Collapsed;
            }
            LicenseCheck.CheckPiracy();
            if (!PreferenceStore.GetBool(AppConstants.GettingStartedHiddenKey))
            {
                GettingStartedWindow gettingStartedWindow = new GettingStartedWindow();
                gettingStartedWindow.Owner = this;
                gettingStartedWindow.ShowDialog();
            }
            // The picturesNotFoundShown flag makes this window show at most once, even if
            // Window_Loaded runs again.
            if (this.picturesNotFoundWindow != null && !this.picturesNotFoundShown)
            {
                AppUtilities.Log("show from Window_Loaded");
                this.picturesNotFoundWindow.Owner = this;
                this.picturesNotFoundWindow.ShowDialog();
                this.picturesNotFoundShown = true;
            }
            this.CheckForUpdates(false);
        }

        public void ShowThanksMessage()
        {
            MessageBox.Show("We are sending you a confirmation email. Please be sure your mail filters will not block any replies from us.", "Thanks for Joining!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void ShowSubscribeError()
        {
            MessageBox.Show("We are currently facing a problem in subscribing you to the email list. Please try again later.", "Subscribe Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Any new edit empties the redo list, so redo only works directly after an undo. The title
        /// is refreshed only on the clean-to-modified transition.
        /// </summary>
        public void MarkDocumentDirty(bool recordUndo, bool throttle, string source)
        {
            AppUtilities.Log("makeDocumentDirty source:" + source);
            this.redoStack.Clear();
            bool wasClean = false;
            if (!this.document.IsModified)
            {
                wasClean = true;
            }
            this.document.IsModified = true;
            if (wasClean)
            {
                this.UpdateTitle();
            }
            if (recordUndo && this.document != null)
            {
                TimeSpan timeSpan = DateTime.Now.Subtract(this.lastSnapshotTime);
                // With throttle on, a snapshot is taken only if more than 2000 ms have passed
                // since the last one. Example: snapshot at T; a call at T+1.5 s is skipped; a call
                // at T+2.5 s records a snapshot and moves lastSnapshotTime to T+2.5 s.
                if (!throttle || timeSpan.TotalMilliseconds > 2000.0)
                {
                    this.lastSnapshotTime = DateTime.Now;
                    ImageEntry item = this.CaptureSnapshot();
                    // Caps undo history at 25 by dropping the oldest entry at index 0 before
                    // adding. Only the undo list is capped.
                    if (this.undoStack.Count == 25)
                    {
                        this.undoStack.RemoveAt(0);
                    }
                    this.undoStack.Add(item);
                }
            }
            AppUtilities.Log("mdd Done undo current count = " + this.undoStack.Count);
            AppUtilities.Log("mdd Done redo current count = " + this.redoStack.Count);
            this.UpdateUndoRedoMenus();
        }

        /// <summary>
        /// Returns null when there is no document. The cache dictionary is rebuilt, so later adds
        /// or removals in the document's cache leave the snapshot's keys unchanged. The BitmapImage
        /// objects, ShapeImage and MaskBitmap are held by reference, not duplicated.
        /// </summary>
        private ImageEntry CaptureSnapshot()
        {
            if (this.document != null)
            {
                ImageEntry snapshot = new ImageEntry();
                snapshot.Json = this.document.ToJson(false);
                Dictionary<string, BitmapImage> dictionary = new Dictionary<string, BitmapImage>();
                foreach (KeyValuePair<string, BitmapImage> keyValuePair in this.document.ImageCache)
                {
                    dictionary.Add(keyValuePair.Key, keyValuePair.Value);
                }
                snapshot.Thumbnails = dictionary;
                snapshot.ShapeImage = this.document.ShapeImage;
                snapshot.MaskBitmap = this.document.MaskBitmap;
                return snapshot;
            }
            return null;
        }

        /// <summary>
        /// With an empty list it only beeps; the menus are refreshed in both branches. The current
        /// state goes to redo before the top undo entry is popped, so a following Redo returns to
        /// it.
        /// </summary>
        public void Undo()
        {
            if (this.undoStack.Count > 0)
            {
                ImageEntry current = this.CaptureSnapshot();
                this.redoStack.Add(current);
                ImageEntry previous = this.undoStack[this.undoStack.Count - 1];
                this.undoStack.RemoveAt(this.undoStack.Count - 1);
                // The JSON must contain AppConstants.StyleNameKey; without it the dictionary
                // indexer throws. The style name chooses which collage class CreateCollage builds
                // before the state is loaded into it.
                Dictionary<object, object> state = JsonConvert.DeserializeObject<Dictionary<object, object>>(previous.Json);
                string styleName = (string)state[AppConstants.StyleNameKey];
                CollageBase collage = this.CreateCollage(styleName);
                collage.OwnerHost = this;
                collage.LoadStateDictionary(state);
                // Images come from the snapshot rather than being reloaded from disk.
                collage.ImageCache = previous.Thumbnails;
                collage.ShapeImage = previous.ShapeImage;
                collage.MaskBitmap = previous.MaskBitmap;
                this.ApplyCollage(collage);
                this.document.IsModified = true;
                this.UpdateTitle();
                AppUtilities.Log("undoDone undo current count = " + this.undoStack.Count);
                AppUtilities.Log("undoDone redo current count = " + this.redoStack.Count);
            }
            else
            {
                SystemSounds.Beep.Play();
            }

            this.UpdateUndoRedoMenus();

        }

        /// <summary>
        /// Mirror of Undo with the two lists swapped. The current state goes onto undo, so Undo can
        /// step back again.
        /// </summary>
        public void Redo()
        {
            if (this.redoStack.Count > 0)
            {
                ImageEntry current = this.CaptureSnapshot();
                this.undoStack.Add(current);
                ImageEntry next = this.redoStack[this.redoStack.Count - 1];
                this.redoStack.RemoveAt(this.redoStack.Count - 1);
                Dictionary<object, object> state = JsonConvert.DeserializeObject<Dictionary<object, object>>(next.Json);
                string styleName = (string)state[AppConstants.StyleNameKey];
                CollageBase collage = this.CreateCollage(styleName);
                collage.OwnerHost = this;
                collage.LoadStateDictionary(state);
                collage.ImageCache = next.Thumbnails;
                collage.ShapeImage = next.ShapeImage;
                collage.MaskBitmap = next.MaskBitmap;
                this.ApplyCollage(collage);
                this.document.IsModified = true;
                this.UpdateTitle();
                AppUtilities.Log("redoDone undo current count = " + this.undoStack.Count);
                AppUtilities.Log("redoDone redo current count = " + this.redoStack.Count);
            }
            else
            {
                SystemSounds.Beep.Play();
            }

            this.UpdateUndoRedoMenus();
        }

        /// <summary>
        /// Enabled state follows the list counts, so each method that changes a list calls this
        /// afterwards.
        /// </summary>
        public void UpdateUndoRedoMenus()
        {
            this.UndoMenuItem.IsEnabled = (this.undoStack.Count > 0);
            this.RedoMenuItem.IsEnabled = (this.redoStack.Count > 0);
        }

        /// <summary>
        /// Moves with the left button down count as drags; any other move is only marked handled.
        /// </summary>
        private void zoomView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragZoomView(e);
                return;
            }
            this.IgnoreMouseMove(e);
        }

        /// <summary>
        /// The pixel delta since the previous point is divided by the picture size to get a
        /// fraction of the picture. Example: a 50 px drag on a 200 px wide picture adds 0.25 to
        /// panOffset.X.
        /// </summary>
        private void DragZoomView(MouseEventArgs e)
        {
            Point point = this.GetZoomViewPoint(e);
            this.lastDragPoint = this.dragPoint;
            this.dragPoint = point;
            double dx = this.dragPoint.X - this.lastDragPoint.X;
            double dy = this.dragPoint.Y - this.lastDragPoint.Y;
            if (this.viewportDrag == BinaryOption.Enabled)
            {
                this.panOffset = new Point(this.panOffset.X + dx / this.pictureBounds.Width, this.panOffset.Y + dy / this.pictureBounds.Height);
                // The bounds treat panOffset as the viewport centre and keep it half a viewport
                // from each edge. Example: viewport width 0.4 limits X to 0.2..0.8. If the width
                // exceeds 1, the bounds cross and the upper test runs last, so it wins.
                if (this.panOffset.X < this.normalizedViewport.Width / 2.0)
                {
                    this.panOffset = new Point(this.normalizedViewport.Width / 2.0, this.panOffset.Y);
                }
                if (this.panOffset.X > 1.0 - this.normalizedViewport.Width / 2.0)
                {
                    this.panOffset = new Point(1.0 - this.normalizedViewport.Width / 2.0, this.panOffset.Y);
                }
                if (this.panOffset.Y < this.normalizedViewport.Height / 2.0)
                {
                    this.panOffset = new Point(this.panOffset.X, this.normalizedViewport.Height / 2.0);
                }
                if (this.panOffset.Y > 1.0 - this.normalizedViewport.Height / 2.0)
                {
                    this.panOffset = new Point(this.panOffset.X, 1.0 - this.normalizedViewport.Height / 2.0);
                }
                // Redraws only when a drag actually started inside the viewport.
                this.CollageView.InvalidateVisual();
            }
            e.Handled = true;
        }

        private void IgnoreMouseMove(MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Gives the point relative to the picture's top-left corner inside overlayCanvas, the same
        /// frame that pictureBounds and normalizedViewport scale into.
        /// </summary>
        private Point GetZoomViewPoint(MouseEventArgs e)
        {
            Point position = e.GetPosition(this.overlayCanvas);
            return new Point(position.X - this.pictureBounds.X, position.Y - this.pictureBounds.Y);
        }

        private void zoomView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.viewportDrag = BinaryOption.Disabled;
            Point currentMousePosition = this.GetZoomViewPoint(e);
            this.dragStart = currentMousePosition;
            this.lastDragPoint = currentMousePosition;
            this.dragPoint = currentMousePosition;
            // Scales the normalized viewport into picture pixels. Example: picture 200x150 and
            // viewport (0.25, 0.2, 0.5, 0.4) give rect (50, 30, 100, 60).
            Rect rectangle = new Rect(this.pictureBounds.Width * this.normalizedViewport.X, this.pictureBounds.Height * this.normalizedViewport.Y, this.pictureBounds.Width * this.normalizedViewport.Width, this.pictureBounds.Height * this.normalizedViewport.Height);
            // The rect is enlarged by AppUtilities.Inflate with 4,4 before the hit test. Only a
            // press inside it starts a drag and sets the hand cursor.
            if (AppUtilities.Inflate(rectangle, 4.0, 4.0).Contains(currentMousePosition))
            {
                this.viewportDrag = BinaryOption.Enabled;
                this.overlayCanvas.Cursor = Cursors.Hand;
            }
            else
            {
                this.viewportDrag = BinaryOption.Disabled;
            }
            e.Handled = true;
        }

        private void zoomView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point point = this.GetZoomViewPoint(e);
            this.lastDragPoint = this.dragPoint;
            this.dragPoint = point;
            // The arrow cursor is restored only if a drag was active. The drag flag is cleared in
            // every case.
            if (this.viewportDrag != BinaryOption.Disabled)
            {
                this.overlayCanvas.Cursor = Cursors.Arrow;
            }
            this.viewportDrag = BinaryOption.Disabled;
            e.Handled = true;
        }

        /// <summary>
        /// Leaving does not end a drag; viewportDrag is reset only by a button release or the next
        /// press.
        /// </summary>
        private void zoomView_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Builds the window in code as a grid: a menu row, a middle row with a 300-wide tab column
        /// (Pictures and Layout) next to the work area, and a status bar row. The work area stacks
        /// the toolbar, the collage canvas with a centred Generate button and a collapsed
        /// bottom-right zoom panel over it, and a button row. Command bindings route the standard
        /// menu commands to the *CmdExecuted handlers.
        /// </summary>
        public void InitializeComponent()
        {
            this.Closing += new CancelEventHandler(this.Window_Closing);
            this.Loaded += new RoutedEventHandler(this.Window_Loaded);

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, new ExecutedRoutedEventHandler(this.NewCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, new ExecutedRoutedEventHandler(this.OpenCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, new ExecutedRoutedEventHandler(this.SaveCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, new ExecutedRoutedEventHandler(this.SaveAsCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, new ExecutedRoutedEventHandler(this.PrintCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, new ExecutedRoutedEventHandler(this.CloseCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, new ExecutedRoutedEventHandler(this.HelpCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, new ExecutedRoutedEventHandler(this.UndoCmdExecuted)));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, new ExecutedRoutedEventHandler(this.RedoCmdExecuted)));

            this.MainGrid = new Grid();
            this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            this.MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300.0) });
            this.MainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
            this.Content = this.MainGrid;

            // Menu
            this.MainMenu = new Menu();
            Grid.SetRow(this.MainMenu, 0);
            Grid.SetColumnSpan(this.MainMenu, 2);
            this.MainGrid.Children.Add(this.MainMenu);

            MenuItem fileMenu = new MenuItem { Header = "_File" };
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.New });
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Open });
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Save });
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.SaveAs });
            MenuItem exportMenuItem = new MenuItem { Header = "_Export As..." };
            exportMenuItem.Click += new RoutedEventHandler(this.ExportAsCmdExecuted);
            fileMenu.Items.Add(exportMenuItem);
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Print });
            fileMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Close });
            this.MainMenu.Items.Add(fileMenu);

            MenuItem editMenu = new MenuItem { Header = "_Edit" };
            this.UndoMenuItem = new MenuItem { Command = ApplicationCommands.Undo };
            editMenu.Items.Add(this.UndoMenuItem);
            this.RedoMenuItem = new MenuItem { Command = ApplicationCommands.Redo };
            editMenu.Items.Add(this.RedoMenuItem);
            this.MainMenu.Items.Add(editMenu);

            MenuItem helpMenu = new MenuItem { Header = "_Help" };
            helpMenu.Items.Add(new MenuItem { Command = ApplicationCommands.Help });
            MenuItem quickStartItem = new MenuItem { Header = "Quick Start Video" };
            quickStartItem.Click += new RoutedEventHandler(this.QuickStartVideo_Click);
            helpMenu.Items.Add(quickStartItem);
            MenuItem supportItem = new MenuItem { Header = "Support Webpage" };
            supportItem.Click += new RoutedEventHandler(this.SupportWebpage_Click);
            helpMenu.Items.Add(supportItem);
            MenuItem registerItem = new MenuItem { Header = "Register..." };
            registerItem.Click += new RoutedEventHandler(this.RegisterTurboCollage_Click);
            helpMenu.Items.Add(registerItem);
            MenuItem purchaseItem = new MenuItem { Header = "Purchase..." };
            purchaseItem.Click += new RoutedEventHandler(this.PurchaseTurboCollage_Click);
            helpMenu.Items.Add(purchaseItem);
            MenuItem updatesItem = new MenuItem { Header = "Check for Updates" };
            updatesItem.Click += new RoutedEventHandler(this.CheckForUpdates_Click);
            helpMenu.Items.Add(updatesItem);
            MenuItem preferencesItem = new MenuItem { Header = "Preferences..." };
            preferencesItem.Click += new RoutedEventHandler(this.Preferences_Click);
            helpMenu.Items.Add(preferencesItem);
            MenuItem aboutItem = new MenuItem { Header = "About" };
            aboutItem.Click += new RoutedEventHandler(this.AboutTurboCollage_Click);
            helpMenu.Items.Add(aboutItem);
            this.MainMenu.Items.Add(helpMenu);

            // Side tabs
            this.mainTabs = new TabControl();
            Grid.SetRow(this.mainTabs, 1);
            Grid.SetColumn(this.mainTabs, 0);
            this.MainGrid.Children.Add(this.mainTabs);

            this.PicturesTab = new TabItem { Header = "Pictures" };
            DockPanel picturesPanel = new DockPanel();
            StackPanel pictureButtons = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(pictureButtons, Dock.Top);
            this.AddImagesButton = new Button { Content = "Add Pictures" };
            this.AddImagesButton.Click += new RoutedEventHandler(this.addImagesButtonClicked);
            pictureButtons.Children.Add(this.AddImagesButton);
            this.SamplePicturesBox = new ComboBox { MinWidth = 100.0, ItemsSource = new string[] { "Sample Pictures", "200 Sample Pictures", "Flower Pictures", "Dog Pictures" }, SelectedIndex = 0 };
            this.SamplePicturesBox.SelectionChanged += new SelectionChangedEventHandler(this.addSampleTilePictures);
            pictureButtons.Children.Add(this.SamplePicturesBox);
            this.RemoveImagesButton = new Button { Content = "Remove" };
            this.RemoveImagesButton.Click += new RoutedEventHandler(this.removeImageButtonClicked);
            pictureButtons.Children.Add(this.RemoveImagesButton);
            picturesPanel.Children.Add(pictureButtons);
            this.CountLabel = new Label();
            DockPanel.SetDock(this.CountLabel, Dock.Bottom);
            picturesPanel.Children.Add(this.CountLabel);
            this.PictureList = new ListBox { AllowDrop = true, SelectionMode = SelectionMode.Extended };
            // The items are the pictures' thumbnails (BitmapImage): each shows as an image.
            FrameworkElementFactory thumbnail = new FrameworkElementFactory(typeof(Image));
            thumbnail.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding());
            thumbnail.SetValue(FrameworkElement.HeightProperty, 80.0);
            this.PictureList.ItemTemplate = new DataTemplate { VisualTree = thumbnail };
            this.PictureList.Drop += new DragEventHandler(this.imageBrowser_Drop);
            this.PictureList.KeyDown += new KeyEventHandler(this.imageBrowser_KeyDown);
            this.PictureList.MouseMove += new MouseEventHandler(this.imageBrowser_MouseMove);
            picturesPanel.Children.Add(this.PictureList);
            this.PicturesTab.Content = picturesPanel;
            this.mainTabs.Items.Add(this.PicturesTab);

            this.LayoutTab = new TabItem { Header = "Layout" };
            StackPanel layoutPanel = new StackPanel();

            layoutPanel.Children.Add(new Label { Content = "Size" });
            this.PaperSizeBox = new ComboBox();
            this.PaperSizeBox.SelectionChanged += new SelectionChangedEventHandler(this.changeCollageSize);
            layoutPanel.Children.Add(this.PaperSizeBox);
            Button customSizeButton = new Button { Content = "Custom Size..." };
            customSizeButton.Click += new RoutedEventHandler(this.setCustomSize);
            layoutPanel.Children.Add(customSizeButton);

            this.HorizontalRadio = new RadioButton { Content = "Landscape", GroupName = "Orientation" };
            this.HorizontalRadio.Checked += new RoutedEventHandler(this.changeOrientation);
            layoutPanel.Children.Add(this.HorizontalRadio);
            this.VerticalRadio = new RadioButton { Content = "Portrait", GroupName = "Orientation" };
            this.VerticalRadio.Checked += new RoutedEventHandler(this.changeOrientation);
            layoutPanel.Children.Add(this.VerticalRadio);

            layoutPanel.Children.Add(new Label { Content = "Collage Type" });
            this.CollageTypeBox = new ComboBox { ItemsSource = new string[] { "Freeform", "Grid", "Circles", "Hexagons (Flat)", "Hexagons (Pointy)", "Diamonds" } };
            this.CollageTypeBox.SelectionChanged += new SelectionChangedEventHandler(this.changeCollageType);
            layoutPanel.Children.Add(this.CollageTypeBox);

            this.PlacementPanel = new StackPanel();
            this.PlacementPanel.Children.Add(new Label { Content = "Placement" });
            this.PlacementBox = new ComboBox { ItemsSource = new string[] { "Fill Shape", "Outline Shape", "Fill All Shades" } };
            this.PlacementBox.SelectionChanged += new SelectionChangedEventHandler(this.changeCellPlacement);
            this.PlacementPanel.Children.Add(this.PlacementBox);
            layoutPanel.Children.Add(this.PlacementPanel);

            this.PositionsPanel = new StackPanel { Orientation = Orientation.Horizontal };
            this.IncreasePositionsButton = new Button { Content = "+" };
            this.IncreasePositionsButton.Click += new RoutedEventHandler(this.increasePositions);
            this.PositionsPanel.Children.Add(this.IncreasePositionsButton);
            this.DecreasePositionsButton = new Button { Content = "-" };
            this.DecreasePositionsButton.Click += new RoutedEventHandler(this.decreasePositions);
            this.PositionsPanel.Children.Add(this.DecreasePositionsButton);
            this.FastIncreasePositionsButton = new Button { Content = "++" };
            this.FastIncreasePositionsButton.Click += new RoutedEventHandler(this.fastIncreasePositions);
            this.PositionsPanel.Children.Add(this.FastIncreasePositionsButton);
            this.FastDecreasePositionsButton = new Button { Content = "--" };
            this.FastDecreasePositionsButton.Click += new RoutedEventHandler(this.fastDecreasePositions);
            this.PositionsPanel.Children.Add(this.FastDecreasePositionsButton);
            layoutPanel.Children.Add(this.PositionsPanel);

            this.GridOptionsPanel = new StackPanel();
            this.GridOptionsPanel.Children.Add(new Label { Content = "Cell Size" });
            this.CellSizeBox = new ComboBox { ItemsSource = new string[] { "1:1", "4:3", "3:4", "3:2", "2:3", "16:9", "9:16", "2:1", "1:2" } };
            this.CellSizeBox.SelectionChanged += new SelectionChangedEventHandler(this.changeCellSize);
            this.GridOptionsPanel.Children.Add(this.CellSizeBox);
            layoutPanel.Children.Add(this.GridOptionsPanel);

            this.PhotoSizePanel = new StackPanel();
            this.PhotoSizePanel.Children.Add(new Label { Content = "Photo Size" });
            this.PhotoSizeSlider = new Slider { Minimum = 0.5, Maximum = 1.5 };
            this.PhotoSizeSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changePilePhotoSize);
            this.PhotoSizePanel.Children.Add(this.PhotoSizeSlider);
            layoutPanel.Children.Add(this.PhotoSizePanel);

            this.PhotoRotationPanel = new StackPanel();
            this.PhotoRotationPanel.Children.Add(new Label { Content = "Photo Rotation" });
            this.PhotoRotationSlider = new Slider { Minimum = 0.0, Maximum = 70.0 };
            this.PhotoRotationSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changePilePhotoRotation);
            this.PhotoRotationPanel.Children.Add(this.PhotoRotationSlider);
            Button invertButton = new Button { Content = "Invert Shape" };
            invertButton.Click += new RoutedEventHandler(this.invertShape);
            layoutPanel.Children.Add(invertButton);
            this.shapePreview = new OverlayRenderHost { Height = 150.0 };
            layoutPanel.Children.Add(this.shapePreview);
            StackPanel shapeButtons = new StackPanel { Orientation = Orientation.Horizontal };
            Button standardShapeButton = new Button { Content = "Shape" };
            standardShapeButton.Click += new RoutedEventHandler(this.selectStandardShapeStart);
            shapeButtons.Children.Add(standardShapeButton);
            Button textShapeButton = new Button { Content = "Text" };
            textShapeButton.Click += new RoutedEventHandler(this.selectTextShapeStart);
            shapeButtons.Children.Add(textShapeButton);
            Button pictureShapeButton = new Button { Content = "Picture" };
            pictureShapeButton.Click += new RoutedEventHandler(this.selectPictureAsShapeStart);
            shapeButtons.Children.Add(pictureShapeButton);
            Button drawShapeButton = new Button { Content = "Draw" };
            drawShapeButton.Click += new RoutedEventHandler(this.drawEditShapeStart);
            shapeButtons.Children.Add(drawShapeButton);
            layoutPanel.Children.Add(shapeButtons);
            layoutPanel.Children.Add(this.PhotoRotationPanel);

            this.BackgroundLabel = new Label();
            layoutPanel.Children.Add(this.BackgroundLabel);

            this.CellSpacingPanel = new StackPanel();
            this.CellSpacingPanel.Children.Add(new Label { Content = "Spacing" });
            this.CellSpacingSlider = new Slider { Minimum = 0.0, Maximum = 0.2 };
            this.CellSpacingSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changeCellSpacing);
            this.CellSpacingPanel.Children.Add(this.CellSpacingSlider);
            layoutPanel.Children.Add(this.CellSpacingPanel);

            this.BackgroundPanel = new StackPanel { Orientation = Orientation.Horizontal };
            this.BackgroundPanel.Children.Add(new Label { Content = "Background" });
            this.BackgroundModeBox = new ComboBox { MinWidth = 80.0, ItemsSource = new string[] { "Color", "Transparent" } };
            this.BackgroundModeBox.SelectionChanged += new SelectionChangedEventHandler(this.changeBackgroundIs);
            this.BackgroundPanel.Children.Add(this.BackgroundModeBox);
            this.BackgroundColorButton = new Button { Content = "Color..." };
            this.BackgroundColorButton.Click += new RoutedEventHandler(this.changeBackgroundColor);
            this.BackgroundPanel.Children.Add(this.BackgroundColorButton);
            this.BackgroundColorSwatch = new Rectangle { Width = 20.0, Height = 20.0, Stroke = Brushes.Black };
            this.BackgroundPanel.Children.Add(this.BackgroundColorSwatch);
            layoutPanel.Children.Add(this.BackgroundPanel);

            this.BorderPanel = new StackPanel();
            this.BorderPanel.Children.Add(new Label { Content = "Border Width" });
            this.BorderWidthSlider = new Slider { Minimum = 0.0, Maximum = 0.15 };
            this.BorderWidthSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changePileBorderWidth);
            this.BorderPanel.Children.Add(this.BorderWidthSlider);
            StackPanel borderColorRow = new StackPanel { Orientation = Orientation.Horizontal };
            this.BorderColorButton = new Button { Content = "Border Color..." };
            this.BorderColorButton.Click += new RoutedEventHandler(this.changeBorderColor);
            borderColorRow.Children.Add(this.BorderColorButton);
            this.BorderColorSwatch = new Rectangle { Width = 20.0, Height = 20.0, Stroke = Brushes.Black };
            borderColorRow.Children.Add(this.BorderColorSwatch);
            this.BorderPanel.Children.Add(borderColorRow);
            layoutPanel.Children.Add(this.BorderPanel);

            this.ShadowPanel = new StackPanel();
            this.ShadowCheck = new CheckBox { Content = "Shadow" };
            this.ShadowCheck.Checked += new RoutedEventHandler(this.changeDrawShadow);
            this.ShadowCheck.Unchecked += new RoutedEventHandler(this.changeDrawShadow);
            this.ShadowPanel.Children.Add(this.ShadowCheck);
            this.ShadowPanel.Children.Add(new Label { Content = "X Offset" });
            this.ShadowXOffsetSlider = new Slider { Minimum = -1.0, Maximum = 1.0 };
            this.ShadowXOffsetSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changeShadowXOffset);
            this.ShadowPanel.Children.Add(this.ShadowXOffsetSlider);
            this.ShadowPanel.Children.Add(new Label { Content = "Y Offset" });
            this.ShadowYOffsetSlider = new Slider { Minimum = -1.0, Maximum = 1.0 };
            this.ShadowYOffsetSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changeShadowYOffset);
            this.ShadowPanel.Children.Add(this.ShadowYOffsetSlider);
            this.ShadowPanel.Children.Add(new Label { Content = "Blur" });
            this.ShadowBlurSlider = new Slider { Minimum = 0.0, Maximum = 1.0 };
            this.ShadowBlurSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.changeShadowBlur);
            this.ShadowPanel.Children.Add(this.ShadowBlurSlider);
            layoutPanel.Children.Add(this.ShadowPanel);

            this.LayoutTab.Content = new ScrollViewer { Content = layoutPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            this.mainTabs.Items.Add(this.LayoutTab);

            // Work area
            Grid workArea = new Grid();
            workArea.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            workArea.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            workArea.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(workArea, 1);
            Grid.SetColumn(workArea, 1);
            this.MainGrid.Children.Add(workArea);

            this.ToolbarBorder = new Border();
            Grid.SetRow(this.ToolbarBorder, 0);
            StackPanel toolbar = new StackPanel { Orientation = Orientation.Horizontal };
            Button toolbarAddButton = new Button { Content = "Add Pictures" };
            toolbarAddButton.Click += new RoutedEventHandler(this.addImagesButtonClickedFromToolbar);
            toolbar.Children.Add(toolbarAddButton);
            Button toolbarShapeButton = new Button { Content = "Shape" };
            toolbarShapeButton.Click += new RoutedEventHandler(this.selectStandardShapeStartCalledFromToolbar);
            toolbar.Children.Add(toolbarShapeButton);
            Button toolbarGenerateButton = new Button { Content = "Generate" };
            toolbarGenerateButton.Click += new RoutedEventHandler(this.generateMosaicLayout);
            toolbar.Children.Add(toolbarGenerateButton);
            Button toolbarExportButton = new Button { Content = "Export" };
            toolbarExportButton.Click += new RoutedEventHandler(this.ExportAsCmdExecuted);
            toolbar.Children.Add(toolbarExportButton);
            this.ExportButton = new Button { Content = "Buy" };
            this.ExportButton.Click += new RoutedEventHandler(this.PurchaseTurboCollage_Click);
            toolbar.Children.Add(this.ExportButton);
            this.ToolbarBorder.Child = toolbar;
            workArea.Children.Add(this.ToolbarBorder);

            this.CanvasBorder = new Border();
            Grid.SetRow(this.CanvasBorder, 1);
            this.CollageView = new CollageRenderHost { AllowDrop = true };
            this.CollageView.MouseLeftButtonDown += new MouseButtonEventHandler(this.onScreenDrawingView_MouseLeftButtonDown);
            this.CollageView.MouseMove += new MouseEventHandler(this.onScreenDrawingView_MouseMove);
            this.CollageView.MouseLeftButtonUp += new MouseButtonEventHandler(this.onScreenDrawingView_MouseLeftButtonUp);
            this.CollageView.MouseLeave += new MouseEventHandler(this.onScreenDrawingView_MouseLeave);
            this.CollageView.Drop += new DragEventHandler(this.onScreenDrawingView_Drop);
            this.CollageView.SizeChanged += new SizeChangedEventHandler(this.myDrawingView_SizeChanged);
            this.CanvasBorder.Child = this.CollageView;
            workArea.Children.Add(this.CanvasBorder);

            this.GenerateBorder = new Border { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetRow(this.GenerateBorder, 1);
            Button generateButton = new Button { Content = "Generate Collage" };
            generateButton.Click += new RoutedEventHandler(this.generateMosaicLayout);
            this.GenerateBorder.Child = generateButton;
            workArea.Children.Add(this.GenerateBorder);

            this.StatusBorder = new Border();
            Grid.SetRow(this.StatusBorder, 2);
            StackPanel canvasStatus = new StackPanel { Orientation = Orientation.Horizontal };
            this.UsageLabel = new Label();
            canvasStatus.Children.Add(this.UsageLabel);
            Button statusGenerateButton = new Button { Content = "Generate" };
            statusGenerateButton.Click += new RoutedEventHandler(this.generateMosaicLayout);
            canvasStatus.Children.Add(statusGenerateButton);
            this.CropButton = new Button { Content = "Crop" };
            this.CropButton.Click += new RoutedEventHandler(this.cropSelectedImage);
            canvasStatus.Children.Add(this.CropButton);
            this.DeleteButton = new Button { Content = "Delete" };
            this.DeleteButton.Click += new RoutedEventHandler(this.deleteSelectedInPileShapeCollage);
            canvasStatus.Children.Add(this.DeleteButton);
            this.MoveUpButton = new Button { Content = "Move Up" };
            this.MoveUpButton.Click += new RoutedEventHandler(this.moveUpSelectedInPileShapeCollage);
            canvasStatus.Children.Add(this.MoveUpButton);
            this.MoveDownButton = new Button { Content = "Move Down" };
            this.MoveDownButton.Click += new RoutedEventHandler(this.moveDownSelectedInPileShapeCollage);
            canvasStatus.Children.Add(this.MoveDownButton);
            this.StatusBorder.Child = canvasStatus;
            workArea.Children.Add(this.StatusBorder);

            this.ZoomGrid = new Grid { Visibility = Visibility.Collapsed, Width = 200.0, Height = 180.0, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
            this.ZoomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            this.ZoomGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });
            this.ZoomGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(this.ZoomGrid, 1);
            this.CloseZoomButton = new Button { Content = "Close", HorizontalAlignment = HorizontalAlignment.Right };
            this.CloseZoomButton.Click += new RoutedEventHandler(this.closeZoomView);
            Grid.SetRow(this.CloseZoomButton, 0);
            this.ZoomGrid.Children.Add(this.CloseZoomButton);
            this.overlayCanvas = new GuideRenderHost();
            this.overlayCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(this.zoomView_MouseLeftButtonDown);
            this.overlayCanvas.MouseMove += new MouseEventHandler(this.zoomView_MouseMove);
            this.overlayCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(this.zoomView_MouseLeftButtonUp);
            this.overlayCanvas.MouseLeave += new MouseEventHandler(this.zoomView_MouseLeave);
            Grid.SetRow(this.overlayCanvas, 1);
            this.ZoomGrid.Children.Add(this.overlayCanvas);
            workArea.Children.Add(this.ZoomGrid);

            // Status bar
            this.StatusStrip = new StatusBar();
            Grid.SetRow(this.StatusStrip, 2);
            Grid.SetColumnSpan(this.StatusStrip, 2);
            this.BusyProgress = new ProgressBar { Width = 150.0, Height = 14.0 };
            this.StatusStrip.Items.Add(this.BusyProgress);
            this.BusyLabel = new Label();
            this.StatusStrip.Items.Add(this.BusyLabel);
            this.ZoomSlider = new Slider { Minimum = 1.0, Maximum = 10.0, Width = 150.0 };
            this.ZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.zoomerZoomView);
            this.StatusStrip.Items.Add(this.ZoomSlider);
            this.MainGrid.Children.Add(this.StatusStrip);
        }

        /// <summary>
        /// Delay has the DoWork handler signature and blocks the thread it runs on for 10 seconds.
        /// </summary>
        [Serializable]
        private sealed class HandlerCache
        {
            public static readonly MainWindow.HandlerCache Instance = new MainWindow.HandlerCache();
            public static DoWorkEventHandler DoWorkHandler;

            internal void Delay(object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Runs as a BackgroundWorker DoWork handler. Paths can mix directories, whose top-level
        /// files are read, and single files; entries that are neither are ignored. A null result
        /// from LoadThumbnailIfNew skips that path.
        /// </summary>
        private sealed class AddPicturesJob
        {
            public string[] Paths;
            public BackgroundWorker Worker;
            public MainWindow Host;
            internal void LoadImages(object sender, DoWorkEventArgs e)
            {
                ArrayList arrayList = new ArrayList();
                Dictionary<string, BitmapImage> dictionary = new Dictionary<string, BitmapImage>();
                if (this.Paths != null && this.Paths.Length > 0)
                {
                    foreach (string fileOrDirOrUrl in this.Paths)
                    {
                        if (Directory.Exists(fileOrDirOrUrl))
                        {
                            string[] files = Directory.GetFiles(fileOrDirOrUrl);
                            foreach (string text in files)
                            {
                                BitmapImage bitmapImage = this.Host.LoadThumbnailIfNew(text);
                                // Each path is kept once, so a file met both through its directory
                                // and by itself is added once, and dictionary.Add cannot see a
                                // duplicate key.
                                if (bitmapImage != null && !arrayList.Contains(text))
                                {
                                    arrayList.Add(text);
                                    dictionary.Add(text, bitmapImage);
                                }
                                if (arrayList.Count > 0)
                                {
                                    // Progress carries the running count of loaded pictures, not a
                                    // percentage, and starts only after the first success.
                                    // ReportProgress needs WorkerReportsProgress set on the
                                    // worker, or it throws.
                                    Worker.ReportProgress(arrayList.Count);
                                }
                            }
                        }
                        else if (File.Exists(fileOrDirOrUrl))
                        {
                            BitmapImage bitmapImage2 = this.Host.LoadThumbnailIfNew(fileOrDirOrUrl);
                            if (bitmapImage2 != null && !arrayList.Contains(fileOrDirOrUrl))
                            {
                                arrayList.Add(fileOrDirOrUrl);
                                dictionary.Add(fileOrDirOrUrl, bitmapImage2);
                            }
                            if (arrayList.Count > 0)
                            {
                                Worker.ReportProgress(arrayList.Count);
                            }
                        }
                    }
                }
                // Runs on the worker thread. It is called even when nothing loaded, with empty
                // collections.
                this.Host.document.AddImages(arrayList, dictionary, null);
            }

        }

        private sealed partial class CacheLoadContext
        {
            /// <summary>
            /// Items holds path strings (each is cast to string). FailedIndexes and FailedPaths
            /// have to be created before the job runs, because it only appends to them.
            /// </summary>
            public ArrayList Items;
            public CollageBase Document;
            public ArrayList FailedIndexes;
            public List<string> FailedPaths;
            public BackgroundWorker Worker;
            public string FilePath;
            public MainWindow Host;

            /// <summary>
            /// Successes are written into Document.ImageCache under their path, replacing any
            /// earlier entry. Failures add their Items index and path to the two lists at the same
            /// position. Example: Items [a, b, c] with b failing gives FailedIndexes [1],
            /// FailedPaths [b] and progress reports 1, 1, 2.
            /// </summary>
            internal void LoadCachedImages(object sender, DoWorkEventArgs e)
            {
                int loadedCount = 0;
                for (int i = 0; i < this.Items.Count; i++)
                {
                    string path = (string)this.Items[i];
                    BitmapImage bitmapImage = this.Host.LoadThumbnailIfNew(path);
                    if (bitmapImage != null)
                    {
                        loadedCount++;
                        this.Document.ImageCache[path] = bitmapImage;
                    }
                    else
                    {
                        this.FailedIndexes.Add(i);
                        this.FailedPaths.Add(path);
                    }
                    if (loadedCount > 0)
                    {
                        this.Worker.ReportProgress(loadedCount);
                    }
                }
            }
        }
    }
}
