/*
 * Keeps a list of picture tiles that can be freely placed on top of a word-search grid, and draws,
 * edits and saves them. GenerateLayout builds the grid's keys and gives each key a shuffled
 * picture, rotated at random. RenderLayer, RenderTiles and RenderGrid draw the grid lines, the
 * tiles and the handles of the selected tile. The mouse handlers move, rotate and scale the
 * selected tile in place. Points, SelectedImageIndex and the handle positions that OnResized
 * computes are shared by these methods, so OnResized has to run again whenever the selection or
 * the tile's place changes. ToDictionary and ReadState round-trip the tiles and their settings,
 * and ReadState clamps the size settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace App.Imaging
{
    /// <summary>
    /// Builds on WordSearchBoard, reusing its grid (RowCount, ColumnCount, scale), its Keys, Frames
    /// and EntriesById, and its selection and drag state, and adds a free list of tiles drawn over
    /// it.
    /// </summary>
    class SplineCurve : WordSearchBoard
    {
        /// <summary>
        /// Order here is draw order: later tiles are painted over earlier ones. Code throughout
        /// casts the elements to ViewState, so entries must be of that type.
        /// </summary>
        public List<Cell> Points;
        /// <summary>
        /// Fill colour of the frame drawn behind each image when the scaled border width passes the
        /// threshold in RenderTiles.
        /// </summary>
        public Color LineColor;
        /// <summary>
        /// Frame width as a fraction of one grid cell's diagonal; RenderTiles multiplies it by that
        /// diagonal.
        /// </summary>
        public double BorderWidth;
        /// <summary>
        /// Image diagonal as a fraction of one grid cell's diagonal; HitTest and RenderTiles scale
        /// each picture by it in the same way.
        /// </summary>
        public double TileSize;
        /// <summary>
        /// Passed to MapIndexToValue each time a tilt is chosen, in GenerateLayout, DropImages and
        /// UpdatePointValues.
        /// </summary>
        public int RotationRange;
        /// <summary>
        /// Decides whether RenderTiles builds a DropShadowEffect and attaches it to each tile
        /// visual.
        /// </summary>
        public bool ShowShadow;
        /// <summary>
        /// Shadow offsets and blur are scaled by canvas width in RenderTiles, so they are kept
        /// relative to a reference width rather than in pixels.
        /// </summary>
        public double ShadowOffsetX;
        public double ShadowOffsetY;
        public double ShadowBlurRadius;
        /// <summary>
        /// Defaults come from PackedData; ReadState later clamps BorderWidth, TileSize and RotationRange but not
        /// the shadow values.
        /// </summary>
        public SplineCurve() : base()
        {
            // The series type name comes from StringTable, like every key and message string in
            // this class.
            SeriesType = StringTable.GetString(10858);
            Points = new List<Cell>();
            // Color.FromArgb takes alpha first, so the four stored bytes are read as alpha, red,
            // green and blue in that order.
            LineColor = Color.FromArgb((byte)PackedData.ReadInt(15152), (byte)PackedData.ReadInt(15156), (byte)PackedData.ReadInt(15160), (byte)PackedData.ReadInt(15164));
            BorderWidth = PackedData.ReadDouble(15168);
            TileSize = PackedData.ReadDouble(15176);
            RotationRange = PackedData.ReadInt(15184);
            ShowShadow = PackedData.ReadInt(15188) != 0;
            ShadowOffsetX = PackedData.ReadDouble(15192);
            ShadowOffsetY = PackedData.ReadDouble(15200);
            ShadowBlurRadius = PackedData.ReadDouble(15208);
        }
        /// <summary>
        /// These six getters return the bounds that ReadState clamps against. A value under the
        /// minimum is raised to it before the maximum check runs.
        /// </summary>
        public double GetBorderWidthMin()
        {
            return PackedData.ReadDouble(14232);
        }
        public double GetBorderWidthMax()
        {
            return PackedData.ReadDouble(14240);
        }
        public double GetTileSizeMin()
        {
            return PackedData.ReadDouble(14248);
        }
        public double GetTileSizeMax()
        {
            return PackedData.ReadDouble(14256);
        }
        public int GetRotationRangeMin()
        {
            return PackedData.ReadInt(14264);
        }
        public int GetRotationRangeMax()
        {
            return PackedData.ReadInt(14268);
        }
        /// <summary>
        /// Picks one of three stored values. Only when Mode equals the stored value does the
        /// selected flag matter; otherwise the result is the same for both flags.
        /// </summary>
        public override double Evaluate(bool selected)
        {
            if ((int)Mode == PackedData.ReadInt(14272))
            {
                if (selected)
                {
                    return PackedData.ReadDouble(14276);
                }
                return PackedData.ReadDouble(14284);
            }
            return PackedData.ReadDouble(14292);
        }
        /// <summary>
        /// The count is a fixed stored value and does not depend on Points.
        /// </summary>
        public override int GetCount()
        {
            return PackedData.ReadInt(14300);
        }
        /// <summary>
        /// Counts distinct picture sources, so two tiles showing the same picture count once.
        /// Hidden tiles, and every tile while NotGenerated is set, count as none.
        /// </summary>
        public override int CountDistinctNames()
        {
            return CollectVisibleNames().Count;
        }
        public override HashSet<string> CollectVisibleNames()
        {
            HashSet<string> names = new HashSet<string>();
            // While NotGenerated is set no names are reported; RenderTiles and DropImages
            // likewise add or draw no tiles then.
            if (!NotGenerated)
            {
                foreach (var point in Points)
                {
                    if (!point.IsHidden())
                        names.Add(point.Source);
                }
            }
            return names;
        }
        /// <summary>
        /// Counts every tile, hidden ones included, whatever NotGenerated is, so the result can
        /// exceed CountDistinctNames.
        /// </summary>
        public override int CountEntries()
        {
            return Points.Count;
        }
        /// <summary>
        /// Walks Points from the end toward the start, so the tile drawn last, the one on top, wins
        /// where tiles overlap. Each tile's transform is inverted to carry the pointer into the
        /// tile's own unrotated frame, and the pointer is then tested against the image rectangle
        /// only, without the frame border. The stored value at the end is returned when no tile is
        /// hit.
        /// </summary>
        public override int HitTest(Point position, double width, double height)
        {
            // Cell size and diagonal are worked out exactly as in RenderTiles, so the hit area
            // matches the drawn size.
            double rowHeight = height / RowCount;
            double columnWidth = scale * rowHeight;
            double diagonal = Math.Sqrt(rowHeight * rowHeight + columnWidth * columnWidth);
            double tileSize = diagonal * TileSize;
            int index;
            // Starts at Points.Count less a stored value and steps downward, stopping at the
            // stored lower bound.
            for (index = Points.Count - PackedData.ReadInt(14304); index >= PackedData.ReadInt(14336); index -= PackedData.ReadInt(14332))
            {
                ViewState point = (ViewState)Points[index];
                // The image is loaded only to learn its pixel width and height, which set the
                // tile's scaled size.
                BitmapImage image = LoadImage(point.Source, PackedData.ReadInt(14308) != 0, PackedData.ReadInt(14312));
                // Rotate first, then translate. This equals RenderTiles pushing the translation
                // and then the rotation, because a transform pushed later applies to the content
                // first.
                TransformGroup transform = new TransformGroup();
                transform.Children.Add(new RotateTransform(point.Rotation));
                transform.Children.Add(new TranslateTransform(width * point.Origin.X, height * point.Origin.Y));
                // Rotation and translation can always be inverted, so Inverse exists and gives the
                // pointer in tile-local coordinates.
                Point localPosition = transform.Inverse.Transform(position);
                // Scales the picture so its diagonal equals tileSize, then applies the tile's own
                // Scale. Example: a 400×300 image has diagonal 500; tileSize 250 gives 0.5, and
                // Scale 1.2 makes it 0.6, so 240×180.
                double imageScale = Math.Sqrt(tileSize * tileSize / (image.Width * image.Width + image.Height * image.Height)) * point.Scale;
                double imageWidth = image.Width * imageScale;
                double imageHeight = image.Height * imageScale;
                // The rectangle's corner is set from stored fractions of the scaled size, relative
                // to the tile origin. RenderTiles builds imageRect from its own stored fractions,
                // and clicks land on the drawn picture only while the two agree.
                Rect bounds = new Rect(PackedData.ReadDouble(14316) * imageWidth, PackedData.ReadDouble(14324) * imageHeight, imageWidth, imageHeight);
                Geometry geometry = new RectangleGeometry(bounds);
                if (geometry.FillContains(localPosition))
                {
                    return index;
                }
            }
            return PackedData.ReadInt(14340);
        }

        /// <summary>
        /// Turns the selected tile's fractional origin into pixels and from it places four handle
        /// points. RenderGrid draws the fit icon at PanStart and the rotate icon at PanEnd, and
        /// OnMouseDown tests the pointer against rectangles at those two points. They are pixel
        /// positions, so they go stale when the canvas size or the tile's place changes.
        /// </summary>
        public override void OnResized(double width, double height)
        {
            // Without a selection the handle points keep whatever values they had.
            if (SelectedImageIndex < PackedData.ReadInt(14344))
                return;
            ViewState point = (ViewState)Points[SelectedImageIndex];
            Point position = new Point();
            position.X = point.Origin.X * width;
            position.Y = point.Origin.Y * height;
            // The branch depends on how near the tile origin lies to the right edge; the two
            // branches differ in adding versus subtracting the horizontal offsets.
            if (position.X < width - PackedData.ReadDouble(14348))
            {
                // Each handle's vertical position comes from its own icon height divided by a
                // stored value, so icons of different heights line up differently.
                PanStart = new Point(position.X + PackedData.ReadDouble(14356), position.Y - IconFit.Height / PackedData.ReadDouble(14364));
                PanEnd = new Point(position.X + PackedData.ReadDouble(14372), position.Y - IconRotateRight.Height / PackedData.ReadDouble(14380));
                MinPoint = new Point(position.X + PackedData.ReadDouble(14388), position.Y - IconZoomIn.Height / PackedData.ReadDouble(14396));
                MaxPoint = new Point(position.X + PackedData.ReadDouble(14404), position.Y - IconZoomOut.Height / PackedData.ReadDouble(14412));
            }
            else
            {
                PanStart = new Point(position.X - PackedData.ReadDouble(14420), position.Y - IconFit.Height / PackedData.ReadDouble(14428));
                PanEnd = new Point(position.X - PackedData.ReadDouble(14436), position.Y - IconRotateRight.Height / PackedData.ReadDouble(14444));
                MinPoint = new Point(position.X - PackedData.ReadDouble(14452), position.Y - IconZoomIn.Height / PackedData.ReadDouble(14460));
                MaxPoint = new Point(position.X - PackedData.ReadDouble(14468), position.Y - IconZoomOut.Height / PackedData.ReadDouble(14476));
            }
        }

        /// <summary>
        /// The base class writes its fields into the same dictionary first, then this adds its own,
        /// and the same instance passed in is returned. The StringTable ids used here are the ones
        /// ReadState looks up, so the two methods must change together. isExport only reaches the
        /// base call.
        /// </summary>
        public override Dictionary<object, object> ToDictionary(Dictionary<object, object> data, bool isExport)
        {
            base.ToDictionary(data, isExport);
            data[StringTable.GetString(26612)] = GeometryHelper.ColorToDictionary(LineColor);
            // The tiles' ToData results go in Points order, which keeps draw order through a save
            // and a load.
            ArrayList points = new ArrayList();
            foreach (var point in Points)
            {
                points.Add(point.ToData());
            }
            data[StringTable.GetString(26623)] = points;
            data[StringTable.GetString(26636)] = BorderWidth;
            data[StringTable.GetString(26647)] = TileSize;
            data[StringTable.GetString(26658)] = RotationRange;
            data[StringTable.GetString(26669)] = ShowShadow;
            data[StringTable.GetString(26676)] = ShadowOffsetX;
            data[StringTable.GetString(26681)] = ShadowOffsetY;
            data[StringTable.GetString(26686)] = ShadowBlurRadius;
            return data;
        }

        /// <summary>
        /// Restores the base state first, then the colour and the tiles, then each setting. A
        /// setting whose key is absent keeps its current value.
        /// </summary>
        public override void ReadState(Dictionary<object, object> data)
        {
            base.ReadState(data);
            // When the key is missing, LineColor keeps its constructor default or an earlier
            // value.
            if (data.ContainsKey(StringTable.GetString(26612)))
            {
                // The stored value is cast to a Json.NET JObject, so a plain dictionary in its
                // place throws InvalidCastException.
                LineColor = GeometryHelper.DictionaryToColor(((JObject)data[StringTable.GetString(26612)]).ToObject<Dictionary<object, object>>());
            }
            // Tiles are cleared before either format is read, so earlier tiles never survive a
            // load.
            Points.Clear();
            // Two layouts are accepted: full tile objects under one key, or, when that key is
            // absent, a list of ids that are looked up in EntriesById.
            if (data.ContainsKey(StringTable.GetString(26623)))
            {
                JArray pointArray = (JArray)data[StringTable.GetString(26623)];
                if (pointArray != null)
                {
                    foreach (JToken token in pointArray)
                    {
                        JObject pointObject = (JObject)token;
                        // CreateCell yields a ViewState, which the later casts in this class rely
                        // on.
                        Cell point = CreateCell();
                        point.Deserialize(pointObject.ToObject<Dictionary<object, object>>());
                        Points.Add(point);
                    }
                }
            }
            else
            {
                List<int> ids = new List<int>();
                // Each id token is read in its string form and parsed with Convert.ToInt32, so
                // both "12" and 12 give 12.
                JArray idArray = (JArray)data[StringTable.GetString(26693)];
                if (idArray != null)
                {
                    foreach (JToken token in idArray)
                    {
                        JValue idValue = (JValue)token;
                        ids.Add(Convert.ToInt32(idValue.ToObject<string>()));
                    }
                }
                foreach (var id in ids)
                {
                    // Slots that come back null are skipped, so the tile list can end up shorter
                    // than the id list.
                    var point = EntriesById[id];
                    if (point != null)
                    {
                        Points.Add(point);
                    }
                }
            }
            // For each size setting, the stored value replaces the current one when present, and
            // the clamp then runs either way, so a default outside the bounds is pulled in too.
            // Example: a loaded 0.5 with maximum 0.2 becomes 0.2.
            if (data.ContainsKey(StringTable.GetString(26636)))
            {
                BorderWidth = Convert.ToDouble(data[StringTable.GetString(26636)]);
            }
            if (BorderWidth < GetBorderWidthMin())
            {
                BorderWidth = GetBorderWidthMin();
            }
            if (BorderWidth > GetBorderWidthMax())
            {
                BorderWidth = GetBorderWidthMax();
            }
            if (data.ContainsKey(StringTable.GetString(26647)))
            {
                TileSize = Convert.ToDouble(data[StringTable.GetString(26647)]);
            }
            if (TileSize < GetTileSizeMin())
            {
                TileSize = GetTileSizeMin();
            }
            if (TileSize > GetTileSizeMax())
            {
                TileSize = GetTileSizeMax();
            }
            if (data.ContainsKey(StringTable.GetString(26658)))
            {
                // The stored value must be a boxed long. Unboxing any other type, such as int or
                // double, throws InvalidCastException, and a long outside int range is truncated
                // by the unchecked cast.
                RotationRange = (int)(long)data[StringTable.GetString(26658)];
            }
            if (RotationRange < GetRotationRangeMin())
            {
                RotationRange = GetRotationRangeMin();
            }
            if (RotationRange > GetRotationRangeMax())
            {
                RotationRange = GetRotationRangeMax();
            }
            if (data.ContainsKey(StringTable.GetString(26669)))
            {
                // Unboxed straight to bool, so a stored value of any other type throws
                // InvalidCastException.
                ShowShadow = (bool)data[StringTable.GetString(26669)];
            }
            if (data.ContainsKey(StringTable.GetString(26676)))
            {
                ShadowOffsetX = Convert.ToDouble(data[StringTable.GetString(26676)]);
            }
            if (data.ContainsKey(StringTable.GetString(26681)))
            {
                ShadowOffsetY = Convert.ToDouble(data[StringTable.GetString(26681)]);
            }
            if (data.ContainsKey(StringTable.GetString(26686)))
            {
                ShadowBlurRadius = Convert.ToDouble(data[StringTable.GetString(26686)]);
            }
        }

        /// <summary>
        /// Despite its name, this deletes the selected tile when there is one. It returns one of
        /// two stored flags depending on whether a tile was removed.
        /// </summary>
        public override bool IsReady()
        {
            // With a tile selected, removes it. RemoveAt shifts later tiles down one index, so
            // SelectedImageIndex then names the following tile or lies past the end.
            if (SelectedImageIndex >= PackedData.ReadInt(14484))
            {
                Points.RemoveAt(SelectedImageIndex);
                ClearSelectedImage();
                // When the stored minimum count is reached, ResetState clears the base state and
                // the remaining tiles as well.
                if (Points.Count <= PackedData.ReadInt(14488))
                {
                    ResetState();
                }
                return PackedData.ReadInt(14492) != 0;
            }
            return PackedData.ReadInt(14496) != 0;
        }
        /// <summary>
        /// Moving to the end of Points draws the tile last, over the others, and makes HitTest find
        /// it first; SelectedImageIndex follows so the same tile stays selected.
        /// </summary>
        public void MoveSelectedPointToEnd()
        {
            if (SelectedImageIndex >= PackedData.ReadInt(14500))
            {
                // The tile is read before RemoveAt, because removal shifts the later entries down
                // and the index would then name another tile.
                ViewState point = (ViewState)Points[SelectedImageIndex];
                Points.RemoveAt(SelectedImageIndex);
                Points.Add(point);
                SelectedImageIndex = Points.Count - PackedData.ReadInt(14504);
            }
        }
        /// <summary>
        /// Moves the selected tile to a stored slot. HitTest walks the list from the end, so the
        /// new slot changes both which tile draws on top and which tile takes a click.
        /// </summary>
        public void MoveSelectedPointToFront()
        {
            if (SelectedImageIndex >= PackedData.ReadInt(14508))
            {
                ViewState point = (ViewState)Points[SelectedImageIndex];
                // The tile is removed first, so the insert position counts from the shortened
                // list.
                Points.RemoveAt(SelectedImageIndex);
                // The insert position and the new SelectedImageIndex must name the same slot, or the selection
                // jumps to another tile.
                Points.Insert(PackedData.ReadInt(14512), point);
                SelectedImageIndex = PackedData.ReadInt(14516);
            }
        }
        /// <summary>
        /// Every tile this class creates itself is a ViewState, matching the casts on Points
        /// elements.
        /// </summary>
        public override Cell CreateCell()
        {
            return new ViewState();
        }
        /// <summary>
        /// The base state is reset first, then the tiles are dropped.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            Points.Clear();
        }
        /// <summary>
        /// Draws grid lines only on screen; an export gets nothing from this method.
        /// </summary>
        public override void RenderLayer(ContainerVisual container, double width, double height, bool isExport)
        {
            if (!isExport)
            {
                DrawingVisual gridVisual = new DrawingVisual();
                using (DrawingContext context = gridVisual.RenderOpen())
                {
                    double rowHeight = height / RowCount;
                    double columnWidth = scale * rowHeight;
                    // Grid colour and pen thickness are stored constants; the tiles' settings do
                    // not affect them.
                    Color gridColor = Color.FromArgb((byte)PackedData.ReadInt(14520), (byte)PackedData.ReadInt(14524), (byte)PackedData.ReadInt(14528), (byte)PackedData.ReadInt(14532));
                    Pen gridPen = new Pen(new SolidColorBrush(gridColor), PackedData.ReadDouble(14536));
                    // The inclusive bound draws a line at rowHeight × RowCount, which is the
                    // canvas height.
                    for (int row = PackedData.ReadInt(14544); row <= RowCount; row += PackedData.ReadInt(14564))
                    {
                        // Each horizontal line's x endpoints are stored values, not taken from
                        // width.
                        context.DrawLine(gridPen, new Point(PackedData.ReadDouble(14548), rowHeight * row), new Point(PackedData.ReadDouble(14556), rowHeight * row));
                    }
                    // Column spacing follows scale, so the line at ColumnCount need not land on the
                    // right edge.
                    for (int column = PackedData.ReadInt(14568); column <= ColumnCount; column += PackedData.ReadInt(14588))
                    {
                        context.DrawLine(gridPen, new Point(columnWidth * column, PackedData.ReadDouble(14572)), new Point(columnWidth * column, PackedData.ReadDouble(14580)));
                    }
                }
                container.Children.Add(gridVisual);
            }
        }
        /// <summary>
        /// Draws the tiles that fall near the vertical visible band [viewTop, viewTop +
        /// viewHeight]. During an export with a worker it reports progress between progressStart
        /// and progressStart + progressRange.
        /// </summary>
        public override void RenderTiles(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool isExport,
        BackgroundWorker worker, double progressStart, double progressRange)
        {
            // rowHeight divides by RowCount, so an empty grid draws nothing rather than dividing
            // by zero.
            if (RowCount == 0 || ColumnCount == 0)
                return;
            // Nothing is drawn while NotGenerated is set or when the tile count is not above the
            // stored threshold.
            if (Points.Count > PackedData.ReadInt(14592) && !NotGenerated)
            {
                // A single effect object is built here and attached to every tile visual in this
                // call.
                DropShadowEffect shadow = null;
                double shadowExtent = PackedData.ReadDouble(14596);
                if (ShowShadow)
                {
                    shadow = new DropShadowEffect();
                    // Blur and offsets scale with the canvas width over a stored reference width,
                    // so the shadow keeps its proportions at any render size.
                    shadow.BlurRadius = ShadowBlurRadius * PackedData.ReadDouble(14604) * (width / PackedData.ReadDouble(14612));
                    shadow.Opacity = PackedData.ReadDouble(14620);
                    double offsetX = ShadowOffsetX * (width / PackedData.ReadDouble(14628)) * PackedData.ReadDouble(14636);
                    double offsetY = ShadowOffsetY * (width / PackedData.ReadDouble(14644)) * PackedData.ReadDouble(14652);
                    // The larger offset length widens the culling band below, so tiles whose shadow
                    // reaches into view are still drawn.
                    shadowExtent = Math.Max(Math.Abs(offsetX), Math.Abs(offsetY));
                    // Atan2 gives radians, which a stored factor converts into
                    // DropShadowEffect.Direction. ShadowDepth is the offset length, so offsets 3
                    // and 4 give a depth of 5.
                    shadow.Direction = Math.Atan2(offsetY, offsetX) * PackedData.ReadDouble(14660);
                    shadow.ShadowDepth = Math.Sqrt(offsetX * offsetX + offsetY * offsetY);
                    // Export and on-screen drawing use different stored RenderingBias values.
                    if (isExport)
                        shadow.RenderingBias = (RenderingBias)PackedData.ReadInt(14668);
                    else
                        shadow.RenderingBias = (RenderingBias)PackedData.ReadInt(14672);
                }
                double rowHeight = height / RowCount;
                double columnWidth = scale * rowHeight;
                // Tile and frame sizes are fractions of one grid cell's diagonal: TileSize sets the
                // image diagonal, BorderWidth the frame width. Example: height 600, RowCount 4 and
                // scale 1.5 give cells 225×150 with a diagonal near 270.4, so TileSize 0.8 gives a
                // tile diagonal near 216.
                double diagonal = Math.Sqrt(rowHeight * rowHeight + columnWidth * columnWidth);
                double borderWidth = diagonal * BorderWidth;
                double tileSize = diagonal * TileSize;
                // Every tile visited counts, culled ones included, so the reported progress can
                // reach its end.
                int drawn = PackedData.ReadInt(14676);

                for (int index = PackedData.ReadInt(14680); index < Points.Count; index += PackedData.ReadInt(14852))
                {
                    ViewState point = (ViewState)Points[index];
                    drawn += PackedData.ReadInt(14684);
                    if (worker != null && isExport)
                    {
                        // Progress is reported once every (stored constant + Points.Count / stored
                        // divisor) tiles. The division is on integers, so the step grows with
                        // larger lists.
                        if (drawn % (PackedData.ReadInt(14688) + Points.Count / PackedData.ReadInt(14692)) == 0)
                            worker.ReportProgress((int)(progressStart + progressRange * (PackedData.ReadDouble(14696) * drawn / Points.Count)));
                    }
                    // The band spans the frame width, a stored part of tileSize and a stored
                    // multiple of shadowExtent on each side of the tile origin. Only the vertical
                    // direction is tested.
                    double tileBottom = height * point.Origin.Y + borderWidth + PackedData.ReadDouble(14704) * tileSize / PackedData.ReadDouble(14712) + PackedData.ReadDouble(14720) * shadowExtent;
                    double tileTop = height * point.Origin.Y - borderWidth - PackedData.ReadDouble(14728) * tileSize / PackedData.ReadDouble(14736) - PackedData.ReadDouble(14744) * shadowExtent;
                    if (tileBottom < viewTop - PackedData.ReadDouble(14752) || tileTop > viewTop + viewHeight + PackedData.ReadDouble(14760))
                        continue;
                    // The image is loaded only for tiles that pass the culling test.
                    BitmapImage image = LoadImage(point.Source, PackedData.ReadInt(14768) != 0, PackedData.ReadInt(14772));
                    DrawingVisual tileVisual = new DrawingVisual();
                    using (DrawingContext context = tileVisual.RenderOpen())
                    {
                        // Translate then rotate: the picture turns about the tile origin and is
                        // then moved to it, the same result as HitTest's TransformGroup.
                        context.PushTransform(new TranslateTransform(width * point.Origin.X, height * point.Origin.Y));
                        context.PushTransform(new RotateTransform(point.Rotation));
                        double imageScale = Math.Sqrt(tileSize * tileSize / (image.Width * image.Width + image.Height * image.Height)) * point.Scale;
                        double imageWidth = image.Width * imageScale;
                        double imageHeight = image.Height * imageScale;
                        Rect imageRect = new Rect(PackedData.ReadDouble(14776) * imageWidth, PackedData.ReadDouble(14784) * imageHeight, imageWidth, imageHeight);
                        // The frame extends past the image by borderWidth on the left and top, and
                        // its width and height grow by stored multiples of borderWidth.
                        Rect frameRect = new Rect(imageRect.Left - borderWidth, imageRect.Top - borderWidth, imageRect.Width + PackedData.ReadDouble(14792) * borderWidth, imageRect.Height + PackedData.ReadDouble(14800) * borderWidth);
                        // The frame is filled only above the stored threshold, so a tiny border
                        // draws just the image.
                        if (borderWidth > PackedData.ReadDouble(14808))
                        {
                            Geometry frameGeometry = new RectangleGeometry(frameRect);
                            context.DrawGeometry(new SolidColorBrush(LineColor), null, frameGeometry);
                        }
                        DrawImage(context, point.Source, isExport, PackedData.ReadInt(14816) != 0, imageRect, null, PackedData.ReadDouble(14820), PackedData.ReadDouble(14828));
                        // SelectedImageIndex is the index of the selected tile in Points.
                        if (!isExport && SelectedImageIndex == index)
                        {
                            // The selection outline is stroked twice on the frame rectangle, black
                            // and then white over it, with stored pen widths.
                            Geometry selectionGeometry = new RectangleGeometry(frameRect);
                            context.DrawGeometry(null, new Pen(Brushes.Black, PackedData.ReadDouble(14836)), selectionGeometry);
                            context.DrawGeometry(null, new Pen(Brushes.White, PackedData.ReadDouble(14844)), selectionGeometry);
                        }
                    }
                    // The shared shadow effect is set only when ShowShadow is on; otherwise the
                    // variable is null anyway.
                    if (ShowShadow)
                        tileVisual.Effect = shadow;
                    container.Children.Add(tileVisual);
                }
            }
        }

        /// <summary>
        /// Draws the selected tile's handles: the rotate icon at PanEnd, the fit icon at PanStart,
        /// and the delete icon at the tile origin, turned with the tile. It draws nothing on
        /// export, while NotGenerated is set, or without a selection.
        /// </summary>
        public override void RenderGrid(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool isExport)
        {
            if (Points.Count > PackedData.ReadInt(14856))
            {
                if (!NotGenerated && SelectedImageIndex >= PackedData.ReadInt(14860) && !isExport)
                {
                    ViewState point = (ViewState)Points[SelectedImageIndex];
                    // The handle group is drawn when no drag is running, or when DragMode equals
                    // one of two stored values.
                    if (!IsDragging || (int)DragMode == PackedData.ReadInt(14864) || (int)DragMode == PackedData.ReadInt(14868))
                    {
                        Point rotatePosition = PanEnd;
                        // While this drag runs, the icon follows the pointer by LastPoint −
                        // OriginPoint. Point is a struct, so PanEnd itself stays put until
                        // OnResized runs.
                        if (IsDragging && (int)DragMode == PackedData.ReadInt(14872))
                        {
                            rotatePosition.X = rotatePosition.X + (LastPoint.X - OriginPoint.X);
                            rotatePosition.Y = rotatePosition.Y + (LastPoint.Y - OriginPoint.Y);
                        }
                        // During a drag this icon is drawn only when DragMode equals the stored
                        // value.
                        if (!IsDragging || (int)DragMode == PackedData.ReadInt(14876))
                        {
                            DrawingVisual rotateVisual = new DrawingVisual();
                            using (DrawingContext context = rotateVisual.RenderOpen())
                            {
                                context.DrawImage(IconRotateRight, new Rect(rotatePosition.X, rotatePosition.Y, IconRotateRight.Width, IconRotateRight.Height));
                            }
                            container.Children.Add(rotateVisual);
                        }
                        Point fitPosition = PanStart;
                        // The fit icon follows the pointer the same way, shifting a copy of
                        // PanStart.
                        if (IsDragging && (int)DragMode == PackedData.ReadInt(14880))
                        {
                            fitPosition.X = fitPosition.X + (LastPoint.X - OriginPoint.X);
                            fitPosition.Y = fitPosition.Y + (LastPoint.Y - OriginPoint.Y);
                        }
                        if (!IsDragging || (int)DragMode == PackedData.ReadInt(14884))
                        {
                            DrawingVisual fitVisual = new DrawingVisual();
                            using (DrawingContext context = fitVisual.RenderOpen())
                            {
                                context.DrawImage(IconFit, new Rect(fitPosition.X, fitPosition.Y, IconFit.Width, IconFit.Height));
                            }
                            container.Children.Add(fitVisual);
                        }
                        // The delete icon is drawn whenever the handle group is, in the tile's
                        // rotated frame.
                        DrawingVisual deleteVisual = new DrawingVisual();
                        using (DrawingContext context = deleteVisual.RenderOpen())
                        {
                            context.PushTransform(new TranslateTransform(width * point.Origin.X, height * point.Origin.Y));
                            context.PushTransform(new RotateTransform(point.Rotation));
                            // Offset from the tile origin by the icon size over stored divisors.
                            Rect deleteRect = new Rect(-IconDelete.Width / PackedData.ReadDouble(14888), -IconDelete.Height / PackedData.ReadDouble(14896), IconDelete.Width, IconDelete.Height);
                            context.DrawImage(IconDelete, deleteRect);
                        }
                        container.Children.Add(deleteVisual);
                    }
                }
            }
        }
        /// <summary>
        /// Mean width-to-height ratio over Items; GenerateLayout stores it in scale, which sets
        /// column width. Example: ratios 1.5 and 1.0 give 1.25.
        /// </summary>
        public double ComputeAverageLength()
        {
            double ratioSum = PackedData.ReadDouble(14904);
            for (int index = PackedData.ReadInt(14912); index < Items.Count; index += PackedData.ReadInt(14924))
            {
                BitmapImage image = LoadImage((string)Items[index], PackedData.ReadInt(14916) != 0, PackedData.ReadInt(14920));
                ratioSum += image.Width / image.Height;
            }
            // When the sum is not above the stored threshold, for instance with no Items, the
            // stored fallback is returned and Items.Count is never used as a divisor.
            if (ratioSum > PackedData.ReadDouble(14928))
            {
                return ratioSum / Items.Count;
            }
            return PackedData.ReadDouble(14936);
        }
        /// <summary>
        /// Returns a two-entry message dictionary when there is no background image or too few
        /// Items, and null on success. On success, Keys, EntriesById and Points all describe the
        /// new layout.
        /// </summary>
        public override Dictionary<string, string> GenerateLayout(BackgroundWorker worker)
        {
            if (BackgroundImage == null)
            {
                Dictionary<string, string> message = new Dictionary<string, string>();
                message.Add(StringTable.GetString(20589), StringTable.GetString(13296));
                message.Add(StringTable.GetString(20652), StringTable.GetString(13313));
                return message;
            }
            if (Items.Count <= PackedData.ReadInt(14944))
            {
                Dictionary<string, string> message = new Dictionary<string, string>();
                message.Add(StringTable.GetString(20589), StringTable.GetString(26121));
                message.Add(StringTable.GetString(20652), StringTable.GetString(26144));
                return message;
            }
            // PageCount is set to the result of NextPrime(Items.Count), and the next line derives
            // gridSize from it linearly for CanPlaceWord.
            PageCount = NextPrime(Items.Count);
            int gridSize = PackedData.ReadInt(14948) * PageCount + PackedData.ReadInt(14952);
            // Old entries and tiles are dropped before any new ones are built.
            EntriesById.Clear();
            Points.Clear();
            worker.ReportProgress(PackedData.ReadInt(14956));
            double averageRatio = ComputeAverageLength();
            // Column width is scale times row height, so the grid is rebuilt only when the mean
            // picture ratio has changed.
            if (averageRatio != scale)
            {
                scale = averageRatio;
                RebuildGrid(PackedData.ReadInt(14960) != 0);
            }
            BuildPuzzle(worker);
            worker.ReportProgress(PackedData.ReadInt(14964));
            // The shortfall after the first build is the divisor for the growth progress. The loop
            // runs only when it is positive. Example: 10 short at first, 4 short now, gives a
            // fraction of 0.6 of the stored range.
            double missing = Items.Count - Keys.Count;
            // BuildPuzzle repeats after GrowGrid until there are at least as many keys as pictures.
            while (Keys.Count < Items.Count)
            {
                GrowGrid();
                BuildPuzzle(worker);
                if (Keys.Count < Items.Count)
                    worker.ReportProgress((int)(PackedData.ReadDouble(14968) + PackedData.ReadDouble(14976) * (missing - (Items.Count - Keys.Count)) / missing));
            }
            worker.ReportProgress(PackedData.ReadInt(14984));
            // Records which picture went to each key, so CanPlaceWord can check a new choice
            // against earlier ones.
            Dictionary<int, string> placed = new Dictionary<int, string>(RowCount * ColumnCount);
            List<string> sources = new List<string>();
            foreach (string source in Items)
            {
                sources.Add(source);
            }
            // The pictures are shuffled once. Keys then walk this list in a cycle.
            List<string> shuffledSources = GeometryHelper.Shuffle<string>(sources);
            int processed = PackedData.ReadInt(14988);
            int sourceIndex = PackedData.ReadInt(14992);
            foreach (int key in Keys)
            {
                int row = WordSearchBoard.GetRow(key);
                int column = WordSearchBoard.GetColumn(key);
                CachedItem frame = Frames[key];
                // Wraps the index back into range before each key.
                sourceIndex %= shuffledSources.Count;
                string source = shuffledSources[sourceIndex];
                // Steps forward through the shuffled list until CanPlaceWord accepts a picture for
                // this cell.
                while (!CanPlaceWord(source, row, column, placed, gridSize))
                {
                    sourceIndex = (sourceIndex + PackedData.ReadInt(14996)) % shuffledSources.Count;
                    source = shuffledSources[sourceIndex];
                }
                ViewState point = new ViewState(source);
                point.Origin = frame.Position;
                // Each new tile gets its own random tilt from MapIndexToValue.
                point.Rotation = MapIndexToValue(RotationRange);
                EntriesById[key] = point;

                placed.Add(key, source);
                // The next key starts one past the picture just used. Example: with 3 pictures, 5
                // keys and every choice accepted, the indices run 0, 1, 2, 0, 1.
                sourceIndex = (sourceIndex + PackedData.ReadInt(15000)) % shuffledSources.Count;
                processed += PackedData.ReadInt(15012);
                // Progress is reported once every stored number of keys.
                if (processed % PackedData.ReadInt(15016) == 0)
                    worker.ReportProgress((int)(PackedData.ReadDouble(15020) + PackedData.ReadDouble(15028) * ((double)processed / (double)Keys.Count)));
            }
            // The draw order is shuffled separately from the order of the keys, so overlaps do not
            // follow grid order.
            List<int> order = GeometryHelper.Shuffle<int>(Keys);
            foreach (var key in order)
            {
                var point = EntriesById[key];
                if (point != null)
                {
                    Points.Add(point);
                }
            }
            return null;
        }
        /// <summary>
        /// Redraws every tile's tilt from RotationRange; Rotation is an angle in degrees, as it
        /// feeds RotateTransform.
        /// </summary>
        public void UpdatePointValues()
        {
            foreach (ViewState current in Points)
            {
                if (current != null)
                {
                    current.Rotation = MapIndexToValue(RotationRange);
                }
            }
        }
        /// <summary>
        /// When value passes the stored threshold, the result is GeometryHelper.NextRandom(value +
        /// stored constant) with a random sign. Otherwise it is a fixed stored value, so small
        /// ranges give no random tilt.
        /// </summary>
        public int MapIndexToValue(int value)
        {
            if (value > PackedData.ReadInt(15036))
            {
                return GeometryHelper.NextRandom(value + PackedData.ReadInt(15040)) * GeometryHelper.RandomSign();
            }
            return PackedData.ReadInt(15044);
        }
        /// <summary>
        /// Adds one tile for each given index into Items. All of them share the drop point, so they
        /// stack. The last one added becomes the selection, and OnResized then places its handles.
        /// </summary>
        public override void DropImages(Point position, double width, double height, List<int> indices)
        {
            if (!NotGenerated)
            {
                foreach (var index in indices)
                {
                    ViewState point = (ViewState)CreateCell();
                    point.Source = (string)Items[index];
                    point.Rotation = MapIndexToValue(RotationRange);
                    // The origin is stored as fractions of the canvas, so the tile keeps its
                    // relative place when the canvas is resized.
                    point.Origin = new Point(position.X / width, position.Y / height);
                    // Dropped tiles start at a stored scale.
                    point.Scale = PackedData.ReadDouble(15048);
                    Points.Add(point);
                }
                SelectedImageIndex = Points.Count - PackedData.ReadInt(15056);
                OnResized(width, height);
            }
        }

        /// <summary>
        /// Resets the drag state, then checks the fit and rotate handles of the selected tile. When
        /// neither is grabbed, it hit-tests the tiles to change the selection.
        /// </summary>
        public override void OnMouseDown(CollageVisualHost collagePreview, Point position, double width, double height, MouseButtonEventArgs e)
        {
            IsDragging = PackedData.ReadInt(15060) != 0;
            DragMode = (Rank)PackedData.ReadInt(15064);
            if (SelectedImageIndex >= PackedData.ReadInt(15068))
            {
                Rect handleRect = new Rect(PanStart.X, PanStart.Y, IconFit.Width, IconFit.Height);
                // The handle test uses OriginPoint, which this method does not set, rather than
                // the position argument.
                if (handleRect.Contains(OriginPoint))
                {
                    DragMode = (Rank)PackedData.ReadInt(15072);
                    collagePreview.Cursor = Cursors.SizeAll;
                }
                else
                {
                    handleRect = new Rect(PanEnd.X, PanEnd.Y, IconRotateRight.Width, IconRotateRight.Height);
                    if (handleRect.Contains(OriginPoint))
                    {
                        DragMode = (Rank)PackedData.ReadInt(15076);
                        // The value kept in StartRotation is the base OnMouseMove adds the pointer's turn
                        // to before writing point.Rotation.
                        StartRotation = ((ViewState)Points[SelectedImageIndex]).GetRotationRadians();
                        collagePreview.Cursor = Cursors.SizeAll;
                    }
                }
            }
            // A hit test runs only when DragMode is none of the four stored handle modes.
            if ((int)DragMode != PackedData.ReadInt(15080) && (int)DragMode != PackedData.ReadInt(15084) && (int)DragMode != PackedData.ReadInt(15088) && (int)DragMode != PackedData.ReadInt(15092))
            {
                int hitIndex = HitTest(position, width, height);
                // A click on no tile drops the selection.
                if (hitIndex < PackedData.ReadInt(15096))
                {
                    ClearSelectedImage();
                }
                else if (e.ClickCount == PackedData.ReadInt(15100))
                {
                    // Clicking the already selected tile with either key held calls ClearSelectedImage
                    // instead of reselecting it.
                    if (SelectedImageIndex == hitIndex && (Keyboard.IsKeyDown((Key)PackedData.ReadInt(15104)) || Keyboard.IsKeyDown((Key)PackedData.ReadInt(15108))))
                    {
                        ClearSelectedImage();
                    }
                    else
                    {
                        // Clears the item selection before selecting the tile, and then places its
                        // handles with OnResized.
                        ClearSelectedItem();
                        SelectedImageIndex = hitIndex;
                        OnResized(width, height);
                        collagePreview.Cursor = Cursors.SizeAll;
                    }
                }
            }
            // When the selected cell has a Layout, its ScaleY is copied into ScaleY.
            if (SelectedImageIndex >= PackedData.ReadInt(15116))
            {
                Cell point = Points[SelectedImageIndex];
                if (point.Layout != null)
                {
                    ScaleY = point.Layout.ScaleY;
                }
            }
        }
        /// <summary>
        /// Changes the selected tile according to DragMode: it rotates, scales or moves it.
        /// Positions are in canvas pixels, and Origin is kept as fractions of width and height.
        /// </summary>
        public override void OnMouseMove(CollageVisualHost collagePreview, Point position, double width, double height)
        {
            IsDragging = PackedData.ReadInt(15120) != 0;
            if (SelectedImageIndex >= PackedData.ReadInt(15124))
            {
                ViewState point = (ViewState)Points[SelectedImageIndex];
                if ((int)DragMode == PackedData.ReadInt(15128))
                {
                    Point center = new Point(point.Origin.X * width, point.Origin.Y * height);
                    double startAngle = MeasureDistance(center, OriginPoint);
                    double currentAngle = MeasureDistance(center, LastPoint);
                    // Rotation is measured from OriginPoint, the drag start, against the base
                    // saved in StartRotation, so each event recomputes the angle from scratch instead of
                    // adding to the last one.
                    double angle = StartRotation + (startAngle - currentAngle);
                    // The angle is normalized by GeometryHelper.NormalizeAngle before it is
                    // stored.
                    point.Rotation = GeometryHelper.NormalizeAngle(angle);
                }
                else if ((int)DragMode == PackedData.ReadInt(15132))
                {
                    Point center = new Point(point.Origin.X * width, point.Origin.Y * height);

                    // Uses PrevPoint rather than OriginPoint, so each event multiplies Scale by
                    // the step since the last event. Example: distances 100 then 110 turn Scale
                    // 1.0 into 1.1, then clamp it to the tile's GetMinimum and GetMaximum.
                    double startDistance = GeometryHelper.Distance(center, PrevPoint);
                    double currentDistance = GeometryHelper.Distance(center, LastPoint);
                    double newScale = point.Scale * (currentDistance / startDistance);
                    if (newScale < point.GetMinimum()) newScale = point.GetMinimum();
                    if (newScale > point.GetMaximum()) newScale = point.GetMaximum();
                    point.Scale = newScale;
                }
                else
                {
                    // The pixel step is turned into a fraction of the canvas. Example: 30 px on a
                    // 600-wide canvas moves Origin.X by 0.05.
                    double deltaX = (LastPoint.X - PrevPoint.X) / width;
                    double deltaY = (LastPoint.Y - PrevPoint.Y) / height;
                    point.Origin = new Point(point.Origin.X + deltaX, point.Origin.Y + deltaY);
                }
            }
        }
        /// <summary>
        /// Ends the drag, restores the hand cursor and moves the handles to the tile's new place,
        /// then resets DragMode and ZoomLevel to stored values.
        /// </summary>
        public override void OnMouseUp(CollageVisualHost collagePreview, Point position, double width, double height, MouseButtonEventArgs e)
        {
            //This executes after mouse up
            IsDragging = PackedData.ReadInt(15136) != 0;
            if (SelectedImageIndex >= PackedData.ReadInt(15140))
            {
                collagePreview.Cursor = Cursors.Hand;
                OnResized(width, height);
            }
            DragMode = (Rank)PackedData.ReadInt(15144);
            ZoomLevel = PackedData.ReadInt(15148);
        }
    }
}
