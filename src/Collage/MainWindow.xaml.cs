/*
 * Part of the main window that writes and reads the binary collage file, switches the shared
 * document between layout types, manages the picture list and bundled sample pictures, and runs
 * shape inversion, cropping, freeform layering, layout generation and temporary-file export. Many
 * handlers return early while isUpdatingControls is set, then change the document field, mark it
 * dirty, and end by refreshing controls, calling NotifyEditFinished and invalidating the views.
 * Opening a file and generating a layout hand the slow work to BackgroundWorker instances whose
 * progress events rewrite BusyLabel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Reflection;
using System.IO.Compression;
using System.ComponentModel;
namespace Collage
{
	public partial class MainWindow : Window
	{
		
		#region Collage file specific

		/// <summary>
		/// Builds the file as one array: application header, mode byte 11, a byte 1, a 32-character
		/// info string, 128 bytes left zero, a hash of the first 170 bytes, a hash of the JSON,
		/// then the UTF-8 JSON. OpenFile expects the header to fill bytes 0–7 and each hash to be
		/// 16 bytes, so the JSON starts at offset 202, the value written into the info string;
		/// sizing the array as 202 plus the JSON length relies on those sizes.
		/// </summary>
		public byte[] SerializeCollage()
		{
			byte[] teltaNorNonNaturalHeader = AppUtilities.GetFileHeader(AppConstants.ApplicationTitle);

			//first serialize to json string
			byte[] jsonBytes = this.document.ToJsonBytes();
			// Hashed before assembly; the result lands at offset 186, where OpenFile checks it
			// against the JSON range it reads.
			byte[] jsonSha = AppUtilities.ComputeHash(jsonBytes);
			// The info string is "202,<json length>," padded with '0' to exactly 32 characters;
			// for a 5000-byte JSON that is "202,5000," (9 characters) plus 23 zeros.
			string infoJson = "202,"+jsonBytes.Length+",";
			string filler = "00000000000000000000000000000000";
			// Even int.MaxValue gives "202,2147483647," at 15 characters, so the padding length is
			// never negative.
			infoJson = infoJson + filler.Substring(0,32-infoJson.Length);
			// Every character is ASCII, so the UTF-8 encoding is exactly 32 bytes.
			byte[] infoJsonBytesOfLength32 = Encoding.UTF8.GetBytes(infoJson);
			byte[] wholeBytes = new byte[202+jsonBytes.Length];
			int current = 0;

			Array.Copy(teltaNorNonNaturalHeader, 0, wholeBytes, current, teltaNorNonNaturalHeader.Length);
			current = current + teltaNorNonNaturalHeader.Length;
			// OpenFile reads this byte at offset 8 and refuses files whose value is greater than
			// 11.
			wholeBytes[current] = 11;
			current ++;
			wholeBytes[current] = 1;
			current ++;
			Array.Copy(infoJsonBytesOfLength32, 0, wholeBytes, current, infoJsonBytesOfLength32.Length);
			current = current + infoJsonBytesOfLength32.Length;
			// Skips 128 bytes that stay zero, bringing current to 170 when the header is 8 bytes.
			current = current + 128;
			// The header hash covers bytes 0–169, including the zero block, so any change to
			// header, mode or info string fails the check on open.
			byte[] headerBytes = new byte[170];
			Array.Copy(wholeBytes, 0, headerBytes, 0, 170);
			byte[] headerHash = AppUtilities.ComputeHash(headerBytes);
			Array.Copy(headerHash, 0, wholeBytes, current, headerHash.Length);
			current = current + headerHash.Length;
			Array.Copy(jsonSha, 0, wholeBytes, current, jsonSha.Length);
			current = current + jsonSha.Length;
			Array.Copy(jsonBytes, 0, wholeBytes, current, jsonBytes.Length);
			current = current + jsonBytes.Length;
			
			return wholeBytes;
		}
		#endregion
	
		#region Open-TeltaNor-File-1

		/// <summary>
		/// Maps a stored style name to a fresh, empty layout object; both file opening and the
		/// layout names in AppConstants depend on this mapping. Unknown names throw rather than
		/// return null.
		/// </summary>
		private CollageBase CreateCollage(string styleName) {
			CollageBase collageInfoToSet = null;
			if (styleName.Equals(AppConstants.GridLayoutName)) {
				collageInfoToSet = new MosaicGridLayout();
				
			} else if (styleName.Equals(AppConstants.HexagonLayoutName)) {
				collageInfoToSet = new MosaicGenerator();
				
			} else if (styleName.Equals(AppConstants.FreeformLayoutName)) {
				collageInfoToSet = new FreeformMosaicLayout();
				
			} else {
				throw new Exception("getNewCollageFor: unknown collage str"+styleName);
			}
			return collageInfoToSet;
		}
		#endregion
		#region Paper-Sizes

		/// <summary>
		/// Reloads the full paper size list and rebuilds the combo box from it, so item indexes in
		/// PaperSizeBox match indexes in paperSizes.
		/// </summary>
		public void LoadPaperSizes()
		{
			this.paperSizes.Clear(); 
			this.paperSizes.AddRange(PaperSize.GetAllSizes()); 
			this.FillPaperSizeBox(); 
			
		}
		private void FillPaperSizeBox() 
		{
			this.PaperSizeBox.Items.Clear();
			foreach (PaperSize info in this.paperSizes)
			{
				var comboBoxItem = new System.Windows.Controls.ComboBoxItem();
				comboBoxItem.Content = info.DisplayText;
				this.PaperSizeBox.Items.Add(comboBoxItem);
			}
		}
		#endregion
		#region Open-TeltaNor-File-2
		
		/// <summary>
		/// Validates the file in stages that each run only while validFile is still true: minimum
		/// length, header, version byte, header hash, JSON hash. Any failure ends in a single
		/// ShowCorruptFileError call; a too-new version shows its own message and returns instead.
		/// On success the images are loaded on a background worker through CacheLoadContext.
		/// </summary>
		public void OpenFile(byte[] fileBytes, string filePath) {
			var loadContext = new CacheLoadContext();
			loadContext.Host = this;
			loadContext.FilePath = filePath;
			bool validFile = true;
			
			// 202 bytes is a complete header with an empty JSON body, the smallest file
			// SerializeCollage can write.
			if (fileBytes == null || fileBytes.Length < 202 ) {
				validFile = false;
			}
			if (validFile) {
				byte[] be2Bytes = AppUtilities.GetFileHeader(AppConstants.ApplicationTitle);
				// Compares the expected header against the first 8 bytes of the file.
				if(!AppUtilities.BytesEqual(be2Bytes,0,be2Bytes.Length, fileBytes, 0,8)) {
					validFile = false;
				}
			}
			if (validFile) {
				byte mode = (fileBytes[8 + 0]);
				if (mode > 11) {
					MessageBox.Show("This file has been created using a more recent version of TeltaNor than yours. Please download and install the latest version of TeltaNor from www.photo-tiles.example to open this file.", "Update to latest version of TeltaNor", MessageBoxButton.OK);
					return;
				}
				// Recomputes the hash over bytes 0–169 and compares its first 16 bytes with the 16
				// stored at offset 170.
				byte[] infoJsonBytes = new byte[170];
				Array.Copy(fileBytes, 0, infoJsonBytes, 0, 170);
				byte[] thisShaRecordedShortShouldBe16Bytes = AppUtilities.ComputeHashRange(infoJsonBytes,0,170);
				if(!AppUtilities.BytesEqual(fileBytes, 170, 16, thisShaRecordedShortShouldBe16Bytes, 0,16)) {
					validFile = false;
				}
			}
			if (validFile) {
				//the next 32 bytes (10th to 42th (exclusive)) hold the offset and the length of the json bytes
				string infolength32Str = Encoding.UTF8.GetString(fileBytes, 10,32);
				// Splits "202,<length>,000…" into offset, length and the zero padding; the third
				// piece is ignored.
				string[] infolength32Arr = infolength32Str.Split(',');
				int jsonOffset = Convert.ToInt32(infolength32Arr[0]);
				int jsonLength = Convert.ToInt32(infolength32Arr[1]);
				// The offset comes from the file rather than being fixed at 202, so the JSON range
				// checked and read is whatever the info string records.
				byte[] jsonHash = AppUtilities.ComputeHashRange(fileBytes,jsonOffset,jsonLength);
				if(!AppUtilities.BytesEqual(fileBytes, 186, 16, jsonHash, 0,16)) {
					validFile = false;
				}
				if(validFile) {
					string json = Encoding.UTF8.GetString(fileBytes,jsonOffset,jsonLength);
					Dictionary<object, object> openedJson = JsonConvert.DeserializeObject<Dictionary<object, object>>(json);
					// The style name stored in the JSON picks the layout class before the rest of
					// the state is loaded into it.
					string csString = (string) openedJson[AppConstants.StyleNameKey];
					loadContext.Document = this.CreateCollage(csString);
					if (loadContext.Document == null) {
						validFile = false;
					}
					else {
						// The loaded document stays in loadContext; the window's own document is
						// replaced by an empty freeform layout while the worker runs, and
						// ImageNames becomes the list of images for the worker to load.
						loadContext.Document.LoadStateDictionary(openedJson);
						loadContext.Document.OwnerHost = this;
						this.document = new FreeformMosaicLayout();
						loadContext.Items = loadContext.Document.ImageNames;
						loadContext.FailedIndexes = new ArrayList();
						loadContext.FailedPaths = new List<string>();

						this.ShowBusy("Opening...");
						// LoadCachedImages runs on the worker thread and OnLoadCompleted handles
						// completion; progress only updates the busy label.
						loadContext.Worker = new BackgroundWorker();
						loadContext.Worker.WorkerReportsProgress = true;
						loadContext.Worker.ProgressChanged += OpeningFileAddImagesWorker_ProgressChanged;
						loadContext.Worker.DoWork += loadContext.LoadCachedImages;
						loadContext.Worker.RunWorkerCompleted += loadContext.OnLoadCompleted;
						loadContext.Worker.RunWorkerAsync();
					}
				}
			} 
			if (!validFile) {
				this.ShowCorruptFileError();
			}
			
		}

		/// <summary>
		/// Appends the raw progress number to the label with no percent sign.
		/// </summary>
		private void OpeningFileAddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			this.BusyLabel.Content = "Opening. Adding Pictures..." + e.ProgressPercentage;
		}

		#endregion	
		#region Export-To-Temp-File
		/// <summary>
		/// Renders the collage at the given pixel size into a uniquely named file in the temp
		/// folder and returns its path, or null if encoding or writing throws. The export format
		/// follows GetExportFilterName for the current file path, with the design format mapped to
		/// JPEG.
		/// </summary>
		public string ExportToTempFile(int width, int height) {
			AppUtilities.LogTime();

			string filterName = GetExportFilterName(currentFilePath);
			if (filterName.Equals(AppConstants.DesignFilterLabel)) {
				filterName = AppConstants.JpegFilterLabel;
			}
			
			string filenamePrefix = System.IO.Path.GetTempPath();
			string body = "TeltaNor-print-this-file";
			// A new GUID per call keeps repeated exports from overwriting each other.
			var myuuid = System.Guid.NewGuid();
			filenamePrefix = filenamePrefix + body + myuuid.ToString();
			// For a filter name other than JPEG, PNG or TIFF the suffix stays null, and appending
			// null adds nothing, so the path has no extension.
			string suffix = null;
			if (filterName.Equals(AppConstants.JpegFilterLabel)) {
				suffix = ".jpg";
			} else if (filterName.Equals(AppConstants.PngFilterLabel)) {
				suffix = ".png";
			} else if (filterName.Equals(AppConstants.TiffFilterLabel)) {
				suffix = ".tiff";
			}

			filenamePrefix = filenamePrefix + suffix;

			BitmapEncoder encoder = null;
			FileStream fs = null;
			bool success = false;
			try {
				encoder = EncodeCollage(filterName, 1, width, height, false);
				fs = new FileStream(filenamePrefix, FileMode.Create);
				encoder.Save(fs);
				success = true;
			} catch (Exception) {
				success = false;
			} finally {
				if (fs!=null)
					fs.Close();
			}
			AppUtilities.LogTime();

			if (success) {
				return filenamePrefix;
			}
			return null;
		}
		#endregion
		
		public void RefreshShapePreview() {
			shapePreview.InvalidateVisual();
		}
		#region add image files

		public void RefreshOverlayCanvas() {
			overlayCanvas.InvalidateVisual();
		}

		/// <summary>
		/// Rebuilds the list from ImageNames in order, showing the cached entry for each name;
		/// names with no cache entry are skipped.
		/// </summary>
		private void RefreshImageList() {
			this.PictureList.Items.Clear();
			
			if (document !=null && document.ImageNames!=null)
			foreach (string keyToAdd in document.ImageNames) {
				if (document.ImageCache.ContainsKey(keyToAdd)) {
					this.PictureList.Items.Add (document.ImageCache[keyToAdd]);
				}
			}
		}

		/// <summary>
		/// Only file drops with at least one path are passed on; other drag data is ignored.
		/// </summary>
		private void imageBrowser_Drop (object sender, DragEventArgs e)	{
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];
				if (files !=null && !(files.Length == 0)) {
					AddPictures(files);
				}
			}
		}

		/// <summary>
		/// Switches to the first tab so the picture list is visible, then shows the same dialog as
		/// the in-tab button.
		/// </summary>
		private void addImagesButtonClickedFromToolbar (object sender, RoutedEventArgs e) {
			this.mainTabs.SelectedIndex = 0;
			addImagesButtonClicked(sender, e);
		}

		/// <summary>
		/// Opens a multi-select picture dialog in the user's Pictures folder and adds the chosen
		/// files; cancelling or choosing nothing changes nothing.
		/// </summary>
		private void addImagesButtonClicked(object sender, RoutedEventArgs e) {
			OpenFileDialog op1 = new OpenFileDialog();
			op1.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
			op1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			op1.Title = "Select Photos";

			op1.CheckFileExists = true;
			op1.CheckPathExists = true;
			op1.DereferenceLinks = true;
			op1.Multiselect = true;
			op1.ValidateNames = true;
			bool? result = op1.ShowDialog();
			
			if (result ==true) {
				if (!(op1.FileNames.Length == 0)) {
					AddPictures(op1.FileNames);
				}
			}
		}
		#region Sample Tiles
		/// <summary>
		/// Handles a pick in the sample pictures box: entries 1–3 each map to a bundled zip beside
		/// the executable and to a folder of the same name under the Pictures sample folder.
		/// </summary>
		private void addSampleTilePictures(object sender, SelectionChangedEventArgs e) {
			
			if (this.isUpdatingControls)
				return;
			string exeAssemblyPath = Assembly.GetExecutingAssembly().Location;
			AppUtilities.Log("exepath:"+exeAssemblyPath);
			// The pick is read, then the box is reset to 0. The reset raises SelectionChanged
			// again; that call sees index 0, gets no zip path and does nothing, and the same
			// sample can then be picked again.
			int sampleTilesIndexSelected = this.SamplePicturesBox.SelectedIndex;
			this.SamplePicturesBox.SelectedIndex = 0;
			
			if (exeAssemblyPath != null && exeAssemblyPath.Trim().Length > 0) {
				string overallAppContainerDirectory = System.IO.Directory.GetParent(exeAssemblyPath).FullName;
				AppUtilities.Log("overallAppContainerDirectory:"+overallAppContainerDirectory);
				string dirInWhichTheZipsLie = System.IO.Path.Combine(overallAppContainerDirectory, "SampleTilePictures");
				string zipPath = null;
				if (sampleTilesIndexSelected == 1) {
					zipPath = System.IO.Path.Combine(dirInWhichTheZipsLie, "TeltaNor-Sample-200-Images.zip");
				}
				else if (sampleTilesIndexSelected == 2) {
					zipPath = System.IO.Path.Combine(dirInWhichTheZipsLie, "TeltaNor-Sample-Flower-Images.zip");
				}
				else if (sampleTilesIndexSelected == 3) {
					zipPath = System.IO.Path.Combine(dirInWhichTheZipsLie, "TeltaNor-Sample-Dog-Images.zip");
				}
				
				AppUtilities.Log("zipPath:"+zipPath);
				if (zipPath != null && zipPath.Length >0) {
					string picturesFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

					string samplePicturesFolder = System.IO.Path.Combine(picturesFolder, AppConstants.SamplePicturesFolder);
					string repoUnzippedLocation = null;
					// These folder names must match the top-level folder inside each zip, since
					// the zip is extracted into the parent folder and this path is then checked.
					if (sampleTilesIndexSelected == 1) {
						repoUnzippedLocation = System.IO.Path.Combine(samplePicturesFolder,
							"TeltaNor-Sample-200-Images");
					}
					else if (sampleTilesIndexSelected == 2) {
						repoUnzippedLocation = System.IO.Path.Combine(samplePicturesFolder,
							"TeltaNor-Sample-Flower-Images");
					}
					else if (sampleTilesIndexSelected == 3) {
						repoUnzippedLocation = System.IO.Path.Combine(samplePicturesFolder,
							"TeltaNor-Sample-Dog-Images");
					}
					if (repoUnzippedLocation != null && repoUnzippedLocation.Length >0) {
						
						
						bool showDownloadSampleTilesWebsite = true;
						bool extractFailed = false;

						// Extraction happens only when the folder is missing, so an existing
						// folder is reused as it is and a failed extraction is caught rather than
						// thrown.
						if (!System.IO.Directory.Exists(repoUnzippedLocation)) {
							
							try {
								System.IO.Compression.ZipFile.ExtractToDirectory (zipPath, samplePicturesFolder);
							}
							catch (Exception) {
								extractFailed = true;
							}
						}
						// The folder path itself goes to AddPictures, which receives a directory
						// here instead of image files.
						if (!extractFailed) {
							//clicking again will load the new pictures
							if (System.IO.Directory.Exists(repoUnzippedLocation)) {
								AddPictures(new String[]{repoUnzippedLocation});
								showDownloadSampleTilesWebsite = false;
							}
						}
						// Reached when extraction failed or the expected folder still does not
						// exist; the user is sent to a web page in the browser instead.
						if (showDownloadSampleTilesWebsite) {
							MessageBox.Show("We will take you to the webpage where you can download sample pictures.","Download Sample Pictures", MessageBoxButton.OK, MessageBoxImage.Information);
							System.Diagnostics.Process.Start("https://www.photo-tiles.example/use-sample-tile-pictures.html?utm_source=desktopapp");
						}
					}


				}
			}
		}
		#endregion

		/// <summary>
		/// Collects the ImageNames index of every selected list item by comparing each selection
		/// with the cached object for each name by reference, then removes those indexes in one
		/// call. Indexes follow selection order, not sorted order.
		/// </summary>
		private void removeImageButtonClicked (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls) {
				return;
			}
			ArrayList arrayListIntersection = new ArrayList();
			for (int i=0; i< PictureList.SelectedItems.Count; i++) {
				for (int j= 0; j< document.ImageNames.Count; j++) {
					if (PictureList.SelectedItems[i] == (object) document.ImageCache[((string) document.ImageNames[j])]) {
						arrayListIntersection.Add(j);
					}
				}
			}
			RemovePictures(arrayListIntersection);
		}


		/// <summary>
		/// Delete calls the remove handler with null arguments, which it does not read, and marks
		/// the key as handled.
		/// </summary>
		private void imageBrowser_KeyDown (object sender, KeyEventArgs e) {
			if (this.isUpdatingControls) {
				return;
			}
			if (e.Key == Key.Delete) {
				removeImageButtonClicked(null,null);
				e.Handled = true;
			}
		}
		#endregion
		#region change-bitmap-update
		/// <summary>
		/// Maps the combo box index to a layout: 0 freeform, 1 grid, and 2–6 MosaicGenerator with
		/// shapes Value2, Value0, Value1, Value3 and Value4 in that order. Picking the style and
		/// shape already in use returns without marking the document dirty.
		/// </summary>
		private void changeCollageType (object sender, SelectionChangedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			CollageBase toAdd = null;

			if (CollageTypeBox.SelectedIndex == 1) {
				if (!document.StyleName.Equals(AppConstants.GridLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGridLayout();
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 3) {
				if (!document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value0;
				} else if (((MosaicGenerator)document).Shape!=FiveLevelMode.Value0) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value0;
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 4) {
				if (!document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value1;
				} else if (((MosaicGenerator)document).Shape!=FiveLevelMode.Value1) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value1;
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 2) {
				if (!document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value2;
				} else if (((MosaicGenerator)document).Shape!=FiveLevelMode.Value2) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value2;
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 5) {
				if (!document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value3;
				} else if (((MosaicGenerator)document).Shape!=FiveLevelMode.Value3) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value3;
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 6) {
				if (!document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value4;
				} else if (((MosaicGenerator)document).Shape!=FiveLevelMode.Value4) {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new MosaicGenerator();
					((MosaicGenerator)toAdd).Shape = FiveLevelMode.Value4;
				} else {
					return;
				}
			} else if (CollageTypeBox.SelectedIndex == 0) {
				if (document.StyleName.Equals(AppConstants.FreeformLayoutName)) {
					return;
				} else {
					MarkDocumentDirty(true, false, "changeCollageType");
					toAdd = new FreeformMosaicLayout();
				}
			} else {
				return;
			}
			
			// The new layout takes the old document's settings, then its image names, cache and
			// placements, and is fitted to the image count before replacing the old one.
			toAdd.CopyFrom(this.document);
			
			toAdd.AddImages(this.document.ImageNames
				,this.document.ImageCache
				,this.document.ImagePlacements
			);

			
			toAdd.FitGridToCellCount(false); 
			
			ApplyCollage(toAdd); 
		}

		/// <summary>
		/// Installs the layout as the window's document and sets its host before any refresh, since
		/// the list, options and controls all read from the document field.
		/// </summary>
		private void ApplyCollage(CollageBase collage) {
			
			this.document = collage;
			collage.OwnerHost = this;

			RefreshImageList();
			RefreshLayoutOptions();
			UpdateControlsFromCollage(); 
			
			NotifyEditFinished();
			
			RefreshOverlayCanvas();
			CollageView.InvalidateVisual();
			
			RefreshShapePreview();
		} 
		#endregion
		#region Invert-And-Crop
		private void todo (object sender, RoutedEventArgs e) {
			
		}

		/// <summary>
		/// Replaces the shape image with its colour inverse, keeping alpha. The shape is first
		/// drawn over an opaque white rectangle, so transparent parts become white and invert to
		/// black.
		/// </summary>
		private void invertShape (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			if (document.ShapeImage == null) {
				MessageBox.Show (this, "Please select a Shape.", "No Shape", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			RenderTargetBitmap rendered = document.CreateWorkingBitmap();
			
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext context2 = drawingVisual.RenderOpen()) {
				Geometry geometry = new RectangleGeometry (new Rect(0, 0, rendered.PixelWidth, rendered.PixelHeight));
				context2.DrawGeometry (new SolidColorBrush (Color.FromArgb(255, 255, 255, 255)), null, geometry);
				if (document.ShapeImage != null) {
					context2.DrawImage (document.ShapeImage, new Rect(0, 0, rendered.PixelWidth, rendered.PixelHeight));
				}
			}
			rendered.Render (drawingVisual);
			// The loop reads each pixel as four bytes in blue, green, red, alpha order with a row
			// stride of width times 4.
			byte[] itemSourceBytes = AppUtilities.GetPixelBytes (rendered);
			int itemSourceBytesStride = rendered.PixelWidth*4;
			
			RenderTargetBitmap rtc = document.CreateWorkingBitmap();
			DrawingVisual inverted = new DrawingVisual();
			using (DrawingContext busyDc = inverted.RenderOpen()) {
			
				// Each pixel is drawn as its own 1×1 rectangle, so the cost grows with the pixel
				// count. A pixel with red 200 becomes roughly 55; the byte cast truncates rather
				// than rounds.
				for (int x =0; x< rendered.PixelWidth; x++) {
					for (int y = 0; y < rendered.PixelHeight; y++) {
						int i = y*itemSourceBytesStride + 4*x;

						double r = ((Double)itemSourceBytes[i + 2])/255;
						double g = ((Double)itemSourceBytes[i + 1])/255;
						double b = ((Double)itemSourceBytes[i + 0])/255;
						double a = ((Double)itemSourceBytes[i + 3])/255;

						double newA = a;
						double newR = 1 - r;
						double newG = 1 - g;
						double newB = 1 - b;
						busyDc.DrawRectangle(new SolidColorBrush(Color.FromArgb((byte) (newA*255), (byte) (newR*255),(byte) (newG*255),(byte) (newB*255))), null, 
							new Rect (
								new Point(x,y), 
								new Size (1,1)
							)
						);
					}
				}
			}
			rtc.Render(inverted);

			// Passes true so the inverted shape is applied as an edit that marks the document
			// dirty.
			ApplyShapeBitmap(rtc, true);
		}

		/// <summary>
		/// Only grid and hexagon layouts open the cell crop dialog; freeform layouts do nothing
		/// here.
		/// </summary>
		private void cropSelectedImage (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			#region crop
			if (document.StyleName.Equals(AppConstants.GridLayoutName)) {
				document.OpenCellCropDialog();
			}
			#endregion
			#region crop-applyfilter
			if (document.StyleName.Equals(AppConstants.HexagonLayoutName)) {
				document.OpenCellCropDialog();
			}
			#endregion crop-applyfilter
		}
		#endregion

		#region Freeform-Shape-Layering
		
		#region Freeform-Delete-And-Move
		/// <summary>
		/// These three handlers act only on freeform layouts: they mark the document dirty first,
		/// change the selection or stacking order, then redraw and refresh the controls.
		/// </summary>
		private void deleteSelectedInPileShapeCollage (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			if (document.StyleName.Equals(AppConstants.FreeformLayoutName)) {
				this.MarkDocumentDirty(true, false, null);
				((FreeformMosaicLayout) document).DeleteSelected();
				this.CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
		}
		
		/// <summary>
		/// Move up calls MoveSelectedToEnd, and move down calls MoveSelectedToStart.
		/// </summary>
		private void moveUpSelectedInPileShapeCollage (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			if (document.StyleName.Equals(AppConstants.FreeformLayoutName)) {
				this.MarkDocumentDirty(true, false, null);
				((FreeformMosaicLayout) document).MoveSelectedToEnd();
				this.CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
		}
		
		private void moveDownSelectedInPileShapeCollage (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			if (document.StyleName.Equals(AppConstants.FreeformLayoutName)) {
				this.MarkDocumentDirty(true, false, null);
				((FreeformMosaicLayout) document).MoveSelectedToStart();
				this.CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			}
		}
		#endregion
		#region Generate
		/// <summary>
		/// Runs layout generation on a background worker. A null result means success and clears
		/// NeedsGeneration; otherwise the result carries an error message and title to show. Either
		/// way the view, controls and edit state are refreshed afterwards.
		/// </summary>
		private void generateMosaicLayout(object sender, RoutedEventArgs e)
		{
			var analysisContext = new AnalysisWorkContext();
			analysisContext.Main = this;
			if (this.isUpdatingControls)
				return;
			MarkDocumentDirty(true, false, "generateMosaicLayout");
			ShowBusy("Generating Collage. This will take a few minutes...");
			analysisContext.worker = new BackgroundWorker();
			analysisContext.worker.WorkerReportsProgress = true;
			analysisContext.worker.DoWork += analysisContext.OnGenerateDoWork;
			analysisContext.worker.ProgressChanged += GenerateMosaicWorker_ProgressChanged;
			analysisContext.worker.RunWorkerCompleted += delegate(object sender_, RunWorkerCompletedEventArgs e_) {
				Dictionary<string,string> result = (Dictionary<string, string>) e_.Result;
				if (result ==null) {
					document.NeedsGeneration = false;
					HideBusy("Collage Generated.");
				} else {
					HideBusy(null);
					MessageBox.Show (this, result[AppConstants.MosaicErrorMessageKey], result[AppConstants.MosaicErrorTitleKey], MessageBoxButton.OK, MessageBoxImage.Information);
				}
				CollageView.InvalidateVisual();
				UpdateControlsFromCollage();
				NotifyEditFinished();
			};

			analysisContext.worker.RunWorkerAsync();
		}

		private void GenerateMosaicWorker_ProgressChanged (object sender, ProgressChangedEventArgs e) {
			this.BusyLabel.Content = "Generating Collage... "+e.ProgressPercentage+"%";
		}
		#endregion
		#endregion

		#region change-background
		/// <summary>
		/// Sets new shape bytes, clears MainPlacement and resets the document, so placements based
		/// on the old shape are dropped before the views redraw.
		/// </summary>
		private void ApplyShapeImage(byte[] imageBytes, bool markDirty) {
			if (markDirty) {
				MarkDocumentDirty(true, false, "changeBackgroundImage");
			}
			document.SetShapeImage(imageBytes);
			document.MainPlacement = null;
			document.ResetAll();
			
			RefreshOverlayCanvas();
			RefreshShapePreview();
			CollageView.InvalidateVisual();
			
			UpdateControlsFromCollage();
			NotifyEditFinished();
		}
		#endregion

		#region crop-main-photo 

		private void cropMainPhoto (object sender, RoutedEventArgs e) {
			if (this.isUpdatingControls)
				return;
			
			document.OpenCropDialog();
		}

		
		#endregion
		#region Fit-Rect
		
		/// <summary>
		/// Fits the document's aspect ratio inside the bounds at the origin without centring. A
		/// 1000×500 document (ratio 0.5) in 800×600 bounds (ratio 0.75) takes the first branch:
		/// width 800, height 400.
		/// </summary>
		public Rect ComputeFitRect(Rect bounds) {
			double width;
			double height;
			
			if ((double)document.Height / document.Width < bounds.Height / bounds.Width)  {
				 width = bounds.Width;
				 height = width * ( (this.document.Height*1.00000) / this.document.Width);
			} else {
				height = bounds.Height;
				 width = height * ( (this.document.Width*1.00000) / this.document.Height);
			}
			return new Rect(0.0, 0.0, width, height);
		}
		#endregion
	}
}	
