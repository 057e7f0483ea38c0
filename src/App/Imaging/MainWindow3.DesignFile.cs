/*
 * Saves the window's document into a hashed binary package, opens such packages, and adds images
 * to the current document. BuildPackage writes a fixed-size header (a signature, two single bytes,
 * a padded text record giving where the body sits, a header hash and a body hash) and then the
 * serialized document. OpenFile checks those same pieces in order before it reads the body. A file
 * that passes supplies a JSON body whose "fileExtension" entry picks an annotation handler, and a
 * BackgroundWorker then loads the images that handler lists. AddImages and LoadImageList both end
 * with the same list rebuild and control refresh, one after a background scan and one at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Windows.Controls;
using System.Windows;

namespace App.Imaging {
    public partial class MainWindow3 : Window {
        public void AddImages(string[] absFilePathsToOpen) {
            FolderScanner scanner = new FolderScanner();
            scanner.owner = this;
            scanner.paths = absFilePathsToOpen;
            SaveState(PackedData.ReadInt(3064) != 0, PackedData.ReadInt(3068) != 0, "Files");
            SetStatusMessage(StringTable.GetString(10959));

            scanner.worker = new BackgroundWorker();
            scanner.worker.WorkerReportsProgress = PackedData.ReadInt(3072) != 0;
            scanner.worker.ProgressChanged += new ProgressChangedEventHandler(AddImagesWorker_ProgressChanged);
            scanner.worker.DoWork += new DoWorkEventHandler(scanner.ScanPaths);
            // This handler runs after ScanPaths returns. Because the worker is created on the
            // window's thread, BackgroundWorker raises it on that thread, so it can touch
            // controls. It rebuilds the list, refreshes the controls, frees memory and then starts
            // the next background task.
            scanner.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) => {
                RebuildImageList();
                BusyOverlay.UpdateLayout();
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
                GeometryHelper.FreeMemory();
                StartBackgroundWork(StringTable.GetString(20523));
            });
            scanner.worker.RunWorkerAsync();
        }

        private void AddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            // Shows the worker's reported percentage after a looked-up prefix string.
            StatusLabel2.Content = StringTable.GetString(11056) + e.ProgressPercentage ?? "";
        }

        /// <summary>
        /// Does the same refresh as the AddImages completion handler, but at once and on the
        /// calling thread. It first applies the previous session's image properties to the current
        /// document.
        /// </summary>
        public void LoadImageList(ArrayList previousSessionImagesProperties) {
            GeometryHelper.FreeMemory();
            SaveState(PackedData.ReadInt(3076) != 0, PackedData.ReadInt(3080) != 0, "Files");

            // The properties go into the document before RebuildImageList, so the rebuilt list
            // already reflects them.
            document.UpdateNames(previousSessionImagesProperties);
            RefreshPreview();

            RebuildImageList();
            BusyOverlay.UpdateLayout();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
            GeometryHelper.FreeMemory();
        }

        public void ShowErrorMessage() {
            MessageBoxResult messageBoxResult = MessageBox.Show("This file is corrupt and can't be opened.", "File couldn't be opened", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Builds the saved file. The array is a fixed header size plus the body length, so the
        /// body always begins at the same offset whatever its size. Each field is written in order
        /// by advancing a single running offset.
        /// </summary>
        public byte[] BuildPackage() {
            byte[] signature = GeometryHelper.ToBytes("Lorneria");
            byte[] body = document.SerializeToBytes();
            byte[] bodyHash = GeometryHelper.ComputeHash(body);

            string layoutText = StringTable.GetString(11285) + body.Length + StringTable.GetString(11294);
            string padding = StringTable.GetString(11297);
            // Pads the layout text with the start of a fixed padding string, cut to the target
            // length minus the current length. The text therefore always fills the same number of
            // bytes, and the hash fields after it keep fixed positions.
            layoutText = layoutText + padding.Substring(PackedData.ReadInt(3092), PackedData.ReadInt(3096) - layoutText.Length);
            byte[] layoutBytes = Encoding.UTF8.GetBytes(layoutText);

            byte[] package = new byte[PackedData.ReadInt(3100) + body.Length];
            int offset = PackedData.ReadInt(3104);
            Array.Copy(signature, PackedData.ReadInt(3108), package, offset, signature.Length);
            offset += signature.Length;
            package[offset] = (byte)PackedData.ReadInt(3112);
            offset += PackedData.ReadInt(3116);
            package[offset] = (byte)PackedData.ReadInt(3120);
            offset += PackedData.ReadInt(3124);
            Array.Copy(layoutBytes, PackedData.ReadInt(3128), package, offset, layoutBytes.Length);
            offset += layoutBytes.Length;
            offset += PackedData.ReadInt(3132);

            // Copies a fixed prefix of the package into a separate buffer and hashes it. This must
            // come after the signature, the two bytes and the layout text are written, because the
            // hash covers them, and before the hashes are stored.
            byte[] headerPart = new byte[PackedData.ReadInt(3136)];
            Array.Copy(package, PackedData.ReadInt(3140), headerPart, PackedData.ReadInt(3144), PackedData.ReadInt(3148));
            byte[] headerHash = GeometryHelper.ComputeHash(headerPart);
            Array.Copy(headerHash, PackedData.ReadInt(3152), package, offset, headerHash.Length);
            offset += headerHash.Length;
            // The body hash was taken before packing, so it covers exactly the bytes copied in
            // below.
            Array.Copy(bodyHash, PackedData.ReadInt(3156), package, offset, bodyHash.Length);
            offset += bodyHash.Length;
            Array.Copy(body, PackedData.ReadInt(3160), package, offset, body.Length);
            offset += body.Length;

            return package;
        }

        /// <summary>
        /// Maps the extension name read from a file's body to a new handler of the matching type.
        /// Any other string throws NotSupportedException, with the name appended to a looked-up
        /// message.
        /// </summary>
        private AnnotationBase CreateFormatHandler(string fileExtension) {
            AnnotationBase ret = null;
            if (fileExtension == "LorneriaAB") {
                ret = new WordSearchBoard();
            } else if (fileExtension == "LorneriaAC") {
                ret = new ContourLayer();
            } else if (fileExtension == "LorneriaAD") {
                ret = new SplineCurve();
            } else {
                throw new NotSupportedException(StringTable.GetString(11362) + fileExtension);
            }

            return ret;
        }

        public void PopulateComboBoxes() {
            // Clears the list before refilling it so that repeated calls leave no duplicates. The
            // combo box is filled from this list, so each item's index matches its index in
            // formatItems.
            formatItems.Clear();
            formatItems.AddRange(PlacedItem.CreateAllItems());
            FillFormatComboBox();
        }

        private void FillFormatComboBox() {
            FormatComboBox.Items.Clear();
            foreach (PlacedItem formatItem in formatItems) {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = formatItem.DisplayText;
                FormatComboBox.Items.Add(comboBoxItem);
            }
        }

        /// <summary>
        /// Adds one item per value in the order GetScaleValues returns them, so a selected index
        /// maps straight back to that list.
        /// </summary>
        private void FillScaleComboBox() {
            ScaleComboBox.Items.Clear();
            List<double> scales = CanvasItem.GetScaleValues();
            foreach (double scale in scales) {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = scale.ToString();
                ScaleComboBox.Items.Add(comboBoxItem);
            }
        }

        public void OpenFile(byte[] fileData, string selectedFolder) {
            LoadPicturesJob job = new LoadPicturesJob();
            job.owner = this;
            job.selectedFolder = selectedFolder;

            // Rejects null or too-short data before any fixed-offset read, so the header reads
            // below stay inside the array.
            if (fileData == null || fileData.Length < PackedData.ReadInt(3164)) {
                ShowErrorMessage();
                return;
            }

            byte[] signature = GeometryHelper.ToBytes("Lorneria");
            if (!GeometryHelper.BytesEqual(signature, PackedData.ReadInt(3168), signature.Length, fileData, PackedData.ReadInt(3172), PackedData.ReadInt(3176))) {
                ShowErrorMessage();
                return;
            }

            // A version byte above the supported maximum gets its own message rather than the
            // corrupt-file one, and the method stops.
            byte version = fileData[PackedData.ReadInt(3180)];
            if (version > PackedData.ReadInt(3184)) {
                MessageBox.Show(StringTable.GetString(11437), StringTable.GetString(11813), MessageBoxButton.OK);
                return;
            }

            // Recomputes the hash over the fixed header range and compares it with the stored
            // copy. The body offset and length are parsed only after this check passes, so they
            // come from a header that matches its hash.
            byte[] headerHash = GeometryHelper.ComputeHash(fileData, PackedData.ReadInt(3200), PackedData.ReadInt(3204));
            if (!GeometryHelper.BytesEqual(fileData, PackedData.ReadInt(3192), PackedData.ReadInt(3196), headerHash, PackedData.ReadInt(3208), PackedData.ReadInt(3212))) {
                ShowErrorMessage();
                return;
            }

            string layoutText = Encoding.UTF8.GetString(fileData, PackedData.ReadInt(3216), PackedData.ReadInt(3220));
            // Builds a separator array with a single character set at one slot, then splits the
            // layout text on it to pull out the offset and length fields.
            char[] separators = new char[PackedData.ReadInt(3224)];
            separators[PackedData.ReadInt(3228)] = (char)PackedData.ReadInt(3232);
            string[] layoutParts = layoutText.Split(separators);
            int bodyOffset = int.Parse(layoutParts[PackedData.ReadInt(3236)]);
            int bodyLength = int.Parse(layoutParts[PackedData.ReadInt(3240)]);

            // Writing the test as bodyOffset > fileData.Length - bodyLength avoids overflowing
            // bodyOffset + bodyLength. For example, with 1000 bytes and a length of 200, any
            // offset above 800 is rejected.
            if (bodyOffset < 0 || bodyLength < 0 || bodyOffset > fileData.Length - bodyLength) {
                ShowErrorMessage();
                return;
            }

            // Hashes the body range the header points to and compares the result with the body
            // hash stored in the header.
            byte[] bodyHash = GeometryHelper.ComputeHash(fileData, bodyOffset, bodyLength);
            if (!GeometryHelper.BytesEqual(fileData, PackedData.ReadInt(3244), PackedData.ReadInt(3248), bodyHash, PackedData.ReadInt(3252), PackedData.ReadInt(3256))) {
                ShowErrorMessage();
                return;
            }

            string bodyText = Encoding.UTF8.GetString(fileData, bodyOffset, bodyLength);
            Dictionary<object, object> loadedSettingsFile = JsonConvert.DeserializeObject<Dictionary<object, object>>(bodyText);
            string fileExtensionFromLorneriaFileContents = (string)loadedSettingsFile["fileExtension"];

            job.state = CreateFormatHandler(fileExtensionFromLorneriaFileContents);

            if (job.state == null) {
                ShowErrorMessage();
                return;
            }

            // The handler loads its own state from the parsed dictionary and gets this window as
            // its toolbar owner. The current document is then replaced by a fresh SplineCurve,
            // which the background job fills from the handler's Items.
            job.state.ReadState(loadedSettingsFile);
            job.state.ActiveToolbar = this;
            document = new SplineCurve();
            job.sources = job.state.Items;
            job.failedIndexes = new List<int>();
            job.failedPaths = new List<string>();
            SetStatusMessage(StringTable.GetString(11897));

            // The failure lists start empty for each open, and the job's own completion handler
            // ends the load.
            job.worker = new BackgroundWorker();
            job.worker.WorkerReportsProgress = PackedData.ReadInt(3260) != 0;
            job.worker.ProgressChanged += new ProgressChangedEventHandler(OpeningFileAddImagesWorker_ProgressChanged);
            job.worker.DoWork += new DoWorkEventHandler(job.LoadImages);
            job.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(job.OnLoadImagesCompleted);
            job.worker.RunWorkerAsync();
        }

        /// <summary>
        /// Gives the file-open image load its own status prefix, separate from the prefix AddImages
        /// uses.
        /// </summary>
        private void OpeningFileAddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
            StatusLabel2.Content = StringTable.GetString(11918) + e.ProgressPercentage ?? "";
        }
    }
}
