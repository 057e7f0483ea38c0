/*
 * Lays a grid of picture cells over a background image, picks cells from the image's dark areas,
 * fills them with item names, and then draws, hit-tests and rearranges them with the pointer.
 * GenerateLayout checks its inputs and calls BuildPuzzle. BuildPuzzle renders the background,
 * samples each cell's region through AnalyzeRegion and keeps cells whose average red is below
 * Evaluate. GenerateLayout grows the grid until enough cells are kept, then assigns shuffled names
 * that CanPlaceWord accepts. A row and column become one integer through ToIndex, GetRow and
 * GetColumn, and that integer keys EntriesById, Frames, Keys, VisibilityById and the selection
 * shared by the drawing and mouse methods. ColumnCount is recomputed from RowCount, scale, Width
 * and Height by UpdateColumnCount, so changing scale or RowCount needs a rebuild, as SetScaleLevel
 * and SetRowCount do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    /// <summary>
    /// Grid of picture cells laid over a background image, RowCount rows by ColumnCount
    /// columns. A cell is `scale` times as wide as it is tall, and cells are chosen from
    /// the dark parts of the background.
    /// </summary>
    internal class WordSearchBoard : Shape
    {
        /// <summary>
        /// Width-to-height ratio of one cell: UpdateColumnCount, GetCellRect, RenderLayer and
        /// BuildPuzzle all take a column's width as scale times the row height. ToDictionary and
        /// ReadState save and restore it under one string key.
        /// </summary>
        public double scale;

        /// <summary>
        /// The scale is read before RebuildGrid runs, because RebuildGrid recomputes the column count from
        /// it.
        /// </summary>
        public WordSearchBoard()
        {
            SeriesType = StringTable.GetString(10771);
            RowCount = PackedData.ReadInt(20288);
            ColumnCount = PackedData.ReadInt(20292);
            scale = PackedData.ReadDouble(20296);
            // RowCount and ColumnCount read above are only starting values. RebuildGrid resets
            // RowCount and recomputes ColumnCount. The flag picks the target cell count: RowCount
            // * ColumnCount from those starting values, or GetCount().
            RebuildGrid(PackedData.ReadInt(20304) != 0);
        }

        /// <summary>
        /// Returns the threshold that BuildPuzzle compares each cell's average red against. In one
        /// Mode the threshold depends on whether GeometryHelper.IsDark judged the whole render
        /// dark. Every other Mode gets a single stored value.
        /// </summary>
        public override double Evaluate(bool isDark)
        {
            if ((int)Mode == PackedData.ReadInt(18756))
            {
                if (isDark)
                {
                    return PackedData.ReadDouble(18760);
                }
                return PackedData.ReadDouble(18768);
            }
            return PackedData.ReadDouble(18776);
        }

        /// <summary>
        /// Target cell count that RebuildGrid uses when it is not asked to keep the current
        /// RowCount * ColumnCount.
        /// </summary>
        public override int GetCount()
        {
            return PackedData.ReadInt(18784);
        }

        /// <summary>
        /// Maps a level to one of nine stored scales. A level that matches no branch leaves scale
        /// as it was, but the state is still reset and the grid rebuilt.
        /// </summary>
        public void SetScaleLevel(int level)
        {
            if (level == 0)
            {
                scale = PackedData.ReadDouble(18788);
            }
            else if (level == PackedData.ReadInt(18796))
            {
                scale = PackedData.ReadDouble(18800);
            }
            else if (level == PackedData.ReadInt(18808))
            {
                scale = PackedData.ReadDouble(18812);
            }
            else if (level == PackedData.ReadInt(18820))
            {
                scale = PackedData.ReadDouble(18824);
            }
            else if (level == PackedData.ReadInt(18832))
            {
                scale = PackedData.ReadDouble(18836);
            }
            else if (level == PackedData.ReadInt(18844))
            {
                scale = PackedData.ReadDouble(18848);
            }
            else if (level == PackedData.ReadInt(18856))
            {
                scale = PackedData.ReadDouble(18860);
            }
            else if (level == PackedData.ReadInt(18868))
            {
                scale = PackedData.ReadDouble(18872);
            }
            else if (level == PackedData.ReadInt(18880))
            {
                scale = PackedData.ReadDouble(18884);
            }
            ResetState();
            // The rebuild is what lets the new scale reach ColumnCount. Without it the column
            // count and the cell rectangles would keep the old proportions while drawing already
            // used the new scale.
            RebuildGrid(PackedData.ReadInt(18892) != 0);
        }

        /// <summary>
        /// Returns the index of the first cell whose rectangle holds the point, or a fixed
        /// not-found value. Cells are only searched when EntriesById has enough entries and the
        /// collage is generated.
        /// </summary>
        public override int HitTest(Point point, double width, double height)
        {
            // Computed once and passed to every GetCellRect call, so the hit rectangles use the
            // same padding that RenderTiles uses for the same width and height.
            double padding = GetCellWidth(width, height);
            if (EntriesById.Count > PackedData.ReadInt(18896) && !NotGenerated)
            {
                // Rows and columns are scanned in order and the first rectangle that holds the
                // point wins. Rectangles are padded, so a point in the gap between cells matches
                // none and falls through to the not-found value.
                for (int row = PackedData.ReadInt(18900); row < RowCount; row += PackedData.ReadInt(18916))
                {
                    for (int column = PackedData.ReadInt(18904); column < ColumnCount; column += PackedData.ReadInt(18912))
                    {
                        // IsInBounds uses stored lower bounds, so only positions inside its range
                        // are tested.
                        if (IsInBounds(row, column))
                        {
                            int index = ToIndex(row, column);
                            Rect cellRect = GetCellRect(row, column, padding, width, height, PackedData.ReadInt(18908) != 0);
                            if (cellRect.Contains(point))
                            {
                                return index;
                            }
                        }
                    }
                }
            }
            // OnMouseDown and OnMouseUp compare the result against a stored lower bound to tell a
            // miss from a cell index.
            return PackedData.ReadInt(18920);
        }

        /// <summary>
        /// Adds scale to the base state under one StringTable key. ReadState looks for the same
        /// key, so both must name the same entry.
        /// </summary>
        public override Dictionary<object, object> ToDictionary(Dictionary<object, object> state, bool forExport)
        {
            base.ToDictionary(state, forExport);
            state[StringTable.GetString(29961)] = scale;
            return state;
        }

        public override void ReadState(Dictionary<object, object> state)
        {
            base.ReadState(state);
            if (state.ContainsKey(StringTable.GetString(29961)))
            {
                scale = Convert.ToDouble(state[StringTable.GetString(29961)]);
            }
        }

        /// <summary>
        /// Cells are WordCell instances. RenderTiles, OnMouseUp, CropSelectedImage and
        /// SetSelectedImageAlignment cast EntriesById values back to WordCell.
        /// </summary>
        public override Cell CreateCell()
        {
            return new WordCell();
        }

        /// <summary>
        /// Accepts a row in [lower bound, RowCount) and a column in [lower bound, ColumnCount).
        /// Anything else is outside the grid.
        /// </summary>
        public bool IsInBounds(int row, int column)
        {
            if (row < PackedData.ReadInt(18924) || row >= RowCount || column < PackedData.ReadInt(18928) || column >= ColumnCount)
            {
                // Both outcomes come from stored flags rather than literals, so the true/false
                // meaning depends on those two values.
                return PackedData.ReadInt(18932) != 0;
            }
            return PackedData.ReadInt(18936) != 0;
        }

        /// <summary>
        /// index = row * m + column, with m a fixed multiplier rather than ColumnCount. The index
        /// therefore stays stable when the column count changes, as long as the column stays below
        /// m.
        /// </summary>
        public static int ToIndex(int row, int column)
        {
            return row * PackedData.ReadInt(18940) + column;
        }

        /// <summary>
        /// Undoes ToIndex when this divisor equals ToIndex's multiplier m and the column is below
        /// m. For index 3 × m + 5 this gives row 3, and GetColumn gives 5.
        /// </summary>
        public static int GetRow(int index)
        {
            return index / PackedData.ReadInt(18944);
        }

        /// <summary>
        /// Like GetRow, this recovers the column only when its divisor equals ToIndex's multiplier.
        /// The C# remainder keeps the sign of the dividend, so a negative index gives a column of
        /// zero or below.
        /// </summary>
        public static int GetColumn(int index)
        {
            return index % PackedData.ReadInt(18948);
        }

        /// <summary>
        /// Draws the grid lines for the on-screen view only. Everything sits inside the !forExport
        /// branch, so exported output gets no lines.
        /// </summary>
        public override void RenderLayer(ContainerVisual container, double width, double height, bool forExport)
        {
            if (!forExport)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    // Row height comes from the height and column width from the scale, not from
                    // width / ColumnCount. With height 600, 10 rows and scale 1.5, rows are 60 high
                    // and columns 90 wide, so the last vertical line can fall short of the full
                    // width.
                    double rowHeight = height / RowCount;
                    double columnWidth = scale * rowHeight;
                    // The colour and thickness come from stored values. One pen is built and
                    // reused for every line.
                    Color lineColor = Color.FromArgb((byte)PackedData.ReadInt(18952), (byte)PackedData.ReadInt(18956), (byte)PackedData.ReadInt(18960), (byte)PackedData.ReadInt(18964));
                    Pen pen = new Pen(new SolidColorBrush(lineColor), PackedData.ReadDouble(18968));
                    // The loop runs up to and including RowCount, so the line closing the far
                    // edge is drawn as well.
                    for (int row = PackedData.ReadInt(18976); row <= RowCount; row += PackedData.ReadInt(18996))
                    {
                        context.DrawLine(pen, new Point(PackedData.ReadDouble(18980), rowHeight * row), new Point(width + PackedData.ReadDouble(18988), rowHeight * row));
                    }
                    // Vertical lines are spaced by columnWidth from the scale, the same formula
                    // GetCellRect uses, so they follow the cell edges rather than dividing the
                    // width evenly.
                    for (int column = PackedData.ReadInt(19000); column <= ColumnCount; column += PackedData.ReadInt(19020))
                    {
                        context.DrawLine(pen, new Point(columnWidth * column, PackedData.ReadDouble(19004)), new Point(columnWidth * column, height + PackedData.ReadDouble(19012)));
                    }
                }
                // The visual is added after the using block has closed the DrawingContext, which
                // is when its content is committed.
                container.Children.Add(visual);
            }
        }

        /// <summary>
        /// Draws the picture of each filled cell, skipping cells outside the visible band from
        /// viewTop to viewTop + viewHeight. While dragging it then draws a copy of the selected
        /// picture that follows the pointer. During export with a worker it also reports progress
        /// between progressStart and progressStart + progressRange.
        /// </summary>
        public override void RenderTiles(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool forExport, BackgroundWorker worker, double progressStart, double progressRange)
        {
            // An empty grid returns here, before height / RowCount in GetCellWidth can divide by
            // zero.
            if (RowCount == 0 || ColumnCount == 0)
            {
                return;
            }
            // Holds an all-zero rectangle unless the selected cell is drawn in the loop below. The
            // drag copy is placed relative to it.
            Rect selectedRect = default(Rect);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                double cornerRadius = PackedData.ReadDouble(19024);
                // Padding depends only on the grid and the size passed in, so it is computed once
                // for all cells.
                double padding = GetCellWidth(width, height);
                double inset = PackedData.ReadDouble(19032);
                double opacity = PackedData.ReadDouble(19040);
                if (EntriesById.Count > PackedData.ReadInt(19048) && !NotGenerated)
                {
                    // Cells are grouped by FileName, so cells showing the same file are drawn one
                    // after another. Dictionary enumeration order is not specified, but each list
                    // keeps the row-by-row order in which it was filled.
                    Dictionary<string, List<int>> indexesByFile = new Dictionary<string, List<int>>();
                    for (int row = PackedData.ReadInt(19052); row < RowCount; row += PackedData.ReadInt(19064))
                    {
                        for (int column = PackedData.ReadInt(19056); column < ColumnCount; column += PackedData.ReadInt(19060))
                        {
                            int index = ToIndex(row, column);
                            if (EntriesById.ContainsKey(index))
                            {
                                Cell cell = EntriesById[index];
                                // Null and empty cells are left out here, so they are neither
                                // drawn nor counted for progress.
                                if (cell != null && !cell.IsEmpty())
                                {
                                    if (!indexesByFile.ContainsKey(cell.FileName))
                                    {
                                        indexesByFile.Add(cell.FileName, new List<int>());
                                    }
                                    indexesByFile[cell.FileName].Add(index);
                                }
                            }
                        }
                    }
                    int drawn = PackedData.ReadInt(19068);
                    foreach (KeyValuePair<string, List<int>> pair in indexesByFile)
                    {
                        foreach (int index in pair.Value)
                        {
                            drawn += PackedData.ReadInt(19072);
                            // Progress is reported only when exporting with a worker, and only
                            // every k-th cell, where k is a stored base plus EntriesById.Count
                            // divided by a stored divisor. Larger boards therefore report less
                            // often. The reported fraction is drawn / EntriesById.Count, scaled by
                            // a stored factor.
                            if (worker != null & forExport)
                            {
                                if (drawn % (PackedData.ReadInt(19076) + EntriesById.Count / PackedData.ReadInt(19080)) == 0)
                                {
                                    worker.ReportProgress((int)(progressStart + progressRange * (PackedData.ReadDouble(19084) * drawn / EntriesById.Count)));
                                }
                            }
                            // The row and column come back from the index for GetCellRect. This
                            // needs ToIndex, GetRow and GetColumn to agree.
                            int row = GetRow(index);
                            int column = GetColumn(index);
                            if (EntriesById.ContainsKey(index))
                            {
                                WordCell cell = (WordCell)EntriesById[index];
                                Rect cellRect = GetCellRect(row, column, padding, width, height, forExport);
                                // A cell lying wholly above or wholly below the visible band,
                                // widened by stored margins, is skipped, so only cells near the
                                // view are drawn.
                                if (!(cellRect.Y + cellRect.Height < viewTop - PackedData.ReadDouble(19092)))
                                {
                                    if (!(cellRect.Y > viewTop + viewHeight + PackedData.ReadDouble(19100)))
                                    {
                                        if (!cell.IsEmpty())
                                        {
                                            // When exporting this test always passes. Otherwise
                                            // cells other than the selected one take a stored
                                            // value, and the selected cell takes a value chosen by
                                            // DragMode.
                                            if (((SelectedImageIndex != index ? PackedData.ReadInt(19124) : (int)DragMode == PackedData.ReadInt(19108) ? PackedData.ReadInt(19120) : ((int)DragMode == PackedData.ReadInt(19112) ? 1 : 0) == PackedData.ReadInt(19116) ? 1 : 0) | (forExport ? 1 : 0)) != 0)
                                            {
                                                Rect innerRect = GeometryHelper.Inset(cellRect, inset, inset);
                                                // The picture is drawn in a translated space, so
                                                // DrawImage gets a rectangle of the inner size at a
                                                // stored offset. The Pop below removes the
                                                // translation before the next cell.
                                                TransformGroup transform = new TransformGroup();
                                                transform.Children.Add(new TranslateTransform(innerRect.X, innerRect.Y));
                                                context.PushTransform(transform);
                                                ImageAlignment alignment = null;
                                                // Attributes is keyed by FileName, so one alignment
                                                // applies to every cell showing that file.
                                                if (Attributes.ContainsKey(cell.FileName))
                                                {
                                                    alignment = Attributes[cell.FileName];
                                                }
                                                // The corner radius is reduced by the inset so the
                                                // picture's rounding follows the inset outline. For
                                                // example, a radius of 8 with an inset of 2 gives 6.
                                                DrawImage(context, cell.FileName, forExport, PackedData.ReadInt(19128) != 0, new Rect(PackedData.ReadDouble(19132), PackedData.ReadDouble(19140), innerRect.Width, innerRect.Height), alignment, opacity, cornerRadius - inset);
                                                context.Pop();
                                                // Only the on-screen view marks the selected cell.
                                                // Its rectangle is kept for the drag copy, and two
                                                // outlines from the KestrelHolder and WillowHolder
                                                // pens are drawn on the inner rectangle.
                                                if (!forExport && SelectedImageIndex == index)
                                                {
                                                    selectedRect = cellRect;
                                                    context.DrawRoundedRectangle(null, new Pen(KestrelHolder.Invoke(), PackedData.ReadDouble(19148)), innerRect, cornerRadius, cornerRadius);
                                                    context.DrawRoundedRectangle(null, new Pen(WillowHolder.Invoke(), PackedData.ReadDouble(19156)), innerRect, cornerRadius, cornerRadius);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The tile visual is added before the drag copy, so the copy is drawn above the tiles.
            container.Children.Add(visual);
            // The lookup and cast below need SelectedImageIndex to be a key of EntriesById that
            // holds a WordCell.
            if (SelectedImageIndex >= PackedData.ReadInt(19164) && !forExport)
            {
                WordCell selected = (WordCell)EntriesById[SelectedImageIndex];
                if (IsDragging && (int)DragMode != PackedData.ReadInt(19168) && (int)DragMode != PackedData.ReadInt(19172))
                {
                    if (!selected.IsEmpty())
                    {
                        // The copy keeps the selected cell's size and moves by the pointer's
                        // travel from OriginPoint to LastPoint. A cell at (100, 60) dragged from
                        // (120, 80) to (170, 50) is drawn at (150, 30).
                        Rect dragRect = new Rect(selectedRect.X + (LastPoint.X - OriginPoint.X), selectedRect.Y + (LastPoint.Y - OriginPoint.Y), selectedRect.Width, selectedRect.Height);
                        ImageAlignment alignment = null;
                        if (Attributes.ContainsKey(selected.FileName))
                        {
                            alignment = Attributes[selected.FileName];
                        }
                        // This overload draws straight into the container at a stored opacity, not
                        // through the DrawingContext used for the tiles.
                        DrawImage(container, selected.FileName, forExport, PackedData.ReadInt(19176) != 0, dragRect, alignment, PackedData.ReadDouble(19180));
                    }
                }
            }
        }

        /// <summary>
        /// Resets RowCount to a stored start, then steps it up, recomputing ColumnCount each time,
        /// until the grid holds the target number of cells. More rows make each row shorter and
        /// each column narrower, so ColumnCount also rises and the product grows on both counts.
        /// </summary>
        public override void RebuildGrid(bool keepCellCount)
        {
            int cellCount = GetCount();
            // The current product is taken before RowCount is reset below, so a grid rebuilt with
            // keepCellCount holds at least as many cells as before.
            if (keepCellCount)
            {
                cellCount = RowCount * ColumnCount;
            }
            RowCount = PackedData.ReadInt(19188);
            UpdateColumnCount();
            while (RowCount * ColumnCount < cellCount)
            {
                RowCount += PackedData.ReadInt(19192);
                UpdateColumnCount();
            }
        }

        /// <summary>
        /// Column count follows from the row count and the scale. With Height 1000, 10 rows and
        /// scale 1.25, each row step is 100, a column is 125, and a Width of 500 gives 500 /
        /// 125 = 4 before SingletonHolder052 is applied.
        /// </summary>
        public void UpdateColumnCount()
        {
            // With RowCount 0, Height / RowCount becomes infinity and the quotient passed on
            // becomes 0 for a finite Width. A scale of 0 makes that quotient infinite instead.
            double rowSize = (double)Height / (double)RowCount;
            double columnSize = scale * rowSize;
            ColumnCount = (int)SingletonHolder052.Invoke(Width / columnSize);
        }

        /// <summary>
        /// Adds a stored number of rows through SetRowCount, which recomputes the columns.
        /// GenerateLayout calls this between BuildPuzzle passes.
        /// </summary>
        public override void GrowGrid()
        {
            SetRowCount(RowCount + PackedData.ReadInt(19196));
        }

        /// <summary>
        /// Removes a stored number of rows. SetRowCount ignores any count at or below its stored
        /// minimum, so shrinking stops there.
        /// </summary>
        public override void ShrinkGrid()
        {
            SetRowCount(RowCount - PackedData.ReadInt(19200));
        }

        /// <summary>
        /// Rejects a row count at or below a stored minimum. Otherwise it applies the count and
        /// keeps adding rows while ColumnCount is at or below another stored minimum, so a grid too
        /// narrow for its shape is made taller until enough columns fit.
        /// </summary>
        public void SetRowCount(int rows)
        {
            if (rows <= PackedData.ReadInt(19204))
            {
                return;
            }
            // The selection is cleared before the grid changes shape, because a selected index
            // names a row and column that may lie outside the new grid.
            ClearSelectionIndices();
            RowCount = rows;
            UpdateColumnCount();
            while (ColumnCount <= PackedData.ReadInt(19212))
            {
                RowCount += PackedData.ReadInt(19208);
                UpdateColumnCount();
            }
            ResetState();
        }

        /// <summary>
        /// Returns the padding used around each cell. It scales with the shorter side of a cell:
        /// rows 60 high and columns 90 wide give 60 × CellSpacing × a fixed factor.
        /// </summary>
        public double GetCellWidth(double width, double height)
        {
            double rowHeight = height / RowCount;
            double columnWidth = scale * rowHeight;
            // CellSpacing is applied to the shorter side. A row height of 60 with scale 0.5 gives
            // a column width of 30, so 30 × CellSpacing is used.
            double shortSide = columnWidth < rowHeight ? columnWidth * CellSpacing : rowHeight * CellSpacing;
            return shortSide * PackedData.ReadDouble(19216);
        }

        /// <summary>
        /// Returns a cell's padded rectangle. The horizontal padding is the value passed in and the
        /// vertical padding is that value divided by scale, so the gaps follow the cell's shape:
        /// padding 6 with scale 1.5 gives a vertical padding of 4.
        /// </summary>
        public Rect GetCellRect(int row, int column, double padding, double width, double height, bool forExport)
        {
            double rowHeight = height / RowCount;
            double columnWidth = scale * rowHeight;
            double factor = PackedData.ReadDouble(19224);
            // The preview and export each use their own stored size factor.
            if (forExport)
            {
                factor = PackedData.ReadDouble(19232);
            }
            double verticalPadding = padding / scale;
            Rect rect = new Rect(column * columnWidth + padding, row * rowHeight + verticalPadding, (columnWidth - PackedData.ReadDouble(19240) * padding) * factor, (rowHeight - PackedData.ReadDouble(19248) * verticalPadding) * factor);
            // For export the rectangle is rebuilt from the unscaled sizes, with positions passed
            // through SharedHolder2 and sizes through SingletonHolder052. The factor chosen above
            // therefore has no effect on export.
            if (forExport)
            {
                rect = new Rect(SharedHolder2.Invoke(column * columnWidth + padding), SharedHolder2.Invoke(row * rowHeight + verticalPadding), SingletonHolder052.Invoke(columnWidth - PackedData.ReadDouble(19256) * padding), SingletonHolder052.Invoke(rowHeight - PackedData.ReadDouble(19264) * verticalPadding));
            }
            return rect;
        }

        /// <summary>
        /// Scans a spacing × spacing window whose start is offset from the cell by spacing divided
        /// by stored divisors. It refuses the word as soon as SelfHolder113.Call matches it with a
        /// name already placed inside that window.
        /// </summary>
        public bool CanPlaceWord(string word, int row, int column, Dictionary<int, string> placed, int spacing)
        {
            int firstRow = row - spacing / PackedData.ReadInt(19272);
            int firstColumn = column - spacing / PackedData.ReadInt(19276);
            bool canPlace = PackedData.ReadInt(19280) != 0;
            for (int currentRow = firstRow; currentRow < firstRow + spacing; currentRow += PackedData.ReadInt(19304))
            {
                for (int currentColumn = firstColumn; currentColumn < firstColumn + spacing; currentColumn += PackedData.ReadInt(19300))
                {
                    // The cell itself and any window position outside the grid are skipped.
                    // ContainsKey is checked before the lookup, so empty positions do not throw.
                    if (currentRow >= PackedData.ReadInt(19284) && currentRow < RowCount && currentColumn >= PackedData.ReadInt(19288) && currentColumn < ColumnCount && (currentRow != row || currentColumn != column) && placed.ContainsKey(ToIndex(currentRow, currentColumn)))
                    {
                        string neighbour = placed[ToIndex(currentRow, currentColumn)];
                        if (SelfHolder113.Call(word, neighbour))
                        {
                            // The first match ends the scan and no further neighbours are
                            // examined.
                            return PackedData.ReadInt(19296) != 0;
                        }
                    }
                }
            }
            return canPlace;
        }

        /// <summary>
        /// Counts step up from a stored start while the product of two linear terms in step is at
        /// most count, then returns step minus a stored offset. Because the product is quadratic in
        /// step, the result grows roughly like the square root of count when both coefficients are
        /// positive.
        /// </summary>
        public int NextPrime(int count)
        {
            int step = PackedData.ReadInt(19308);
            while ((PackedData.ReadInt(19316) * step + PackedData.ReadInt(19320)) * (PackedData.ReadInt(19324) * step + PackedData.ReadInt(19328)) <= count)
            {
                step += PackedData.ReadInt(19312);
            }
            return step - PackedData.ReadInt(19332);
        }

        /// <summary>
        /// Returns null on success. When the background image is missing or there are too few
        /// items, it returns a two-entry message dictionary using the same two StringTable keys in
        /// both cases.
        /// </summary>
        public override Dictionary<string, string> GenerateLayout(BackgroundWorker worker)
        {
            if (BackgroundImage == null)
            {
                Dictionary<string, string> missingImage = new Dictionary<string, string>();
                missingImage[StringTable.GetString(20589)] = StringTable.GetString(13296);
                missingImage[StringTable.GetString(20652)] = StringTable.GetString(13313);
                return missingImage;
            }
            if (Items.Count <= PackedData.ReadInt(19336))
            {
                Dictionary<string, string> tooFewItems = new Dictionary<string, string>();
                tooFewItems[StringTable.GetString(20589)] = StringTable.GetString(26121);
                tooFewItems[StringTable.GetString(20652)] = StringTable.GetString(26144);
                return tooFewItems;
            }
            // PageCount comes from the item count, and spacing, the window size for CanPlaceWord,
            // grows linearly with it, so longer lists check neighbours over a wider area.
            PageCount = NextPrime(Items.Count);
            int spacing = PackedData.ReadInt(19340) * PageCount + PackedData.ReadInt(19344);
            // Old pictures are removed before the new layout is sampled and filled.
            EntriesById.Clear();
            // worker is used directly from here on, so this method needs a non-null worker.
            worker.ReportProgress(PackedData.ReadInt(19348));
            BuildPuzzle(worker);
            worker.ReportProgress(PackedData.ReadInt(19352));
            // missing is the shortfall after the first pass, and progress inside the loop is the
            // share of it recovered. With 100 items and 60 kept cells, missing is 40; after a pass
            // keeps 90 cells the share is (40 − 10) / 40 = 0.75. If nothing is missing the loop
            // never runs, so missing is never a divisor of zero.
            double missing = Items.Count - Keys.Count;
            // Each pass changes the row count through GrowGrid and selects the dark cells again.
            // The loop ends only once Keys holds at least as many cells as there are items.
            while (Keys.Count < Items.Count)
            {
                GrowGrid();
                BuildPuzzle(worker);
                if (Keys.Count < Items.Count)
                {
                    worker.ReportProgress((int)(PackedData.ReadDouble(19356) + PackedData.ReadDouble(19364) * (missing - (Items.Count - Keys.Count)) / missing));
                }
            }
            worker.ReportProgress(PackedData.ReadInt(19372));
            Dictionary<int, string> placed = new Dictionary<int, string>(RowCount * ColumnCount);
            List<string> names = new List<string>();
            foreach (string item in Items)
            {
                names.Add(item);
            }
            // The names are copied and shuffled once. Placement then walks the shuffled list in a
            // cycle.
            List<string> shuffled = GeometryHelper.Shuffle<string>(names);
            int done = PackedData.ReadInt(19376);
            int position = PackedData.ReadInt(19380);
            foreach (int index in Keys)
            {
                int row = GetRow(index);
                int column = GetColumn(index);
                // The modulo keeps position a valid index even when Keys outnumbers the names,
                // which makes names repeat.
                position %= shuffled.Count;
                string name = shuffled[position];
                // A refused name is passed over by a stored step until CanPlaceWord accepts one.
                while (!CanPlaceWord(name, row, column, placed, spacing))
                {
                    position = (position + PackedData.ReadInt(19384)) % shuffled.Count;
                    name = shuffled[position];
                }
                // placed records each name by index, so later CanPlaceWord calls see it as a
                // neighbour.
                WordCell cell = new WordCell(name);
                EntriesById[index] = cell;
                placed[index] = name;
                // Position moves on after each placement, so neighbouring cells start their search
                // from different names.
                position = (position + PackedData.ReadInt(19388)) % shuffled.Count;
                done += PackedData.ReadInt(19392);
                if (done % PackedData.ReadInt(19396) == 0)
                {
                    worker.ReportProgress((int)(PackedData.ReadDouble(19400) + PackedData.ReadDouble(19408) * ((double)done / (double)Keys.Count)));
                }
            }
            // Counts distinct placed names, which can be fewer than Items.Count when names were
            // passed over or repeated. The count is logged next to Items.Count.
            HashSet<string> used = new HashSet<string>();
            foreach (int index in Keys)
            {
                used.Add(placed[index]);
            }
            // The parts are put in positions given by stored indexes, so the logged text follows
            // that order.
            object[] parts = new object[PackedData.ReadInt(19416)];
            parts[PackedData.ReadInt(19420)] = StringTable.GetString(26205);
            parts[PackedData.ReadInt(19424)] = Items.Count;
            parts[PackedData.ReadInt(19428)] = StringTable.GetString(26238);
            parts[PackedData.ReadInt(19432)] = used.Count;
            GeometryHelper.Log(string.Concat(parts));
            return null;
        }

        /// <summary>
        /// Renders the background at a stored scale, stores each cell's region statistics from
        /// AnalyzeRegion in Frames, and marks a cell dark when its average red is below
        /// Evaluate(isDark). Keys and VisibilityById are then chosen by Mode. Both are replaced at
        /// the start, so each pass starts empty rather than adding to the last one.
        /// </summary>
        public void BuildPuzzle(BackgroundWorker worker)
        {
            Keys = new List<int>(RowCount * ColumnCount);
            VisibilityById = new Dictionary<int, bool>(RowCount * ColumnCount);
            RenderTargetBitmap bitmap = RenderScaled(PackedData.ReadInt(19436));
            // Frames is cleared so entries from an earlier, differently shaped grid are not kept.
            Frames.Clear();
            byte[] pixels = GeometryHelper.GetPixels(bitmap);
            bool isDark = GeometryHelper.IsDark(pixels, bitmap.PixelWidth, bitmap.PixelHeight);
            // Cell sizes are measured in bitmap pixels with the same scale rule as the screen
            // grid, so each region matches its cell's proportions on screen.
            double cellHeight = (double)bitmap.PixelHeight / (double)RowCount;
            double cellWidth = scale * cellHeight;
            List<int> darkCells;
            Dictionary<int, bool> darkById;
            for (int row = PackedData.ReadInt(19440); row < RowCount; row += PackedData.ReadInt(19456))
            {
                for (int column = PackedData.ReadInt(19444); column < ColumnCount; column += PackedData.ReadInt(19452))
                {
                    // Regions at the right or bottom edge can reach past the bitmap. AnalyzeRegion
                    // skips pixels outside the image.
                    CachedItem region = AnalyzeRegion(pixels, (int)(column * cellWidth), (int)(row * cellHeight), (int)cellWidth, (int)cellHeight, scale, PackedData.ReadInt(19448) != 0, bitmap.PixelWidth, bitmap.PixelHeight);
                    if (region != null)
                    {
                        Frames[ToIndex(row, column)] = region;
                    }
                }
            }
            darkCells = new List<int>(RowCount * ColumnCount);
            darkById = new Dictionary<int, bool>(RowCount * ColumnCount);
            for (int row = PackedData.ReadInt(19460); row < RowCount; row += PackedData.ReadInt(19476))
            {
                for (int column = PackedData.ReadInt(19464); column < ColumnCount; column += PackedData.ReadInt(19472))
                {
                    int index = ToIndex(row, column);
                    CachedItem region = Frames[index];
                    if (region != null)
                    {
                        // Only the average red channel is compared with the threshold.
                        if (region.Red < Evaluate(isDark))
                        {
                            darkById[index] = PackedData.ReadInt(19468) != 0;
                            darkCells.Add(index);
                        }
                    }
                }
            }
            // In two Mode values every dark cell is kept. In a third, each dark cell's neighbours
            // are examined over a stored offset window, and the cell is kept only when touchesEdge
            // ends up false.
            if ((int)Mode == 0 || (int)Mode == PackedData.ReadInt(19480))
            {
                Keys = darkCells;
                VisibilityById = darkById;
            }
            else if ((int)Mode == PackedData.ReadInt(19484))
            {
                for (int row = PackedData.ReadInt(19488); row < RowCount; row += PackedData.ReadInt(19556))
                {
                    for (int column = PackedData.ReadInt(19492); column < ColumnCount; column += PackedData.ReadInt(19552))
                    {
                        int index = ToIndex(row, column);
                        // touchesEdge takes a stored value whenever a neighbour in the window is
                        // not dark or lies beyond the grid bounds tested below.
                        bool touchesEdge = PackedData.ReadInt(19496) != 0;
                        if (darkById.ContainsKey(index))
                        {
                            for (int columnOffset = PackedData.ReadInt(19500); columnOffset < PackedData.ReadInt(19544); columnOffset += PackedData.ReadInt(19540))
                            {
                                for (int rowOffset = PackedData.ReadInt(19504); rowOffset < PackedData.ReadInt(19536); rowOffset += PackedData.ReadInt(19532))
                                {
                                    if (columnOffset != 0 || rowOffset != 0)
                                    {
                                        if (row + rowOffset >= PackedData.ReadInt(19508) && row + rowOffset <= RowCount - PackedData.ReadInt(19512) && column + columnOffset >= PackedData.ReadInt(19516) && column + columnOffset <= ColumnCount - PackedData.ReadInt(19520))
                                        {
                                            int neighbour = ToIndex(row + rowOffset, column + columnOffset);
                                            if (!darkById.ContainsKey(neighbour))
                                            {
                                                touchesEdge = PackedData.ReadInt(19524) != 0;
                                            }
                                        }
                                        else
                                        {
                                            touchesEdge = PackedData.ReadInt(19528) != 0;
                                        }
                                    }
                                }
                            }
                            if (!touchesEdge)
                            {
                                VisibilityById[index] = PackedData.ReadInt(19548) != 0;
                                Keys.Add(index);
                            }
                        }
                    }
                }
            }
            // PersistItems runs after Keys and VisibilityById are settled, so it sees this pass's
            // choice.
            PersistItems();
            GeometryHelper.Log(SingletonHolder022.Invoke(StringTable.GetString(26310), Keys.Count));
        }

        /// <summary>
        /// Averages the colour channels over a pixel region as a whole, by quadrants around its
        /// centre and by a three-by-three split. It also computes a centre weighted by a stored
        /// value minus red. With fitToRatio the region passed in is replaced by one of the given
        /// width-to-height ratio spanning the whole image on one axis.
        /// </summary>
        private CachedItem AnalyzeRegion(byte[] pixels, int left, int top, int regionWidth, int regionHeight, double ratio, bool fitToRatio, int imageWidth, int imageHeight)
        {
            CachedItem item = new CachedItem();
            if (fitToRatio)
            {
                // A 1600 × 900 image has a ratio of about 1.78. With ratio 1.5 this branch takes
                // the full height of 900 and a width of 1350, and the spare 250 pixels are split
                // by a stored divisor to give left.
                if ((double)imageWidth / (double)imageHeight >= ratio)
                {
                    top = PackedData.ReadInt(19560);
                    regionHeight = imageHeight;
                    regionWidth = (int)(ratio * regionHeight);
                    left = (imageWidth - regionWidth) / PackedData.ReadInt(19564);
                }
                else
                {
                    left = PackedData.ReadInt(19568);
                    regionWidth = imageWidth;
                    regionHeight = (int)(regionWidth / ratio);
                    top = (imageHeight - regionHeight) / PackedData.ReadInt(19572);
                }
            }
            int centerX = left + regionWidth / PackedData.ReadInt(19576);
            int centerY = top + regionHeight / PackedData.ReadInt(19580);
            int firstThirdX = left + regionWidth / PackedData.ReadInt(19584);
            int secondThirdX = left + PackedData.ReadInt(19588) * regionWidth / PackedData.ReadInt(19592);
            int firstThirdY = top + regionHeight / PackedData.ReadInt(19596);
            int secondThirdY = top + PackedData.ReadInt(19600) * regionHeight / PackedData.ReadInt(19604);
            int pixelCount = PackedData.ReadInt(19608);
            int topLeftCount = PackedData.ReadInt(19612);
            int topRightCount = PackedData.ReadInt(19616);
            int bottomLeftCount = PackedData.ReadInt(19620);
            int bottomRightCount = PackedData.ReadInt(19624);
            int count00 = PackedData.ReadInt(19628);
            int count10 = PackedData.ReadInt(19632);
            int count20 = PackedData.ReadInt(19636);
            int count01 = PackedData.ReadInt(19640);
            int count11 = PackedData.ReadInt(19644);
            int count21 = PackedData.ReadInt(19648);
            int count02 = PackedData.ReadInt(19652);
            int count12 = PackedData.ReadInt(19656);
            int count22 = PackedData.ReadInt(19660);
            double weightedX = PackedData.ReadDouble(19664);
            double weightX = PackedData.ReadDouble(19672);
            double weightedY = PackedData.ReadDouble(19680);
            double weightY = PackedData.ReadDouble(19688);
            // The stride is imageWidth times a stored pixel size, so pixels must hold rows with no
            // padding between them.
            int stride = imageWidth * PackedData.ReadInt(19696);
            // x is the outer loop and y the inner one. The order does not change any of the sums.
            for (int x = left; x < left + regionWidth; x += PackedData.ReadInt(19848))
            {
                for (int y = top; y < top + regionHeight; y += PackedData.ReadInt(19844))
                {
                    // Pixels outside the image are skipped, so regions that overhang the edge
                    // average only the pixels inside it.
                    if (x >= PackedData.ReadInt(19700) && x < imageWidth && y >= PackedData.ReadInt(19704) && y < imageHeight)
                    {
                        int offset = y * stride + PackedData.ReadInt(19708) * x;
                        // Channels are read at stored offsets within each pixel, with blue at the
                        // pixel's own offset, and each is divided by a stored scale.
                        double red = pixels[offset + PackedData.ReadInt(19712)] / PackedData.ReadDouble(19716);
                        double green = pixels[offset + PackedData.ReadInt(19724)] / PackedData.ReadDouble(19728);
                        double blue = pixels[offset] / PackedData.ReadDouble(19736);
                        double alpha = pixels[offset + PackedData.ReadInt(19744)] / PackedData.ReadDouble(19748);
                        item.Alpha += alpha;
                        item.Red += red;
                        item.Green += green;
                        item.Blue += blue;
                        pixelCount += PackedData.ReadInt(19756);
                        // Each pixel is weighted by a stored value minus its red, so the centre
                        // leans toward pixels whose red is lower when that stored value exceeds
                        // the red range.
                        weightedX += x * (PackedData.ReadDouble(19760) - red);
                        weightX += PackedData.ReadDouble(19768) - red;
                        weightedY += y * (PackedData.ReadDouble(19776) - red);
                        weightY += PackedData.ReadDouble(19784) - red;
                        // Pixels on the centre lines count toward the top and left quadrants
                        // because of <=. The four branches cover all cases, so each pixel adds to
                        // exactly one quadrant.
                        if (x <= centerX && y <= centerY)
                        {
                            item.TopLeftRed += red;
                            item.TopLeftGreen += green;
                            item.TopLeftBlue += blue;
                            topLeftCount += PackedData.ReadInt(19792);
                        }
                        else if (x <= centerX && y > centerY)
                        {
                            item.BottomLeftRed += red;
                            item.BottomLeftGreen += green;
                            item.BottomLeftBlue += blue;
                            bottomLeftCount += PackedData.ReadInt(19796);
                        }
                        else if (x > centerX && y <= centerY)
                        {
                            item.TopRightRed += red;
                            item.TopRightGreen += green;
                            item.TopRightBlue += blue;
                            topRightCount += PackedData.ReadInt(19800);
                        }
                        else if (x > centerX && y > centerY)
                        {
                            item.BottomRightRed += red;
                            item.BottomRightGreen += green;
                            item.BottomRightBlue += blue;
                            bottomRightCount += PackedData.ReadInt(19804);
                        }
                        // The first and second third lines split the region into nine cells.
                        // Pixels on a line join the cell before it, and each pixel lands in
                        // exactly one cell.
                        if (x <= firstThirdX && y <= firstThirdY)
                        {
                            item.Red00 += red;
                            item.Green00 += green;
                            item.Blue00 += blue;
                            count00 += PackedData.ReadInt(19808);
                        }
                        else if (x <= firstThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            item.Red01 += red;
                            item.Green01 += green;
                            item.Blue01 += blue;
                            count01 += PackedData.ReadInt(19812);
                        }
                        else if (x <= firstThirdX && y > secondThirdY)
                        {
                            item.Red02 += red;
                            item.Green02 += green;
                            item.Blue02 += blue;
                            count02 += PackedData.ReadInt(19816);
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y <= firstThirdY)
                        {
                            item.Red10 += red;
                            item.Green10 += green;
                            item.Blue10 += blue;
                            count10 += PackedData.ReadInt(19820);
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            item.Red11 += red;
                            item.Green11 += green;
                            item.Blue11 += blue;
                            count11 += PackedData.ReadInt(19824);
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > secondThirdY)
                        {
                            item.Red12 += red;
                            item.Green12 += green;
                            item.Blue12 += blue;
                            count12 += PackedData.ReadInt(19828);
                        }
                        else if (x > secondThirdX && y <= firstThirdY)
                        {
                            item.Red20 += red;
                            item.Green20 += green;
                            item.Blue20 += blue;
                            count20 += PackedData.ReadInt(19832);
                        }
                        else if (x > secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            item.Red21 += red;
                            item.Green21 += green;
                            item.Blue21 += blue;
                            count21 += PackedData.ReadInt(19836);
                        }
                        else if (x > secondThirdX && y > secondThirdY)
                        {
                            item.Red22 += red;
                            item.Green22 += green;
                            item.Blue22 += blue;
                            count22 += PackedData.ReadInt(19840);
                        }
                    }
                }
            }
            // If a weight sum does not exceed its stored floor, the centre stays at the region's
            // corner scaled by the image size, which avoids dividing by a weight near zero.
            double centerXRatio = left / (PackedData.ReadDouble(19852) * imageWidth);
            double centerYRatio = top / (PackedData.ReadDouble(19860) * imageHeight);
            if (weightX > PackedData.ReadDouble(19868))
            {
                centerXRatio = weightedX / weightX / (PackedData.ReadDouble(19876) * imageWidth);
            }
            if (weightY > PackedData.ReadDouble(19884))
            {
                centerYRatio = weightedY / weightY / (PackedData.ReadDouble(19892) * imageHeight);
            }
            item.Center = new Point(centerXRatio, centerYRatio);
            // With no pixel counted the averages fall back to stored values, and the quadrants and
            // split cells below then copy those values.
            if (pixelCount > PackedData.ReadInt(19900))
            {
                item.Alpha = item.Alpha / pixelCount;
                item.Red = item.Red / pixelCount;
                item.Green = item.Green / pixelCount;
                item.Blue = item.Blue / pixelCount;
            }
            else
            {
                item.Alpha = PackedData.ReadDouble(19904);
                item.Red = PackedData.ReadDouble(19912);
                item.Green = PackedData.ReadDouble(19920);
                item.Blue = PackedData.ReadDouble(19928);
            }
            // An empty quadrant takes the overall average, so small or clipped regions still get a
            // value in every quadrant.
            if (topLeftCount > PackedData.ReadInt(19936))
            {
                item.TopLeftRed = item.TopLeftRed / topLeftCount;
                item.TopLeftGreen = item.TopLeftGreen / topLeftCount;
                item.TopLeftBlue = item.TopLeftBlue / topLeftCount;
            }
            else
            {
                item.TopLeftRed = item.Red;
                item.TopLeftGreen = item.Green;
                item.TopLeftBlue = item.Blue;
            }
            if (topRightCount > PackedData.ReadInt(19940))
            {
                item.TopRightRed = item.TopRightRed / topRightCount;
                item.TopRightGreen = item.TopRightGreen / topRightCount;
                item.TopRightBlue = item.TopRightBlue / topRightCount;
            }
            else
            {
                item.TopRightRed = item.Red;
                item.TopRightGreen = item.Green;
                item.TopRightBlue = item.Blue;
            }
            if (bottomLeftCount > PackedData.ReadInt(19944))
            {
                item.BottomLeftRed = item.BottomLeftRed / bottomLeftCount;
                item.BottomLeftGreen = item.BottomLeftGreen / bottomLeftCount;
                item.BottomLeftBlue = item.BottomLeftBlue / bottomLeftCount;
            }
            else
            {
                item.BottomLeftRed = item.Red;
                item.BottomLeftGreen = item.Green;
                item.BottomLeftBlue = item.Blue;
            }
            if (bottomRightCount > PackedData.ReadInt(19948))
            {
                item.BottomRightRed = item.BottomRightRed / bottomRightCount;
                item.BottomRightGreen = item.BottomRightGreen / bottomRightCount;
                item.BottomRightBlue = item.BottomRightBlue / bottomRightCount;
            }
            else
            {
                item.BottomRightRed = item.Red;
                item.BottomRightGreen = item.Green;
                item.BottomRightBlue = item.Blue;
            }
            // Unlike the other eight split cells, an empty top-left cell takes stored constants
            // instead of the overall average.
            if (count00 > PackedData.ReadInt(19952))
            {
                item.Red00 = item.Red00 / count00;
                item.Green00 = item.Green00 / count00;
                item.Blue00 = item.Blue00 / count00;
            }
            else
            {
                item.Red00 = PackedData.ReadDouble(19956);
                item.Green00 = PackedData.ReadDouble(19964);
                item.Blue00 = PackedData.ReadDouble(19972);
            }
            if (count10 > PackedData.ReadInt(19980))
            {
                item.Red10 = item.Red10 / count10;
                item.Green10 = item.Green10 / count10;
                item.Blue10 = item.Blue10 / count10;
            }
            else
            {
                item.Red10 = item.Red;
                item.Green10 = item.Green;
                item.Blue10 = item.Blue;
            }
            if (count20 > PackedData.ReadInt(19984))
            {
                item.Red20 = item.Red20 / count20;
                item.Green20 = item.Green20 / count20;
                item.Blue20 = item.Blue20 / count20;
            }
            else
            {
                item.Red20 = item.Red;
                item.Green20 = item.Green;
                item.Blue20 = item.Blue;
            }
            if (count01 > PackedData.ReadInt(19988))
            {
                item.Red01 = item.Red01 / count01;
                item.Green01 = item.Green01 / count01;
                item.Blue01 = item.Blue01 / count01;
            }
            else
            {
                item.Red01 = item.Red;
                item.Green01 = item.Green;
                item.Blue01 = item.Blue;
            }
            if (count11 > PackedData.ReadInt(19992))
            {
                item.Red11 = item.Red11 / count11;
                item.Green11 = item.Green11 / count11;
                item.Blue11 = item.Blue11 / count11;
            }
            else
            {
                item.Red11 = item.Red;
                item.Green11 = item.Green;
                item.Blue11 = item.Blue;
            }
            if (count21 > PackedData.ReadInt(19996))
            {
                item.Red21 = item.Red21 / count21;
                item.Green21 = item.Green21 / count21;
                item.Blue21 = item.Blue21 / count21;
            }
            else
            {
                item.Red21 = item.Red;
                item.Green21 = item.Green;
                item.Blue21 = item.Blue;
            }
            if (count02 > PackedData.ReadInt(20000))
            {
                item.Red02 = item.Red02 / count02;
                item.Green02 = item.Green02 / count02;
                item.Blue02 = item.Blue02 / count02;
            }
            else
            {
                item.Red02 = item.Red;
                item.Green02 = item.Green;
                item.Blue02 = item.Blue;
            }
            if (count12 > PackedData.ReadInt(20004))
            {
                item.Red12 = item.Red12 / count12;
                item.Green12 = item.Green12 / count12;
                item.Blue12 = item.Blue12 / count12;
            }
            else
            {
                item.Red12 = item.Red;
                item.Green12 = item.Green;
                item.Blue12 = item.Blue;
            }
            if (count22 > PackedData.ReadInt(20008))
            {
                item.Red22 = item.Red22 / count22;
                item.Green22 = item.Green22 / count22;
                item.Blue22 = item.Blue22 / count22;
            }
            else
            {
                item.Red22 = item.Red;
                item.Green22 = item.Green;
                item.Blue22 = item.Blue;
            }
            return item;
        }

        /// <summary>
        /// Compares scale with nine stored values, each within its own stored tolerance, and
        /// returns the level of the first match. A scale matching none gives a stored default.
        /// </summary>
        public int GetDifficultyLevel()
        {
            if (Math.Abs(scale - PackedData.ReadDouble(20012)) < PackedData.ReadDouble(20020))
            {
                return PackedData.ReadInt(20028);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20032)) < PackedData.ReadDouble(20040))
            {
                return PackedData.ReadInt(20048);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20052)) < PackedData.ReadDouble(20060))
            {
                return PackedData.ReadInt(20068);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20072)) < PackedData.ReadDouble(20080))
            {
                return PackedData.ReadInt(20088);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20092)) < PackedData.ReadDouble(20100))
            {
                return PackedData.ReadInt(20108);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20112)) < PackedData.ReadDouble(20120))
            {
                return PackedData.ReadInt(20128);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20132)) < PackedData.ReadDouble(20140))
            {
                return PackedData.ReadInt(20148);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20152)) < PackedData.ReadDouble(20160))
            {
                return PackedData.ReadInt(20168);
            }
            if (Math.Abs(scale - PackedData.ReadDouble(20172)) < PackedData.ReadDouble(20180))
            {
                return PackedData.ReadInt(20188);
            }
            return PackedData.ReadInt(20192);
        }

        /// <summary>
        /// Selects the cell under the pointer. A press outside the grid or on an empty cell clears
        /// the selection and selects nothing.
        /// </summary>
        public override void OnMouseDown(CollageVisualHost collagePreview, Point point, double width, double height, MouseButtonEventArgs args)
        {
            DragMode = (Rank)PackedData.ReadInt(20196);
            if ((int)DragMode != PackedData.ReadInt(20200))
            {
                if ((int)DragMode != PackedData.ReadInt(20204))
                {
                    // The hit test only runs when DragMode passes both stored checks above.
                    int index = HitTest(point, width, height);
                    if (index < PackedData.ReadInt(20208) || !EntriesById.ContainsKey(index) || EntriesById[index].IsEmpty())
                    {
                        ClearSelectedImage();
                        return;
                    }
                    // Only a press with a stored click count selects. Pressing the selected cell
                    // again while SingletonHolder0892 reports either stored key clears the
                    // selection instead.
                    if (args.ClickCount == PackedData.ReadInt(20212))
                    {
                        if (SelectedImageIndex == index && (SingletonHolder0892.Invoke((Key)PackedData.ReadInt(20216)) || SingletonHolder0892.Invoke((Key)PackedData.ReadInt(20220))))
                        {
                            ClearSelectedImage();
                            return;
                        }
                        Cell cell = EntriesById[index];
                        // The selected item is cleared before SelectedImageIndex moves to the new cell, so the
                        // new selection does not inherit the old one.
                        ClearSelectedItem();
                        SelectedImageIndex = index;
                        if (!cell.IsEmpty())
                        {
                            // OnResized and HarrowHolder.Call run after SelectedImageIndex is set,
                            // so they see the new selection.
                            OnResized(width, height);
                            HarrowHolder.Call(collagePreview, SingletonHolder118.Invoke());
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any pointer move sets IsDragging to a stored flag, which RenderTiles reads to decide
        /// whether to draw the drag copy.
        /// </summary>
        public override void OnMouseMove(CollageVisualHost collagePreview, Point point, double width, double height)
        {
            IsDragging = PackedData.ReadInt(20228) != 0;
        }

        /// <summary>
        /// On release, if something is selected and DragMode allows it, the selected picture moves
        /// to an empty cell under the pointer or swaps with the picture there, and the selection
        /// follows it.
        /// </summary>
        public override void OnMouseUp(CollageVisualHost collagePreview, Point point, double width, double height, MouseButtonEventArgs args)
        {
            IsDragging = PackedData.ReadInt(20232) != 0;
            if (SelectedImageIndex >= PackedData.ReadInt(20236))
            {
                HarrowHolder.Call(collagePreview, MarshHolder.Invoke());
                if ((int)DragMode != PackedData.ReadInt(20240) && (int)DragMode != PackedData.ReadInt(20244))
                {
                    int index = HitTest(point, width, height);
                    // A miss or a drop on the selected cell itself changes nothing.
                    if (index >= PackedData.ReadInt(20248) && SelectedImageIndex != index)
                    {
                        WordCell dragged = (WordCell)EntriesById[SelectedImageIndex];
                        if (!dragged.IsEmpty())
                        {
                            if (!EntriesById.ContainsKey(index) || EntriesById[index].IsEmpty())
                            {
                                // The target is written before the old index is removed. SelectedImageIndex !=
                                // index is checked above, so the removal cannot delete the picture
                                // just moved.
                                EntriesById[index] = dragged;
                                EntriesById.Remove(SelectedImageIndex);
                            }
                            else
                            {
                                // Swap: with A at the selected index and B at the target, the
                                // selected index gets B and the target gets A.
                                EntriesById[SelectedImageIndex] = EntriesById[index];
                                EntriesById[index] = dragged;
                            }
                            SelectedImageIndex = index;
                        }
                    }
                }
                // OnResized runs on every release with a selection, whether or not anything moved.
                OnResized(width, height);
            }
            // DragMode is set on every release, even when nothing was selected.
            DragMode = (Rank)PackedData.ReadInt(20252);
        }

        /// <summary>
        /// Opens the selected cell's picture in an ImageRenderer, together with the cell scale and
        /// that file's saved alignment.
        /// </summary>
        public override void CropSelectedImage()
        {
            if (SelectedImageIndex >= PackedData.ReadInt(20256))
            {
                WordCell cell = (WordCell)EntriesById[SelectedImageIndex];
                if (!cell.IsEmpty())
                {
                    ImageRenderer renderer = new ImageRenderer();
                    SingletonHolder074.Call(renderer, ActiveToolbar);
                    ImageAlignment alignment = null;
                    if (Attributes.ContainsKey(cell.FileName))
                    {
                        alignment = Attributes[cell.FileName];
                    }
                    // If the first load, with one set of stored options, returns null, a second
                    // load is tried with another set.
                    BitmapImage image = LoadImage(cell.FileName, PackedData.ReadInt(20260) != 0, PackedData.ReadInt(20264));
                    if (image == null)
                    {
                        image = LoadImage(cell.FileName, PackedData.ReadInt(20268) != 0, PackedData.ReadInt(20272));
                    }
                    renderer.ShowImage(image, scale, alignment, PackedData.ReadInt(20276) != 0, (Option)PackedData.ReadInt(20280), null);
                }
            }
        }

        public override void SetSelectedImageAlignment(double zoom, ImageAlignment alignment)
        {
            if (SelectedImageIndex >= PackedData.ReadInt(20284))
            {
                WordCell cell = (WordCell)EntriesById[SelectedImageIndex];
                if (!cell.IsEmpty())
                {
                    // Alignment is stored by file name, so every cell showing that file uses it in
                    // RenderTiles and CropSelectedImage.
                    Attributes[cell.FileName] = alignment;
                }
            }
        }
    }
}
