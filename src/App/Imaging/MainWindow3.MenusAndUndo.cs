/*
 * Handles window-level events for this window: session-end confirmation, startup dialogs, help and
 * registration menu actions, and an undo/redo history of editor snapshots. SaveState pushes
 * snapshots onto pageEntries and clears pendingEntries. Undo and Redo each snapshot the current
 * editor onto one list, then pop the last entry of the other list and rebuild the editor from it.
 * Rebuilding parses the stored JSON layout, picks a handler by its format key and reattaches the
 * cached images. UpdateMenuItems runs after each history change, so two menu items follow the list
 * counts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        /// <summary>
        /// With forceClose set, the cancel flag comes straight from a stored value and no prompt
        /// appears. Otherwise only a dirty document prompts. One confirmation result sets cancel,
        /// another saves first and then sets cancel, and any other result leaves e.Cancel
        /// untouched.
        /// </summary>
        public void HandleSessionEnding(SessionEndingCancelEventArgs e)
        {
            if (forceClose)
            {
                e.Cancel = PackedData.ReadInt(7056) != 0;
                return;
            }
            if (document.IsDirty)
            {
                MessageBoxResult result = ShowConfirmation();
                if ((int)result == PackedData.ReadInt(7060))
                {
                    e.Cancel = PackedData.ReadInt(7076) != 0;
                }
                else if ((int)result == PackedData.ReadInt(7064))
                {
                    // The save handler is called directly with null sender and args, and it
                    // finishes before e.Cancel is assigned.
                    SaveProject_Click(null, null);
                    e.Cancel = PackedData.ReadInt(7072) != 0;
                }
            }
        }
        /// <summary>
        /// Process.Start on a string-table entry hands it to the shell's default handler.
        /// </summary>
        private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(StringTable.GetString(1884));
        }
        private void SupportWebpage_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(StringTable.GetString(19239));
        }
        private void RegisterTurboCollage_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and owned by this window, so input here is blocked until it
            // closes.
            RegisterDialog rwin = new RegisterDialog();
            rwin.Owner = this;
            rwin.ShowDialog();
        }
        private void PurchaseTurboCollage_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(StringTable.GetString(5786));
        }
        private void Preferences_Click(object sender, RoutedEventArgs e)
        {
            PreferencesDialog rwin = new PreferencesDialog();
            rwin.Owner = this;
            bool? result = rwin.ShowDialog();
        }
        private void AboutTurboCollage_Click(object sender, RoutedEventArgs e)
        {
            MainWindow4 rwin = new MainWindow4();
            rwin.Owner = this;
            bool? result = rwin.ShowDialog();
        }
        /// <summary>
        /// The steps run in order and each dialog is modal, so each step waits for the one before
        /// it. The order is: license check (exit button visibility and an optional registration
        /// dialog), the data store path, the getting-started window, restoring currentItem, and
        /// then the update check.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GeometryHelper.WriteDebugLog(StringTable.GetString(19461));

            if ((int)DisplayContext.GetLicenseState() == PackedData.ReadInt(7080))
            {
                exitButton.Visibility = (Visibility)PackedData.ReadInt(7084);
                RegisterDialog rwin = new RegisterDialog();
                rwin.Owner = this;
                bool? result = rwin.ShowDialog();
            }
            else
            {
                exitButton.Visibility = (Visibility)PackedData.ReadInt(7088);
            }
            DisplayContext.GetDataStorePath();
            bool gettingStartedHandled = CacheStore.GetBool(StringTable.GetString(2142));
            // The getting-started window appears only while the cached flag reads false.
            if (!gettingStartedHandled)
            {
                GettingStartedWindow rwin = new GettingStartedWindow();
                rwin.Owner = this;
                bool? result = rwin.ShowDialog();
            }

            if ((currentItem != null) && !isSessionRestored)
            {
                GeometryHelper.WriteDebugLog(StringTable.GetString(19500));

                currentItem.Owner = this;
                currentItem.ShowDialog();
                // When this stored value is nonzero, later Loaded events skip reshowing
                // currentItem.
                isSessionRestored = PackedData.ReadInt(7092) != 0;
            }
            CheckForUpdates(PackedData.ReadInt(7096) != 0);
        }
        public void ShowWarningDialog()
        {
            string caption = StringTable.GetString(19547);
            string message = StringTable.GetString(19586);
            // The button set and icon are stored integers cast to the WPF enums.
            MessageBoxButton buttons = (MessageBoxButton)PackedData.ReadInt(7100);
            MessageBoxImage icon = (MessageBoxImage)PackedData.ReadInt(7104);
            MessageBox.Show(message, caption, buttons, icon);
        }
        public void ShowInfoDialog()
        {
            string caption = StringTable.GetString(19806);
            string message = StringTable.GetString(19837);
            MessageBoxButton buttons = (MessageBoxButton)PackedData.ReadInt(7108);
            MessageBoxImage icon = (MessageBoxImage)PackedData.ReadInt(7112);
            MessageBox.Show(message, caption, buttons, icon);
        }
        public void SaveState(bool bPushState, bool bByTime, string reason)
        {
            GeometryHelper.WriteDebugLog(StringTable.GetString(20029) + reason);
            // A new undo point discards the redo history, so a later Redo cannot jump past this
            // edit.
            pendingEntries.Clear();
            // cleanupdate starts from a stored value and is overridden when the document is not
            // dirty. That decides whether ShowCustomMessage runs after IsDirty is reset.
            bool cleanupdate = PackedData.ReadInt(7116) != 0;
            if (!document.IsDirty)
            {
                cleanupdate = PackedData.ReadInt(7120) != 0;
            }
            document.IsDirty = PackedData.ReadInt(7124) != 0;
            if (cleanupdate)
            {
                ShowCustomMessage();
            }

            if (bPushState && document != null)
            {
                TimeSpan timeDifference;
                DateTime current = DateTime.Now;
                timeDifference = current - lastAutoSave;
                // When bByTime is false, a snapshot is pushed unconditionally. When it is true, a
                // snapshot is pushed only if the elapsed time exceeds the stored threshold. For
                // example, a last save 1.5 s ago gives 1500 ms, which is pushed only if the
                // threshold is below 1500.
                if (!bByTime || timeDifference.TotalMilliseconds > PackedData.ReadDouble(7128))
                {
                    lastAutoSave = DateTime.Now;
                    ImageCacheData newState = CreateSnapshot();
                    int maxEntries = PackedData.ReadInt(7136);
                    // The check is for equality, so removing one entry before the add keeps the
                    // list at maxEntries only while it never grows past that by another path.
                    if (pageEntries.Count == maxEntries)
                    {
                        pageEntries.RemoveAt(PackedData.ReadInt(7140));
                    }
                    pageEntries.Add(newState);
                }
            }
            GeometryHelper.WriteDebugLog(StringTable.GetString(20080) + pageEntries.Count);
            GeometryHelper.WriteDebugLog(StringTable.GetString(20141) + pendingEntries.Count);
            UpdateMenuItems();
        }
        /// <summary>
        /// The layout is stored as a JSON string in Path. The image cache is copied into a new
        /// dictionary, so later additions or removals in the document's cache do not change the
        /// snapshot, though the bitmap objects are shared. Returns null when there is no document.
        /// </summary>
        private ImageCacheData CreateSnapshot()
        {
            if (document != null)
            {
                ImageCacheData result = new ImageCacheData();
                string layout = document.SerializeToJson(PackedData.ReadInt(7144) != 0);
                result.Path = layout;
                Dictionary<string, BitmapImage> NewDictionary = new Dictionary<string, BitmapImage>();
                foreach (KeyValuePair<string, BitmapImage> DictEntry in document.ImageCache)
                {
                    NewDictionary.Add(DictEntry.Key, DictEntry.Value);
                }
                result.Images = NewDictionary;
                result.Thumbnail = document.BackgroundImage;
                result.Snapshot = document.CachedBitmap;
                return result;
            }
            return null;
        }
        public void Undo()
        {
            // Below the stored count there is nothing to undo, and the method only beeps.
            if (pageEntries.Count > PackedData.ReadInt(7148))
            {
                // The current editor is saved to pendingEntries before restoring, so Redo can
                // return to it.
                ImageCacheData NewState = CreateSnapshot();
                pendingEntries.Add(NewState);
                ImageCacheData OldState = pageEntries[pageEntries.Count - PackedData.ReadInt(7152)];
                pageEntries.RemoveAt(pageEntries.Count - PackedData.ReadInt(7156));
                // The snapshot JSON is read back as a dictionary. Its format entry chooses the
                // handler, and ActiveToolbar is set before ReadState consumes the rest.
                Dictionary<object, object> jsondict = JsonConvert.DeserializeObject<Dictionary<object, object>>(OldState.Path);
                string format = (string)jsondict[StringTable.GetString(11892)];
                AnnotationBase result = CreateFormatHandler(format);
                result.ActiveToolbar = this;
                result.ReadState(jsondict);
                result.ImageCache = OldState.Images;
                result.BackgroundImage = OldState.Thumbnail;
                result.CachedBitmap = OldState.Snapshot;
                InitializeEditor(result);
                // This runs after InitializeEditor, so it applies to whatever document refers to
                // once the restored editor is installed.
                document.IsDirty = PackedData.ReadInt(7160) != 0;
                ShowCustomMessage();
                GeometryHelper.WriteDebugLog(StringTable.GetString(20202) + pageEntries.Count);
                GeometryHelper.WriteDebugLog(StringTable.GetString(20263) + pendingEntries.Count);
            }
            else
            {
                // History state is unchanged, but the menu is still refreshed below.
                SystemSounds.Beep.Play();
            }
            UpdateMenuItems();
        }
        public void Redo()
        {
            // Mirrors Undo with the lists swapped. The current editor goes onto pageEntries so it
            // can be undone again. Unlike SaveState, this does not clear pendingEntries.
            if (pendingEntries.Count > PackedData.ReadInt(7164))
            {
                ImageCacheData NewState = CreateSnapshot();
                pageEntries.Add(NewState);
                ImageCacheData OldState = pendingEntries[pendingEntries.Count - PackedData.ReadInt(7168)];
                pendingEntries.RemoveAt(pendingEntries.Count - PackedData.ReadInt(7172));
                Dictionary<object, object> jsondict = JsonConvert.DeserializeObject<Dictionary<object, object>>(OldState.Path);
                string format = (string)jsondict[StringTable.GetString(11892)];
                AnnotationBase result = CreateFormatHandler(format);
                result.ActiveToolbar = this;
                result.ReadState(jsondict);
                result.ImageCache = OldState.Images;
                result.BackgroundImage = OldState.Thumbnail;
                result.CachedBitmap = OldState.Snapshot;
                InitializeEditor(result);
                document.IsDirty = PackedData.ReadInt(7176) != 0;
                ShowCustomMessage();
                GeometryHelper.WriteDebugLog(StringTable.GetString(20324) + pageEntries.Count);
                GeometryHelper.WriteDebugLog(StringTable.GetString(20385) + pendingEntries.Count);
            }
            else
            {
                SystemSounds.Beep.Play();
            }
            UpdateMenuItems();
        }
        public void UpdateMenuItems()
        {
            // Both flags come from list counts compared with stored thresholds. SaveState, Undo
            // and Redo all end here, so the items track the history.
            this.fileMenuItem.IsEnabled = (pageEntries.Count > PackedData.ReadInt(7180));
            this.helpMenuItem.IsEnabled = (pendingEntries.Count > PackedData.ReadInt(7184));
        }

        private void zoomView_MouseMove(object sender, MouseEventArgs e)
        {
            // A matching left-button state routes the move to panning. The return stops the relay
            // from also running.
            if ((int)e.LeftButton == PackedData.ReadInt(7188))
            {
                HandlePanMove(e);
                return;
            }
            HandleMouseUpRelay(e);
        }
    }
}
