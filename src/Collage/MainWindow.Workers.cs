/*
 * Nested context objects hold the state that BackgroundWorker-style handlers need for opening,
 * generating, saving and exporting a collage. Work methods compute results, and completion methods
 * update the window. Each handler reads its fields, such as paths, quality and the owning
 * MainWindow, so these must be set before the work runs. Save and export results travel as a
 * dictionary keyed by saveType, saveSuccess and filename, which the save completion handler casts
 * back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Collage
{
	public partial class MainWindow : Window
	{
		private sealed partial class CacheLoadContext
		{
			internal void OnLoadCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				AppUtilities.ReleaseMemory();
				Host.HideBusy("Opened Collage");
				bool filesMissing = false;
				// Images whose files failed to load are removed by index before anything else
				// reads the document. The list shown to the user is built from FailedPaths further
				// down.
				if (FailedIndexes.Count > 0)
				{
					filesMissing = true;
					Host.MarkDocumentDirty(false, false, "a1");
					Document.RemoveImages(FailedIndexes);
				}
				// The shape picture is read again from disk. A missing or unreadable file clears the
				// path, the image and the mask together so they stay consistent.
				if (Document.ShapeImagePath != null)
				{
					bool shapeFileMissing = false;
					if (File.Exists(Document.ShapeImagePath))
					{
						try
						{
							Document.ShapeImageData = File.ReadAllBytes(Document.ShapeImagePath);
						}
						catch (Exception)
						{
							shapeFileMissing = true;
						}
					}
					else
					{
						shapeFileMissing = true;
					}
					if (shapeFileMissing)
					{
						filesMissing = true;
						Host.MarkDocumentDirty(false, false, "a2");
						Document.ShapeImagePath = null;
						Document.ShapeImage = null;
						Document.MaskBitmap = null;
					}
				}
				// Runs whether or not the path was cleared above, so shape bytes already held
				// by the document are still decoded.
				if (Document.ShapeImageData != null && Document.ShapeImageData.Length > 0)
				{
					BitmapImage bitmapImage = AppUtilities.LoadBitmapImage(Document.ShapeImageData);
					if (bitmapImage != null)
					{
						Document.ShapeImage = bitmapImage;
						Document.UpdateMask();
						Host.RefreshShapePreview();
					}
					else
					{
						Document.ShapeImage = null;
						Document.MaskBitmap = null;
					}
				}
				if (filesMissing)
				{
					// Missing paths are sorted and joined one per line for the dialog's text box.
					FailedPaths.Sort();
					StringBuilder stringBuilder = new StringBuilder();
					foreach (string item in FailedPaths)
					{
						stringBuilder.Append(item);
						stringBuilder.Append("\n");
					}
					Host.picturesNotFoundWindow = new PicturesNotFoundWindow();
					Host.picturesNotFoundWindow.pathTextBox.Text = stringBuilder.ToString();
					// Shown only while the window is loaded, and only once: Window_Loaded shows it
					// otherwise.
					if (Host.IsLoaded && !Host.picturesNotFoundShown)
					{
						AppUtilities.Log("show from setupWithJsonDataFromDocument");
						Host.picturesNotFoundWindow.Owner = Host;
						Host.picturesNotFoundWindow.ShowDialog();
						Host.picturesNotFoundShown = true;
					}
					// Dropping missing files changes the document, so it is flagged modified even
					// though nothing was edited.
					Document.IsModified = true;
				}
				// Accepts 64..24000 pixels per side and a resolution of 36..600. Outside these
				// ranges, for example a width of 50, the file is reported as corrupt, and neither
				// the paper size, the collage nor the current path is applied.
				if (Document.Width >= 64 && Document.Width <= 24000 && Document.Height >= 64 && Document.Height <= 24000 && Document.Resolution >= 36 && Document.Resolution <= 600)
				{
					PaperSize paperSize = new PaperSize(Document.Width, Document.Height, TriLevelMode.Value3, Document.Resolution, true, null);
					Host.SaveCustomPaperSize(paperSize);
					Host.ApplyCollage(Document);
					Host.currentFilePath = FilePath;
					Host.UpdateTitle();
					AppUtilities.ReleaseMemory();
				}
				else
				{
					Host.ShowCorruptFileError();
				}
			}
		}

		private sealed class AnalysisWorkContext
		{
			public BackgroundWorker worker;

			public MainWindow Main;

			public AnalysisWorkContext()
			{
			}

			/// <summary>
			/// Runs Generate with the worker and passes its return value on as e.Result.
			/// </summary>
			internal void OnGenerateDoWork(object sender, DoWorkEventArgs e)
			{
				e.Result = Main.document.Generate(worker);
			}
		}

		private sealed class SaveWorkContext
		{
			public string SavePath;

			public MainWindow Main;

			public SaveWorkContext()
			{
			}

			/// <summary>
			/// Only the design file type is written, as the serialized collage. For any other type
			/// nothing is written and the result reports failure.
			/// </summary>
			internal void OnSaveDoWork(object sender, DoWorkEventArgs e)
			{
				AppUtilities.ReleaseMemory();
				string saveType = Main.GetExportFilterName(SavePath);
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary["saveType"] = saveType;
				bool saveSuccess = false;
				if (saveType.Equals(AppConstants.DesignFilterLabel))
				{
					try
					{
						File.WriteAllBytes(SavePath, Main.SerializeCollage());
						saveSuccess = true;
					}
					catch (Exception)
					{
						saveSuccess = false;
					}
				}
				dictionary["saveSuccess"] = saveSuccess;
				dictionary["filename"] = SavePath;
				e.Result = dictionary;
			}

			internal void OnSaveCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				AppUtilities.ReleaseMemory();
				Dictionary<string, object> dictionary = (Dictionary<string, object>)e.Result;
				string saveType = (string)dictionary["saveType"];
				bool saveSuccess = (bool)dictionary["saveSuccess"];
				if (saveType.Equals(AppConstants.DesignFilterLabel))
				{
					// A successful design save adopts SavePath as the current file and clears the
					// modified flag; a failed one leaves the document marked modified.
					if (saveSuccess)
					{
						Main.currentFilePath = SavePath;
						Main.document.IsModified = false;
					}
					else
					{
						Main.document.IsModified = true;
					}
				}
				// Non-design types always arrive with saveSuccess false, so they only reach
				// HideBusy(null), with no message box.
				if (saveSuccess)
				{
					if (saveType.Equals(AppConstants.DesignFilterLabel))
					{
						Main.HideBusy("Saved");
					}
				}
				else
				{
					Main.HideBusy(null);
					if (saveType.Equals(AppConstants.DesignFilterLabel))
					{
						MessageBox.Show("An error occured while saving this photo collage, please save to a different file location.", "Save to different location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}
				Main.UpdateTitle();
				AppUtilities.ReleaseMemory();
			}
		}

		private sealed class ExportWorkContext
		{
			public string ExportPath;

			public bool ToPrint;

			public double Quality;

			public BackgroundWorker worker;

			public MainWindow Main;

			public ExportWorkContext()
			{
			}

			internal void OnExportDoWork(object sender, DoWorkEventArgs e)
			{
				AppUtilities.ReleaseMemory();
				string extension = Path.GetExtension(ExportPath).ToLower();
				string saveType = Main.GetExportFilterName(ExportPath);
				// With the JPEG filter the path is forced to .jpg, so out.png becomes out.jpg. A
				// path with no extension keeps its name; only the local extension variable
				// changes.
				if (saveType.Equals(AppConstants.JpegFilterLabel) && !extension.Equals(".jpg"))
				{
					if (extension != null && extension.Length > 0)
					{
						ExportPath = Path.ChangeExtension(ExportPath, ".jpg");
					}
					extension = ".jpg";
				}
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary["saveType"] = saveType;
				dictionary["toPrint"] = ToPrint;
				bool saveSuccess = false;
				try
				{
					// Above 104,857,600 pixels, JPEG output is encoded in fragments; 12000 × 9000
					// = 108,000,000 qualifies. Every other case renders the whole image into one
					// bitmap.
					if (Main.document.Width * Main.document.Height > 104857600 && saveType.Equals(AppConstants.JpegFilterLabel))
					{
						saveSuccess = Main.EncodeJpegInFragments(Main.document.Width, Main.document.Height, Main.document.Resolution, ExportPath, Quality, worker);
					}
					else
					{
						RenderTargetBitmap renderTargetBitmap = Main.RenderFullImage(Main.document.Width, Main.document.Height, worker);
						// Freezing makes the bitmap immutable and usable across threads before it
						// is given to the encoder.
						renderTargetBitmap.Freeze();
						BitmapEncoder bitmapEncoder = Main.BuildEncoder(renderTargetBitmap, Quality, saveType, true);
						using (FileStream stream = new FileStream(ExportPath, FileMode.Create))
						{
							bitmapEncoder.Save(stream);
						}
						saveSuccess = true;
					}
				}
				catch (Exception ex)
				{
					// The exception text is kept in lastErrorDetail, and the failure is reported
					// through the result dictionary instead of propagating.
					Main.lastErrorDetail = ex.ToString();
					saveSuccess = false;
				}
				dictionary["saveSuccess"] = saveSuccess;
				dictionary["filename"] = ExportPath;
				e.Result = dictionary;
			}
		}
	}
}
