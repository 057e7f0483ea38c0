/*
 * Manages an abstract annotation base's canvas: its size and resolution, a list of named images
 * with a matching image cache, a background image turned into a cached mask bitmap, and a list of
 * text items edited through a current index. Restore adds names to Items and ImageCache together,
 * and UpdateNames removes them from both, so each name stays paired with its cached image.
 * LoadImage stores the bytes and image, then calls RenderImage to rebuild CachedBitmap. The style
 * setters all act on whatever GetCurrentItem returns and do nothing when it is null.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    abstract partial class AnnotationBase
    {
        /// <summary>
        /// Replaces the base size from the item and also clears the selection, so any earlier
        /// selection is dropped.
        /// </summary>
        public virtual void ApplyRange(PlacedItem message)
        {
            ClearSelectionIndices();
            if (message.OrientationMatters)
            {
                Width = message.WidthPixels;
                Height = message.HeightPixels;
            }
            else
            {
                // Where orientation does not matter, the current one is kept. With HeightPixels 300 and WidthPixels 200, a
                // landscape base becomes 300 wide by 200 high, and a portrait base becomes 200
                // wide by 300 high.
                if (Height > Width)
                {
                    // A square base (Height equal to Width) goes to the else branch and becomes
                    // landscape, so with HeightPixels 300 and WidthPixels 200 it ends up 300 wide
                    // by 200 high.
                    Height = message.HeightPixels > message.WidthPixels ? message.HeightPixels : message.WidthPixels;
                    Width = message.HeightPixels > message.WidthPixels ? message.WidthPixels : message.HeightPixels;
                }
                else
                {
                    Height = message.HeightPixels > message.WidthPixels ? message.WidthPixels : message.HeightPixels;
                    Width = message.HeightPixels > message.WidthPixels ? message.HeightPixels : message.WidthPixels;
                }
            }
            // Resolution is copied on both the orientation and the no-orientation path.
            Resolution = message.Resolution;
        }
        public void Restore(ArrayList list, Dictionary<string, BitmapImage> images, Dictionary<string, ImageAlignment> foregroundsettings)
        {
            // Attributes are added before the list is checked, so foreground settings apply even
            // when the list is null or empty.
            if (foregroundsettings != null)
            {
                foreach (KeyValuePair<string, ImageAlignment> entry in foregroundsettings)
                {
                    this.Attributes.Add(entry.Key, entry.Value);
                }
            }
            if (list == null || list.Count == 0)
                return;
            foreach (string item in list)
            {
                Items.Add(item);

                // Every name in the list must be a string key in images, since a missing key makes
                // the Dictionary indexer throw KeyNotFoundException.
                ImageCache[item] = images[item];
            }
        }

        /// <summary>
        /// Removes the items whose positions are given in layerlist, together with their cached
        /// images.
        /// </summary>
        public void UpdateNames(ArrayList layerlist)
        {
            if (layerlist == null || layerlist.Count == 0 || Items == null || Items.Count <= 0)
                return;
            // Sorting changes the caller's list in place. It puts the smallest index first and the
            // largest last, so the two bound checks below cover the whole list.
            layerlist.Sort();
            if ((int)layerlist[0] >= Items.Count)
                return;

            if ((int)layerlist[layerlist.Count - 1] >= Items.Count)
                return;
            ClearSelectionIndices();
            // Names are collected before anything is removed, because removing by position would
            // shift the later positions. With Items a, b, c and layerlist 2, 0, the names a and c
            // are collected and only b remains.
            ArrayList checkindexes = new ArrayList();
            foreach (int index in layerlist)
            {
                checkindexes.Add(Items[index]);
            }
            HashSet<string> uiIndices = CollectVisibleNames();
            // ResetState runs at most once, and only when at least one of the names being removed
            // is currently visible.
            bool needlayout = false;
            foreach (string c in uiIndices)
            {
                if (checkindexes.Contains(c))
                {
                    needlayout = true;
                    break;
                }
            }
            if (needlayout) ResetState();
            foreach (string item in checkindexes)
            {
                Items.Remove(item);
                ImageCache.Remove(item);
            }
        }

        public void LoadImage(byte[] backgroundbyte)
        {
            BitmapImage backgroundimg = GeometryHelper.ResizeImageFile(backgroundbyte);

            // When ResizeImageFile returns null, ImageBytes, BackgroundImage and CachedBitmap all
            // keep their earlier values.
            if (backgroundimg != null)
            {
                this.ImageBytes = backgroundbyte;
                BackgroundImage = backgroundimg;
                RenderImage();
            }
        }

        public void RenderImage()
        {
            if (BackgroundImage == null)
            {
                // Without a background there is no mask, so any earlier cached bitmap is dropped.
                CachedBitmap = null;
                return;
            }
            RenderTargetBitmap bitmap = RenderScaledBitmap();
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                var rect = new System.Windows.Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
                // An opaque white rectangle is drawn under the background image across the whole
                // target.
                dc.DrawGeometry(new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255)), null, new RectangleGeometry(rect));
                if (null != BackgroundImage)
                    dc.DrawImage(BackgroundImage, new System.Windows.Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight));
            }
            bitmap.Render(visual);
            var maskBytes = GeometryHelper.ToByteArray(bitmap);
            // Pixels are read as four bytes each, with alpha at offset 3. On a target 10 pixels
            // wide the stride is 40, so pixel x 2, y 1 starts at byte 48 and its alpha is byte 51.
            var stride = bitmap.PixelWidth * 4;
            // The mask is drawn onto a second target from RenderScaledBitmap, not onto the bitmap
            // that was read.
            RenderTargetBitmap maskBitmap = RenderScaledBitmap();
            DrawingVisual drawVisual = new DrawingVisual();
            using (DrawingContext dc = drawVisual.RenderOpen())
            {
                for (int x = 0; x < bitmap.PixelWidth; x++)
                {
                    for (int y = 0; y < bitmap.PixelHeight; y++)
                    {
                        var index = (y * stride) + 4 * x;
                        var alpha = maskBytes[index + 3];
                        // Each pixel becomes a 1 by 1 black rectangle whose alpha is the source
                        // alpha inverted, so a source alpha of 255 gives a fully transparent mask
                        // pixel and 0 gives an opaque one.
                        dc.DrawRectangle(
                            new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(255 - alpha), 0, 0, 0)),
                            null,
                            new System.Windows.Rect(new System.Windows.Point(x, y), new System.Windows.Size(1, 1)));
                    }
                }
            }
            maskBitmap.Render(drawVisual);
            CachedBitmap = maskBitmap;
        }

        public void PersistItems()
        {
            // Nothing is logged unless both Keys and Frames are set.
            if (Keys != null)
            {
                if (Frames != null)
                {
                    RankedEntryComparer comparer = new RankedEntryComparer();
                    // The comparer is given Frames so it can order Keys, which hold positions into
                    // Frames. Each key then produces one log line built from a string-table format
                    // and that frame's name.
                    comparer.SetEntries(Frames);
                    Keys.Sort(comparer);
                    foreach (int index in Keys)
                    {
                        GeometryHelper.WriteLog(string.Format(StringTable.GetString(27814), (object)Frames[index].Name));
                    }
                }
            }
        }
        public void AddTextItem()
        {
            ClearSelectionIndices();
            if (Children.Count > 0)
            {
                // The new item clones the last item and inherits its style. A fresh item takes the
                // base height and width.
                CanvasItem last = (CanvasItem)Children[Children.Count - 1];
                Children.Add(last.Clone());
            }
            else
            {
                Children.Add(new CanvasItem(Width, Height));
            }
            // While TextLocked is set, selection stays on the current item.
            if (!TextLocked)
            {
                // The new item is always the last child, so selecting it means pointing at Count
                // minus 1.
                CurrentIndex = Children.Count - 1;
            }
        }
        public void CopyCurrentItem()
        {
            // A negative CurrentIndex means nothing is selected, so no copy is made.
            if (CurrentIndex >= 0)
            {
                int index = CurrentIndex;
                CanvasItem current = (CanvasItem)Children[index];
                CanvasItem copy = current.Clone();
                // The copy keeps the original's style, but a string-table suffix is added to its
                // text.
                copy.text = current.text + StringTable.GetString(27819);
                // The copy is appended at the end, not placed after the current item.
                Children.Add(copy);
                if (!TextLocked)
                {
                    CurrentIndex = Children.Count - 1;
                }
            }
        }
        public void RemoveCurrentItem()
        {
            if (CurrentIndex >= 0)
            {
                // The index is saved before ClearSelectedItem, so the removal uses the selection
                // as it was before it was cleared.
                int index = CurrentIndex;
                ClearSelectedItem();
                Children.RemoveAt(index);
            }
        }
        public void SetAlignment(int textalignmentint)
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                // Values 0 to 3 map to Left, Center, Right and Justify. Any other value leaves the
                // alignment unchanged.
                if (textalignmentint == 0)
                {
                    text.textalignment = System.Windows.TextAlignment.Left;
                }
                else if (textalignmentint == 1)
                {
                    text.textalignment = System.Windows.TextAlignment.Center;
                }
                else if (textalignmentint == 2)
                {
                    text.textalignment = System.Windows.TextAlignment.Right;
                }
                else if (textalignmentint == 3)
                {
                    text.textalignment = System.Windows.TextAlignment.Justify;
                }
            }
        }
        public void SetForeground(System.Windows.Media.Color fontcolor)
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                text.fontcolor = fontcolor;
            }
        }
        public void SetFontSize(double fontsize)
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                text.fontsize = fontsize;
            }
        }
        public void SetBackground(System.Windows.Media.Color backgroundcolor)
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                text.backgroundcolor = backgroundcolor;
            }
        }
        public void SetSpacing(double spacing)
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                text.spacing = spacing;
            }
        }
        public void IncreaseBorderSize()
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                // Each call adds 0.1 to the border width of the current item.
                text.fontbordersize = text.fontbordersize + 0.1;
            }
        }
        public void DecreaseBorderSize()
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                // Each call subtracts 0.1 from the border width of the current item.
                text.fontbordersize = text.fontbordersize - 0.1;
            }
        }
        public void ResetBorderSize()
        {
            CanvasItem text = GetCurrentItem();
            if (text != null)
            {
                // Setting the value to exactly 0.0 also clears any rounding left by the 0.1 steps.
                text.fontbordersize = 0.0;
            }
        }
    }
}
