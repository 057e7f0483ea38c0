/*
 * Lays out a picture mosaic on a grid of equally sized cells whose width-to-height ratio is
 * AspectRatio and whose height is the canvas height divided by GridRowCount, so the column count
 * follows from the row count. Generate renders the shape preview and uses ComputeCellsToFill to
 * mark the cells dark enough in it. It grows the grid one row at a time until there are at least
 * as many such cells as pictures, then deals the shuffled pictures out in turn while keeping
 * copies of one picture apart. Cells live in Cells under a packed row/column key from ToCellIndex,
 * and DrawContent, HitTestCell and the mouse handlers all locate a cell through GetCellBounds, so
 * they share one geometry. Dragging a selected picture onto another swaps the two, and crop
 * placements are kept per picture name, so a placement applies to every cell that shows that
 * picture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Collage
{
    /// <summary>
    /// Every cell has the same size, and within this class GridColumnCount is recomputed from
    /// GridRowCount by UpdateColumnCount whenever the row count changes.
    /// </summary>
    class MosaicGridLayout : GridLayoutBase
    {
        /// <summary>
        /// Cell width divided by cell height. The geometry methods multiply the row height by it to
        /// get the cell width, and GetCellBounds divides by it, so it must be positive: 1 gives
        /// square cells and 16/9 gives wide ones.
        /// </summary>
        public double AspectRatio;
        /// <summary>
        /// FitGridToCellCount must come after AspectRatio is set, because column counts divide by a width
        /// derived from it. FitGridToCellCount replaces the 2x2 grid at once.
        /// </summary>
        public MosaicGridLayout()
        {
            StyleName = AppConstants.GridLayoutName;
            GridRowCount = 2;
            GridColumnCount = 2;
            AspectRatio = 1;
            FitGridToCellCount(false);
        }
        /// <summary>
        /// The returned value is compared with a cell's mean red on a 0 to 1 scale in
        /// ComputeCellsToFill. Value2 accepts almost any cell that is not fully white in red, while
        /// the other styles accept only clearly dark cells.
        /// </summary>
        public override double GetFillThreshold()
        {
            if (FillStyle == TripleState.Value2)
            {
                return 0.99;
            }
            return 0.45;
        }
        /// <summary>
        /// This is the target cell count for FitGridToCellCount(false).
        /// </summary>
        public override int GetTargetCellCount()
        {
            return 500;
        }
        /// <summary>
        /// Preset numbers must stay in step with GetAspectRatioPresetIndex. An unknown number keeps
        /// the current ratio but still resets the grid and resizes it to GetTargetCellCount cells.
        /// </summary>
        public void SetAspectRatioPreset(int preset)
        {
            if (preset == 0)
            {
                AspectRatio = 1;
            }
            else if (preset == 1)
            {
                AspectRatio = 4.0 / 3;
            }
            else if (preset == 2)
            {
                AspectRatio = OffsetLimit;
            }
            else if (preset == 3)
            {
                AspectRatio = 3.0 / 2;
            }
            else if (preset == 4)
            {
                AspectRatio = 2.0 / 3;
            }
            else if (preset == 5)
            {
                AspectRatio = 16.0 / 9;
            }
            else if (preset == 6)
            {
                AspectRatio = 9.0 / 16;
            }
            else if (preset == 7)
            {
                AspectRatio = 2.0 / 1;
            }
            else if (preset == 8)
            {
                AspectRatio = 1.0 / 2;
            }
            ResetAll();
            FitGridToCellCount(false);
        }
        /// <summary>
        /// Returns the packed index of the first non-empty cell that contains the point. Returns -1
        /// when no cell does, when there are no cells, or when NeedsGeneration is set.
        /// </summary>
        public override int HitTestCell(System.Windows.Point point, double width, double height)
        {
            // Uses the same margin as DrawContent, so the hit area matches the drawn cell,
            // including the 1.001 overlap that GetCellBounds adds when forExport is false.
            double margin = ComputeCellMargin(width, height);
            double inset = 0;
            if (Cells.Count > 0 && !NeedsGeneration)
            {
                for (int row = 0; row < GridRowCount; row++)
                {
                    for (int column = 0; column < GridColumnCount; column++)
                    {
                        int index = ToCellIndex(row, column);
                        // Cells is sparse, so cells outside the shape may have no key or a null
                        // value. Both cases are skipped, and so are empty items, so only cells
                        // showing a picture can be hit.
                        if (Cells.ContainsKey(index))
                        {
                            CellBase cell = Cells[index];
                            if (cell != null)
                            {
                                if (!cell.IsEmpty())
                                {
                                    Rect bounds = GetCellBounds(row, column, margin, width, height, false);
                                    AppUtilities.InsetRect(bounds, inset, inset);
                                    if (bounds.Contains(point))
                                    {
                                        return index;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }
        public override Dictionary<object, object> FillStateDictionary(Dictionary<object, object> state, bool excludeSelection)
        {
            // The base writes its entries first. Dictionary.Add throws if "cwbh" is already
            // present, so this key must stay distinct from the base's keys.
            base.FillStateDictionary(state, excludeSelection);
            state.Add("cwbh", AspectRatio);
            return state;
        }
        public override void LoadStateDictionary(Dictionary<object, object> state)
        {
            base.LoadStateDictionary(state);
            if (state.ContainsKey("cwbh"))
            {
                AspectRatio = Convert.ToDouble(state["cwbh"]);
            }
        }
        public override CellBase CreateCell()
        {
            // DrawContent, the mouse handlers and the crop code cast cells straight to ImageItem,
            // so this must return that type.
            return new ImageItem();
        }
        /// <summary>
        /// True only for 0 &lt;= row &lt; GridRowCount and 0 &lt;= column &lt; GridColumnCount. The
        /// packed key from ToCellIndex means something only for such pairs.
        /// </summary>
        public bool IsInGrid(int row, int column)
        {
            if (row >= 0)
            {
                if (row < GridRowCount)
                {
                    if (column >= 0)
                    {
                        if (column < GridColumnCount)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        public static int ToCellIndex(int row, int column)
        {
            // Row and column are packed with CellKeyRowStride as the row stride. GetRow and GetColumn
            // recover them only while both are non-negative and column stays below CellKeyRowStride.
            return (row * CellKeyRowStride) + column;
        }
        /// <summary>
        /// Integer division undoes the row multiply in ToCellIndex: row 2 and column 5 pack to
        /// 2*CellKeyRowStride+5, which gives back 2 here and 5 in GetColumn.
        /// </summary>
        public static int GetRow(int index)
        {
            return index / CellKeyRowStride;
        }
        public static int GetColumn(int index)
        {
            return index % CellKeyRowStride;
        }
        public override void DrawGridGuides(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport)
        {
            // Guides are a screen aid only and are left out of exported images.
            if (!forExport)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext drawingContext = visual.RenderOpen())
                {
                    // Uses the same geometry as GetCellBounds without margins, so the lines follow
                    // cell edges. Because GridColumnCount is rounded up, the last vertical lines
                    // may fall beyond width.
                    double cellHeight = height / GridRowCount;
                    double cellWidth = AspectRatio * cellHeight;
                    System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(255, 170, 170, 170)), 1);
                    // The <= bound draws one line more than there are rows, which closes the
                    // bottom edge, and the same holds for columns. Each line starts and ends one
                    // unit beyond the canvas edges.
                    for (int row = 0; row <= GridRowCount; row++)
                    {
                        drawingContext.DrawLine(pen, new Point(-1, cellHeight * row), new Point(width + 1, cellHeight * row));
                    }
                    for (int column = 0; column <= GridColumnCount; column++)
                    {
                        drawingContext.DrawLine(pen, new Point(cellWidth * column, -1), new Point(cellWidth * column, height + 1));
                    }
                }
                container.Children.Add(visual);
            }
        }
        public override void DrawContent(System.Windows.Media.ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool forExport, BackgroundWorker worker, double progressStart, double progressRange)
        {
            // A grid with no rows or columns draws nothing and adds no visual, which also keeps
            // GridRowCount away from zero in the divisions below.
            if (GridRowCount != 0 && GridColumnCount != 0)
            {
                // Holds the on-screen bounds of the selected cell once that cell is drawn. The
                // floating drag copy at the end is offset from it.
                Rect selectedBounds = new Rect();
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext drawingContext = visual.RenderOpen())
                {
                    double cornerRadius = 0;
                    double margin = ComputeCellMargin(width, height);
                    double inset = 0;
                    double opacity = 1;
                    if (Cells.Count > 0 && !NeedsGeneration)
                    {
                        // Groups packed cell keys by picture name, so all cells showing one
                        // picture are drawn one after another. Within a group the keys keep the
                        // row-major order of this scan.
                        Dictionary<string, List<int>> cellsByImage = new Dictionary<string, List<int>>();
                        for (int row = 0; row < GridRowCount; row++)
                        {
                            for (int column = 0; column < GridColumnCount; column++)
                            {
                                int index = ToCellIndex(row, column);
                                if (Cells.ContainsKey(index))
                                {
                                    CellBase cell = Cells[index];
                                    if (cell != null)
                                    {
                                        if (!cell.IsEmpty())
                                        {
                                            if (!cellsByImage.ContainsKey(cell.ImageName))
                                            {
                                                cellsByImage[cell.ImageName] = new List<int>();
                                            }
                                            cellsByImage[cell.ImageName].Add(index);
                                        }
                                    }
                                }
                            }
                        }
                        int drawn = 0;
                        foreach (KeyValuePair<string, List<int>> entry in cellsByImage)
                        {
                            foreach (int cellIndex in entry.Value)
                            {
                                drawn++;
                                // Progress is reported only when exporting with a worker, about a
                                // hundred times in total. With 500 cells the step is 1 + 500/100 =
                                // 6, so every sixth drawn cell reports progressStart +
                                // progressRange * drawn / 500.
                                if (worker != null & forExport && drawn % (1 + (Cells.Count / 100)) == 0)
                                {
                                    worker.ReportProgress((int)(progressStart + (progressRange * (((1.0 * drawn) / Cells.Count)))));
                                }
                                int row = GetRow(cellIndex);
                                int column = GetColumn(cellIndex);
                                if (Cells.ContainsKey(cellIndex))
                                {
                                    ImageItem item = (ImageItem)Cells[cellIndex];
                                    Rect cellBounds = GetCellBounds(row, column, margin, width, height, forExport);
                                    // Skips cells lying wholly above or wholly below the visible
                                    // band, with one unit of slack on each side.
                                    if (!(cellBounds.Y + cellBounds.Height < visibleTop - 1 || cellBounds.Y > visibleTop + visibleHeight + 1))
                                    {
                                        Rect drawBounds = new Rect();
                                        if (!item.IsEmpty())
                                        {
                                            // While the drag mode is Value9 or Value10, the
                                            // selected cell is left out on screen. Exports draw it
                                            // regardless.
                                            if ((SelectedImagePos != cellIndex || CurrentDragMode != OrdinalPosition.Value9 && CurrentDragMode != OrdinalPosition.Value10) || forExport)
                                            {
                                                drawBounds = AppUtilities.InsetRect(cellBounds, inset, inset);
                                                TransformGroup transformGroup = new TransformGroup();
                                                // The picture is drawn into a rectangle at the
                                                // origin, so this translation places it in the cell.
                                                // The Pop below must match this push, or every later
                                                // cell would be shifted as well.
                                                transformGroup.Children.Add(new TranslateTransform(drawBounds.X, drawBounds.Y));
                                                drawingContext.PushTransform(transformGroup);
                                                ImagePlacement placement = null;
                                                // Placements are looked up by picture name, so one
                                                // crop applies to every cell showing that picture.
                                                // Null is passed when none is stored.
                                                if (ImagePlacements.ContainsKey(item.ImageName))
                                                {
                                                    placement = ImagePlacements[item.ImageName];
                                                }
                                                DrawImageOnContext(drawingContext, item.ImageName, forExport, false, new Rect(0, 0, drawBounds.Width, drawBounds.Height), placement, opacity, cornerRadius - inset);
                                                drawingContext.Pop();
                                                // Draws the selection outline as a 2.5-wide white
                                                // stroke under a 1.5-wide blue one, so a white rim
                                                // of half a unit shows on each side of the blue
                                                // line.
                                                if (!forExport && SelectedImagePos == cellIndex)
                                                {
                                                    selectedBounds = cellBounds;
                                                    drawingContext.DrawRoundedRectangle(null, new Pen(System.Windows.Media.Brushes.White, 2.5), drawBounds, cornerRadius, cornerRadius);
                                                    drawingContext.DrawRoundedRectangle(null, new Pen(System.Windows.Media.Brushes.Blue, 1.5), drawBounds, cornerRadius, cornerRadius);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                container.Children.Add(visual);
                // Cells[SelectedImagePos] is indexed directly, so any selection kept while drawing
                // must be the key of an existing cell.
                if (SelectedImagePos >= 0 && !forExport)
                {
                    ImageItem selected = (ImageItem)Cells[SelectedImagePos];
                    if (IsPanning && CurrentDragMode != OrdinalPosition.Value9
                        && CurrentDragMode != OrdinalPosition.Value10
                        && !selected.IsEmpty())
                    {
                        // The floating copy follows the pointer: it is the selected cell's bounds
                        // moved by the distance from PressPoint to LastPoint, drawn above the grid
                        // at 0.7 opacity.
                        Rect dragBounds = new Rect(selectedBounds.X + (LastPoint.X - PressPoint.X), selectedBounds.Y + (LastPoint.Y - PressPoint.Y), selectedBounds.Width, selectedBounds.Height);
                        ImagePlacement placement = null;
                        if (ImagePlacements.ContainsKey(selected.ImageName))
                        {
                            placement = ImagePlacements[selected.ImageName];
                        }
                        DrawImageOnVisualTop(container, selected.ImageName, forExport, false, dragBounds, placement, 0.7);
                    }
                }
            }
        }
        /// <summary>
        /// Starts at 3 rows and adds rows until the cell count reaches the target. The target is
        /// GetTargetCellCount, or the current cell count when keepCount is set. For a square area at
        /// ratio 1 and a target of 500, this stops at 23 rows, since 22x22 = 484 is too few.
        /// </summary>
        public override void FitGridToCellCount(bool keepCount)
        {
            // With keepCount set, the target is the product of the current counts, so after a
            // ratio change the grid gets the smallest row count that reaches at least the former
            // number of cells.
            int targetCount = GetTargetCellCount();
            if (keepCount)
            {
                targetCount = GridRowCount * GridColumnCount;
            }
            // Counting restarts from 3 rows on every call, so the result never has fewer than 3
            // rows, even when fewer would reach the target.
            GridRowCount = 3;
            UpdateColumnCount();
            while ((GridRowCount * GridColumnCount) < targetCount)
            {
                GridRowCount++;
                UpdateColumnCount();
            }
        }
        /// <summary>
        /// Derives the column count from the layout's Width and Height. With Height 600, Width 800,
        /// 3 rows and ratio 1.5, cells are 200 high and 300 wide, and Ceiling(800/300) gives 3
        /// columns. Ceiling makes the columns cover the whole width, so the last one reaches partly
        /// past the right edge.
        /// </summary>
        public void UpdateColumnCount()
        {
            double cellHeight = 1.0 * Height / GridRowCount;
            double cellWidth = AspectRatio * cellHeight;
            GridColumnCount = (int)Math.Ceiling(Width / cellWidth);
        }
        /// <summary>
        /// GrowGrid and ShrinkGrid both change the row count by one and leave it to SetRowCount to
        /// recompute the columns and reset the grid.
        /// </summary>
        public override void GrowGrid()
        {
            SetRowCount(GridRowCount + 1);
        }
        public override void ShrinkGrid()
        {
            SetRowCount(GridRowCount - 1);
        }
        /// <summary>
        /// Counts of zero or less are ignored, so ShrinkGrid at one row changes nothing. The
        /// selection is cleared first because the selected cell may leave the grid. Rows are then
        /// added until at least one column results.
        /// </summary>
        public void SetRowCount(int rowCount)
        {
            if (rowCount > 0)
            {
                ClearSelectionIndices();
                GridRowCount = rowCount;
                UpdateColumnCount();
                while (GridColumnCount <= 0)
                {
                    GridRowCount++;
                    UpdateColumnCount();
                }
                ResetAll();
            }
        }
        /// <summary>
        /// Returns half the spacing per cell edge, so two neighbouring cells together leave one
        /// full gap. The spacing is CellSpacing times the shorter cell side: at 300 wide, 200 high
        /// and a CellSpacing of 0.1, the gap is 20 and the margin is 10.
        /// </summary>
        public double ComputeCellMargin(double width, double height)
        {
            double cellHeight = height / GridRowCount;
            double cellWidth = AspectRatio * cellHeight;
            double spacing = (cellWidth < cellHeight) ? cellWidth * CellSpacing : cellHeight * CellSpacing;
            return 0.5 * spacing;
        }
        /// <summary>
        /// The horizontal margin is used as is and the vertical one is divided by AspectRatio, so
        /// the inner rectangle keeps the cell's ratio. Continuing 300 by 200 with margin 10, the
        /// vertical margin is 10/1.5 = 6.67 and the inner rectangle is 280 by 186.67, still 1.5 to
        /// 1.
        /// </summary>
        public Rect GetCellBounds(int row, int column, double margin, double width, double height, bool forExport)
        {
            double cellHeight = height / GridRowCount;
            double cellWidth = AspectRatio * cellHeight;
            // On screen, cells are enlarged by 0.1 percent so that neighbouring cells overlap by a
            // sliver. Exports use exact sizes and then snap to pixels below.
            double overlap = 1.001;
            if (forExport)
            {
                overlap = 1;
            }
            double verticalMargin = margin / AspectRatio;
            Rect bounds = new Rect((column * cellWidth) + margin, (row * cellHeight) + verticalMargin, ((cellWidth - (2 * margin)) * overlap), ((cellHeight - (2 * verticalMargin)) * overlap));
            if (forExport)
            {
                // Export bounds floor the origin and round the size up, so every cell covers whole
                // pixels and no cell ends short of its true edge.
                bounds = new Rect(Math.Floor((column * cellWidth) + margin), Math.Floor((row * cellHeight) + verticalMargin), Math.Ceiling(cellWidth - (2 * margin)), Math.Ceiling(cellHeight - (2 * verticalMargin)));
            }
            return bounds;
        }
        /// <summary>
        /// Looks for the same picture in the size by size block centred on the cell (for size 5,
        /// rows row-2 to row+2 and the same for columns). Off-grid positions and the cell itself
        /// are skipped. Only cells placed earlier in Generate's fill order are in assigned, so each
        /// new cell is checked against earlier ones only. A size of 1 covers only the cell itself,
        /// so it always returns true.
        /// </summary>
        public bool IsNeighborhoodFree(string imageName, int row, int column, Dictionary<int, string> assigned, int size)
        {
            int firstRow = row - (size / 2);
            int firstColumn = column - (size / 2);
            bool isFree = true;
            for (int currentRow = firstRow; currentRow < firstRow + size; currentRow++)
            {
                for (int currentColumn = firstColumn; currentColumn < firstColumn + size; currentColumn++)
                {
                    if (currentRow >= 0 && currentRow < GridRowCount && currentColumn >= 0 && currentColumn < GridColumnCount)
                    {
                        if (currentRow != row || currentColumn != column)
                        {
                            if (assigned.ContainsKey(ToCellIndex(currentRow, currentColumn)))
                            {
                                string neighborName = assigned[ToCellIndex(currentRow, currentColumn)];
                                if (imageName.Equals(neighborName))
                                {
                                    isFree = false;
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return isFree;
        }
        /// <summary>
        /// Returns the largest radius r with (2r+1)^2 no greater than count. For count 30 the loop
        /// passes 1, 9 and 25, stops at 49 with radius 3, and returns 2, a 5 by 5 block of 25
        /// cells. Counts 1 to 8 give 0, and a count of 0 gives -1, which Generate avoids by
        /// rejecting an empty picture list first.
        /// </summary>
        public int GetRadiusForCount(int count)
        {
            int radius = 0;
            while ((2 * radius + 1) * (2 * radius + 1) <= count)
            {
                radius++;
            }
            return radius - 1;
        }
        /// <summary>
        /// Returns null on success, or a dictionary with a title and a message under the
        /// AppConstants keys when there is no shape or no picture. worker must not be null, because
        /// progress is reported on it unconditionally: 5, 10, under 80 while the grid grows, 85,
        /// then up to 95 while placing.
        /// </summary>
        public override Dictionary<string, string> Generate(BackgroundWorker worker)
        {
            if (ShapeImage == null)
            {
                Dictionary<string, string> errors = new Dictionary<string, string>();
                errors[AppConstants.MosaicErrorTitleKey] = "No Shape";
                errors[AppConstants.MosaicErrorMessageKey] = "Please select a Shape.";
                return errors;
            }
            if (ImageNames.Count <= 0)
            {
                Dictionary<string, string> errors = new Dictionary<string, string>();
                errors[AppConstants.MosaicErrorTitleKey] = "No Pictures";
                errors[AppConstants.MosaicErrorMessageKey] = "Please add atleast one picture";
                return errors;
            }
            // Copies of one picture must end up more than DuplicateSpacing cells apart in every
            // direction. GetRadiusForCount keeps neighborhoodSize squared within the picture
            // count, so a block holds fewer other cells than there are pictures.
            DuplicateSpacing = GetRadiusForCount(ImageNames.Count);
            int neighborhoodSize = 2 * (DuplicateSpacing) + 1;
            // The selection is cleared before Cells is emptied, because DrawContent indexes Cells
            // by SelectedImagePos without checking the key.
            ClearSelectionIndices();
            Cells.Clear();
            worker.ReportProgress(5);
            ComputeCellsToFill(worker);
            worker.ReportProgress(10);
            // This is the starting shortfall used for the progress fraction. If the first pass
            // already has enough cells, the loop is skipped, so the division by a zero or negative
            // shortfall never runs. With 100 pictures and 60 cells the shortfall is 40, and a pass
            // that reaches 80 cells reports 10 + 70*(40-20)/40 = 45.
            double missingAtStart = ImageNames.Count - CellsToFill.Count;
            // Each pass adds one row through GrowGrid and analyses the shape again. It stops
            // once there are at least as many cells to fill as pictures, so every picture can be
            // placed at least once.
            while (CellsToFill.Count < ImageNames.Count)
            {
                GrowGrid();
                ComputeCellsToFill(worker);
                if (CellsToFill.Count < ImageNames.Count)
                {
                    worker.ReportProgress((int)(10 + 70.0 * (missingAtStart - (ImageNames.Count - CellsToFill.Count)) / missingAtStart));
                }
            }
            worker.ReportProgress(85);
            Dictionary<int, string> assigned = new Dictionary<int, string>(GridRowCount * GridColumnCount);
            List<string> names = new List<string>();
            foreach (string name in ImageNames)
            {
                names.Add(name);
            }
            // Works on a copy, so ImageNames itself is never handed to Shuffle.
            List<string> shuffled = AppUtilities.Shuffle(names);
            {
                int placed = 0;
                int nameIndex = 0;
                // Visits cells in the order SortCellsToFill left them in, which decides which
                // neighbours count as already filled in each spacing check.
                foreach (int index in CellsToFill)
                {
                    int row = GetRow(index);
                    int column = GetColumn(index);
                    // nameIndex carries over from cell to cell and walks the shuffled list
                    // round-robin. The modulo keeps it in range.
                    nameIndex = nameIndex % shuffled.Count;
                    string imageName = shuffled[nameIndex];
                    // Tries the following names in turn until one is not used inside the block.
                    // Because the block has fewer other cells than there are pictures, a fitting
                    // name exists when the names are distinct.
                    while (!IsNeighborhoodFree(imageName, row, column, assigned, neighborhoodSize))
                    {
                        nameIndex = (nameIndex + 1) % shuffled.Count;
                        imageName = shuffled[nameIndex];
                    }
                    Cells[index] = new ImageItem(imageName);
                    assigned[index] = imageName;
                    // Moving past the placed name makes the next cell start with the following
                    // picture, so pictures are dealt out in turn rather than the first fitting one
                    // being reused.
                    nameIndex = (nameIndex + 1) % shuffled.Count;
                    placed++;
                    if (placed % 10 == 0)
                    {
                        worker.ReportProgress(((int)(85 + 10.0 * ((1.0 * placed) / CellsToFill.Count))));
                    }
                }
                // Counts the distinct pictures actually placed, for the log only.
                HashSet<string> usedNames = new HashSet<string>();
                foreach (int index in CellsToFill)
                {
                    usedNames.Add(assigned[index]);
                }
                AppUtilities.Log("Total Pictures: " + ImageNames.Count + " Used Pictures: " + usedNames.Count);
                return null;
            }
        }
        /// <summary>
        /// Analyses the rendered preview bitmap cell by cell. It fills CellsToFill and
        /// CellsToFillSet with the cells to fill, according to FillStyle.
        /// </summary>
        public void ComputeCellsToFill(BackgroundWorker worker)
        {
            // Fresh containers are made on each call, because Generate calls this
            // repeatedly and the outline branch appends to CellsToFill.
            CellsToFill = new List<int>(GridRowCount * GridColumnCount);
            CellsToFillSet = new Dictionary<int, bool>(GridRowCount * GridColumnCount);
            // Analysis works on a rendered preview bitmap of size 1024, so cell sizes here are in
            // bitmap pixels, not canvas units. Cell width again comes from AspectRatio times the
            // row height.
            System.Windows.Media.Imaging.RenderTargetBitmap bitmap = RenderPreviewBitmap(1024);
            CellColors.Clear();
            byte[] pixels = AppUtilities.GetPixelBytes(bitmap);
            double cellHeight = (1.0 * bitmap.PixelHeight) / GridRowCount;
            double cellWidth = AspectRatio * cellHeight;
            for (int row = 0; row < GridRowCount; row++)
            {
                for (int column = 0; column < GridColumnCount; column++)
                {
                    // Each cell is analysed as its own region with fitWhole false, using the
                    // cell's pixel rectangle truncated to whole pixels.
                    PaletteParameters parameters = AnalyzeRegion(pixels, ((int)(column * cellWidth)), ((int)(row * cellHeight)), ((int)cellWidth), ((int)cellHeight), AspectRatio, false, bitmap.PixelWidth, bitmap.PixelHeight);
                    if (parameters != null)
                    {
                        CellColors[ToCellIndex(row, column)] = parameters;
                    }
                }
            }
            // Candidates are collected in row-major order, both as a list and as a key set, so the
            // outline branch can test neighbours by key.
            List<int> candidates = new List<int>(GridRowCount * GridColumnCount);
            Dictionary<int, bool> candidateFlags = new Dictionary<int, bool>(GridRowCount * GridColumnCount);
            for (int row = 0; row < GridRowCount; row++)
            {
                for (int column = 0; column < GridColumnCount; column++)
                {
                    int index = ToCellIndex(row, column);
                    PaletteParameters parameters = CellColors[index];
                    // A cell is filled when its mean red is below the threshold from GetFillThreshold.
                    // At 0.45 the average red byte must be under about 115 (0.45*256), and at 0.99
                    // under about 253. Cells wholly off the bitmap get R = 1 from AnalyzeRegion
                    // and are never filled.
                    if (parameters != null && parameters.R < GetFillThreshold())
                    {
                        candidateFlags[index] = true;
                        candidates.Add(index);
                    }
                }
            }
            // Value0 and Value2 both keep every candidate and differ only in the threshold from
            // GetFillThreshold. Value1 keeps only the outline of the candidate area.
            switch (FillStyle)
            {
                case TripleState.Value0:
                    CellsToFill = candidates;
                    CellsToFillSet = candidateFlags;
                    break;
                case TripleState.Value1:
                    // Keeps a candidate when any of its eight neighbours is not a candidate or
                    // lies off the grid. For a 5 by 5 block of candidates inside the grid, the 16
                    // border cells are kept and the 9 inner ones dropped, and a candidate on the
                    // grid edge is always kept.
                    for (int row = 0; row < GridRowCount; row++)
                    {
                        for (int column = 0; column < GridColumnCount; column++)
                        {
                            int index = ToCellIndex(row, column);
                            bool isInterior = true;
                            if (candidateFlags.ContainsKey(index))
                            {
                                for (int columnOffset = -1; columnOffset <= 1; columnOffset++)
                                {
                                    for (int rowOffset = -1; rowOffset <= 1; rowOffset++)
                                    {
                                        if (columnOffset != 0 || rowOffset != 0)
                                        {
                                            if (row + rowOffset >= 0 && row + rowOffset <= GridRowCount - 1 && column + columnOffset >= 0 && column + columnOffset <= GridColumnCount - 1)
                                            {
                                                int neighborIndex = ToCellIndex(row + rowOffset, column + columnOffset);
                                                if (!candidateFlags.ContainsKey(neighborIndex))
                                                {
                                                    isInterior = false;
                                                }
                                            }
                                            else
                                            {
                                                isInterior = false;
                                            }
                                        }
                                    }
                                }
                                if (!isInterior)
                                {
                                    CellsToFillSet[index] = true;
                                    CellsToFill.Add(index);
                                }
                            }
                        }
                    }
                    break;
                case TripleState.Value2:
                    CellsToFill = candidates;
                    CellsToFillSet = candidateFlags;
                    break;
            }
            // Sorting runs after every branch, so the placement order in Generate comes from
            // SortCellsToFill and not from the row-major scan.
            SortCellsToFill();
            AppUtilities.Log("Total Cells To Be Filled: " + CellsToFill.Count);
        }
        /// <summary>
        /// Averages colour over the region and returns means for the whole region, for four
        /// quadrants and for a three by three grid of parts, plus a centre weighted toward dark
        /// pixels. Pixels outside the image are skipped. With fitWhole set, the region is replaced
        /// by the largest centred area of the given ratio: a 1000 by 500 image at ratio 1 gives a
        /// 500 by 500 area starting at left 250.
        /// </summary>
        private PaletteParameters AnalyzeRegion(byte[] pixels, int left, int top, int regionWidth, int regionHeight, double aspectRatio, bool fitWhole, int imageWidth, int imageHeight)
        {
            PaletteParameters parameters = new PaletteParameters();
            if (fitWhole)
            {
                if (1.0 * imageWidth / imageHeight >= aspectRatio)
                {
                    top = 0;
                    regionHeight = imageHeight;
                    regionWidth = (int)(aspectRatio * regionHeight);
                    left = (imageWidth - regionWidth) / 2;
                }
                else
                {
                    left = 0;
                    regionWidth = imageWidth;
                    regionHeight = (int)(regionWidth / aspectRatio);
                    top = (imageHeight - regionHeight) / 2;
                }
            }
            int midX = left + (regionWidth / 2);
            int midY = top + (regionHeight / 2);
            int firstThirdX = left + (regionWidth / 3);
            int secondThirdX = left + (2 * regionWidth / 3);
            int firstThirdY = top + (regionHeight / 3);
            int secondThirdY = top + (2 * regionHeight / 3);
            int count = 0;
            int count0 = 0;
            int count1 = 0;
            int count2 = 0;
            int count3 = 0;
            int thirdCount0 = 0;
            int thirdCount1 = 0;
            int thirdCount2 = 0;
            int thirdCount3 = 0;
            int thirdCount4 = 0;
            int thirdCount5 = 0;
            int thirdCount6 = 0;
            int thirdCount7 = 0;
            int thirdCount8 = 0;
            double weightedX = 0;
            double weightX = 0;
            double weightedY = 0;
            double weightY = 0;
            // The pixel array must be tightly packed at 4 bytes per pixel with no row padding, in
            // the byte order read below: blue, green, red, alpha.
            int stride = imageWidth * 4;
            for (int x = left; x < left + regionWidth; x++)
            {
                for (int y = top; y < top + regionHeight; y++)
                {
                    if (x >= 0 && x < imageWidth && y >= 0 && y < imageHeight)
                    {
                        int bytesPerPixel = 4;
                        int index = y * stride + bytesPerPixel * x;
                        // Dividing by 256 maps a byte to the range 0 to 255/256, which never quite
                        // reaches 1.
                        double red = pixels[index + 2] / 256.0;
                        double green = pixels[index + 1] / 256.0;
                        double blue = pixels[index] / 256.0;
                        double alpha = pixels[index + 3] / 256.0;

                        parameters.Alpha += alpha;
                        parameters.R += red;
                        parameters.G += green;
                        parameters.B += blue;
                        count++;
                        // Each pixel weighs 1 minus its red, so darker pixels pull the centre
                        // toward them.
                        weightedX += x * (1 - red);
                        weightX += 1 - red;
                        weightedY += y * (1 - red);
                        weightY += 1 - red;
                        // Quadrants are numbered 0 top-left, 1 top-right, 2 bottom-left and 3
                        // bottom-right. Pixels on the midX column or the midY row count toward the
                        // left or upper quadrant.
                        if (x <= midX && y <= midY)
                        {
                            parameters.R0 += red;
                            parameters.G0 += green;
                            parameters.B0 += blue;
                            count0++;
                        }
                        else if (x <= midX && y > midY)
                        {
                            parameters.R2 += red;
                            parameters.G2 += green;
                            parameters.B2 += blue;
                            count2++;
                        }
                        else if (x > midX && y <= midY)
                        {
                            parameters.R1 += red;
                            parameters.G1 += green;
                            parameters.B1 += blue;
                            count1++;
                        }
                        else if (x > midX && y > midY)
                        {
                            parameters.R3 += red;
                            parameters.G3 += green;
                            parameters.B3 += blue;
                            count3++;
                        }
                        // The three by three parts are numbered row by row, 0 to 2 on top and 6 to
                        // 8 at the bottom. Pixels on a boundary again go to the left or upper
                        // part.
                        if (x <= firstThirdX && y <= firstThirdY)
                        {
                            parameters.Ra0 += red;
                            parameters.Ga0 += green;
                            parameters.Ba0 += blue;
                            thirdCount0++;
                        }
                        else if (x <= firstThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            parameters.Ra3 += red;
                            parameters.Ga3 += green;
                            parameters.Ba3 += blue;
                            thirdCount3++;
                        }
                        else if (x <= firstThirdX && y > secondThirdY)
                        {
                            parameters.Ra6 += red;
                            parameters.Ga6 += green;
                            parameters.Ba6 += blue;
                            thirdCount6++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y <= firstThirdY)
                        {
                            parameters.Ra1 += red;
                            parameters.Ga1 += green;
                            parameters.Ba1 += blue;
                            thirdCount1++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            parameters.Ra4 += red;
                            parameters.Ga4 += green;
                            parameters.Ba4 += blue;
                            thirdCount4++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > secondThirdY)
                        {
                            parameters.Ra7 += red;
                            parameters.Ga7 += green;
                            parameters.Ba7 += blue;
                            thirdCount7++;
                        }
                        else if (x > secondThirdX && y <= firstThirdY)
                        {
                            parameters.Ra2 += red;
                            parameters.Ga2 += green;
                            parameters.Ba2 += blue;
                            thirdCount2++;
                        }
                        else if (x > secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            parameters.Ra5 += red;
                            parameters.Ga5 += green;
                            parameters.Ba5 += blue;
                            thirdCount5++;
                        }
                        else if (x > secondThirdX && y > secondThirdY)
                        {
                            parameters.Ra8 += red;
                            parameters.Ga8 += green;
                            parameters.Ba8 += blue;
                            thirdCount8++;
                        }
                    }
                }
            }
            // The weight stays zero only when no pixel of the region lies in the image, because
            // red never reaches 1. The centre then falls back to the region's top-left corner. In
            // both cases it is a fraction of the image size.
            double centerX = (1.0 * left) / imageWidth;
            double centerY = (1.0 * top) / imageHeight;

            if (weightX > 0)
            {
                centerX = weightedX / weightX / imageWidth;
            }
            if (weightY > 0)
            {
                centerY = weightedY / weightY / imageHeight;
            }
            parameters.Center = new Point(centerX, centerY);

            if (count > 0)
            {
                parameters.Alpha /= count;
                parameters.R /= count;
                parameters.G /= count;
                parameters.B /= count;
            }
            else
            {
                parameters.Alpha = 1;
                parameters.R = 1;
                parameters.G = 1;
                parameters.B = 1;
            }
            // A part with no pixels takes the region means instead, so every returned field holds
            // a usable value.
            if (count0 > 0)
            {
                parameters.R0 /= count0;
                parameters.G0 /= count0;
                parameters.B0 /= count0;
            }
            else
            {
                parameters.R0 = parameters.R;
                parameters.G0 = parameters.G;
                parameters.B0 = parameters.B;
            }

            if (count1 > 0)
            {
                parameters.R1 /= count1;
                parameters.G1 /= count1;
                parameters.B1 /= count1;
            }
            else
            {
                parameters.R1 = parameters.R;
                parameters.G1 = parameters.G;
                parameters.B1 = parameters.B;
            }

            if (count2 > 0)
            {
                parameters.R2 /= count2;
                parameters.G2 /= count2;
                parameters.B2 /= count2;
            }
            else
            {
                parameters.R2 = parameters.R;
                parameters.G2 = parameters.G;
                parameters.B2 = parameters.B;
            }
            if (count3 > 0)
            {
                parameters.R3 /= count3;
                parameters.G3 /= count3;
                parameters.B3 /= count3;
            }
            else
            {
                parameters.R3 = parameters.R;
                parameters.G3 = parameters.G;
                parameters.B3 = parameters.B;
            }
            if (thirdCount0 > 0)
            {
                parameters.Ra0 /= thirdCount0;
                parameters.Ga0 /= thirdCount0;
                parameters.Ba0 /= thirdCount0;
            }
            else
            {
                parameters.Ra0 = parameters.R;
                parameters.Ga0 = parameters.G;
                parameters.Ba0 = parameters.B;
            }
            if (thirdCount1 > 0)
            {
                parameters.Ra1 /= thirdCount1;
                parameters.Ga1 /= thirdCount1;
                parameters.Ba1 /= thirdCount1;
            }
            else
            {
                parameters.Ra1 = parameters.R;
                parameters.Ga1 = parameters.G;
                parameters.Ba1 = parameters.B;
            }
            if (thirdCount2 > 0)
            {
                parameters.Ra2 /= thirdCount2;
                parameters.Ga2 /= thirdCount2;
                parameters.Ba2 /= thirdCount2;
            }
            else
            {
                parameters.Ra2 = parameters.R;
                parameters.Ga2 = parameters.G;
                parameters.Ba2 = parameters.B;
            }

            if (thirdCount3 > 0)
            {
                parameters.Ra3 /= thirdCount3;
                parameters.Ga3 /= thirdCount3;
                parameters.Ba3 /= thirdCount3;
            }
            else
            {
                parameters.Ra3 = parameters.R;
                parameters.Ga3 = parameters.G;
                parameters.Ba3 = parameters.B;
            }
            if (thirdCount4 > 0)
            {
                parameters.Ra4 /= thirdCount4;
                parameters.Ga4 /= thirdCount4;
                parameters.Ba4 /= thirdCount4;
            }
            else
            {
                parameters.Ra4 = parameters.R;
                parameters.Ga4 = parameters.G;
                parameters.Ba4 = parameters.B;
            }
            if (thirdCount5 > 0)
            {
                parameters.Ra5 /= thirdCount5;
                parameters.Ga5 /= thirdCount5;
                parameters.Ba5 /= thirdCount5;
            }
            else
            {
                parameters.Ra5 = parameters.R;
                parameters.Ga5 = parameters.G;
                parameters.Ba5 = parameters.B;
            }
            if (thirdCount6 > 0)
            {
                parameters.Ra6 /= thirdCount6;
                parameters.Ga6 /= thirdCount6;
                parameters.Ba6 /= thirdCount6;
            }
            else
            {
                parameters.Ra6 = parameters.R;
                parameters.Ga6 = parameters.G;
                parameters.Ba6 = parameters.B;
            }
            if (thirdCount7 > 0)
            {
                parameters.Ra7 /= thirdCount7;
                parameters.Ga7 /= thirdCount7;
                parameters.Ba7 /= thirdCount7;
            }
            else
            {
                parameters.Ra7 = parameters.R;
                parameters.Ga7 = parameters.G;
                parameters.Ba7 = parameters.B;
            }
            if (thirdCount8 > 0)
            {
                parameters.Ra8 /= thirdCount8;
                parameters.Ga8 /= thirdCount8;
                parameters.Ba8 /= thirdCount8;
            }
            else
            {
                parameters.Ra8 = parameters.R;
                parameters.Ga8 = parameters.G;
                parameters.Ba8 = parameters.B;
            }
            return parameters;
        }
        /// <summary>
        /// Reverses SetAspectRatioPreset with a tolerance of 1e-6 for rounding. The checks run in
        /// preset order, so the first match wins, and a ratio matching no preset also returns 0,
        /// the same as a square.
        /// </summary>
        public int GetAspectRatioPresetIndex()
        {
            if (Math.Abs(AspectRatio - 1) < 0.000001)
            {
                return 0;
            }
            if (Math.Abs(AspectRatio - (4.0 / 3)) < 0.000001)
            {
                return 1;
            }
            if (Math.Abs(AspectRatio - OffsetLimit) < 0.000001)
            {
                return 2;
            }
            if (Math.Abs(AspectRatio - (3.0 / 2)) < 0.000001)
            {
                return 3;
            }
            if (Math.Abs(AspectRatio - (2.0 / 3)) < 0.000001)
            {
                return 4;
            }
            if (Math.Abs(AspectRatio - (16.0 / 9)) < 0.000001)
            {
                return 5;
            }
            if (Math.Abs(AspectRatio - (9.0 / 16)) < 0.000001)
            {
                return 6;
            }
            if (Math.Abs(AspectRatio - (2.0 / 1)) < 0.000001)
            {
                return 7;
            }
            if (Math.Abs(AspectRatio - (1.0 / 2)) < 0.000001)
            {
                return 8;
            }
            return 0;
        }
        public override void OnCanvasMouseDown(CollageRenderHost host, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The drag mode is reset on every press. The hit test then finds the non-empty cell
            // under the pointer.
            CurrentDragMode = OrdinalPosition.Value15;
            if (CurrentDragMode == OrdinalPosition.Value9 || CurrentDragMode == OrdinalPosition.Value10)
            {
                return;
            }
            int index = HitTestCell(point, width, height);
            // A press on no picture drops the selection.
            if (index < 0)
            {
                ClearSelectedImage();
                return;
            }
            // Double and later clicks end here without changing the selection.
            if (e.ClickCount != 1)
            {
                return;
            }
            // A Ctrl-click on the selected cell unselects it. A plain click on it keeps it
            // selected.
            if (SelectedImagePos == index)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ClearSelectedImage();
                    return;
                }
            }
            CellBase cell = Cells[index];
            ClearSelectedItem();
            SelectedImagePos = index;
            // Tool buttons and the hand cursor appear only for a cell that holds a picture.
            if (!cell.IsEmpty())
            {
                PlaceToolButtons(width, height);
                host.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }
        public override void OnCanvasMouseMove(CollageRenderHost host, System.Windows.Point point, double width, double height)
        {
            // Every reported move marks panning, which makes DrawContent draw the floating copy of
            // the selected cell until the button is released.
            IsPanning = true;
        }

        public override void OnCanvasMouseUp(CollageRenderHost host, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Panning ends first, so the next redraw shows no floating copy.
            IsPanning = false;
            if (SelectedImagePos >= 0)
            {
                host.Cursor = System.Windows.Input.Cursors.Arrow;
                if (CurrentDragMode != OrdinalPosition.Value9 && CurrentDragMode != OrdinalPosition.Value10)
                {
                    int index = HitTestCell(point, width, height);
                    // Dropping on another picture swaps the two cells' items, and the selection
                    // follows the dragged picture to its new cell. Dropping on the same cell, on
                    // an empty cell or outside the grid changes nothing, because HitTestCell
                    // returns -1 for the last two.
                    if (index >= 0 && SelectedImagePos != index)
                    {
                        ImageItem dragged = (ImageItem)Cells[SelectedImagePos];
                        if (!dragged.IsEmpty())
                        {
                            ImageItem target = (ImageItem)Cells[index];
                            Cells[SelectedImagePos] = target;
                            Cells[index] = dragged;
                            SelectedImagePos = index;
                        }
                    }
                }
                PlaceToolButtons(width, height);
            }
            // The drag mode is reset on every release, whether or not a cell is selected.
            CurrentDragMode = OrdinalPosition.Value15;
        }
        public override void OpenCellCropDialog()
        {
            if (SelectedImagePos >= 0)
            {
                ImageItem item = (ImageItem)Cells[SelectedImagePos];
                if (!item.IsEmpty())
                {
                    CropDialog dialog = new CropDialog();
                    dialog.Owner = (Window)OwnerHost;
                    ImagePlacement placement = null;
                    if (ImagePlacements.ContainsKey(item.ImageName))
                    {
                        placement = ImagePlacements[item.ImageName];
                    }
                    // The picture is decoded from its file at 1024 first. The cached thumbnail is
                    // used only when that returns null.
                    System.Windows.Media.Imaging.BitmapImage image = GetCachedImage(item.ImageName, true, 1024);
                    if (image == null)
                    {
                        image = GetCachedImage(item.ImageName, false, -1);
                    }
                    // The dialog is given AspectRatio, so the crop matches the cell shape. The
                    // stored placement for this picture, or null, is passed in with it.
                    dialog.Open(image, AspectRatio, placement, true, IndexOffset.ValueMinus1, null);
                }
            }
        }
        public override void ApplyPlacement(double scale, ImagePlacement placement)
        {
            if (SelectedImagePos >= 0)
            {
                ImageItem item = (ImageItem)Cells[SelectedImagePos];

                if (!item.IsEmpty())
                {
                    // The placement is stored under the picture name, so it applies to every cell
                    // showing that picture, not only the selected one. Nothing is stored when no
                    // cell is selected or the selected cell is empty.
                    ImagePlacements[item.ImageName] = placement;
                }
            }
        }
    }
}
