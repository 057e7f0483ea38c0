/*
 * Encodes bitmaps as PNG bytes and hands them to ApplyLoadedImage. It also loads an image file
 * onto a filled background before applying it, renders the document with a title label sized to
 * fit, and opens the shape, text, drawing and image dialogs. The dialog handlers return at once
 * while isUpdating is set. Both LoadImageFile and the title branch of RenderAnnotatedBitmap pass
 * their result through RenderFittedBitmap. Layout numbers, colours and flags are read from
 * PackedData by offset, and strings are read from StringTable by index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
		/// <summary>
		/// Wraps source in a single PNG frame that has metadata and one Pbgra32 colour context,
		/// saves it to memory and passes the bytes on with the caller's saveUndoState. An exception
		/// from saving or applying is caught here, and the method returns normally.
		/// </summary>
		public void ApplyShapeBitmap(RenderTargetBitmap source, Boolean saveUndoState) 
		{
            BitmapEncoder bitmapEncoder = new PngBitmapEncoder();

            BitmapMetadata meta = new BitmapMetadata(StringTable.GetString(10730));
            ColorContext destinationColorContext = new ColorContext(PixelFormats.Pbgra32);
            List<ColorContext> list = new List<ColorContext>();
            list.Add(destinationColorContext);
            // The null argument means no thumbnail is attached to the frame.
            BitmapFrame bitmapFrame = BitmapFrame.Create(source, null, meta, new ReadOnlyCollection<ColorContext>(list));
            bitmapEncoder.Frames.Add(bitmapFrame);

            try
            {
                MemoryStream ms = new MemoryStream();
                bitmapEncoder.Save(ms);

                // MemoryStream.ToArray copies the whole stream whatever its Position is, so this
                // seek does not change the bytes taken below.
                Int64 writePosition = ms.Seek(PackedData.ReadInt(4288), (SeekOrigin)PackedData.ReadInt(4292));

                byte[] bytes = ms.ToArray();

                // ToArray has already returned a separate array, so closing the stream does not
                // affect bytes.
                ms.Close();

                ApplyLoadedImage(bytes, saveUndoState);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toolbar entry point: selects the mainTabs page whose index is read from PackedData, then
        /// runs the same handler as the other entry point.
        /// </summary>
        private void selectStandardShapeStartCalledFromToolbar(object sender, RoutedEventArgs e)
        {
            //Activate TAB
            mainTabs.SelectedIndex = PackedData.ReadInt(4296);
            //Call original function
            selectStandardShapeStart(sender, e);
        }

        private void selectStandardShapeStart(object sender, RoutedEventArgs e)
        {

			if (isUpdating)
			{
				return;
			}


            // The dialog is owned by this window, and ShowDialog blocks until it closes.
            ShapeSelectionWindow sb = new ShapeSelectionWindow();
            sb.Owner = this;
            Nullable<bool> result = sb.ShowDialog();

        }

        /// <summary>
        /// Loads the file through GeometryHelper.LoadBitmapImage, using a flag and a number from
        /// PackedData. It paints the image over a filled rectangle of the same pixel size, fits the
        /// result, and applies it with an undo flag that is also read from PackedData.
        /// </summary>
        public void LoadImageFile(String c_temp_direktory_fuer_png) 
	    {
            BitmapImage png = GeometryHelper.LoadBitmapImage(c_temp_direktory_fuer_png, PackedData.ReadInt(4300) != 0, PackedData.ReadInt(4304));

            // The bitmap matches the image's pixel size; the DPI values decide how the
            // device-independent rectangles below map to pixels, for example at 96 DPI one unit is
            // one pixel.
            RenderTargetBitmap rtb = new RenderTargetBitmap(png.PixelWidth, png.PixelHeight, PackedData.ReadDouble(4308), PackedData.ReadDouble(4316), PixelFormats.Pbgra32);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext d = drawingVisual.RenderOpen())
            {
                // Stretch the visual to the size of the image.
                Geometry g = new RectangleGeometry(new Rect(PackedData.ReadDouble(4324), PackedData.ReadDouble(4332), png.PixelWidth, png.PixelHeight));
                // The fill is drawn before the image so the image covers it; any transparent areas
                // of the PNG show the fill colour.
                d.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4340), (byte)PackedData.ReadInt(4344), (byte)PackedData.ReadInt(4348), (byte)PackedData.ReadInt(4352))), null, g);

                //The imported image.
                d.DrawImage(png, new Rect(PackedData.ReadDouble(4356), PackedData.ReadDouble(4364), png.PixelWidth, png.PixelHeight));
            }

            rtb.Render(drawingVisual); //RenderTargetBitmap.Render() will call Measure & Arrange on the Visual. So you don't have to.

            RenderTargetBitmap fitted = RenderFittedBitmap(rtb);

            ApplyShapeBitmap(fitted, PackedData.ReadInt(4372) != 0);

        }

        private void selectTextShapeStart(object sender, RoutedEventArgs e)
        {
			if (isUpdating)
			{
				return;
			}
			
			// This window is passed to the constructor and no Owner is set here, unlike the shape
			// selection dialog.
			TextShapeWindow sb = new TextShapeWindow(this);
            Nullable<bool> result = sb.ShowDialog();


        }

        /// <summary>
        /// Returns a plain render of the document unless AppTitle, once trimmed, is longer than a
        /// threshold from PackedData. In that case it renders a second copy, paints a full-size
        /// fill and the title over it, fits the result and returns that instead.
        /// </summary>
        public RenderTargetBitmap RenderAnnotatedBitmap()
        {

            Point startPosition;

            RenderTargetBitmap rtb = document.RenderScaledBitmap();

            if (AppTitle != null)
            {
                if (AppTitle.Trim().Length > PackedData.ReadInt(4376))
                {
                    RenderTargetBitmap iconImageM = document.RenderScaledBitmap();


                    DrawingVisual drawingVisualIconM = new DrawingVisual();
                    using (DrawingContext d = drawingVisualIconM.RenderOpen())
                    {
                        // Stretch the visual to the size of the image.
                        Geometry g = new RectangleGeometry(new Rect(PackedData.ReadDouble(4380), PackedData.ReadDouble(4388), iconImageM.PixelWidth, iconImageM.PixelHeight));
                        // The rectangle spans the whole bitmap, so the document render stays
                        // visible only as far as the alpha of the fill colour allows.
                        d.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4396), (byte)PackedData.ReadInt(4400), (byte)PackedData.ReadInt(4404), (byte)PackedData.ReadInt(4408))), null, g);


                        // Uses FontName with a fallback family from StringTable, the label style,
                        // weight and stretch, and the current FontSize field.
                        FormattedText formattedText = new FormattedText(AppTitle, CultureInfo.CurrentCulture, (System.Windows.FlowDirection)PackedData.ReadInt(4412), new Typeface(new FontFamily(FontName), LabelFontStyle, LabelFontWeight, LabelFontStretch, new FontFamily(StringTable.GetString(13702))), FontSize, new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4416), (byte)PackedData.ReadInt(4420), (byte)PackedData.ReadInt(4424), (byte)PackedData.ReadInt(4428))));


                        formattedText.TextAlignment = LabelAlignment;

                        GeometryHelper.Log(StringTable.GetString(13717) + formattedText.Width + StringTable.GetString(13762) + formattedText.Height);

                        //If the real text is bigger than we must make the font smaller..

                        if (formattedText.Width > iconImageM.PixelWidth || formattedText.Height > iconImageM.PixelHeight)
                        {
                            // Each pass multiplies the FontSize field by a factor, so a size s
                            // becomes s·f, then s·f², and so on. The field keeps the new value, so
                            // later renders start from the adjusted size.
                            while (formattedText.Width > iconImageM.PixelWidth || formattedText.Height > iconImageM.PixelHeight)
                            {
                                FontSize = PackedData.ReadDouble(4452) * FontSize;

                                formattedText.SetFontSize(FontSize);

                            }


                        }
                        else
                        {
                            // Grows the text only when both its width and its height are under the
                            // given fractions of the bitmap. The loop keeps scaling while both
                            // stay under a second pair of fractions.
                            if (formattedText.Width < PackedData.ReadDouble(4460) * iconImageM.PixelWidth)
                            {
                                if (formattedText.Height < PackedData.ReadDouble(4468) * iconImageM.PixelHeight)
                                {
                                    while (formattedText.Width < PackedData.ReadDouble(4484) * iconImageM.PixelWidth && formattedText.Height < PackedData.ReadDouble(4492) * iconImageM.PixelHeight)
                                    {
                                        FontSize = PackedData.ReadDouble(4476) * FontSize;

                                        formattedText.SetFontSize(FontSize);

                                    }

                                }

                            }



                        }

                        GeometryHelper.Log(StringTable.GetString(13809) + formattedText.Width + StringTable.GetString(13762) + formattedText.Height);

                        GeometryHelper.Log(StringTable.GetString(13854) + iconImageM.PixelWidth + StringTable.GetString(13909) + iconImageM.PixelHeight);

                        // The default position splits the leftover width and height by the
                        // divisors; this is used for alignments other than Center and Right.
                        startPosition = new Point((iconImageM.PixelWidth - formattedText.Width) / PackedData.ReadDouble(4540), (iconImageM.PixelHeight - formattedText.Height) / PackedData.ReadDouble(4548));

                        if (LabelAlignment == System.Windows.TextAlignment.Center)
                        {
                            // With Center alignment, FormattedText lays out the text around the
                            // origin's x, so x comes from the full width rather than the leftover
                            // width.
                            startPosition = new Point(iconImageM.PixelWidth / PackedData.ReadDouble(4560), (iconImageM.PixelHeight - formattedText.Height) / PackedData.ReadDouble(4568));

                        }
                        else if (LabelAlignment == System.Windows.TextAlignment.Right)
                        {
                            // With Right alignment the text ends at the origin, so x is the full
                            // width minus the leftover share.
                            startPosition = new Point(iconImageM.PixelWidth - (iconImageM.PixelWidth - formattedText.Width) / PackedData.ReadDouble(4580), (iconImageM.PixelHeight - formattedText.Height) / PackedData.ReadDouble(4588));
                        }

                        d.DrawText(

                            formattedText,
                            startPosition

                        );
                    }

                    iconImageM.Render(drawingVisualIconM); //RenderTargetBitmap.Render() will call Measure & Arrange on the Visual. So you don't have to.

                    // Only this branch replaces rtb; the plain render returns unfitted.
                    rtb = RenderFittedBitmap(iconImageM);

                }

            }


            return rtb;

        }


        /// <summary>
        /// Renders the document into the ThumbnailBitmap field, paints a full-size fill and the
        /// optional background image over it, then opens ShapeDrawingWindow with this window.
        /// </summary>
        private void drawEditShapeStart(object sender, RoutedEventArgs e)
        {
			if (isUpdating)
			{
				return;
			}
			
			ThumbnailBitmap = document.RenderScaledBitmap();
            DrawingVisual drawingVisualIconM = new DrawingVisual();

            using (DrawingContext d = drawingVisualIconM.RenderOpen())
            {
                Geometry g = new RectangleGeometry(new Rect(PackedData.ReadDouble(4596), PackedData.ReadDouble(4604), ThumbnailBitmap.PixelWidth, ThumbnailBitmap.PixelHeight));
                d.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedData.ReadInt(4612), (byte)PackedData.ReadInt(4616), (byte)PackedData.ReadInt(4620), (byte)PackedData.ReadInt(4624))), null, g);

                // The background image is stretched to the thumbnail's pixel size and skipped when
                // absent.
                if (document.BackgroundImage != null)
                {
                    d.DrawImage(document.BackgroundImage, new Rect(PackedData.ReadDouble(4628), PackedData.ReadDouble(4636), ThumbnailBitmap.PixelWidth, ThumbnailBitmap.PixelHeight));
                }
            }

            ThumbnailBitmap.Render(drawingVisualIconM);

            Window notdrawimportbackgrounddialog = new ShapeDrawingWindow(this);
            Nullable<bool> result = notdrawimportbackgrounddialog.ShowDialog();
        }

        public void ShowBitmapCheckDialog()
        {
			if (isUpdating)
			{
				return;
			}

            byte[] pixels = GeometryHelper.GetPixelBytes(RenderedBitmap);
            // IsBlank gives 1 or 0, and isBlank is true only when that number equals the value
            // read from PackedData. For example, a blank bitmap gives 1, so isBlank is true only
            // if the stored value is 1.
            bool isBlank = (GeometryHelper.IsBlank(pixels, RenderedBitmap.PixelWidth, RenderedBitmap.PixelHeight) ? 1 : 0) == PackedData.ReadInt(4748);

            // RenderedBitmap must already be set, because its pixel size is read above before this
            // dialog is created.
            ImageShapeWindow imageDialog = new ImageShapeWindow(this, isBlank);
            Nullable<bool> result = imageDialog.ShowDialog();
        }
    }
}
