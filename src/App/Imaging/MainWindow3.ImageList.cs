/*
 * Holds the window's image-list handling: exporting the current page to a file, rebuilding the
 * list control from the document, and sending drops, toolbar clicks, sample-folder choices and key
 * presses on to AddImages, LoadImageList and the collage update. ExportThumbnail picks a type and
 * extension from the current folder, has ExportPage build an encoder, and saves it under a new
 * GUID name. RebuildImageList shows the cached image of each document path in document order.
 * Several handlers return at once while isUpdating is set.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using Xceed.Wpf.Toolkit;
using System.Diagnostics;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        /// <summary>
        /// Returns the full path of the saved file, or null if building the encoder, creating the
        /// file or saving throws.
        /// </summary>
        public string ExportThumbnail(int DPI, int quality)
        {
            GeometryHelper.writeToConsole();
            string outputType = GetDocumentTypeName(currentFolder);
            // One document type is exported as another, so the extension chain below only has to
            // handle three output types.
            if(outputType.Equals(StringTable.GetString(11973)))
            {
                outputType = StringTable.GetString(10509);
            }
            // The GUID gives each export its own name under a fixed subfolder of the working
            // directory. The extension is added afterwards.
            string outputPath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), StringTable.GetString(12056), Guid.NewGuid().ToString());
            string extension = null;
            if(outputType.Equals(StringTable.GetString(10509)))
            {
                extension = StringTable.GetString(12111);
            }
            else if(outputType.Equals(StringTable.GetString(10709)))
            {
                extension = StringTable.GetString(12120);
            }
            else if(outputType.Equals(StringTable.GetString(10737)))
            {
                extension = StringTable.GetString(12129);
            }
            // If no branch matched, extension is still null, and adding null to a string adds
            // nothing. The path then ends with the bare GUID.
            outputPath = outputPath + extension;
            System.IO.FileStream stream = null;
            bool saved = false;
            try
            {
                // The encoder comes from ExportPage, called with a value read from PackedData
                // together with the caller's DPI and quality.
                BitmapEncoder encoder = ExportPage(outputType, PackedData.ReadDouble(3268), DPI, quality, true);
                stream = new System.IO.FileStream(outputPath, FileMode.Create);
                encoder.Save(stream);
                saved = true;
            }
            catch (Exception)
            {
                // Any exception counts as a failure, so the caller gets null instead of an
                // exception.
                saved = false;
            }
            finally
            {
                // stream stays null if ExportPage threw before the file was opened. It is closed
                // in every other case, on success or failure.
                if(stream != null)
                {
                    stream.Close();
                }
            }
            GeometryHelper.writeToConsole();
            if(saved)
            {
                return outputPath;
            }
            return null;
        }
        public void RefreshPageView()
        {
            pageView.InvalidateVisual();
        }
        public void RefreshPreview()
        {
            preview.InvalidateVisual();
        }
        /// <summary>
        /// Only paths that have an entry in ImageCache are shown. A null document or a null Items
        /// list leaves the control empty.
        /// </summary>
        private void RebuildImageList()
        {
            imageList.Items.Clear();
            if(document != null)
            {
                if(document.Items != null)
                {
                    foreach(string imagePath in document.Items)
                    {
                        if(document.ImageCache.ContainsKey(imagePath))
                        {
                            // The list holds the cached objects themselves, not the paths.
                            // removeImageButtonClicked relies on this when it matches rows back to
                            // document indexes by reference.
                            imageList.Items.Add(document.ImageCache[imagePath]);
                        }
                    }
                }
            }
        }
        private void imageBrowser_Drop(object sender, DragEventArgs e)
        {
            if(e.Data.GetDataPresent(DataFormats.FileDrop))
            { 
                // Passing true allows the data to be converted to the file-drop format. A missing
                // or empty array is ignored.
                string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if(files == null || files.Length <= 0)
                    return;
                AddImages(files);
            }
        }
        private void addImagesButtonClickedFromToolbar(object sender, RoutedEventArgs e)
        {
            mainTabs.SelectedIndex = PackedData.ReadInt(3296);
            // The tab is switched first, then the same handler as the single-image add button
            // runs.
            addSingleImageChildWindowButton_Click(sender, e);
        }
        private void addSampleTilePictures(object sender, SelectionChangedEventArgs e)
        {
            if (isUpdating)
            { 
                return;
            }
            string applicationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            GeometryHelper.writeToConsole("Selected sample coll folder : " + applicationPath);
            // The selection is saved before the selector is reset, because the reset overwrites
            // SelectedIndex.
            int selectedIndex = folderSelector.SelectedIndex;
            folderSelector.SelectedIndex = PackedData.ReadInt(3332);
            if (applicationPath != null && applicationPath.Trim().Length > 0)
            {
                string applicationDirectory = System.IO.Directory.GetParent(applicationPath).FullName;
                GeometryHelper.writeToConsole(StringTable.GetString(6190) + applicationDirectory);

                string samplesDirectory = System.IO.Path.Combine(applicationDirectory, StringTable.GetString(12357));
                string sourceDirectory = null;
                // Only indexes 0, 1 and 2 have a source folder. Any other index leaves
                // sourceDirectory null, so after logging nothing else happens.
                if(selectedIndex == 0)
                {
                    sourceDirectory = System.IO.Path.Combine(samplesDirectory, StringTable.GetString(12394));
                }
                else if(selectedIndex == 1)
                {
                    sourceDirectory = System.IO.Path.Combine(samplesDirectory, StringTable.GetString(12461));
                } 
                else if(selectedIndex == 2)
                {
                    sourceDirectory = System.IO.Path.Combine(samplesDirectory, StringTable.GetString(12534));
                }
                GeometryHelper.writeToConsole(StringTable.GetString(12601) + sourceDirectory);
                if(sourceDirectory != null)
                {
                    if(sourceDirectory.Length > 0)
                    {
                        // Samples are copied under the user's Pictures folder. Each index maps to
                        // its own subfolder of targetRoot.
                        string picturesDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                        string targetRoot = System.IO.Path.Combine(picturesDirectory, StringTable.GetString(12618));
                        string targetDirectory = null;
                        if(selectedIndex == 0)
                        {
                            targetDirectory = System.IO.Path.Combine(targetRoot, StringTable.GetString(12717));
                        }
                        else if(selectedIndex == 1)
                        {
                            targetDirectory = System.IO.Path.Combine(targetRoot, StringTable.GetString(12776));
                        }
                        else if(selectedIndex == 2)
                        {
                            targetDirectory = System.IO.Path.Combine(targetRoot, StringTable.GetString(12841));
                        }
                        if(targetDirectory != null)
                        {
                            if(targetDirectory.Length > 0)
                            {
                                bool notAdded = true;
                                bool copyFailed = false;
                                
                                // Copying happens only when the target folder does not exist yet,
                                // so samples already in place are reused as they are. The copy is
                                // made into targetRoot, not into targetDirectory.
                                if(!System.IO.Directory.Exists(targetDirectory))
                                {
                                    try
                                    {
                                        HelperFunctions.FileOperations.CopyFilesRecursively(sourceDirectory, targetRoot);
                                    }
                                    catch (Exception)
                                    {
                                        copyFailed = true;
                                    }
                                }

                                // After a copy, the target folder is checked again. Images are
                                // added only if it now exists, and they are passed as a
                                // one-element folder array.
                                if(!copyFailed)
                                {
                                    if(System.IO.Directory.Exists(targetDirectory))
                                    {
                                        string[] folders = new string[1];
                                        folders[0] = targetDirectory;
                                        AddImages(folders);
                                        notAdded = false;
                                    }
                                }

                                // Reached when the copy threw or the target folder is still
                                // missing. A warning is shown and a process named by a
                                // string-table entry is started.
                                if(notAdded)
                                {
                                    MessageBoxResult result = System.Windows.MessageBox.Show(StringTable.GetString(12900), StringTable.GetString(13044), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    Process explorer = Process.Start(StringTable.GetString(13093));
                                }
                            }
                        }
                    }
                }
            }
        }
        private void removeImageButtonClicked(object sender, RoutedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            // Collects the document index of every image shown in the list. An index is added once
            // for each row whose object is the same reference as that path's cached image.
            ArrayList indexes = new ArrayList();
            for(int row = 0; row < imageList.Items.Count; row++)
            {            
                for (int index = 0; index < document.Items.Count; index += 1)
                {
                    if (imageList.Items.GetItemAt(row) == document.ImageCache[(string)document.Items[index]])
                    {
                        int dummyNumber = indexes.Add(index);
                    }
                }
            }
            // The collected indexes go to LoadImageList.
            LoadImageList(indexes);
        }
        private void imageBrowser_KeyDown(object sender, KeyEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            // The key to act on is read from PackedData and cast to Key.
            if(e.Key == (Key)PackedData.ReadInt(3424))
            {
                updateCollageWithUiSettings(null, null);
                // Marking the event handled stops it from being processed further once the collage
                // update has run.
                e.Handled = true;
            }
        }
    }
}
