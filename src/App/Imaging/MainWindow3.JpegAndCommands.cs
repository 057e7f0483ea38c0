/*
 * Saves the document to a JPEG file one horizontal band at a time, so the whole page never has to
 * be held as a single bitmap. Each band is rendered by RenderTiledPage, encoded to JPEG in memory
 * by WPF, then decoded scanline by scanline with LibJpeg and fed straight into one LibJpeg
 * compressor that writes the file. The compressor is configured inside the loop from the decoded
 * band's color layout, and it has to be started before any scanline is written to it. Progress
 * goes to an optional BackgroundWorker, and any failure is kept in lastError. The command handlers
 * gate printing behind a size check and a confirmation, and closing the window asks to save when
 * the document is dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BitMiracle.LibJpeg.Classic;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {

        #region Private Methods

        /// <summary>
        /// Returns true once the file is fully written, or false with the exception text stored in
        /// lastError; it never throws to the caller.
        /// </summary>
        private bool SaveJpegPages(long optimalRenderBitmapWidth, long optimalRenderBitmapHeight, long trueDPI, string fileName, double quality, BackgroundWorker bwSaveProgress)
        {
            //set the number of rows rendered at once based on the number of pixels of the print output
            long renderFactor = optimalRenderBitmapHeight;
            // When the page holds more pixels than a stored limit, the band height grows in stored
            // steps while one band's pixel count stays within a second limit, then a stored amount
            // is taken off; otherwise the whole height is one band.
            if (optimalRenderBitmapWidth * optimalRenderBitmapHeight > PackedData.ReadInt(6628)) {
                for (renderFactor = PackedData.ReadInt(6632); renderFactor * optimalRenderBitmapWidth <= PackedData.ReadInt(6640); renderFactor += PackedData.ReadInt(6636))
                    ;

                renderFactor -= PackedData.ReadInt(6644);
            }

            //rendersegmentswidth is the number of lots of renderfactor blocks we require
            long rendersegmentswidth = optimalRenderBitmapHeight / renderFactor + (optimalRenderBitmapHeight % renderFactor > 0 ? 1 : 0);
            // The band count above is a ceiling division, so a partial last band still gets its
            // own pass: a height of 1000 with 300-row bands gives 3 + 1 = 4 bands.
            GeometryHelper.Log(StringTable.GetString(16896) + renderFactor);
            GeometryHelper.Log(StringTable.GetString(16943) + rendersegmentswidth);

            // The fraction passed in is scaled and then clamped between stored bounds before it
            // reaches jpeg_set_quality.
            int jpegQuality = (int)(quality * PackedData.ReadDouble(6660));

            if (jpegQuality < PackedData.ReadInt(6668))
            {
                jpegQuality = PackedData.ReadInt(6672);
            }
            else if (jpegQuality > PackedData.ReadInt(6676))
            {
                jpegQuality = PackedData.ReadInt(6680);
            }

            try
            {

                #region Jpeg Wrting 2/2

                jpeg_error_mgr compressErr = new jpeg_error_mgr();
                jpeg_compress_struct compress = new jpeg_compress_struct(compressErr);
                int outputWidthSize;

                // FileMode.Create replaces any existing file at this path.
                using (FileStream os = new FileStream(fileName, FileMode.Create))
                {
                    compress.jpeg_stdio_dest(os);

                    compress.Image_width = (int)optimalRenderBitmapWidth;
                    // This is the full page height, so across all bands exactly this many
                    // scanlines must be written before jpeg_finish_compress can complete.
                    compress.Image_height = (int)optimalRenderBitmapHeight;

                    // Splits a stored progress span evenly across the bands, so with 4 bands each
                    // band gets a quarter of that span to report within.
                    double percentTotalPercentage = PackedData.ReadDouble(6688) * (PackedData.ReadDouble(6696) / rendersegmentswidth);

                    //for each section we expect
                    for (int q = PackedData.ReadInt(6704); q <= rendersegmentswidth; q += PackedData.ReadInt(6844))
                    {
                        GeometryHelper.ReleaseMemory();
                        GeometryHelper.Log(StringTable.GetString(16984) + q);

                        // The progress base for this band; RenderTiledPage is then asked for the
                        // rows starting at the band index times renderFactor, renderFactor rows
                        // tall.
                        int pastLoc = (int)(PackedData.ReadDouble(6708) + (q - PackedData.ReadDouble(6716)) * percentTotalPercentage);

                        //re render the entire workspace for that section
                        RenderTargetBitmap renderBitmap = RenderTiledPage(optimalRenderBitmapWidth, optimalRenderBitmapHeight,
                            (q - PackedData.ReadInt(6724)) * renderFactor, renderFactor, bwSaveProgress, pastLoc, percentTotalPercentage * PackedData.ReadDouble(6728));
                        // Freezing makes the rendered bitmap immutable before it is handed to the
                        // encoder.
                        renderBitmap.Freeze();

                        //render it into a memory stream as a jpeg, so we have a byte array with the jpeg we made
                        JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                        // This quality applies only to the in-memory copy; the quality of the
                        // output file comes from jpegQuality, set on the compressor below.
                        encoder.QualityLevel = PackedData.ReadInt(6736);
                        ColorContext colorContext = new ColorContext(PixelFormats.Pbgra32);
                        List<ColorContext> colorContexts = new List<ColorContext>();
                        colorContexts.Add(colorContext);
                        BitmapFrame frame = BitmapFrame.Create(renderBitmap, null, null, new ReadOnlyCollection<ColorContext>(colorContexts));
                        encoder.Frames.Add(frame);

                        MemoryStream renderBitmapMemoryStream = new MemoryStream();
                        encoder.Save(renderBitmapMemoryStream);
                        // The encoder leaves the stream position at its end, so it is moved back
                        // before LibJpeg reads from it.
                        renderBitmapMemoryStream.Seek(PackedData.ReadInt(6740), SeekOrigin.Begin);

                        GeometryHelper.Log(StringTable.GetString(17017) + q);
                        renderBitmap = null;
                        GeometryHelper.ReleaseMemory();

                        if (bwSaveProgress != null)
                        {
                            bwSaveProgress.ReportProgress((int)(pastLoc + percentTotalPercentage * PackedData.ReadDouble(6748)));
                        }

                        // Load the JPEG image into the struct
                        jpeg_error_mgr decompressErr = new jpeg_error_mgr();
                        jpeg_decompress_struct decompress = new jpeg_decompress_struct(decompressErr);
                        decompress.jpeg_stdio_src(renderBitmapMemoryStream);
                        // The header has to be read before decompression starts so that the output
                        // width, component count and color space are known.
                        decompress.jpeg_read_header(PackedData.ReadInt(6756) != 0);
                        decompress.jpeg_start_decompress();

                        GeometryHelper.Log(StringTable.GetString(17090) + decompress.Output_width + StringTable.GetString(17151) + decompress.Output_height + StringTable.GetString(17216) + decompress.Output_components);
                        GeometryHelper.Log(StringTable.GetString(17289) + jpegQuality);

                        // This check only writes a log entry; the band is processed the same way
                        // either way.
                        if ((int)decompress.Out_color_space == PackedData.ReadInt(6788))
                        {
                            GeometryHelper.Log(StringTable.GetString(17306));
                        }

                        // Bytes in one decoded row: a band 2000 pixels wide with 3 components
                        // needs a 6000-byte row buffer.
                        outputWidthSize = decompress.Output_width * decompress.Output_components;

                        // The compressor copies its component count and color space from a decoded
                        // band, so this setup has to run on a band before any scanlines are
                        // written to the file.
                        if (q == PackedData.ReadInt(6792))
                        {
                            #region Jpeg Writing 1/2

                            compress.Input_components = decompress.Output_components;
                            compress.In_color_space = decompress.Out_color_space;
                            compress.jpeg_set_defaults();
                            compress.jpeg_set_quality(jpegQuality, PackedData.ReadInt(6796) != 0);

                            compress.Density_unit = DensityUnit.DotsInch;
                            // The casts to short mean the DPI has to fit in a 16-bit value.
                            compress.X_density = (short)trueDPI;
                            compress.Y_density = (short)trueDPI;

                            compress.Optimize_coding = PackedData.ReadInt(6804) != 0;
                            compress.jpeg_start_compress(PackedData.ReadInt(6808) != 0);

                            #endregion
                        }

                        GeometryHelper.ReleaseMemory();
                        if (bwSaveProgress != null)
                        {
                            bwSaveProgress.ReportProgress((int)(pastLoc + percentTotalPercentage * PackedData.ReadDouble(6812)));
                        }

                        //set up the array that we want to put the image data into
                        byte[][] rowMemory = new byte[PackedData.ReadInt(6820)][];
                        // Only one row buffer is allocated and it is reused for every read, so
                        // each decoded row goes straight to the compressor without the band being
                        // buffered.
                        rowMemory[PackedData.ReadInt(6824)] = new byte[outputWidthSize];

                        // Rows move one read at a time from the band's decoder to the file's
                        // compressor until the decoder reaches the band's height.
                        while (decompress.Output_scanline < decompress.Output_height)
                        {
                            decompress.jpeg_read_scanlines(rowMemory, PackedData.ReadInt(6828));

                            //write memory into compressionbuffer
                            compress.jpeg_write_scanlines(rowMemory, PackedData.ReadInt(6832));
                        }

                        os.Flush();
                        // Each band has its own decompressor, and it is finished and destroyed
                        // here; the single compressor lives on across every band.
                        decompress.jpeg_finish_decompress();
                        decompress.jpeg_destroy();
                        renderBitmapMemoryStream.Close();
                        renderBitmapMemoryStream = null;

                        if (bwSaveProgress != null)
                        {
                            bwSaveProgress.ReportProgress((int)(pastLoc + percentTotalPercentage * PackedData.ReadDouble(6836)));
                        }

                        os.Flush();
                    }

                    GeometryHelper.ReleaseMemory();
                    // Called once, after all bands, to write the end of the JPEG stream.
                    compress.jpeg_finish_compress();
                    compress.jpeg_destroy();

                    os.Close();

                    #endregion Jpge Writing 2/2

                }

                // Reached only when no exception was thrown, after the using block has disposed
                // the stream.
                GeometryHelper.Log(StringTable.GetString(17387) + fileName);
            }
            catch (Exception ex)
            {
                lastError = ex.ToString();
                return false;
            }
            return true;
        }

        #endregion


        private void SaveWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Builds the status text from the reported percentage between two table strings.
            StatusLabel2.Content = StringTable.GetString(17428) + e.ProgressPercentage + StringTable.GetString(17449);
        }


        #region User Interface Controls

        /// <summary>
        /// Despite the name, this compares the document's height and width with
        /// PlacedItem.GetSideMargin() and returns false when either one is larger.
        /// </summary>
        private bool CheckDiskSpace()
        {
            long maxSide = PlacedItem.GetSideMargin();
            if (document.Height > maxSide || document.Width > maxSide)
            {
                string hintText = StringTable.GetString(17687);

                string messageMemCheckFailBoxText = StringTable.GetString(17810) + PackedData.ReadInt(6880) + StringTable.GetString(625) + maxSide + StringTable.GetString(640) + hintText;

                // Choosing Yes starts a process with a stored string; either answer still returns
                // false, so the caller stops.
                var messageBoxResult = MessageBox.Show(messageMemCheckFailBoxText, StringTable.GetString(17883), MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (messageBoxResult == MessageBoxResult.Yes)
                {
                    Process.Start(StringTable.GetString(1433));
                }

                return false;
            }

            return true;
        }

        private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            // Nothing is printed when the size check fails, and the user has already been shown a
            // message by CheckDiskSpace.
            if (!CheckDiskSpace())
            {
                return;
            }

            GeometryHelper.ReleaseMemory();
            // Before the collage is generated, only a notice is shown and nothing is printed.
            if (document.NotGenerated)
            {
                MessageBoxResult mbr = MessageBox.Show(this, StringTable.GetString(18512), StringTable.GetString(16076), MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBoxResult result = MessageBox.Show(StringTable.GetString(18587), StringTable.GetString(18945), MessageBoxButton.OKCancel, MessageBoxImage.Warning);

                if (result != MessageBoxResult.OK)
                    return;

                // A GUID in the temp file name keeps each print job's file apart from the others.
                string fileName = string.Concat(Path.GetTempPath(), StringTable.GetString(18972), Guid.NewGuid().ToString(), StringTable.GetString(12111));

                // The flag passed to StartPrintJob comes from a stored constant.
                StartPrintJob(fileName, PackedData.ReadInt(7028) != 0);
            }
        }

        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Memory is released before the window closes, and closing raises Window_Closing,
            // which may still cancel it.
            GeometryHelper.ReleaseMemory();
            this.Close();
        }

        private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(StringTable.GetString(19029));
        }

        private void UndoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Undo();
        }

        private void RedoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Redo();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // forceClose skips the unsaved-changes prompt entirely.
            if (forceClose)
            {
                e.Cancel = false;
                return;
            }

            if (document.IsDirty)
            {
                // On Yes the document is saved and the close is cancelled, so the window stays
                // open; on Cancel it also stays open; any other answer leaves e.Cancel alone and
                // the close goes ahead.
                MessageBoxResult mbResult = ShowConfirmation();
                if (mbResult == MessageBoxResult.Yes)
                {
                    SaveCmdExecuted(null, null);
                    e.Cancel = true;
                }
                else if (mbResult == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion
    }
}
