using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    /// <summary>
    /// Lays out cells of a staggered or regular grid, RowCount rows by ColumnCount columns,
    /// and Shading picks the cell shape that every geometry method branches on.
    /// Cells keep an id from GetCellId, EntriesById maps ids to tiles, and SelectedImageIndex holds the id of
    /// the selected tile.
    /// </summary>
    internal class ContourLayer : Shape
    {
        public const int LevelCount = 3;

        public ModeKind Shading;

        /// <summary>
        /// Shading and Mode must be set before RebuildGrid, because RebuildGrid grows the grid through
        /// GrowGrid, which reads Shading in CanFitCells and in the size formulas.
        /// </summary>
        public ContourLayer()
        {
            SeriesType = StringTable.GetString(10843);
            Mode = (Phase)PackedData.ReadInt(13312);
            Shading = (ModeKind)PackedData.ReadInt(13316);
            RebuildGrid(PackedData.ReadInt(13320) != 0);
        }

        /// <summary>
        /// Gives the threshold that a cell's Average1 must stay below for DetectCells to count it
        /// as filled. For one Mode the threshold also depends on whether AnalyzePixels detected
        /// something in the sampled bitmap.
        /// </summary>
        public override double Evaluate(bool detected)
        {
            if ((int)Mode == PackedData.ReadInt(11148))
            {
                if (detected)
                {
                    return PackedData.ReadDouble(11152);
                }
                return PackedData.ReadDouble(11160);
            }
            return PackedData.ReadDouble(11168);
        }

        public override int GetCount()
        {
            return PackedData.ReadInt(11176);
        }

        /// <summary>
        /// Maps Shading to the Option passed to ImageRenderer.Render in CropSelectedImage. A Shading with
        /// no branch keeps the first value read.
        /// </summary>
        public Option GetBrush()
        {
            Option brush = (Option)PackedData.ReadInt(11180);
            if ((int)Shading == 0)
            {
                brush = (Option)PackedData.ReadInt(11184);
            }
            else if ((int)Shading == PackedData.ReadInt(11188))
            {
                brush = (Option)PackedData.ReadInt(11192);
            }
            else if ((int)Shading == PackedData.ReadInt(11196))
            {
                brush = (Option)PackedData.ReadInt(11200);
            }
            else if ((int)Shading == PackedData.ReadInt(11204))
            {
                brush = (Option)PackedData.ReadInt(11208);
            }
            return brush;
        }

        /// <summary>
        /// Gives the per-shading value passed to ImageRenderer.Render in CropSelectedImage. A Shading with
        /// no branch keeps the first value read.
        /// </summary>
        public double GetOffset()
        {
            double offset = PackedData.ReadDouble(11212);
            if ((int)Shading == 0)
            {
                offset = PackedData.ReadDouble(11220) / Math.Sqrt(PackedData.ReadDouble(11228));
            }
            else if ((int)Shading == PackedData.ReadInt(11236) || (int)Shading == PackedData.ReadInt(11240))
            {
                offset = PackedData.ReadDouble(11244);
            }
            else if ((int)Shading == PackedData.ReadInt(11252))
            {
                offset = Math.Sqrt(PackedData.ReadDouble(11256)) / PackedData.ReadDouble(11264);
            }
            else if ((int)Shading == PackedData.ReadInt(11272))
            {
                // This shading has no offset, so the exception reaches CropSelectedImage, the only caller
                // shown.
                throw CrestHolder.Invoke(StringTable.GetString(26011));
            }
            return offset;
        }

        /// <summary>
        /// Compares the scaled aspect Width / Height with a per-shading limit. True means
        /// the grid grows by columns and the cell size is fitted to the width from ColumnCount. False
        /// means it grows by rows and is fitted to the height from RowCount. GrowGrid, ShrinkGrid
        /// and ComputeCellSize must agree on this choice.
        /// </summary>
        public bool CanFitCells()
        {
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(11276))
            {
                return Width * PackedData.ReadDouble(11280) / Height < PackedData.ReadDouble(11288) / (PackedData.ReadDouble(11296) * Math.Sqrt(PackedData.ReadDouble(11304)));
            }
            if ((int)Shading == PackedData.ReadInt(11312))
            {
                return Width * PackedData.ReadDouble(11316) / Height < PackedData.ReadDouble(11324) * Math.Sqrt(PackedData.ReadDouble(11332)) / PackedData.ReadDouble(11340);
            }
            if ((int)Shading == PackedData.ReadInt(11348))
            {
                return Width * PackedData.ReadDouble(11352) / Height < PackedData.ReadDouble(11360);
            }
            if ((int)Shading == PackedData.ReadInt(11368))
            {
                return Width * PackedData.ReadDouble(11372) / Height < PackedData.ReadDouble(11380) / Math.Sqrt(PackedData.ReadDouble(11388));
            }
            return PackedData.ReadInt(11396) != 0;
        }

        /// <summary>
        /// An empty grid returns a fixed size before ComputeOffsetX or ComputeOffsetY run, so their
        /// per-column and per-row formulas never see a zero count.
        /// </summary>
        public double ComputeCellSize(double width, double height)
        {
            if (RowCount == 0 || ColumnCount == 0)
            {
                return PackedData.ReadDouble(11400);
            }
            if (CanFitCells())
            {
                return ComputeOffsetX(width, ColumnCount);
            }
            return ComputeOffsetY(height, RowCount);
        }

        /// <summary>
        /// Gives the cell size at which 'columns' cells fill 'width' for the current Shading. The
        /// denominator grows with columns, so more columns give smaller cells. An unmatched Shading
        /// returns a fixed value.
        /// </summary>
        public double ComputeOffsetX(double width, int columns)
        {
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(11408))
            {
                return width * PackedData.ReadDouble(11412) / (PackedData.ReadDouble(11420) * columns + PackedData.ReadDouble(11428));
            }
            if ((int)Shading == PackedData.ReadInt(11436))
            {
                return width * PackedData.ReadDouble(11440) / (Math.Sqrt(PackedData.ReadDouble(11448)) * (columns + PackedData.ReadDouble(11456)));
            }
            if ((int)Shading == PackedData.ReadInt(11464))
            {
                return width * Math.Sqrt(PackedData.ReadDouble(11468)) / (columns + PackedData.ReadDouble(11476));
            }
            if ((int)Shading == PackedData.ReadInt(11484))
            {
                return width * PackedData.ReadDouble(11488) / (columns + PackedData.ReadDouble(11496));
            }
            return PackedData.ReadDouble(11504);
        }

        /// <summary>
        /// Gives the cell size at which 'rows' cells fill 'height' for the current Shading. This
        /// mirrors ComputeOffsetX on the other axis, and an unmatched Shading returns a fixed
        /// value.
        /// </summary>
        public double ComputeOffsetY(double height, int rows)
        {
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(11512))
            {
                return PackedData.ReadDouble(11516) * height / (Math.Sqrt(PackedData.ReadDouble(11524)) * (PackedData.ReadInt(11532) + rows));
            }
            if ((int)Shading == PackedData.ReadInt(11536))
            {
                return height * PackedData.ReadDouble(11540) / (PackedData.ReadInt(11548) * rows + PackedData.ReadDouble(11552));
            }
            if ((int)Shading == PackedData.ReadInt(11560))
            {
                return height * Math.Sqrt(PackedData.ReadDouble(11564)) / (rows + PackedData.ReadDouble(11572));
            }
            if ((int)Shading == PackedData.ReadInt(11580))
            {
                return height * PackedData.ReadDouble(11584) / (Math.Sqrt(PackedData.ReadDouble(11592)) * rows);
            }
            return PackedData.ReadDouble(11600);
        }

        /// <summary>
        /// Gives the outer tile size used for clips, bounds and hit testing: the fitted cell size
        /// times CellSpacing, with one extra factor for one shading. The outline drawing in RenderLayer
        /// uses the unscaled cell size instead.
        /// </summary>
        public double ComputeScaledSize(double width, double height)
        {
            double size = ComputeCellSize(width, height) * CellSpacing;
            if ((int)Shading == PackedData.ReadInt(11608))
            {
                size = PackedData.ReadDouble(11612) * size;
            }
            return size;
        }

        /// <summary>
        /// Gives the extent along the height covered by 'rows' cells of cellSize. GrowGrid and
        /// ShrinkGrid keep adding rows while this stays below Height.
        /// </summary>
        public static double ComputeEdgeStart(int rows, double cellSize, ModeKind shading)
        {
            if ((int)shading == 0 || (int)shading == PackedData.ReadInt(11620))
            {
                return cellSize * PackedData.ReadDouble(11624) * Math.Sqrt(PackedData.ReadDouble(11632)) * (PackedData.ReadInt(11640) + rows);
            }
            if ((int)shading == PackedData.ReadInt(11644))
            {
                return cellSize * PackedData.ReadDouble(11648) * (PackedData.ReadInt(11656) + PackedData.ReadInt(11660) * rows);
            }
            if ((int)shading == PackedData.ReadInt(11664))
            {
                return cellSize * PackedData.ReadDouble(11668) * Math.Sqrt(PackedData.ReadDouble(11676)) * (PackedData.ReadInt(11684) + rows);
            }
            if ((int)shading == PackedData.ReadInt(11688))
            {
                return cellSize * PackedData.ReadDouble(11692) * Math.Sqrt(PackedData.ReadDouble(11700)) * rows;
            }
            return PackedData.ReadDouble(11708);
        }

        /// <summary>
        /// Gives the extent along the width covered by 'columns' cells of cellSize. This is the
        /// counterpart of ComputeEdgeStart for the column axis.
        /// </summary>
        public static double ComputeEdgeEnd(int columns, double cellSize, ModeKind shading)
        {
            if ((int)shading == 0 || (int)shading == PackedData.ReadInt(11716))
            {
                return cellSize * (PackedData.ReadDouble(11720) + PackedData.ReadDouble(11728) * columns);
            }
            if ((int)shading == PackedData.ReadInt(11736))
            {
                return cellSize * Math.Sqrt(PackedData.ReadDouble(11740)) * PackedData.ReadDouble(11748) * (PackedData.ReadDouble(11756) + columns);
            }
            if ((int)shading == PackedData.ReadInt(11764))
            {
                return cellSize * PackedData.ReadDouble(11768) * Math.Sqrt(PackedData.ReadDouble(11776)) * (PackedData.ReadInt(11784) + columns);
            }
            if ((int)shading == PackedData.ReadInt(11788))
            {
                return cellSize * PackedData.ReadDouble(11792) * (PackedData.ReadDouble(11800) + columns);
            }
            return PackedData.ReadDouble(11808);
        }

        /// <summary>
        /// Rebuilds the grid from its starting counts and grows it with GrowGrid until it holds the
        /// target number of cells. With keepCellCount, the target is the cell count read before the reset,
        /// so the grid is regrown to at least its current size.
        /// </summary>
        public override void RebuildGrid(bool keepCellCount)
        {
            int target = GetCount();
            if (keepCellCount)
            {
                // This must run before RowCount and ColumnCount are overwritten below, or the
                // target would be the count of the starting grid.
                target = GetCellCount();
            }
            RowCount = PackedData.ReadInt(11816);
            ColumnCount = PackedData.ReadInt(11820);
            // The only exit is GetCellCount reaching target, so each GrowGrid must add cells for
            // this loop to end.
            while (GetCellCount() < target)
            {
                GrowGrid();
            }
        }

        /// <summary>
        /// Grows the grid one step along the axis chosen by CanFitCells, then widens the other axis
        /// until its extent reaches the base size. ResetState runs only after both counts are
        /// final.
        /// </summary>
        public override void GrowGrid()
        {
            double cellSize;
            if (CanFitCells())
            {
                // A grid with no columns yet starts from fixed counts on both axes instead of adding
                // to zero.
                if (ColumnCount == 0)
                {
                    ColumnCount = PackedData.ReadInt(11824);
                    RowCount = PackedData.ReadInt(11828);
                }
                else
                {
                    ColumnCount += PackedData.ReadInt(11832);
                }
                cellSize = ComputeCellSize(Width, Height);
                // The row count is recomputed by growth only: it rises while a grid with the
                // extra rows still falls short of Height, and it never shrinks here.
                while (ComputeEdgeStart(RowCount + PackedData.ReadInt(11840), cellSize, Shading) < Height)
                {
                    RowCount += PackedData.ReadInt(11836);
                }
            }
            else
            {
                if (RowCount == 0)
                {
                    RowCount = PackedData.ReadInt(11844);
                    ColumnCount = PackedData.ReadInt(11848);
                }
                else
                {
                    RowCount += PackedData.ReadInt(11852);
                }
                cellSize = ComputeCellSize(Width, Height);
                // This is the column-axis counterpart of the row loop above. It stops at the first
                // count whose extended extent reaches Width.
                while (ComputeEdgeEnd(ColumnCount + PackedData.ReadInt(11860), cellSize, Shading) < Width)
                {
                    ColumnCount += PackedData.ReadInt(11856);
                }
            }
            ResetState();
        }

        /// <summary>
        /// Shrinks the grid one step along the fitted axis, as long as both counts are above their
        /// minimums. It rebuilds the other axis from its starting value, not from its current
        /// count. Both locals are written back together before ResetState, so the fields never hold
        /// a half-updated size.
        /// </summary>
        public override void ShrinkGrid()
        {
            if (RowCount > PackedData.ReadInt(11864))
            {
                if (ColumnCount > PackedData.ReadInt(11868))
                {
                    int rows = PackedData.ReadInt(11872);
                    int columns = PackedData.ReadInt(11876);
                    if (CanFitCells())
                    {
                        columns = ColumnCount;
                        columns -= PackedData.ReadInt(11880);
                        // The cell size comes from the reduced column count, so the row loop below
                        // fits rows to the smaller grid.
                        double cellSize = ComputeOffsetX(Width, columns);
                        while (ComputeEdgeStart(rows + PackedData.ReadInt(11888), cellSize, Shading) < Height)
                        {
                            rows += PackedData.ReadInt(11884);
                        }
                    }
                    else
                    {
                        rows = RowCount;
                        rows -= PackedData.ReadInt(11892);
                        double cellSize = ComputeOffsetY(Height, rows);
                        while (ComputeEdgeEnd(columns + PackedData.ReadInt(11900), cellSize, Shading) < Width)
                        {
                            columns += PackedData.ReadInt(11896);
                        }
                    }
                    RowCount = rows;
                    ColumnCount = columns;
                    ResetState();
                }
            }
        }

        public int GetCellCount()
        {
            return CountCells(RowCount, ColumnCount);
        }

        /// <summary>
        /// The bounds test inside IsCellInGrid uses RowCount and ColumnCount, not these parameters.
        /// Counts larger than the current grid therefore add no cells. A zero on either axis
        /// returns a fixed value without scanning.
        /// </summary>
        public int CountCells(int rows, int columns)
        {
            if (rows == 0 || columns == 0)
            {
                return PackedData.ReadInt(11904);
            }
            int count = PackedData.ReadInt(11908);
            for (int row = PackedData.ReadInt(11912); row < rows; row += PackedData.ReadInt(11928))
            {
                for (int column = PackedData.ReadInt(11916); column < columns; column += PackedData.ReadInt(11924))
                {
                    if (IsCellInGrid(row, column))
                    {
                        count += PackedData.ReadInt(11920);
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Tests whether a cell belongs to the core grid. Cells out of range are rejected first.
        /// For the staggered shadings membership then depends on the parity of row and column. C# %
        /// keeps the sign of the dividend, so Math.Abs makes a negative coordinate give the same
        /// parity as its positive counterpart.
        /// </summary>
        private bool IsCellInGrid(int row, int column)
        {
            if (row < PackedData.ReadInt(11932) || row >= RowCount || column < PackedData.ReadInt(11936) || column >= ColumnCount)
            {
                return PackedData.ReadInt(11940) != 0;
            }
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(11944) || (int)Shading == PackedData.ReadInt(11948) || (int)Shading == PackedData.ReadInt(11952))
            {
                bool oddRow = Math.Abs(row % PackedData.ReadInt(11956)) == PackedData.ReadInt(11960);
                bool oddColumn = Math.Abs(column % PackedData.ReadInt(11964)) == PackedData.ReadInt(11968);
                if (!(oddRow & oddColumn))
                {
                    if (!oddRow)
                    {
                        return (oddColumn ? 1 : 0) == PackedData.ReadInt(11972);
                    }
                    return PackedData.ReadInt(11976) != 0;
                }
                return PackedData.ReadInt(11980) != 0;
            }
            if ((int)Shading == PackedData.ReadInt(11984))
            {
                return PackedData.ReadInt(11988) != 0;
            }
            return PackedData.ReadInt(11992) != 0;
        }

        /// <summary>
        /// Applies the same parity rule as IsCellInGrid but with bounds widened by fixed margins.
        /// Drawing, hit testing, detection and placement all use this test, so the parity branches
        /// here must stay in step with IsCellInGrid.
        /// </summary>
        private bool IsCellInExtendedGrid(int row, int column)
        {
            if (row < PackedData.ReadInt(11996) || row >= RowCount + PackedData.ReadInt(12000) || column < PackedData.ReadInt(12004) || column >= ColumnCount + PackedData.ReadInt(12008))
            {
                return PackedData.ReadInt(12012) != 0;
            }
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(12016) || (int)Shading == PackedData.ReadInt(12020) || (int)Shading == PackedData.ReadInt(12024))
            {
                bool oddRow = Math.Abs(row % PackedData.ReadInt(12028)) == PackedData.ReadInt(12032);
                bool oddColumn = Math.Abs(column % PackedData.ReadInt(12036)) == PackedData.ReadInt(12040);
                if (!(oddRow & oddColumn))
                {
                    if (!oddRow)
                    {
                        return (oddColumn ? 1 : 0) == PackedData.ReadInt(12044);
                    }
                    return PackedData.ReadInt(12048) != 0;
                }
                return PackedData.ReadInt(12052) != 0;
            }
            if ((int)Shading == PackedData.ReadInt(12056))
            {
                return PackedData.ReadInt(12060) != 0;
            }
            return PackedData.ReadInt(12064) != 0;
        }

        /// <summary>
        /// Returns the id of the first extended-grid cell whose clip geometry contains the point,
        /// or a fixed sentinel. The geometry is built with the same arguments as in RenderTiles, so
        /// a click lands on the tile as drawn. The gate on entry count and NotGenerated matches
        /// RenderTiles, so nothing is hit when nothing is drawn.
        /// </summary>
        public override int HitTest(Point point, double width, double height)
        {
            double outerOffset = PackedData.ReadDouble(12068);
            double scaledSize = ComputeScaledSize(width, height);
            double innerOffset = PackedData.ReadDouble(12076);
            double cellSize = ComputeCellSize(width, height);
            if (EntriesById.Count > PackedData.ReadInt(12084) && !NotGenerated)
            {
                // The loop bounds use <= with an offset, matching the extended grid scanned by
                // RenderTiles and DetectCells. Narrowing them here would leave edge tiles
                // unclickable.
                for (int row = PackedData.ReadInt(12088); row <= RowCount + PackedData.ReadInt(12108); row += PackedData.ReadInt(12104))
                {
                    for (int column = PackedData.ReadInt(12092); column <= ColumnCount + PackedData.ReadInt(12100); column += PackedData.ReadInt(12096))
                    {
                        if (IsCellInExtendedGrid(row, column))
                        {
                            int id = GetCellId(row, column);
                            Geometry geometry = ShapePathBuilder.CreateCurveGeometry(scaledSize, innerOffset, cellSize, outerOffset, width, height, RowCount, ColumnCount, row, column, Shading);
                            if (geometry.FillContains(point))
                            {
                                return id;
                            }
                        }
                    }
                }
            }
            return PackedData.ReadInt(12112);
        }

        /// <summary>
        /// Shading is stored as an int. ReadState unboxes it as long, so it must come back as a
        /// boxed Int64.
        /// </summary>
        public override Dictionary<object, object> ToDictionary(Dictionary<object, object> state, bool preview)
        {
            base.ToDictionary(state, preview);
            state[StringTable.GetString(26052)] = (int)Shading;
            return state;
        }

        /// <summary>
        /// A stored Shading wins. Without one, the default applies, or an alternate default when
        /// the legacy flag in the state is true. The legacy flag is unboxed as bool and throws on
        /// any other boxed type.
        /// </summary>
        public override void ReadState(Dictionary<object, object> state)
        {
            base.ReadState(state);
            bool legacy = (byte)PackedData.ReadInt(12116) != 0;
            if (state.ContainsKey(StringTable.GetString(26065)))
            {
                legacy = (bool)state[StringTable.GetString(26065)];
            }
            if (state.ContainsKey(StringTable.GetString(26052)))
            {
                // Unboxing must match the boxed type exactly. A boxed int here throws
                // InvalidCastException, while a boxed long converts.
                Shading = (ModeKind)(int)(long)state[StringTable.GetString(26052)];
                return;
            }
            Shading = (ModeKind)PackedData.ReadInt(12120);
            if (legacy)
            {
                Shading = (ModeKind)PackedData.ReadInt(12124);
            }
        }

        public override Cell CreateCell()
        {
            return new ShapePathBuilder();
        }

        /// <summary>
        /// Packs a cell into one int: (row + a) * m + (column + b). GetRow and GetColumn invert
        /// this with / and %. The round trip holds only while column + b lies in [0, m) and row + a
        /// is non-negative, for every row and column the extended grid allows. C# / and % truncate
        /// toward zero, so a value outside that range decodes to another cell.
        /// </summary>
        private static int GetCellId(int row, int column)
        {
            return (row + PackedData.ReadInt(12128)) * PackedData.ReadInt(12132) + (column + PackedData.ReadInt(12136));
        }

        private static int GetRow(int id)
        {
            return id / PackedData.ReadInt(12140) - PackedData.ReadInt(12144);
        }

        private static int GetColumn(int id)
        {
            return id % PackedData.ReadInt(12148) - PackedData.ReadInt(12152);
        }

        /// <summary>
        /// Draws the outline of every extended-grid cell into one DrawingVisual, and only when not
        /// in preview. Outlines use the unscaled cell size, while tiles use ComputeScaledSize.
        /// </summary>
        public override void RenderLayer(ContainerVisual container, double width, double height, bool preview)
        {
            if (!preview)
            {
                double cellSize = ComputeCellSize(width, height);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    Color color = Color.FromArgb((byte)PackedData.ReadInt(12156), (byte)PackedData.ReadInt(12160), (byte)PackedData.ReadInt(12164), (byte)PackedData.ReadInt(12168));
                    Pen pen = new Pen(new SolidColorBrush(color), PackedData.ReadDouble(12172));
                    for (int row = PackedData.ReadInt(12180); row <= RowCount + PackedData.ReadInt(12200); row += PackedData.ReadInt(12196))
                    {
                        for (int column = PackedData.ReadInt(12184); column <= ColumnCount + PackedData.ReadInt(12192); column += PackedData.ReadInt(12188))
                        {
                            if (IsCellInExtendedGrid(row, column))
                            {
                                Geometry outline = ShapePathBuilder.CreateOutlineGeometry(cellSize, width, height, RowCount, ColumnCount, row, column, Shading);
                                context.DrawGeometry(null, pen, outline);
                            }
                        }
                    }
                }
                container.Children.Add(visual);
            }
        }

        /// <summary>
        /// Draws every non-empty tile clipped to its cell shape, then draws the drag image of the
        /// selected tile on top. With no entries nothing is added to the container.
        /// </summary>
        public override void RenderTiles(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool preview, BackgroundWorker worker, double progressStart, double progressRange)
        {
            if (EntriesById.Count == 0)
            {
                return;
            }
            Rect selectedBounds = default(Rect);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                double outerOffset = PackedData.ReadDouble(12204);
                double scaledSize = ComputeScaledSize(width, height);
                double innerOffset = PackedData.ReadDouble(12212);
                double imageScale = PackedData.ReadDouble(12220);
                double cellSize = ComputeCellSize(width, height);
                if (EntriesById.Count > PackedData.ReadInt(12228) && !NotGenerated)
                {
                    // Tile ids are grouped by ImagePath, and each group is drawn in sequence.
                    // Entries that are null or empty are left out of the groups.
                    Dictionary<string, List<int>> idsByImage = new Dictionary<string, List<int>>();
                    for (int row = PackedData.ReadInt(12232); row <= RowCount + PackedData.ReadInt(12252); row += PackedData.ReadInt(12248))
                    {
                        for (int column = PackedData.ReadInt(12236); column <= ColumnCount + PackedData.ReadInt(12244); column += PackedData.ReadInt(12240))
                        {
                            if (IsCellInExtendedGrid(row, column))
                            {
                                int id = GetCellId(row, column);
                                if (EntriesById.ContainsKey(id))
                                {
                                    Cell entry = EntriesById[id];
                                    if (entry != null && !entry.IsEmpty())
                                    {
                                        if (!idsByImage.ContainsKey(entry.ImagePath))
                                        {
                                            idsByImage.Add(entry.ImagePath, new List<int>());
                                        }
                                        idsByImage[entry.ImagePath].Add(id);
                                    }
                                }
                            }
                        }
                    }
                    int drawn = PackedData.ReadInt(12256);
                    foreach (KeyValuePair<string, List<int>> pair in idsByImage)
                    {
                        foreach (int id in pair.Value)
                        {
                            // The counter rises before the vertical culling below, so tiles
                            // outside the view still move the progress bar.
                            drawn += PackedData.ReadInt(12260);
                            if (worker != null & preview)
                            {
                                // The report interval grows with the number of entries: one report
                                // per (c + EntriesById.Count / d) tiles. Progress maps drawn /
                                // EntriesById.Count into the range that starts at progressStart.
                                // For example, 50 of 200 tiles with progressStart 10 and
                                // progressRange 40 reports 10 + 40 × 0.25 × the scale read here.
                                if (drawn % (PackedData.ReadInt(12264) + EntriesById.Count / PackedData.ReadInt(12268)) == 0)
                                {
                                    worker.ReportProgress((int)(progressStart + progressRange * (PackedData.ReadDouble(12272) * drawn / EntriesById.Count)));
                                }
                            }
                            int row = GetRow(id);
                            int column = GetColumn(id);
                            // The cast requires every drawn entry to be a ShapePathBuilder.
                            // Entries built in GenerateLayout and CreateCell are that type.
                            ShapePathBuilder cell = (ShapePathBuilder)EntriesById[id];
                            Rect bounds = ShapePathBuilder.ComputeCurveBounds(scaledSize, innerOffset, cellSize, width, height, RowCount, ColumnCount, row, column, Shading);
                            // Tiles whose bounds lie wholly above viewTop or wholly below the view
                            // bottom, each widened by a margin, are skipped.
                            if (!(bounds.Y + bounds.Height < viewTop - PackedData.ReadDouble(12280)))
                            {
                                if (!(bounds.Y > viewTop + viewHeight + PackedData.ReadDouble(12288)))
                                {
                                    if (!cell.IsEmpty())
                                    {
                                        Geometry clip = ShapePathBuilder.CreateCurveGeometry(scaledSize, innerOffset, cellSize, outerOffset, width, height, RowCount, ColumnCount, row, column, Shading);
                                        TransformGroup transform = new TransformGroup();
                                        // A flipped tile anchors its transform at the right edge
                                        // of its bounds. A plain tile anchors at the left edge
                                        // with a translation.
                                        if (cell.IsFlipped)
                                        {
                                            transform.Children.Add(new MatrixTransform(PackedData.ReadDouble(12296), PackedData.ReadDouble(12304), PackedData.ReadDouble(12312), PackedData.ReadDouble(12320), bounds.X + bounds.Width, bounds.Y));
                                        }
                                        else
                                        {
                                            transform.Children.Add(new TranslateTransform(bounds.X, bounds.Y));
                                        }
                                        // The clip is pushed before the transform, so the clip
                                        // geometry stays in cell coordinates while the image is
                                        // drawn in tile-local coordinates from (0, 0).
                                        context.PushClip(clip);
                                        context.PushTransform(transform);
                                        ImageAlignment alignment = null;
                                        if (Attributes.ContainsKey(cell.ImagePath))
                                        {
                                            alignment = Attributes[cell.ImagePath];
                                        }
                                        DrawImage(context, cell.ImagePath, preview, PackedData.ReadInt(12328) != 0, new Rect(PackedData.ReadDouble(12332), PackedData.ReadDouble(12340), bounds.Width, bounds.Height), alignment, imageScale, outerOffset - innerOffset);
                                        // The two Pops undo the transform and then the clip. Their
                                        // count must match the two pushes above, or later tiles
                                        // inherit this tile's clip.
                                        context.Pop();
                                        context.Pop();
                                        // The selection outline is drawn after the Pops, so it is
                                        // neither clipped nor transformed. Its bounds are kept for
                                        // the drag image below.
                                        if (!preview && SelectedImageIndex == id)
                                        {
                                            selectedBounds = bounds;
                                            context.DrawGeometry(null, new Pen(KestrelHolder.Invoke(), PackedData.ReadDouble(12348)), clip);
                                            context.DrawGeometry(null, new Pen(WillowHolder.Invoke(), PackedData.ReadDouble(12356)), clip);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            container.Children.Add(visual);
            // This runs after the tile visual is added, so the drag image sits above all tiles.
            // selectedBounds stays default(Rect) when the selected tile was culled or skipped in
            // this pass.
            if (SelectedImageIndex >= PackedData.ReadInt(12364) && !preview)
            {
                // The indexer throws when SelectedImageIndex is not a key. OnMouseUp keeps the selected id
                // pointing at the moved tile to hold this invariant.
                ShapePathBuilder selected = (ShapePathBuilder)EntriesById[SelectedImageIndex];
                if (IsDragging && (int)DragMode != PackedData.ReadInt(12368) && (int)DragMode != PackedData.ReadInt(12372))
                {
                    if (!selected.IsEmpty())
                    {
                        // The drag image is the selected tile's bounds shifted by the pointer
                        // travel since the press (LastPoint - OriginPoint).
                        Rect movedBounds = new Rect(selectedBounds.X + (LastPoint.X - OriginPoint.X), selectedBounds.Y + (LastPoint.Y - OriginPoint.Y), selectedBounds.Width, selectedBounds.Height);
                        ImageAlignment alignment = null;
                        if (Attributes.ContainsKey(selected.ImagePath))
                        {
                            alignment = Attributes[selected.ImagePath];
                        }
                        DrawImage(container, selected.ImagePath, preview, PackedData.ReadInt(12376) != 0, movedBounds, alignment, PackedData.ReadDouble(12380));
                    }
                }
            }
        }

        /// <summary>
        /// Gives a step distance between two cells for the staggered layouts. The longer axis
        /// decides in the first two branches, and integer division truncates the sum. A cell
        /// outside the extended grid gives a fixed value, and any shading without a branch throws,
        /// so placement fails for it.
        /// </summary>
        private int GetDistance(int row1, int column1, int row2, int column2)
        {
            if (IsCellInExtendedGrid(row1, column1))
            {
                if (IsCellInExtendedGrid(row2, column2))
                {
                    int rowDistance = Math.Abs(row1 - row2);
                    int columnDistance = Math.Abs(column1 - column2);
                    if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(12388))
                    {
                        if (rowDistance >= columnDistance)
                        {
                            return (rowDistance + columnDistance) / PackedData.ReadInt(12392) - PackedData.ReadInt(12396);
                        }
                        return columnDistance - PackedData.ReadInt(12400);
                    }
                    if ((int)Shading == PackedData.ReadInt(12404))
                    {
                        if (columnDistance >= rowDistance)
                        {
                            return (rowDistance + columnDistance) / PackedData.ReadInt(12408) - PackedData.ReadInt(12412);
                        }
                        return rowDistance - PackedData.ReadInt(12416);
                    }
                    if ((int)Shading == PackedData.ReadInt(12420))
                    {
                        return (rowDistance + columnDistance) / PackedData.ReadInt(12424) - PackedData.ReadInt(12428);
                    }
                    throw CrestHolder.Invoke(StringTable.GetString(26080));
                }
            }
            return PackedData.ReadInt(12436);
        }

        /// <summary>
        /// Rejects a photo when an already assigned cell within GetDistance &lt; PageCount holds
        /// the same path. Only cells assigned earlier are in 'assigned', so the result depends on
        /// the order of Keys. The square window scanned must reach every cell closer than
        /// PageCount, or repeats inside that distance are missed.
        /// </summary>
        private bool IsImageAllowed(string imagePath, int row, int column, Dictionary<int, string> assigned)
        {
            int firstRow = row - PackedData.ReadInt(12440) * PageCount;
            int firstColumn = column - PackedData.ReadInt(12444) * PageCount;
            int lastRow = row + PackedData.ReadInt(12448) * PageCount;
            int lastColumn = column + PackedData.ReadInt(12452) * PageCount;
            bool allowed = PackedData.ReadInt(12456) != 0;
            for (int otherRow = firstRow; otherRow <= lastRow; otherRow += PackedData.ReadInt(12472))
            {
                for (int otherColumn = firstColumn; otherColumn <= lastColumn; otherColumn += PackedData.ReadInt(12468))
                {
                    if (IsCellInExtendedGrid(otherRow, otherColumn))
                    {
                        if (otherRow != row || otherColumn != column)
                        {
                            if (GetDistance(row, column, otherRow, otherColumn) < PageCount)
                            {
                                if (assigned.ContainsKey(GetCellId(otherRow, otherColumn)))
                                {
                                    string otherPath = assigned[GetCellId(otherRow, otherColumn)];
                                    if (imagePath == otherPath)
                                    {
                                        return PackedData.ReadInt(12464) != 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return allowed;
        }

        /// <summary>
        /// Advances 'level' while the per-shading cell-count expression stays at or below count,
        /// then steps back by a fixed amount. The result becomes PageCount, the no-repeat distance,
        /// so it grows only as the number of photos grows. Shadings without a branch throw.
        /// </summary>
        public int ComputeLevelLimit(int count)
        {
            int level = PackedData.ReadInt(12476);
            if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(12480) || (int)Shading == PackedData.ReadInt(12484))
            {
                while (PackedData.ReadInt(12492) * level * (level + PackedData.ReadInt(12496)) + PackedData.ReadInt(12500) <= count)
                {
                    level += PackedData.ReadInt(12488);
                }
                return level - PackedData.ReadInt(12504);
            }
            if ((int)Shading == PackedData.ReadInt(12508))
            {
                while ((PackedData.ReadInt(12516) * level + PackedData.ReadInt(12520)) * (PackedData.ReadInt(12524) * level + PackedData.ReadInt(12528)) <= count)
                {
                    level += PackedData.ReadInt(12512);
                }
                return level - PackedData.ReadInt(12532);
            }
            throw CrestHolder.Invoke(StringTable.GetString(26080));
        }

        /// <summary>
        /// Returns a title and message pair from the string table when there is no background or
        /// too few photos, and null once tiles are placed. Order matters: PageCount is set before
        /// placement uses it, and EntriesById is cleared before any cell is assigned.
        /// </summary>
        public override Dictionary<string, string> GenerateLayout(BackgroundWorker worker)
        {
            if (BackgroundImage == null)
            {
                Dictionary<string, string> missingBackground = new Dictionary<string, string>();
                missingBackground.Add(StringTable.GetString(20589), StringTable.GetString(13296));
                missingBackground.Add(StringTable.GetString(20652), StringTable.GetString(13313));
                return missingBackground;
            }
            if (Items.Count <= PackedData.ReadInt(12540))
            {
                Dictionary<string, string> tooFewItems = new Dictionary<string, string>();
                tooFewItems.Add(StringTable.GetString(20589), StringTable.GetString(26121));
                tooFewItems.Add(StringTable.GetString(20652), StringTable.GetString(26144));
                return tooFewItems;
            }
            PageCount = ComputeLevelLimit(Items.Count);
            EntriesById.Clear();
            worker.ReportProgress(PackedData.ReadInt(12544));
            DetectCells(worker);
            worker.ReportProgress(PackedData.ReadInt(12548));
            // The shortfall is taken once before the loop, so progress measures how much of it has
            // been closed. For example, 10 missing at the start and 4 still missing maps 6/10 into
            // the reported range.
            double missing = Items.Count - Keys.Count;
            // Each pass grows the grid and redetects cells. The loop ends only when detection
            // yields at least as many cells as there are photos.
            while (Keys.Count < Items.Count)
            {
                GrowGrid();
                DetectCells(worker);
                if (Keys.Count < Items.Count)
                {
                    worker.ReportProgress((int)(PackedData.ReadDouble(12552) + PackedData.ReadDouble(12560) * (missing - (Items.Count - Keys.Count)) / missing));
                }
            }
            worker.ReportProgress(PackedData.ReadInt(12568));
            // The capacity is only a size hint for the dictionary. Assigned entries can come from
            // the extended grid outside RowCount × ColumnCount.
            Dictionary<int, string> assigned = new Dictionary<int, string>(RowCount * ColumnCount);
            List<string> paths = new List<string>();
            foreach (string path in Items)
            {
                paths.Add(path);
            }
            List<string> shuffled = GeometryHelper.Shuffle<string>(paths);
            int placed = PackedData.ReadInt(12572);
            int index = PackedData.ReadInt(12576);
            // Photos are used in shuffled round-robin order. A rejected photo is skipped, and the
            // next cell starts after the chosen one. The inner while loop has no exit other than
            // an allowed photo, so PageCount must leave at least one photo allowed for every cell.
            foreach (int id in Keys)
            {
                int row = GetRow(id);
                int column = GetColumn(id);
                index %= shuffled.Count;
                string imagePath = shuffled[index];
                while (!IsImageAllowed(imagePath, row, column, assigned))
                {
                    index = (index + PackedData.ReadInt(12580)) % shuffled.Count;
                    imagePath = shuffled[index];
                }
                ShapePathBuilder cell = new ShapePathBuilder(imagePath);
                EntriesById[id] = cell;
                assigned[id] = imagePath;
                index = (index + PackedData.ReadInt(12584)) % shuffled.Count;
                placed += PackedData.ReadInt(12588);
                if (placed % PackedData.ReadInt(12592) == 0)
                {
                    worker.ReportProgress((int)(PackedData.ReadDouble(12596) + PackedData.ReadDouble(12604) * ((double)placed / (double)Keys.Count)));
                }
            }
            // Counts the distinct photos actually placed, for the log line below.
            HashSet<string> usedImages = new HashSet<string>();
            foreach (int id in Keys)
            {
                usedImages.Add(assigned[id]);
            }
            // The slot indices come from PackedData, and the array length must cover all of them
            // or the assignments below throw IndexOutOfRangeException.
            object[] parts = new object[PackedData.ReadInt(12612)];
            parts[PackedData.ReadInt(12616)] = StringTable.GetString(26205);
            parts[PackedData.ReadInt(12620)] = Items.Count;
            parts[PackedData.ReadInt(12624)] = StringTable.GetString(26238);
            parts[PackedData.ReadInt(12628)] = usedImages.Count;
            parts[PackedData.ReadInt(12632)] = StringTable.GetString(26271);
            parts[PackedData.ReadInt(12636)] = PageCount;
            GeometryHelper.Log(string.Concat(parts));
            return null;
        }

        /// <summary>
        /// Samples the background at a fixed scale and computes colour statistics for every
        /// extended-grid cell. A cell counts as filled when its Average1 is below the Evaluate
        /// threshold. Depending on Mode, Keys becomes either all filled cells or only those whose
        /// neighbours are all filled and inside the extended grid. Keys and VisibilityById start
        /// empty on each call.
        /// </summary>
        private void DetectCells(BackgroundWorker worker)
        {
            Keys = new List<int>(RowCount * ColumnCount);
            VisibilityById = new Dictionary<int, bool>(RowCount * ColumnCount);
            RenderTargetBitmap bitmap = RenderScaled(PackedData.ReadInt(12640));
            byte[] pixels = GeometryHelper.GetPixels(bitmap);
            bool detected = GeometryHelper.AnalyzePixels(pixels, bitmap.PixelWidth, bitmap.PixelHeight);
            // The cell size comes from the sampled bitmap's pixel size, not from Height and
            // Width, so the cell points line up with the pixels being read.
            double cellSize = ComputeCellSize(bitmap.PixelWidth, bitmap.PixelHeight);
            for (int row = PackedData.ReadInt(12644); row <= RowCount + PackedData.ReadInt(12664); row += PackedData.ReadInt(12660))
            {
                for (int column = PackedData.ReadInt(12648); column <= ColumnCount + PackedData.ReadInt(12656); column += PackedData.ReadInt(12652))
                {
                    if (IsCellInExtendedGrid(row, column))
                    {
                        int id = GetCellId(row, column);
                        ArrayList points = ShapePathBuilder.BuildPoints(cellSize, bitmap.PixelWidth, bitmap.PixelHeight, RowCount, ColumnCount, row, column, Shading);
                        CachedItem stats = ComputeCellStats(pixels, points, bitmap.PixelWidth, bitmap.PixelHeight);
                        if (stats != null)
                        {
                            // Frames is not cleared here. Ids depend only on row and column, so a
                            // cell seen after a GrowGrid overwrites its earlier stats.
                            Frames[id] = stats;
                        }
                    }
                }
            }
            List<int> filledKeys = new List<int>(RowCount * ColumnCount);
            Dictionary<int, bool> filledById = new Dictionary<int, bool>(RowCount * ColumnCount);
            for (int row = PackedData.ReadInt(12668); row <= RowCount + PackedData.ReadInt(12692); row += PackedData.ReadInt(12688))
            {
                for (int column = PackedData.ReadInt(12672); column <= ColumnCount + PackedData.ReadInt(12684); column += PackedData.ReadInt(12680))
                {
                    if (IsCellInExtendedGrid(row, column))
                    {
                        int id = GetCellId(row, column);
                        CachedItem stats = Frames[id];
                        if (stats != null && stats.Average1 < Evaluate(detected))
                        {
                            filledById[id] = PackedData.ReadInt(12676) != 0;
                            filledKeys.Add(id);
                        }
                    }
                }
            }
            if ((int)Mode == 0 || (int)Mode == PackedData.ReadInt(12696))
            {
                // In this branch both collections are replaced outright. In the other branch cells
                // are added to the fresh collections created at the top.
                Keys = filledKeys;
                VisibilityById = filledById;
            }
            else if ((int)Mode == PackedData.ReadInt(12700))
            {
                for (int row = PackedData.ReadInt(12704); row <= RowCount + PackedData.ReadInt(12884); row += PackedData.ReadInt(12880))
                {
                    for (int column = PackedData.ReadInt(12708); column <= ColumnCount + PackedData.ReadInt(12876); column += PackedData.ReadInt(12872))
                    {
                        if (IsCellInExtendedGrid(row, column))
                        {
                            int id = GetCellId(row, column);
                            // onEdge starts from a fixed value. Any neighbour that is unfilled or
                            // outside the extended grid sets it to the other fixed value, which
                            // decides whether the cell is kept.
                            bool onEdge = (byte)PackedData.ReadInt(12712) != 0;
                            if (filledById.ContainsKey(id))
                            {
                                // ImageSize is used here as a coordinate pair: Width holds the
                                // row and Height holds the column.
                                List<ImageSize> neighbours = new List<ImageSize>();
                                if ((int)Shading == 0 || (int)Shading == PackedData.ReadInt(12716))
                                {
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12720), column - PackedData.ReadInt(12724)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12728), column - PackedData.ReadInt(12732)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12736), column));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12740), column + PackedData.ReadInt(12744)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12748), column + PackedData.ReadInt(12752)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12756), column));
                                }
                                else if ((int)Shading == PackedData.ReadInt(12760))
                                {
                                    neighbours.Add(new ImageSize(row, column - PackedData.ReadInt(12764)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12768), column - PackedData.ReadInt(12772)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12776), column + PackedData.ReadInt(12780)));
                                    neighbours.Add(new ImageSize(row, column + PackedData.ReadInt(12784)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12788), column + PackedData.ReadInt(12792)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12796), column - PackedData.ReadInt(12800)));
                                }
                                else if ((int)Shading == PackedData.ReadInt(12804))
                                {
                                    neighbours.Add(new ImageSize(row, column - PackedData.ReadInt(12808)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12812), column - PackedData.ReadInt(12816)));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12820), column));
                                    neighbours.Add(new ImageSize(row + PackedData.ReadInt(12824), column + PackedData.ReadInt(12828)));
                                    neighbours.Add(new ImageSize(row, column + PackedData.ReadInt(12832)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12836), column + PackedData.ReadInt(12840)));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12844), column));
                                    neighbours.Add(new ImageSize(row - PackedData.ReadInt(12848), column - PackedData.ReadInt(12852)));
                                }
                                else if ((int)Shading == PackedData.ReadInt(12856))
                                {
                                    throw CrestHolder.Invoke(StringTable.GetString(26011));
                                }
                                foreach (ImageSize neighbour in neighbours)
                                {
                                    if (IsCellInExtendedGrid(neighbour.Width, neighbour.Height))
                                    {
                                        int neighbourId = GetCellId(neighbour.Width, neighbour.Height);
                                        if (!filledById.ContainsKey(neighbourId))
                                        {
                                            onEdge = (byte)PackedData.ReadInt(12860) != 0;
                                        }
                                    }
                                    else
                                    {
                                        onEdge = (byte)PackedData.ReadInt(12864) != 0;
                                    }
                                }
                                if (!onEdge)
                                {
                                    VisibilityById[id] = PackedData.ReadInt(12868) != 0;
                                    Keys.Add(id);
                                }
                            }
                        }
                    }
                }
            }
            // Runs only after Keys and VisibilityById hold their final contents for this pass.
            PersistItems();
            GeometryHelper.Log(StringTable.GetString(26310) + Keys.Count);
        }

        /// <summary>
        /// Averages four byte channels over the pixels inside a cell shape. It keeps one whole-cell
        /// average, a 2×2 split at midX and midY, and a 3×3 split at thirdX, twoThirdsX, thirdY and
        /// twoThirdsY. The scan covers the integer box around the cell, clipped to the bitmap, and
        /// a pixel counts only when the shape contains its (x, y) point.
        /// </summary>
        private CachedItem ComputeCellStats(byte[] pixels, ArrayList points, int pixelWidth, int pixelHeight)
        {
            CachedItem stats = new CachedItem();
            Rect bounds = GeometryHelper.GetBounds(points);
            int left = (int)Math.Floor(bounds.X);
            int top = (int)Math.Floor(bounds.Y);
            int boxWidth = (int)Math.Ceiling(bounds.Width);
            int boxHeight = (int)Math.Ceiling(bounds.Height);
            Geometry shape = null;
            // One shading samples the full bounding rectangle. Every other shading uses a polygon
            // through the cell points.
            if ((int)Shading == PackedData.ReadInt(12888))
            {
                shape = new RectangleGeometry(GeometryHelper.GetBounds(points));
            }
            else
            {
                shape = GeometryHelper.CreatePolygon(points, PackedData.ReadDouble(12892));
            }
            int midX = left + boxWidth / PackedData.ReadInt(12900);
            int midY = top + boxHeight / PackedData.ReadInt(12904);
            int thirdX = left + boxWidth / PackedData.ReadInt(12908);
            int twoThirdsX = left + PackedData.ReadInt(12912) * boxWidth / PackedData.ReadInt(12916);
            int thirdY = top + boxHeight / PackedData.ReadInt(12920);
            int twoThirdsY = top + PackedData.ReadInt(12924) * boxHeight / PackedData.ReadInt(12928);
            int totalCount = PackedData.ReadInt(12932);
            int topLeftCount = PackedData.ReadInt(12936);
            int topRightCount = PackedData.ReadInt(12940);
            int bottomLeftCount = PackedData.ReadInt(12944);
            int bottomRightCount = PackedData.ReadInt(12948);
            int leftTopCount = PackedData.ReadInt(12952);
            int centerTopCount = PackedData.ReadInt(12956);
            int rightTopCount = PackedData.ReadInt(12960);
            int leftMiddleCount = PackedData.ReadInt(12964);
            int centerMiddleCount = PackedData.ReadInt(12968);
            int rightMiddleCount = PackedData.ReadInt(12972);
            int leftBottomCount = PackedData.ReadInt(12976);
            int centerBottomCount = PackedData.ReadInt(12980);
            int rightBottomCount = PackedData.ReadInt(12984);
            // The offsets are valid only if GetPixels returns rows of exactly pixelWidth times
            // this byte count, with no row padding.
            int stride = pixelWidth * PackedData.ReadInt(12988);
            for (int x = left; x < left + boxWidth; x += PackedData.ReadInt(13108))
            {
                for (int y = top; y < top + boxHeight; y += PackedData.ReadInt(13104))
                {
                    if (x >= PackedData.ReadInt(12992) && x < pixelWidth && y >= PackedData.ReadInt(12996) && y < pixelHeight)
                    {
                        if (shape.FillContains(new Point((double)x, (double)y)))
                        {
                            int offset = y * stride + PackedData.ReadInt(13000) * x;
                            double value1 = pixels[offset + PackedData.ReadInt(13004)] / PackedData.ReadDouble(13008);
                            double value2 = pixels[offset + PackedData.ReadInt(13016)] / PackedData.ReadDouble(13020);
                            double value3 = pixels[offset] / PackedData.ReadDouble(13028);
                            double value4 = pixels[offset + PackedData.ReadInt(13036)] / PackedData.ReadDouble(13040);
                            stats.Average4 += value4;
                            stats.Average1 += value1;
                            stats.Average2 += value2;
                            stats.Average3 += value3;
                            totalCount += PackedData.ReadInt(13048);
                            // The else-if chain puts each pixel into exactly one quadrant. Pixels
                            // on midX or midY belong to the left or top side.
                            if (x <= midX && y <= midY)
                            {
                                stats.TopLeft1 += value1;
                                stats.TopLeft2 += value2;
                                stats.TopLeft3 += value3;
                                topLeftCount += PackedData.ReadInt(13052);
                            }
                            else if (x <= midX && y > midY)
                            {
                                stats.BottomLeft1 += value1;
                                stats.BottomLeft2 += value2;
                                stats.BottomLeft3 += value3;
                                bottomLeftCount += PackedData.ReadInt(13056);
                            }
                            else if (x > midX && y <= midY)
                            {
                                stats.TopRight1 += value1;
                                stats.TopRight2 += value2;
                                stats.TopRight3 += value3;
                                topRightCount += PackedData.ReadInt(13060);
                            }
                            else if (x > midX && y > midY)
                            {
                                stats.BottomRight1 += value1;
                                stats.BottomRight2 += value2;
                                stats.BottomRight3 += value3;
                                bottomRightCount += PackedData.ReadInt(13064);
                            }
                            // This chain puts each pixel into at most one ninth. Pixels on a third
                            // line belong to the lower-index band.
                            if (x <= thirdX && y <= thirdY)
                            {
                                stats.LeftTop1 += value1;
                                stats.LeftTop2 += value2;
                                stats.LeftTop3 += value3;
                                leftTopCount += PackedData.ReadInt(13068);
                            }
                            else if (x <= thirdX && y > thirdY && y <= twoThirdsY)
                            {
                                stats.LeftMiddle1 += value1;
                                stats.LeftMiddle2 += value2;
                                stats.LeftMiddle3 += value3;
                                leftMiddleCount += PackedData.ReadInt(13072);
                            }
                            else if (x <= thirdX && y > twoThirdsY)
                            {
                                stats.LeftBottom1 += value1;
                                stats.LeftBottom2 += value2;
                                stats.LeftBottom3 += value3;
                                leftBottomCount += PackedData.ReadInt(13076);
                            }
                            else if (x > thirdX && x <= twoThirdsX && y <= thirdY)
                            {
                                stats.CenterTop1 += value1;
                                stats.CenterTop2 += value2;
                                stats.CenterTop3 += value3;
                                centerTopCount += PackedData.ReadInt(13080);
                            }
                            else if (x > thirdX && x <= twoThirdsX && y > thirdY && y <= twoThirdsY)
                            {
                                stats.CenterMiddle1 += value1;
                                stats.CenterMiddle2 += value2;
                                stats.CenterMiddle3 += value3;
                                centerMiddleCount += PackedData.ReadInt(13084);
                            }
                            else if (x > thirdX && x <= twoThirdsX && y > twoThirdsY)
                            {
                                stats.CenterBottom1 += value1;
                                stats.CenterBottom2 += value2;
                                stats.CenterBottom3 += value3;
                                centerBottomCount += PackedData.ReadInt(13088);
                            }
                            else if (x > twoThirdsX && y <= thirdY)
                            {
                                stats.RightTop1 += value1;
                                stats.RightTop2 += value2;
                                stats.RightTop3 += value3;
                                rightTopCount += PackedData.ReadInt(13092);
                            }
                            else if (x > twoThirdsX && y > thirdY && y <= twoThirdsY)
                            {
                                stats.RightMiddle1 += value1;
                                stats.RightMiddle2 += value2;
                                stats.RightMiddle3 += value3;
                                rightMiddleCount += PackedData.ReadInt(13096);
                            }
                            else if (x > twoThirdsX && y > twoThirdsY)
                            {
                                stats.RightBottom1 += value1;
                                stats.RightBottom2 += value2;
                                stats.RightBottom3 += value3;
                                rightBottomCount += PackedData.ReadInt(13100);
                            }
                        }
                    }
                }
            }
            // An empty cell gets fixed averages instead of 0/0, which would give NaN and fail
            // every threshold comparison in DetectCells.
            if (totalCount > PackedData.ReadInt(13112))
            {
                stats.Average4 = stats.Average4 / totalCount;
                stats.Average1 = stats.Average1 / totalCount;
                stats.Average2 = stats.Average2 / totalCount;
                stats.Average3 = stats.Average3 / totalCount;
            }
            else
            {
                stats.Average4 = PackedData.ReadDouble(13116);
                stats.Average1 = PackedData.ReadDouble(13124);
                stats.Average2 = PackedData.ReadDouble(13132);
                stats.Average3 = PackedData.ReadDouble(13140);
            }
            // Regions with no pixels take the whole-cell average, so every field holds a value on
            // return.
            if (topLeftCount > PackedData.ReadInt(13148))
            {
                stats.TopLeft1 = stats.TopLeft1 / topLeftCount;
                stats.TopLeft2 = stats.TopLeft2 / topLeftCount;
                stats.TopLeft3 = stats.TopLeft3 / topLeftCount;
            }
            else
            {
                stats.TopLeft1 = stats.Average1;
                stats.TopLeft2 = stats.Average2;
                stats.TopLeft3 = stats.Average3;
            }
            if (topRightCount > PackedData.ReadInt(13152))
            {
                stats.TopRight1 = stats.TopRight1 / topRightCount;
                stats.TopRight2 = stats.TopRight2 / topRightCount;
                stats.TopRight3 = stats.TopRight3 / topRightCount;
            }
            else
            {
                stats.TopRight1 = stats.Average1;
                stats.TopRight2 = stats.Average2;
                stats.TopRight3 = stats.Average3;
            }
            if (bottomLeftCount > PackedData.ReadInt(13156))
            {
                stats.BottomLeft1 = stats.BottomLeft1 / bottomLeftCount;
                stats.BottomLeft2 = stats.BottomLeft2 / bottomLeftCount;
                stats.BottomLeft3 = stats.BottomLeft3 / bottomLeftCount;
            }
            else
            {
                stats.BottomLeft1 = stats.Average1;
                stats.BottomLeft2 = stats.Average2;
                stats.BottomLeft3 = stats.Average3;
            }
            if (bottomRightCount > PackedData.ReadInt(13160))
            {
                stats.BottomRight1 = stats.BottomRight1 / bottomRightCount;
                stats.BottomRight2 = stats.BottomRight2 / bottomRightCount;
                stats.BottomRight3 = stats.BottomRight3 / bottomRightCount;
            }
            else
            {
                stats.BottomRight1 = stats.Average1;
                stats.BottomRight2 = stats.Average2;
                stats.BottomRight3 = stats.Average3;
            }
            if (leftTopCount > PackedData.ReadInt(13164))
            {
                stats.LeftTop1 = stats.LeftTop1 / leftTopCount;
                stats.LeftTop2 = stats.LeftTop2 / leftTopCount;
                stats.LeftTop3 = stats.LeftTop3 / leftTopCount;
            }
            else
            {
                stats.LeftTop1 = PackedData.ReadDouble(13168);
                stats.LeftTop2 = PackedData.ReadDouble(13176);
                stats.LeftTop3 = PackedData.ReadDouble(13184);
            }
            if (centerTopCount > PackedData.ReadInt(13192))
            {
                stats.CenterTop1 = stats.CenterTop1 / centerTopCount;
                stats.CenterTop2 = stats.CenterTop2 / centerTopCount;
                stats.CenterTop3 = stats.CenterTop3 / centerTopCount;
            }
            else
            {
                stats.CenterTop1 = stats.Average1;
                stats.CenterTop2 = stats.Average2;
                stats.CenterTop3 = stats.Average3;
            }
            if (rightTopCount > PackedData.ReadInt(13196))
            {
                stats.RightTop1 = stats.RightTop1 / rightTopCount;
                stats.RightTop2 = stats.RightTop2 / rightTopCount;
                stats.RightTop3 = stats.RightTop3 / rightTopCount;
            }
            else
            {
                stats.RightTop1 = stats.Average1;
                stats.RightTop2 = stats.Average2;
                stats.RightTop3 = stats.Average3;
            }
            if (leftMiddleCount > PackedData.ReadInt(13200))
            {
                stats.LeftMiddle1 = stats.LeftMiddle1 / leftMiddleCount;
                stats.LeftMiddle2 = stats.LeftMiddle2 / leftMiddleCount;
                stats.LeftMiddle3 = stats.LeftMiddle3 / leftMiddleCount;
            }
            else
            {
                stats.LeftMiddle1 = stats.Average1;
                stats.LeftMiddle2 = stats.Average2;
                stats.LeftMiddle3 = stats.Average3;
            }
            if (centerMiddleCount > PackedData.ReadInt(13204))
            {
                stats.CenterMiddle1 = stats.CenterMiddle1 / centerMiddleCount;
                stats.CenterMiddle2 = stats.CenterMiddle2 / centerMiddleCount;
                stats.CenterMiddle3 = stats.CenterMiddle3 / centerMiddleCount;
            }
            else
            {
                stats.CenterMiddle1 = stats.Average1;
                stats.CenterMiddle2 = stats.Average2;
                stats.CenterMiddle3 = stats.Average3;
            }
            if (rightMiddleCount > PackedData.ReadInt(13208))
            {
                stats.RightMiddle1 = stats.RightMiddle1 / rightMiddleCount;
                stats.RightMiddle2 = stats.RightMiddle2 / rightMiddleCount;
                stats.RightMiddle3 = stats.RightMiddle3 / rightMiddleCount;
            }
            else
            {
                stats.RightMiddle1 = stats.Average1;
                stats.RightMiddle2 = stats.Average2;
                stats.RightMiddle3 = stats.Average3;
            }
            if (leftBottomCount > PackedData.ReadInt(13212))
            {
                stats.LeftBottom1 = stats.LeftBottom1 / leftBottomCount;
                stats.LeftBottom2 = stats.LeftBottom2 / leftBottomCount;
                stats.LeftBottom3 = stats.LeftBottom3 / leftBottomCount;
            }
            else
            {
                stats.LeftBottom1 = stats.Average1;
                stats.LeftBottom2 = stats.Average2;
                stats.LeftBottom3 = stats.Average3;
            }
            if (centerBottomCount > PackedData.ReadInt(13216))
            {
                stats.CenterBottom1 = stats.CenterBottom1 / centerBottomCount;
                stats.CenterBottom2 = stats.CenterBottom2 / centerBottomCount;
                stats.CenterBottom3 = stats.CenterBottom3 / centerBottomCount;
            }
            else
            {
                stats.CenterBottom1 = stats.Average1;
                stats.CenterBottom2 = stats.Average2;
                stats.CenterBottom3 = stats.Average3;
            }
            if (rightBottomCount > PackedData.ReadInt(13220))
            {
                stats.RightBottom1 = stats.RightBottom1 / rightBottomCount;
                stats.RightBottom2 = stats.RightBottom2 / rightBottomCount;
                stats.RightBottom3 = stats.RightBottom3 / rightBottomCount;
            }
            else
            {
                stats.RightBottom1 = stats.Average1;
                stats.RightBottom2 = stats.Average2;
                stats.RightBottom3 = stats.Average3;
            }
            return stats;
        }

        /// <summary>
        /// Resets DragMode, then hit-tests the press. A miss, an unknown id or an empty tile
        /// clears through ClearSelectedImage. On the expected click count, pressing the selected tile
        /// again with either of two keys held also clears the selection. Otherwise the press
        /// selects the tile. ClearSelectedItem runs before SelectedImageIndex takes the new id, and OnResized then
        /// redraws.
        /// </summary>
        public override void OnMouseDown(CollageVisualHost collagePreview, Point point, double width, double height, MouseButtonEventArgs e)
        {
            DragMode = (Rank)PackedData.ReadInt(13224);
            if ((int)DragMode != PackedData.ReadInt(13228))
            {
                if ((int)DragMode != PackedData.ReadInt(13232))
                {
                    int id = HitTest(point, width, height);
                    if (id < PackedData.ReadInt(13236) || !EntriesById.ContainsKey(id) || EntriesById[id].IsEmpty())
                    {
                        ClearSelectedImage();
                        return;
                    }
                    if (e.ClickCount == PackedData.ReadInt(13240))
                    {
                        if (SelectedImageIndex == id)
                        {
                            if (Keyboard.IsKeyDown((Key)PackedData.ReadInt(13244)) || Keyboard.IsKeyDown((Key)PackedData.ReadInt(13248)))
                            {
                                ClearSelectedImage();
                                return;
                            }
                        }
                        Cell cell = EntriesById[id];
                        ClearSelectedItem();
                        SelectedImageIndex = id;
                        if (!cell.IsEmpty())
                        {
                            OnResized(width, height);
                            collagePreview.Cursor = SingletonHolder118.Invoke();
                            return;
                        }
                    }
                }
            }
        }

        public override void OnMouseMove(CollageVisualHost collagePreview, Point point, double width, double height)
        {
            // Every move sets IsDragging to the same fixed value. RenderTiles draws the drag image
            // only while it is set.
            IsDragging = PackedData.ReadInt(13256) != 0;
        }

        /// <summary>
        /// Drops the selected tile on the cell under the pointer: into an empty cell it moves, onto
        /// a filled one the two swap. SelectedImageIndex then follows the tile, so the selection stays on the
        /// moved photo. OnResized redraws whether or not a drop happened, and DragMode is reset
        /// last.
        /// </summary>
        public override void OnMouseUp(CollageVisualHost collagePreview, Point point, double width, double height, MouseButtonEventArgs e)
        {
            IsDragging = PackedData.ReadInt(13260) != 0;
            if (SelectedImageIndex >= PackedData.ReadInt(13264))
            {
                collagePreview.Cursor = MarshHolder.Invoke();
                if ((int)DragMode != PackedData.ReadInt(13268) && (int)DragMode != PackedData.ReadInt(13272))
                {
                    int id = HitTest(point, width, height);
                    if (id >= PackedData.ReadInt(13276) && SelectedImageIndex != id)
                    {
                        ShapePathBuilder selected = (ShapePathBuilder)EntriesById[SelectedImageIndex];
                        if (!selected.IsEmpty())
                        {
                            if (!EntriesById.ContainsKey(id) || EntriesById[id].IsEmpty())
                            {
                                // The tile is written to its target before the source key is
                                // removed. 'selected' holds the reference, so the order of these
                                // two lines is free, but both are needed to avoid a duplicate.
                                EntriesById[id] = selected;
                                EntriesById.Remove(SelectedImageIndex);
                            }
                            else
                            {
                                // 'selected' was read before this overwrite, so the swap keeps
                                // both tiles.
                                EntriesById[SelectedImageIndex] = EntriesById[id];
                                EntriesById[id] = selected;
                            }
                            SelectedImageIndex = id;
                        }
                    }
                }
                OnResized(width, height);
            }
            DragMode = (Rank)PackedData.ReadInt(13280);
        }

        public override void CropSelectedImage()
        {
            if (SelectedImageIndex >= PackedData.ReadInt(13284))
            {
                ShapePathBuilder selected = (ShapePathBuilder)EntriesById[SelectedImageIndex];
                if (!selected.IsEmpty())
                {
                    ImageRenderer renderer = new ImageRenderer();
                    SingletonHolder074.Invoke(renderer, ActiveToolbar);
                    ImageAlignment alignment = null;
                    if (Attributes.ContainsKey(selected.ImagePath))
                    {
                        alignment = Attributes[selected.ImagePath];
                    }
                    // When the first load returns null, a second attempt runs with other
                    // arguments. The image passed to Render can still be null if both fail.
                    BitmapImage image = LoadImage(selected.ImagePath, PackedData.ReadInt(13288) != 0, PackedData.ReadInt(13292));
                    if (image == null)
                    {
                        image = LoadImage(selected.ImagePath, PackedData.ReadInt(13296) != 0, PackedData.ReadInt(13300));
                    }
                    renderer.Render(image, GetOffset(), alignment, PackedData.ReadInt(13304) != 0, GetBrush(), null);
                }
            }
        }

        /// <summary>
        /// The alignment is stored per image path, not per cell. Every tile showing the same photo
        /// shares it, because RenderTiles and CropSelectedImage look it up by ImagePath.
        /// </summary>
        public override void SetSelectedImageAlignment(double scale, ImageAlignment alignment)
        {
            if (SelectedImageIndex >= PackedData.ReadInt(13308))
            {
                ShapePathBuilder selected = (ShapePathBuilder)EntriesById[SelectedImageIndex];
                if (!selected.IsEmpty())
                {
                    Attributes[selected.ImagePath] = alignment;
                }
            }
        }
    }
}
