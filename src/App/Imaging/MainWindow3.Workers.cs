/*
 * Holds the background-worker side of the main imaging window: small job classes whose DoWork
 * methods run on a BackgroundWorker thread, and RunWorkerCompleted handlers that apply their
 * results on the window side. Each job object gets its inputs through public fields, which must be
 * set before the worker starts. A job returns its result either through args.Result, which a
 * completion handler casts to a dictionary, or by writing straight into owner or document state.
 * The completion handlers then set status text through StartBackgroundWork, show message boxes and
 * refresh controls. Numbers and text come from PackedData.ReadInt and StringTable.GetString
 * lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        /// <summary>
        /// The status label's visibility changes only while forceClose is false; otherwise the
        /// handler does nothing.
        /// </summary>
        private void OnPreloadCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (!this.forceClose)
            {
                this.StatusLabel2.Visibility = (Visibility)PackedData.ReadInt(7360);
            }
        }

        /// <summary>
        /// Runs a fixed sequence of window updates after initialization and ends by starting the
        /// next background work with a status string from the table.
        /// </summary>
        private void OnInitializationCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            RebuildImageList();
            SelfHolder099.Invoke(this.BusyOverlay);
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
            GeometryHelper.Refresh();
            StartBackgroundWork(StringTable.GetString(20523));
        }

        /// <summary>
        /// A null result dictionary sets NotGenerated from a packed flag and starts work with a
        /// status string. A non-null one clears status with StartBackgroundWork(null) and shows a
        /// message box whose text and caption are looked up by table keys. A missing key throws
        /// KeyNotFoundException. Both branches then run the same overlay, settings and control
        /// updates.
        /// </summary>
        private void OnMosaicJobCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            Dictionary<string, string> catdict = (Dictionary<string, string>)args.Result;

            if (catdict == null)
            {
                this.document.NotGenerated = PackedData.ReadInt(7364) != 0;
                StartBackgroundWork(StringTable.GetString(20552));
            }
            else
            {
                StartBackgroundWork(null);
                MessageBoxResult result = MessageBox.Show(this, catdict[StringTable.GetString(20589)], catdict[StringTable.GetString(20652)],
                    (MessageBoxButton)PackedData.ReadInt(7368), (MessageBoxImage)PackedData.ReadInt(7372));
            }

            SelfHolder099.Invoke(this.BusyOverlay);
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        /// <summary>
        /// The result dictionary must hold all four keys with these exact types. A missing key
        /// throws KeyNotFoundException and a wrong type throws InvalidCastException.
        /// </summary>
        private void OnOperationCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            GeometryHelper.Refresh();

            Dictionary<string, object> results = (Dictionary<string, object>)args.Result;
            string fileName = (string)results[StringTable.GetString(20719)];
            bool succeeded = (bool)results[StringTable.GetString(20736)];
            bool openAfter = (bool)results[StringTable.GetString(20759)];
            string outputPath = (string)results[StringTable.GetString(20774)];

            // On success, outputPath goes to SharedHolder24.Call only when openAfter is set. On
            // failure, openAfter chooses which of two messages is shown. lastError is appended
            // after a separator string only when it is non-null, so with a null lastError the box
            // shows just the base text.
            if (succeeded)
            {
                StartBackgroundWork(StringTable.GetString(20791));
                if (openAfter)
                {
                    SharedHolder24.Call(outputPath);
                }
            }
            else
            {
                StartBackgroundWork(null);
                if (!openAfter)
                {
                    MessageBox.Show(string.Concat(StringTable.GetString(20834),
                            this.lastError != null ? string.Concat(StringTable.GetString(21032), this.lastError) : ""),
                        StringTable.GetString(21097),
                        (MessageBoxButton)PackedData.ReadInt(7376), (MessageBoxImage)PackedData.ReadInt(7380));
                }
                else
                {
                    MessageBox.Show(string.Concat(StringTable.GetString(21154),
                            this.lastError != null ? string.Concat(StringTable.GetString(21032), this.lastError) : ""),
                        StringTable.GetString(21406),
                        (MessageBoxButton)PackedData.ReadInt(7384), (MessageBoxImage)PackedData.ReadInt(7388));
                }
            }

            GeometryHelper.Refresh();
        }

        /// <summary>
        /// Holds a static singleton Instance and a static DoWorkHandler field. OnDoWorkStarted
        /// ignores its arguments and passes one packed integer to SharedHolder123.Call.
        /// </summary>
        [Serializable]
        internal sealed class HandlerCache
        {
            public static DoWorkEventHandler DoWorkHandler;
            public static readonly HandlerCache Instance = new HandlerCache();

            internal void OnDoWorkStarted(object sender, DoWorkEventArgs args)
            {
                SharedHolder123.Call(PackedData.ReadInt(21548));
            }
        }

        /// <summary>
        /// Collects image paths from paths on the worker thread. owner and worker are dereferenced
        /// without checks, so both must be set before ScanPaths runs.
        /// </summary>
        private sealed class FolderScanner
        {
            public string[] paths;
            public BackgroundWorker worker;
            public MainWindow3 owner;

            internal void ScanPaths(object sender, DoWorkEventArgs args)
            {
                // al keeps paths in the order they were found, and cache maps each one to its
                // bitmap. Both are added to together, and the al.Contains guard means cache.Add
                // never meets a duplicate key when overlapping inputs name the same file twice.
                ArrayList al = new ArrayList();
                Dictionary<string, BitmapImage> cache = new Dictionary<string, BitmapImage>();

                // A null or empty paths array skips the loop, so Restore still runs, with an empty
                // list and an empty dictionary.
                if (this.paths != null)
                {
                    if (this.paths.Length != 0)
                    {
                        foreach (string path in this.paths)
                        {
                            // Directory.GetFiles returns only top-level files, so subfolders are
                            // not scanned. A file is kept only when FindImage returns non-null.
                            if (Directory.Exists(path))
                            {
                                string[] files_in_dir = Directory.GetFiles(path);
                                foreach (string f in files_in_dir)
                                {
                                    BitmapImage image = this.owner.FindImage(f);
                                    if (image != null && !al.Contains(f))
                                    {
                                        al.Add(f);
                                        cache.Add(f, image);
                                    }

                                    // Once the count of collected paths passes the packed
                                    // threshold, progress is reported for every later file,
                                    // including rejected ones. ReportProgress throws if the worker
                                    // does not have WorkerReportsProgress enabled.
                                    if (al.Count > PackedData.ReadInt(21560))
                                    {
                                        this.worker.ReportProgress(al.Count);
                                    }
                                }
                            }
                            else if (File.Exists(path))
                            {
                                // A single file path is handled like one directory entry. A path
                                // that is neither a directory nor a file is skipped without
                                // notice.
                                BitmapImage image = this.owner.FindImage(path);
                                if (image != null)
                                {
                                    if (!al.Contains(path))
                                    {
                                        al.Add(path);
                                        cache.Add(path, image);
                                    }
                                }

                                if (al.Count > PackedData.ReadInt(21568))
                                {
                                    this.worker.ReportProgress(al.Count);
                                }
                            }
                        }
                    }
                }

                // Restore is called from the worker thread itself, not from a completion handler,
                // and its third argument is null.
                this.owner.document.Restore(al, cache, null);
            }
        }

        /// <summary>
        /// LoadImages fills state.ImageCache and two parallel failure lists on the worker thread,
        /// and OnLoadImagesCompleted applies the outcome afterward. For example, sources [a, b, c]
        /// with b failing gives failedIndexes [1], failedPaths [b], and cache entries for a and c.
        /// </summary>
        private sealed class LoadPicturesJob
        {
            public ArrayList sources;
            public AnnotationBase state;
            public ArrayList failedIndexes;
            public List<string> failedPaths;
            public BackgroundWorker worker;
            public string selectedFolder;
            public MainWindow3 owner;

            internal void LoadImages(object sender, DoWorkEventArgs args)
            {
                int loaded = 0;
                for (int index = 0; index < this.sources.Count; index++)
                {
                    string path = (string)this.sources[index];
                    BitmapImage image = this.owner.FindImage(path);
                    if (image != null)
                    {
                        loaded++;
                        // The indexer overwrites an existing entry, so a path listed twice does
                        // not throw.
                        this.state.ImageCache[path] = image;
                    }
                    else
                    {
                        this.failedIndexes.Add(index);
                        this.failedPaths.Add(path);
                    }

                    // loaded counts only successes, so the reported progress is the number of
                    // images loaded, not the loop index.
                    if (loaded > PackedData.ReadInt(21588))
                    {
                        this.worker.ReportProgress(loaded);
                    }
                }
            }

            /// <summary>
            /// The steps run in order: failure handling, then checking the current file, decoding
            /// the background, the failure report, the dimension check, and finally editor setup.
            /// </summary>
            internal void OnLoadImagesCompleted(object sender, RunWorkerCompletedEventArgs args)
            {
                GeometryHelper.Refresh();
                this.owner.StartBackgroundWork(StringTable.GetString(30343));

                bool showReport = PackedData.ReadInt(21596) != 0;
                // When failures pass the packed threshold, state is saved with a table message and
                // UpdateNames receives the failed indexes.
                if (this.failedIndexes.Count > PackedData.ReadInt(21600))
                {
                    showReport = PackedData.ReadInt(21604) != 0;
                    this.owner.SaveState(PackedData.ReadInt(21608) != 0, PackedData.ReadInt(21612) != 0, StringTable.GetString(30372));
                    this.state.UpdateNames(this.failedIndexes);
                }

                if (this.state.CurrentFileName != null)
                {
                    bool missing = PackedData.ReadInt(21616) != 0;
                    // A file that does not exist, or whose read throws any exception, sets missing
                    // from a packed flag. When missing holds, the file name, background image and
                    // cached bitmap are all cleared.
                    if (File.Exists(this.state.CurrentFileName))
                    {
                        try
                        {
                            this.state.ImageBytes = File.ReadAllBytes(this.state.CurrentFileName);
                        }
                        catch (Exception)
                        {
                            missing = PackedData.ReadInt(21620) != 0;
                        }
                    }
                    else
                    {
                        missing = PackedData.ReadInt(21624) != 0;
                    }

                    if (missing)
                    {
                        showReport = PackedData.ReadInt(21628) != 0;
                        this.owner.SaveState(PackedData.ReadInt(21632) != 0, PackedData.ReadInt(21636) != 0, StringTable.GetString(30377));
                        this.state.CurrentFileName = null;
                        this.state.BackgroundImage = null;
                        this.state.CachedBitmap = null;
                    }
                }

                // ImageBytes is checked even when CurrentFileName was null, so bytes already held
                // in state still get decoded. If LoadBitmap returns null, the background and
                // cached bitmap are cleared but ImageBytes is kept.
                if (this.state.ImageBytes != null && this.state.ImageBytes.Length != 0)
                {
                    BitmapImage background = GeometryHelper.LoadBitmap(this.state.ImageBytes);
                    if (background != null)
                    {
                        this.state.BackgroundImage = background;
                        this.state.RenderImage();
                        this.owner.RefreshPageView();
                    }
                    else
                    {
                        this.state.BackgroundImage = null;
                        this.state.CachedBitmap = null;
                    }
                }

                if (showReport)
                {
                    Holder080.Call(this.failedPaths);
                    // Each failed path is followed by a separator string from the table, and the
                    // joined text fills the source box of a new MainWindow2.
                    StringBuilder report = new StringBuilder();
                    foreach (string path in this.failedPaths)
                    {
                        report.Append(path);
                        report.Append(StringTable.GetString(8550));
                    }

                    this.owner.currentItem = new MainWindow2();
                    this.owner.currentItem.SourceTextBox.Text = report.ToString();
                    // The dialog is shown modally only when Holder051.Call(owner) is true and the
                    // session is not yet restored, and isSessionRestored is then updated. IsDirty
                    // is set whether or not the dialog appeared.
                    if (Holder051.Call(this.owner) && !this.owner.isSessionRestored)
                    {
                        GeometryHelper.Notify(StringTable.GetString(30382));
                        this.owner.currentItem.Owner = this.owner;
                        bool? shown = this.owner.currentItem.ShowDialog();
                        this.owner.isSessionRestored = PackedData.ReadInt(21640) != 0;
                    }
                    this.state.IsDirty = PackedData.ReadInt(21644) != 0;
                }

                // Width, Height and Resolution must each lie within packed bounds. Any value
                // outside them, such as a width below its lower bound, shows an error and returns
                // before the editor is set up and before currentFolder is assigned.
                if (this.state.Width < PackedData.ReadInt(21648) || this.state.Width > PackedData.ReadInt(21652)
                    || this.state.Height < PackedData.ReadInt(21656) || this.state.Height > PackedData.ReadInt(21660)
                    || this.state.Resolution < PackedData.ReadInt(21664) || this.state.Resolution > PackedData.ReadInt(21668))
                {
                    this.owner.ShowErrorMessage();
                    return;
                }

                // The PlacedItem is built from the checked dimensions and passed to ApplyArgs
                // before InitializeEditor receives the state.
                PlacedItem item = new PlacedItem(this.state.Width, this.state.Height, (Stage)PackedData.ReadInt(21672),
                    this.state.Resolution, PackedData.ReadInt(21676) != 0, null);
                this.owner.ApplyArgs(item);
                this.owner.InitializeEditor(this.state);
                this.owner.currentFolder = this.selectedFolder;
                this.owner.ShowCustomMessage();
                GeometryHelper.Refresh();
            }
        }

        /// <summary>
        /// GenerateLayout receives the worker, and its dictionary is returned through args.Result.
        /// That matches the Dictionary&lt;string, string&gt; that OnMosaicJobCompleted casts its
        /// result to.
        /// </summary>
        private sealed class MosaicJob
        {
            public BackgroundWorker worker;
            public MainWindow3 owner;

            internal void ReadSettings(object sender, DoWorkEventArgs args)
            {
                Dictionary<string, string> metadata = this.owner.document.GenerateLayout(this.worker);
                args.Result = metadata;
            }
        }

        private sealed partial class SaveContext
        {
            public string FilePath;
            public MainWindow3 Owner;
        }
    }
}
