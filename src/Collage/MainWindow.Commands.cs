/*
 * Connects the main window's commands and menu items to the loaded collage document and keeps the
 * side-panel controls in step with it. Saving runs on a BackgroundWorker through a
 * SaveWorkContext. Exporting runs the same way through an ExportWorkContext, whose completion
 * handler reports success or failure, and printing is an export to a temporary JPEG that is then
 * opened. EncodeJpegInFragments writes very large JPEGs in horizontal strips: each strip is
 * rendered, encoded in memory, decoded with LibJpeg, and its scanlines are streamed into one
 * output compressor. Closing the window and ending the session both refuse while a job is busy and
 * ask before discarding changes.
 */
using BitMiracle.LibJpeg.Classic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace Collage
{
	public partial class MainWindow : Window, System.Windows.Markup.IComponentConnector
	{
		/// <summary>
		/// Copies the document's current state into every control. Most controls are assigned only
		/// when their value differs from the document's, and the layout-specific controls are
		/// touched only when the document's StyleName matches that layout.
		/// </summary>
		public void UpdateControlsFromCollage()
		{
			// The flag stays true for the whole method and is cleared on its last line, so code
			// that reads it can tell these assignments apart from user edits.
			this.isUpdatingControls = true;
			if (this.CollageTypeBox.SelectedIndex != this.GetCollageTypeIndex())
			{
				this.CollageTypeBox.SelectedIndex = this.GetCollageTypeIndex();
			}
			if (this.PaperSizeBox.SelectedIndex != this.FindPaperSizeIndex())
			{
				this.PaperSizeBox.SelectedIndex = this.FindPaperSizeIndex();
			}
			if (this.PlacementBox.SelectedIndex != (int)this.document.FillStyle)
			{
				this.PlacementBox.SelectedIndex = (int)this.document.FillStyle;
			}
			// Orientation follows the pixel size: wider than tall checks Horizontal, taller than
			// wide checks Vertical, and a null IsChecked is always replaced with an explicit
			// value.
			if (this.document.Width > this.document.Height)
			{
				if (!this.HorizontalRadio.IsChecked.GetValueOrDefault() == true || !this.HorizontalRadio.IsChecked.HasValue)
				{
					this.HorizontalRadio.IsChecked = new bool?(true);
				}
				if (!this.VerticalRadio.IsChecked.GetValueOrDefault() == false || !this.VerticalRadio.IsChecked.HasValue)
				{
					this.VerticalRadio.IsChecked = new bool?(false);
				}
			}
			else
			{
				if (this.document.Width < this.document.Height)
				{
					if (!this.HorizontalRadio.IsChecked.GetValueOrDefault() == false || !this.HorizontalRadio.IsChecked.HasValue)
					{
						this.HorizontalRadio.IsChecked = new bool?(false);
					}
					if (!this.VerticalRadio.IsChecked.GetValueOrDefault() == true || !this.VerticalRadio.IsChecked.HasValue)
					{
						this.VerticalRadio.IsChecked = new bool?(true);
					}
				}
				else
				{
					// A square document, where Width equals Height, leaves both orientation radios
					// unchecked.
					if (!this.HorizontalRadio.IsChecked.GetValueOrDefault() == false || !this.HorizontalRadio.IsChecked.HasValue)
					{
						this.HorizontalRadio.IsChecked = new bool?(false);
					}
					if (!this.VerticalRadio.IsChecked.GetValueOrDefault() == false || !this.VerticalRadio.IsChecked.HasValue)
					{
						this.VerticalRadio.IsChecked = new bool?(false);
					}
				}
			}
			// The StyleName test guards the cast, so a document whose StyleName equals the grid
			// layout name must really be a MosaicGridLayout, or the cast throws.
			if (this.document.StyleName.Equals(AppConstants.GridLayoutName) && this.CellSizeBox.SelectedIndex != ((MosaicGridLayout)this.document).GetAspectRatioPresetIndex())
			{
				this.CellSizeBox.SelectedIndex = ((MosaicGridLayout)this.document).GetAspectRatioPresetIndex();
			}
			if (this.document.StyleName.Equals(AppConstants.FreeformLayoutName))
			{
				// The shadow values and the border colour are assigned even when they already
				// match. Only the three sliders are compared first.
				FreeformMosaicLayout freeform = (FreeformMosaicLayout)this.document;
				if (this.PhotoSizeSlider.Value != freeform.PictureSizeFactor)
				{
					this.PhotoSizeSlider.Value = freeform.PictureSizeFactor;
				}
				if (this.PhotoRotationSlider.Value != freeform.RotationRange)
				{
					this.PhotoRotationSlider.Value = freeform.RotationRange;
				}
				if (this.BorderWidthSlider.Value != freeform.BorderWidthFactor)
				{
					this.BorderWidthSlider.Value = freeform.BorderWidthFactor;
				}
				this.BorderColorSwatch.Fill = new SolidColorBrush(freeform.BorderColor);
				this.ShadowCheck.IsChecked = new bool?(freeform.ShadowEnabled);
				this.ShadowXOffsetSlider.Value = freeform.ShadowOffsetX;
				this.ShadowYOffsetSlider.Value = freeform.ShadowOffsetY;
				this.ShadowBlurSlider.Value = freeform.ShadowBlurScale;
				// The shadow sliders keep their values but are disabled while the shadow is off,
				// so switching it back on restores the previous offsets and blur.
				this.ShadowXOffsetSlider.IsEnabled = freeform.ShadowEnabled;
				this.ShadowYOffsetSlider.IsEnabled = freeform.ShadowEnabled;
				this.ShadowBlurSlider.IsEnabled = freeform.ShadowEnabled;
			}
			// This cast has no StyleName guard, so every document shown here, freeform ones
			// included, must derive from GridLayoutBase, or an InvalidCastException is thrown.
			if (this.CellSpacingSlider.Value != ((GridLayoutBase)this.document).CellSpacing)
			{
				this.CellSpacingSlider.Value = ((GridLayoutBase)this.document).CellSpacing;
			}
			if (this.BackgroundModeBox.SelectedIndex != this.document.GetBackgroundModeIndex())
			{
				this.BackgroundModeBox.SelectedIndex = this.document.GetBackgroundModeIndex();
			}
			// The background colour button is enabled only for background mode Value1. The swatch
			// still shows the stored colour in every mode.
			this.BackgroundColorButton.IsEnabled = (this.document.CurrentBackgroundMode == AlternatingMode.Value1);
			this.BackgroundColorSwatch.Fill = new SolidColorBrush(this.document.BackgroundColor);
			// An ungenerated collage shows the generate panel and an empty usage label. A
			// generated one hides that panel and shows the status panel with the document's usage
			// text.
			if (this.document.NeedsGeneration)
			{
				this.GenerateBorder.Visibility = Visibility.Visible;
				this.UsageLabel.Content = "";
				this.StatusBorder.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.GenerateBorder.Visibility = Visibility.Collapsed;
				this.UsageLabel.Content = this.document.GetUsageText();
				this.StatusBorder.Visibility = Visibility.Visible;
			}
			this.UpdatePictureCountLabel();
			// The crop button shows only for a selected grid or hexagon cell, and
			// the delete and move buttons only for a selected freeform tile.
			this.CropButton.Visibility = ((!this.document.HasSelectedGridCell()) ? Visibility.Collapsed : Visibility.Visible);
			if (this.document.HasSelectedTile())
			{
				this.DeleteButton.Visibility = Visibility.Visible;
				this.MoveUpButton.Visibility = Visibility.Visible;
				this.MoveDownButton.Visibility = Visibility.Visible;
			}
			else
			{
				this.DeleteButton.Visibility = Visibility.Collapsed;
				this.MoveUpButton.Visibility = Visibility.Collapsed;
				this.MoveDownButton.Visibility = Visibility.Collapsed;
			}
			this.isUpdatingControls = false;
		}

		/// <summary>
		/// Asks Yes/No/Cancel about unsaved changes using the document's display name. The callers
		/// decide what each answer means.
		/// </summary>
		private MessageBoxResult ConfirmSaveChanges()
		{
			return MessageBox.Show(this, "Save changes to " + this.GetDocumentName() + "?", "FigrCollage", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
		}

		/// <summary>
		/// Opens a new, empty collage by starting another process of this same executable. The
		/// current window and its document stay open.
		/// </summary>
		private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AppUtilities.ReleaseMemory();
			System.Diagnostics.Process.Start(base.GetType().Assembly.Location);
		}

		/// <summary>
		/// A chosen design file is not loaded into this window. Instead, the executable is started
		/// again with the file path as its only argument.
		/// </summary>
		private void OpenCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AppUtilities.ReleaseMemory();
			Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
			openFileDialog.Filter = "FigrCollage Collage Design (.figrcollage)|*.figrcollage";
			openFileDialog.InitialDirectory = AppUtilities.GetDefaultFolder();
			openFileDialog.Title = "Open Collage";
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.DereferenceLinks = true;
			openFileDialog.Multiselect = false;
			openFileDialog.ValidateNames = true;
			if (openFileDialog.ShowDialog().GetValueOrDefault() == true && openFileDialog.FileNames.Length != 0)
			{
				string location = base.GetType().Assembly.Location;
				AppUtilities.Log("exepath:" + location);
				// Quoting the path keeps file names with spaces as a single command-line argument.
				string arguments = string.Format("\"{0}\"", openFileDialog.FileName);
				System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
				processStartInfo.FileName = location;
				processStartInfo.Arguments = arguments;
				System.Diagnostics.Process.Start(processStartInfo);
			}
		}

		/// <summary>
		/// A document that has never been saved goes through Save As. Otherwise it is written to
		/// its current path. The save runs in the background, so the second ReleaseMemory call runs
		/// while that save may still be in progress.
		/// </summary>
		private void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AppUtilities.ReleaseMemory();
			if (this.currentFilePath == null)
			{
				this.SaveAsCmdExecuted(sender, e);
			}
			else
			{
				this.SaveCollageToFile(this.currentFilePath);
			}
			AppUtilities.ReleaseMemory();
		}

		/// <summary>
		/// Maps a path's extension, compared in lower case, to an export filter label. For example,
		/// "photo.TIF" becomes ".tif" and gives the TIFF label. A null path or an unknown extension
		/// falls back to the JPEG label.
		/// </summary>
		private string GetExportFilterName(string path)
		{
			if (path == null)
			{
				return AppConstants.JpegFilterLabel;
			}
			string text = System.IO.Path.GetExtension(path).ToLower();
			string result;
			if (".jpg".Equals(text) || ".jpeg".Equals(text))
			{
				result = AppConstants.JpegFilterLabel;
			}
			else
			{
				if (".png".Equals(text))
				{
					result = AppConstants.PngFilterLabel;
				}
				else
				{
					if (".tiff".Equals(text) || ".tif".Equals(text))
					{
						result = AppConstants.TiffFilterLabel;
					}
					else
					{
						result = ((".figrcollage".Equals(text)) ? AppConstants.DesignFilterLabel : AppConstants.JpegFilterLabel);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Shows the busy overlay, then saves on a BackgroundWorker. The context object carries the
		/// window and the path into the worker's DoWork and completion handlers, while progress
		/// updates go to the window's label.
		/// </summary>
		private void SaveCollageToFile(string path)
		{
			MainWindow.SaveWorkContext context = new MainWindow.SaveWorkContext();
			context.Main = this;
			context.SavePath = path;
			this.ShowBusy("Saving. This will take a few minutes...");
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.SaveWorker_ProgressChanged);
			backgroundWorker.DoWork += new DoWorkEventHandler(context.OnSaveDoWork);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(context.OnSaveCompleted);
			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Validates the target format, asks for the JPEG quality when needed, and then exports on
		/// a BackgroundWorker. The toPrint flag is passed through the context so the completion
		/// handler knows whether to open the result for printing.
		/// </summary>
		private void ExportImage(string path, bool toPrint)
		{
			MainWindow.ExportWorkContext context = new MainWindow.ExportWorkContext();
			context.Main = this;
			context.ExportPath = path;
			context.ToPrint = toPrint;
			string filterName = this.GetExportFilterName(context.ExportPath);
			// Only PNG and TIFF are limited to 12000 pixels per side. A JPEG, or any path that
			// maps to the JPEG label, passes at any size, and a 15000 × 9000 PNG falls through to
			// the message below.
			if ((!filterName.Equals(AppConstants.PngFilterLabel) && !filterName.Equals(AppConstants.TiffFilterLabel)) || (this.document.Width <= 12000 && this.document.Height <= 12000))
			{
				// The quality is the one chosen in the JPEG dialog. For PNG and TIFF, which show
				// no dialog, it stays 1.0.
				context.Quality = 1.0;
				if (filterName.Equals(AppConstants.JpegFilterLabel))
				{
					JpegQualityDialog qualityDialog = new JpegQualityDialog();
					qualityDialog.Owner = this;
					if (qualityDialog.ShowDialog().GetValueOrDefault() == true)
					{
						context.Quality = qualityDialog.Quality;
					}
					else
					{
						// Cancelling the quality dialog abandons the export before the busy
						// overlay is shown.
						return;
					}
				}
				this.ShowBusy("Saving. This will take a few minutes...");
				context.worker = new BackgroundWorker();
				context.worker.WorkerReportsProgress = true;
				context.worker.ProgressChanged += new ProgressChangedEventHandler(this.SaveWorker_ProgressChanged);
				context.worker.DoWork += new DoWorkEventHandler(context.OnExportDoWork);
				// Runs after the worker finishes. The result must be a dictionary holding the
				// saveType, saveSuccess, toPrint and filename keys, or the casts and lookups here
				// throw.
				context.worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
				{
					AppUtilities.ReleaseMemory();
					Dictionary<string, object> dictionary = (Dictionary<string, object>)e.Result;
					string saveType = (string)dictionary["saveType"];
					bool saveSuccess = (bool)dictionary["saveSuccess"];
					bool printRequested = (bool)dictionary["toPrint"];
					string fileName = (string)dictionary["filename"];
					if (saveSuccess)
					{
						this.HideBusy("Exported Successfully");
						if (printRequested)
						{
							// A successful print export opens the written file with the shell's
							// default program for its type. Printing is then left to that program.
							System.Diagnostics.Process.Start(fileName);
						}
					}
					else
					{
						this.HideBusy(null);
						if (!printRequested)
						{
							// The detail text appended here is the lastErrorDetail recorded when
							// an export step catches an exception.
							MessageBox.Show("An error occured while exporting this photo collage, please export to a different file location.\n\n" + ((this.lastErrorDetail != null) ? ("Error Detail For Support Team:\n\n" + this.lastErrorDetail) : ""), "Export to different location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
						else
						{
							MessageBox.Show("An error occured while exporting this photo collage. Please export using File > Export As menu and print the exported file.\n\n" + ((this.lastErrorDetail != null) ? ("Error Detail For Support Team:\n\n" + this.lastErrorDetail) : ""), "An error occured while exporting this photo collage", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}
					}
					AppUtilities.ReleaseMemory();
				};
				context.worker.RunWorkerAsync();
				return;
			}
			MessageBox.Show(this, string.Concat(new object[]
			{
				"You can export a PNG or a TIFF image of a maximum size of ",
				12000,
				" X ",
				12000,
				" pixels. You're trying to export an image of size ",
				this.document.Width,
				" X ",
				this.document.Height,
				" pixels.\n\nPlease export as a JPEG image."
			}), "Please export as a JPEG image.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		/// <summary>
		/// Writes a width × height JPEG at the given DPI without holding one bitmap of the whole
		/// image. It returns false, and records the exception text in lastErrorDetail, on any
		/// failure.
		/// </summary>
		private bool EncodeJpegInFragments(int width, int height, int resolution, string path, double quality, BackgroundWorker worker)
		{
			int fragmentHeight = height;
			// Strips are a multiple of 16 rows, and each holds at most 104857600 pixels. For width
			// 20000 and height 10000, the loop stops at 5248 rows (104,960,000 pixels), and
			// stepping back gives 5232 rows per strip.
			if (width * height > 104857600)
			{
				fragmentHeight = 0;
				while (fragmentHeight * width <= 104857600)
				{
					fragmentHeight += 16;
				}
				fragmentHeight -= 16;
			}
			// The count is rounded up: in the example, 10000 / 5232 is 1, and the remainder of
			// 4768 rows adds a second strip.
			int fragmentCount = height / fragmentHeight + ((height % fragmentHeight <= 0) ? 0 : 1);
			AppUtilities.Log("Height Of One Fragment:" + fragmentHeight);
			AppUtilities.Log("Number Of Fragments:" + fragmentCount);
			// The 0..1 quality is scaled by MaxPercentage and clamped to the range
			// 0..MaxPercentage before it reaches jpeg_set_quality.
			int jpegQuality = (int)(quality * AppConstants.MaxPercentage);
			if (jpegQuality < 0)
			{
				jpegQuality = 0;
			}
			else
			{
				if (jpegQuality > AppConstants.MaxPercentage)
				{
					jpegQuality = AppConstants.MaxPercentage;
				}
			}
			FileStream fileStream = null;
			try
			{
				jpeg_error_mgr errorManager = new jpeg_error_mgr();
				jpeg_compress_struct compressInfo = new jpeg_compress_struct(errorManager);
				fileStream = new FileStream(path, FileMode.Create);
				compressInfo.jpeg_stdio_dest(fileStream);
				compressInfo.Image_width = width;
				compressInfo.Image_height = height;
				// The strips share 90 percentage points of progress, starting from 5. With two
				// strips, each gets 45 points: strip 1 starts at 5 and reports 34, 41 and 47, and
				// strip 2 starts at 50 and reports 79, 86 and 92.
				double progressPerFragment = 90.0 * (1.0 / fragmentCount);
				for (int i = 1; i <= fragmentCount; i++)
				{
					AppUtilities.ReleaseMemory();
					AppUtilities.Log("handle fragment:" + i);
					int progressBase = (int)(5.0 + (i - 1.0) * progressPerFragment);
					// Renders only the rows starting at (i - 1) * fragmentHeight. RenderTile
					// receives half of this strip's progress share to report while it draws.
					RenderTargetBitmap renderTargetBitmap = this.RenderTile(width, height, (i - 1) * fragmentHeight, fragmentHeight, worker, progressBase, progressPerFragment * 0.5);
					renderTargetBitmap.Freeze();
					JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
					// The strip is first encoded at the highest quality the WPF encoder allows.
					// The user's quality is applied later, when LibJpeg re-compresses the decoded
					// rows.
					jpegBitmapEncoder.QualityLevel = AppConstants.MaxPercentage;
					ColorContext colorContext = new ColorContext(PixelFormats.Pbgra32);
					List<ColorContext> list = new List<ColorContext>();
					list.Add(colorContext);
					BitmapFrame frame = BitmapFrame.Create(renderTargetBitmap, null, null, new System.Collections.ObjectModel.ReadOnlyCollection<ColorContext>(list));
					jpegBitmapEncoder.Frames.Add(frame);
					System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
					jpegBitmapEncoder.Save(memoryStream);
					// The memory stream must be rewound to the start, or the decoder would begin
					// reading at its end.
					memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
					AppUtilities.Log("jpeg memstream written for fragment:" + i);
					renderTargetBitmap = null;
					AppUtilities.ReleaseMemory();
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.65));
					}
					// Decoding the in-memory strip yields raw scanlines and the component count
					// and colour space that the output compressor needs.
					jpeg_error_mgr decompressErrorManager = new jpeg_error_mgr();
					jpeg_decompress_struct decompressInfo = new jpeg_decompress_struct(decompressErrorManager);
					decompressInfo.jpeg_stdio_src(memoryStream);
					decompressInfo.jpeg_read_header(true);
					decompressInfo.jpeg_start_decompress();
					AppUtilities.Log(string.Concat(new object[]
					{
						"decompress_cinfo.Output_width=",
						decompressInfo.Output_width,
						" decompress_cinfo.Output_height=",
						decompressInfo.Output_height,
						" decompress_cinfo.Output_components=",
						decompressInfo.Output_components
					}));
					AppUtilities.Log("Quality:" + jpegQuality);
					if (decompressInfo.Out_color_space == J_COLOR_SPACE.JCS_RGB)
					{
						AppUtilities.Log("decompress_cinfo.Out_color_space=JCS_RGB");
					}
					int rowStride = decompressInfo.Output_width * decompressInfo.Output_components;
					// The single output compressor is set up once, from the first strip's decoded
					// format, with the chosen quality and the resolution stored as dots per inch
					// in a JFIF header. Later strips must decode to that same format.
					if (i == 1)
					{
						compressInfo.Input_components = decompressInfo.Output_components;
						compressInfo.In_color_space = decompressInfo.Out_color_space;
						compressInfo.jpeg_set_defaults();
						compressInfo.jpeg_set_quality(jpegQuality, true);
						compressInfo.Density_unit = DensityUnit.DotsInch;
						compressInfo.X_density = (short)resolution;
						compressInfo.Y_density = (short)resolution;
						compressInfo.Write_JFIF_header = true;
						compressInfo.jpeg_start_compress(true);
					}
					AppUtilities.ReleaseMemory();
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.8));
					}
					// Copies one scanline at a time from the strip's decoder straight into the
					// file compressor, so each strip's rows follow the previous strip's rows in
					// the output.
					byte[][] rowBuffer = new byte[1][];
					rowBuffer[0] = new byte[rowStride];
					while (decompressInfo.Output_scanline < decompressInfo.Output_height)
					{
						decompressInfo.jpeg_read_scanlines(rowBuffer, 1);
						compressInfo.jpeg_write_scanlines(rowBuffer, 1);
					}
					fileStream.Flush();
					decompressInfo.jpeg_finish_decompress();
					decompressInfo.jpeg_destroy();
					memoryStream.Dispose();
					memoryStream = null;
					if (worker != null)
					{
						worker.ReportProgress((int)(progressBase + progressPerFragment * 0.95));
					}
					fileStream.Flush();
				}
				AppUtilities.ReleaseMemory();
				// The output JPEG is finalised only after every strip has been written, and the
				// file stream is disposed afterwards.
				compressInfo.jpeg_finish_compress();
				compressInfo.jpeg_destroy();
				fileStream.Dispose();
				AppUtilities.Log("Output file written:" + path);
			}
			catch (Exception ex)
			{
				// The exception text is kept for the export error dialog, the file is closed, and
				// a partly written file may remain at the path.
				this.lastErrorDetail = ex.ToString();
				if (fileStream != null)
				{
					fileStream.Dispose();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Shared by the save and export workers. It rewrites the busy label with the latest
		/// percentage on each report.
		/// </summary>
		private void SaveWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			this.BusyLabel.Content = string.Concat(new object[]
			{
				"Saving... ",
				e.ProgressPercentage,
				"%. Please leave the application open if it becomes unresponsive, it will become responsive again and save the collage."
			});
		}

		/// <summary>
		/// Tests only the upper bound: both Width and Height must be at most
		/// PaperSize.GetMaxDimension(). Otherwise it offers an upgrade page in the browser and
		/// returns false, whatever the user answers.
		/// </summary>
		private bool ValidateExportSize()
		{
			int maxDimension = PaperSize.GetMaxDimension();
			if (this.document.Height <= maxDimension && this.document.Width <= maxDimension)
			{
				return true;
			}
			PaperSize.FromPixels(64, TriLevelMode.Value3, this.document.Resolution);
			PaperSize.FromPixels(maxDimension, TriLevelMode.Value3, this.document.Resolution);
			string text = " for your edition of FigrCollage.\n\nWould you like to upgrade?";
			string messageBoxText = "Width and Height should lie between " + 64 + "px and " + maxDimension + "px" + text;
			MessageBoxResult messageBoxResult = MessageBox.Show(messageBoxText, "Width and Height should lie between...", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
			if (messageBoxResult == MessageBoxResult.Yes)
			{
				System.Diagnostics.Process.Start("https://www.vendor-site.example/upgrade.html?utm_source=winapp&utm_medium=fg2winapp#edition");
			}
			return false;
		}

		/// <summary>
		/// Runs its checks in order: the size limit, then the LicenseCheck result (a "0" opens a
		/// web page and stops), then whether the collage is generated. Only after all three does it
		/// show the save dialog.
		/// </summary>
		private void ExportAsCmdExecuted(object sender, RoutedEventArgs e)
		{
			if (!this.ValidateExportSize())
			{
				return;
			}
			if ("0".Equals(LicenseCheck.CheckPiracy()))
			{
				System.Diagnostics.Process.Start("https://meta.vendor-site.example/pr?app=fcwin");
				return;
			}
			if (this.document.NeedsGeneration)
			{
				MessageBox.Show(this, "Please Generate Collage before Export.", "Generate Collage", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			AppUtilities.ReleaseMemory();
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			if (this.currentFilePath == null)
			{
				saveFileDialog.FileName = System.IO.Path.Combine(AppUtilities.GetDefaultFolder(), "Untitled-FigrCollage-Exported-Image");
			}
			else
			{
				// Suggests a name beside the design file: the extension is stripped and a fixed
				// suffix is appended, so "C:\\a\\trip.ext" becomes "C:\\a\\trip" followed by that
				// suffix.
				saveFileDialog.FileName = this.currentFilePath.Substring(0, this.currentFilePath.Length - System.IO.Path.GetExtension(this.currentFilePath).Length) + "-FigrCollage-Exported-Image";
			}
			saveFileDialog.FilterIndex = 1;
			// FilterIndex is 1-based, so 2 preselects PNG when the background mode is Value3, and
			// JPEG is preselected otherwise.
			if (this.document != null && this.document.CurrentBackgroundMode == AlternatingMode.Value3)
			{
				saveFileDialog.FilterIndex = 2;
			}
			saveFileDialog.Filter = "JPEG (.jpg, .jpeg)|*.jpg;*.jpeg;|PNG (.png)|*.png;|TIFF (.tiff, .tif)|*.tiff;*.tif";
			saveFileDialog.Title = "Export Collage Photo";
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.ValidateNames = true;
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog().GetValueOrDefault() == true)
			{
				this.ExportImage(saveFileDialog.FileName, false);
			}
			AppUtilities.ReleaseMemory();
		}

		/// <summary>
		/// Suggests either an untitled name in the default folder or the current path without its
		/// extension. The save itself runs through SaveCollageToFile.
		/// </summary>
		private void SaveAsCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AppUtilities.ReleaseMemory();
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			if (this.currentFilePath == null)
			{
				saveFileDialog.FileName = System.IO.Path.Combine(AppUtilities.GetDefaultFolder(), "Untitled");
			}
			else
			{
				saveFileDialog.FileName = this.currentFilePath.Substring(0, this.currentFilePath.Length - System.IO.Path.GetExtension(this.currentFilePath).Length);
				saveFileDialog.FilterIndex = 1;
			}
			saveFileDialog.Filter = "FigrCollage Collage Design (.figrcollage)|*.figrcollage";
			saveFileDialog.Title = "Save Collage";
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.DereferenceLinks = true;
			saveFileDialog.ValidateNames = true;
			saveFileDialog.AddExtension = true;
			if (saveFileDialog.ShowDialog().GetValueOrDefault() == true)
			{
				this.SaveCollageToFile(saveFileDialog.FileName);
			}
			AppUtilities.ReleaseMemory();
		}

		/// <summary>
		/// Runs the same size and generation checks as export, then exports a JPEG with toPrint
		/// set, so the completion handler opens it in the default viewer. The JPEG quality dialog
		/// still appears.
		/// </summary>
		private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!this.ValidateExportSize())
			{
				return;
			}
			AppUtilities.ReleaseMemory();
			if (this.document.NeedsGeneration)
			{
				MessageBox.Show(this, "Please Generate Collage before Print.", "Generate Collage", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			if (MessageBox.Show("FigrCollage would like to open this collage as a photo in the default photo viewer application on your system. You should then print the photo using the photo viewer application.", "Print Collage", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) != MessageBoxResult.OK)
			{
				return;
			}
			// A new GUID in the file name gives each print job its own file in the temporary
			// folder.
			string text = string.Concat(new object[]
			{
				System.IO.Path.GetTempPath(),
				"FigrCollage-print-this-file-",
				Guid.NewGuid().ToString(),
				".jpg"
			});
			this.ExportImage(text, true);
		}

		private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AppUtilities.ReleaseMemory();
			base.Close();
		}

		private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.vendor-site.example/help.html?utm_source=winapp&utm_medium=fg2winapp&utm_campaign=fg2winapp_help");
		}

		private void UndoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Undo();
		}

		private void RedoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Redo();
		}

		/// <summary>
		/// Closing is refused while a background job is busy. With unsaved changes, Yes starts a
		/// save and cancels this close, and Cancel simply keeps the window open.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (this.isBusy)
			{
				e.Cancel = true;
				return;
			}
			if (this.document.IsModified)
			{
				// The prompt appears only when IsModified is true. Answering No lets the
				// window close.
				switch (this.ConfirmSaveChanges())
				{
				case MessageBoxResult.Yes:
					// The save is asynchronous, so the close is cancelled here; the window stays
					// open after the save finishes.
					this.SaveCmdExecuted(null, null);
					e.Cancel = true;
					return;
				case MessageBoxResult.Cancel:
					e.Cancel = true;
					return;
				default:
					return;
				}
			}
		}

		/// <summary>
		/// Applies the same busy and unsaved-change rules as Window_Closing to the end of the
		/// user's Windows session, cancelling it in the same cases.
		/// </summary>
		public void HandleSessionEnding(SessionEndingCancelEventArgs e)
		{
			if (this.isBusy)
			{
				e.Cancel = true;
				return;
			}
			if (this.document.IsModified)
			{
				switch (this.ConfirmSaveChanges())
				{
				case MessageBoxResult.Yes:
					this.SaveCmdExecuted(null, null);
					e.Cancel = true;
					return;
				case MessageBoxResult.Cancel:
					e.Cancel = true;
					return;
				default:
					return;
				}
			}
		}

		/// <summary>
		/// Opens a fixed web page with the shell's default handler. No window or document state is
		/// read or changed.
		/// </summary>
		private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.vendor-site.example/help.html?utm_source=winapp&utm_medium=fg2winapp&utm_campaign=fg2winapp_quickstart#quick-start-video");
		}

		private void SupportWebpage_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.vendor-site.example/support.html?utm_source=winapp&utm_medium=fg2winapp&utm_campaign=fg2winapp_support");
		}

		/// <summary>
		/// The window below, like the preferences and about windows, is shown modally with this
		/// window as its owner, so the main window is blocked until it closes.
		/// </summary>
		private void RegisterTurboCollage_Click(object sender, RoutedEventArgs e)
		{
			RegisterWindow registerWindow = new RegisterWindow();
			registerWindow.Owner = this;
			registerWindow.ShowDialog();
		}

		private void PurchaseTurboCollage_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://www.vendor-site.example/buy-figrcollage-windows.html?source=fgwindowsapp&utm_source=winapp&utm_medium=fg2winapp&utm_campaign=fg2winapp_purchasenow");
		}

		private void Preferences_Click(object sender, RoutedEventArgs e)
		{
			PreferencesWindow preferencesWindow = new PreferencesWindow();
			preferencesWindow.Owner = this;
			preferencesWindow.ShowDialog();
		}

		private void AboutTurboCollage_Click(object sender, RoutedEventArgs e)
		{
			AboutWindow aboutWindow = new AboutWindow();
			aboutWindow.Owner = this;
			aboutWindow.ShowDialog();
		}
	}
}
