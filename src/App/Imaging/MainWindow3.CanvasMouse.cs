/*
 * Draws the window's canvas and turns list drags, drops and mouse input on the drawing view into
 * calls on the document. RenderContent rebuilds the visuals: a clipped layer that the document
 * renders into, with an overlay on top that shades everything outside a frame taken from
 * lastBounds. A drag from the list sends the marker "UTF8V1" followed by "|index" for each
 * selected row, and the drop handler splits that back into row indices for CommitSelection. The
 * drop, mouse-down and mouse-move paths each shift the pointer by ComputeRotatedOrigin and size it
 * from ComputeViewBounds times scale before calling the document.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

using System.Resources;

namespace App.Imaging
{
    public partial class MainWindow3 : Window
    {
        /// <summary>
        /// Clears and refills the given collection on each call, so it holds one root visual: a
        /// container offset to the view bounds that holds the document layer and the shading
        /// overlay.
        /// </summary>
        public void RenderContent(VisualCollection visuals, double width, double height)
        {
            visuals.Clear();
            DrawingVisual root = new DrawingVisual();

            Rect bounds = ComputeViewBounds(new Rect(PackedData.ReadDouble(5696), PackedData.ReadDouble(5704), width, height));
            // The field keeps the bounds from the most recent render.
            clipRect = bounds;
            Rect area = new Rect(PackedData.ReadDouble(5712), PackedData.ReadDouble(5720), bounds.Width, bounds.Height);

            ContainerVisual container = new ContainerVisual();
            // The offset moves both children together, so the layer and overlay draw in
            // coordinates relative to the top-left of the bounds.
            container.Offset = new Vector(bounds.X, bounds.Y);

            ContainerVisual layer = new ContainerVisual();
            // The clip is the size of the bounds, so document drawing outside the view is cut off.
            layer.Clip = new RectangleGeometry(new Rect(PackedData.ReadDouble(5728), PackedData.ReadDouble(5736), bounds.Width, bounds.Height));
            document.RenderLayer(layer, bounds.Width, bounds.Height, PackedData.ReadDouble(5744), PackedData.ReadInt(5752) != 0);

            DrawingVisual overlay = new DrawingVisual();
            using (DrawingContext dc = overlay.RenderOpen())
            {
                // lastBounds is scaled as fractions of the area: with an area of 400x300 and
                // lastBounds (0.25, 0.1, 0.5, 0.8), the frame is (100, 30, 200, 240).
                Rect frame = new Rect(area.Width * lastBounds.X, area.Height * lastBounds.Y, area.Width * lastBounds.Width, area.Height * lastBounds.Height);
                Geometry outer = new RectangleGeometry(area);
                Geometry inner = new RectangleGeometry(frame);
                // Exclude subtracts the frame from the area, leaving a ring that is filled while
                // the framed part stays clear.
                Geometry shade = new CombinedGeometry(GeometryCombineMode.Exclude, outer, inner);
                dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(
                    (byte)PackedData.ReadInt(5760),
                    (byte)PackedData.ReadInt(5764),
                    (byte)PackedData.ReadInt(5768),
                    (byte)PackedData.ReadInt(5772))), null, shade);
                // A null brush draws only the white outline of the frame.
                dc.DrawRectangle(null, new Pen(Brushes.White, PackedData.ReadDouble(5776)), frame);
            }

            // The layer is added before the overlay, so the overlay draws on top of it.
            container.Children.Add(layer);
            container.Children.Add(overlay);
            root.Children.Add(container);
            visuals.Add(root);
        }

        private void onScreenDrawingView_Drop(object sender, DragEventArgs e)
        {
            // Only string payloads are handled; any other drop is ignored.
            if (e.Data.GetDataPresent(DataFormats.StringFormat))
            {
                string dividedFilename = (string)e.Data.GetData(DataFormats.StringFormat);
                if (dividedFilename != null) {
                    if (dividedFilename.Length > 0)
                    {
                        // Contains accepts the marker anywhere in the text, not only at its start.
                        if (dividedFilename.Contains("UTF8V1"))
                        {
                            GeometryHelper.WriteDbg(dividedFilename);

                            // 分割した状態で受け取る
                            string[] parts = dividedFilename.Split('|');

                            // 何かの際にpartsが空となることがあるので確認して処理する 
                            for (int i = 0; i < parts.Length; i = i + 1) {
                                // Each part is URL-unescaped; parts holding only digits, as the
                                // list drag sends, come out unchanged.
                                parts[i] = Uri.UnescapeDataString(parts[i]);
                            }

                            // Fewer than 2 parts leaves the drop ignored.
                            if (parts.Length >= 2) {

                                try
                                {
                                    List<int> file_page = new List<int>();

                                    // Every part after the marker is read, one row index each.
                                    for (int i = 1; i < parts.Length; i=i+1) {
                                        // A part that isn't a valid integer, such as an empty part
                                        // left by a trailing '|', throws here, and the empty catch
                                        // below drops the whole list without placing anything.
                                        int file_path = int.Parse(parts[i]);
                                        file_page.Add(file_path);
                                    }

                                    // The position is taken relative to BusyOverlay, the same
                                    // space the mouse handlers use.
                                    Point pos = e.GetPosition(BusyOverlay);

                                    object[] args = { "drag_drop_image_same_view:", pos.X, StringTable.GetString(15888), pos.Y };
                                    GeometryHelper.WriteDbg(string.Concat(args));

                                    CommitSelection(file_page, pos, BusyOverlay.ActualWidth, BusyOverlay.ActualHeight);

                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While the left button is held over the list, this starts a drag that carries the
        /// positions of the selected rows.
        /// </summary>
        private void imageBrowser_MouseMove(object sender, MouseEventArgs e)
        {
            if (sender != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    ListBox list = (ListBox)sender;
                    if (list != null)
                    {

                        // ドラッグ開始
                        if (list.SelectedItems.Count > 0)
                        {
                            List<int> file_page = new List<int>();

                            string artdir = "";

                            int i = 0;
                            // Rows are scanned in list order, so indices come out ascending, not
                            // in selection order. With rows 0 and 3 selected, the payload is
                            // "UTF8V1|0|3" and the drop gets parts "UTF8V1", "0", "3".
                            while (i < list.Items.Count) {
                                object item = list.Items[i];

                                if (list.SelectedItems.Contains(item))
                                {
                                    file_page.Add(i);

                                    artdir = artdir + "|" + i;
                                }
                                
                                i = i + 1;
                            }

                            // DoDragDrop runs its drag loop until the drop ends. The string is
                            // sent as plain text, which the drop handler reads back in
                            // StringFormat.
                            DragDropEffects dragdropEffects = DragDrop.DoDragDrop(
                                list,
                                "UTF8V1" + artdir,
                                DragDropEffects.Copy);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places the dropped rows at the pointer on the document, after converting the position
        /// and size the same way the mouse handlers do.
        /// </summary>
        private void CommitSelection(List<int> file_page, Point pos, double cwidth, double cheight)
        {
            // Items are placed only once the collage is generated (NotGenerated is false).
            // Otherwise a warning is shown and nothing changes.
            if (!document.NotGenerated)
            {
                // State is saved before the document is changed.
                SaveState(PackedData.ReadInt(5860) != 0, PackedData.ReadInt(5864) != 0, StringTable.GetString(15932));

                // ウィンドウ座標→WatermarkのBaitmap座標変換
                Point origin = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(5868), PackedData.ReadDouble(5876), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
                Rect erect = ComputeViewBounds(new Rect(PackedData.ReadDouble(5884), PackedData.ReadDouble(5892), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
                // The base size is the view bounds scaled: bounds 800 wide at scale 0.5 give a
                // baseWidth of 400.
                double baseWidth = erect.Width * scale;
                double baseHeight = erect.Height * scale;
                // The pointer position is shifted by the rotated origin so it lands in the
                // document's coordinate space.
                Point base2pos = new Point(pos.X + origin.X, pos.Y + origin.Y);

                // watermarkの座標に追加
                document.DropImages(base2pos, baseWidth, baseHeight, file_page);

                BusyOverlay.InvalidateVisual();
                UpdateFromSettings();
                UpdateControlStates();
                ClearOverlay();
                // The return skips the warning, which is shown only when the document is not
                // generated.
                return;
            }

            MessageBox.Show(this, "Invalid", "No Saved map", MessageBoxButton.OK, MessageBoxImage.Warning); 
        }


        /// <summary>
        /// State is saved on every left press before the document handles it, even if the press
        /// changes nothing.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SaveState(PackedData.ReadInt(5908) != 0, PackedData.ReadInt(5912) != 0, StringTable.GetString(16109));
            // IsAnimating is set true here and isn't cleared in this handler.
            document.IsAnimating = true;

            Point pos = e.GetPosition(BusyOverlay);

            Point origin = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(5920), PackedData.ReadDouble(5928), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            Rect erect = ComputeViewBounds(new Rect(PackedData.ReadDouble(5936), PackedData.ReadDouble(5944), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            double baseWidth = erect.Width * scale;
            double baseHeight = erect.Height * scale;
            Point base2pos = new Point(pos.X + origin.X, pos.Y + origin.Y);

            document.HandleMouseDown(BusyOverlay, base2pos, baseWidth, baseHeight, e);

            // If the document's selected image index differs from the stored value, the second tab
            // opens. Otherwise, if CurrentIndex differs from its stored value, the second tab
            // opens and InputBox gets focus.
            if (document.SelectedImageIndex != PackedData.ReadInt(5952))
            {
                mainTabs.SelectedIndex = 1;
            }
            else if (document.CurrentIndex != PackedData.ReadInt(5960))  
            {
                mainTabs.SelectedIndex = 1;
                InputBox.Focus();
            }

            // The overlay is redrawn and the controls refreshed after each press.
            BusyOverlay.InvalidateVisual();
            UpdateFromSettings();
            UpdateControlStates();
            ClearOverlay();
        }

        /// <summary>
        /// The converted position is computed on every move. Moving with the left button held edits
        /// the document, and moving without it only updates the hover.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(BusyOverlay);

            Point origin = ComputeRotatedOrigin(new Rect(PackedData.ReadDouble(5968), PackedData.ReadDouble(5976), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            Rect erect = ComputeViewBounds(new Rect(PackedData.ReadDouble(5984), PackedData.ReadDouble(5992), BusyOverlay.ActualWidth, BusyOverlay.ActualHeight));
            double baseWidth = erect.Width * scale;
            double baseHeight = erect.Height * scale;

            Point base2pos = new Point(pos.X + origin.X, pos.Y + origin.Y);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // SaveState runs on each move event while the button is held, not once per drag.
                SaveState(PackedData.ReadInt(6004) != 0, PackedData.ReadInt(6008) != 0, StringTable.GetString(16188));
                document.HandleMove(BusyOverlay, base2pos, baseWidth, baseHeight);

                BusyOverlay.InvalidateVisual();
            }
            else
            {
                // The hover update does not invalidate BusyOverlay.
                document.UpdateHover(BusyOverlay, base2pos, baseWidth, baseHeight);
            }
        }

    }
}
