/*
 * Lays out pictures as a mosaic on a staggered grid of cells whose geometry is chosen by Shape. It
 * sizes the grid to the canvas, fills the cells that a sampled preview bitmap marks as covered,
 * and then draws, hit-tests and rearranges those cells. FitGridToCellCount, GrowGrid and
 * ShrinkGrid set GridRowCount and GridColumnCount, and the sizing, drawing and sampling code reads
 * them. Generate runs FindCellsToFill, grows the grid until there are at least as many cells to
 * fill as pictures, then assigns pictures so that equal pictures stay more than DuplicateSpacing
 * lattice steps apart. Cells are stored in Cells under keys from GetCellKey, and the drawing,
 * mouse and crop methods read them back from there.
 */
using Newtonsoft.Json.Linq;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace Collage
{
    /// <summary>
    /// Overrides the GridLayoutBase sizing, state, drawing, generation and mouse hooks for a
    /// lattice in which a cell exists only where row and column parity match. Every geometric rule
    /// below branches on Shape, so any new Shape value has to be handled consistently in the size,
    /// span, activity, distance and neighbour methods.
    /// </summary>
    class MosaicGenerator : GridLayoutBase
    {
        /// <summary>
        /// Starting row and column count used when GrowGrid begins from an empty grid. It is also
        /// the floor for ShrinkGrid, which acts only while both counts exceed it and rebuilds the
        /// dimension it does not decrement upward from this value.
        /// </summary>
        public const int DefaultGridSize = 8;

        /// <summary>
        /// Selects the cell geometry. Changing it changes the cell size, the aspect test, the
        /// lattice steps and the neighbour sets, so the grid has to be refitted afterwards. It is
        /// persisted as an int under "hxexsh".
        /// </summary>
        public FiveLevelMode Shape;
        /// <summary>
        /// StyleName and Shape are set before FitGridToCellCount because the grid sizing depends on Shape.
        /// </summary>
        public MosaicGenerator() : base() 
        { 
            StyleName = AppConstants.HexagonLayoutName;
            Shape = FiveLevelMode.Value0;
            FitGridToCellCount(false);
        }

        /// <summary>
        /// FindCellsToFill marks a cell as covered when its mean sampled red value, on a 0 to 1
        /// scale, is below this threshold. With FillStyle Value2 almost any cell short of full red
        /// qualifies (below 0.99); every other style requires a mean red value below 0.45.
        /// </summary>
        public override double GetFillThreshold() { if (FillStyle == TripleState.Value2) { return 0.99; } return 0.45; }
        /// <summary>
        /// FitGridToCellCount grows the grid until CountActiveCells reaches this number, unless it
        /// is asked to keep the current count.
        /// </summary>
        public override int GetTargetCellCount() { return 500; }
        /// <summary>
        /// Maps Shape to the orientation value that OpenCellCropDialog passes to the crop dialog,
        /// so the crop frame matches the cell.
        /// </summary>
        public IndexOffset GetPictureOrientation()
        {
            // Value4, and any value not listed, falls through to ValueMinus1.
            IndexOffset result = IndexOffset.ValueMinus1;
            if (Shape == FiveLevelMode.Value0) { result = IndexOffset.Value3; }
            else if (Shape == FiveLevelMode.Value1) { result = IndexOffset.Value4; }
            else if (Shape == FiveLevelMode.Value2) { result = IndexOffset.Value0; }
            else if (Shape == FiveLevelMode.Value3) { result = IndexOffset.Value2; }
            return result;
        }
        /// <summary>
        /// Width-to-height ratio of one cell, passed to the crop dialog. Value0 gives 2/√3 ≈ 1.155,
        /// Value1 gives √3/2 ≈ 0.866, and Value2 and Value3 give 1.0.
        /// </summary>
        public double GetCellAspectRatio()
        {
            double result = 1.0;
            if (Shape == FiveLevelMode.Value0)
            { result = 2.0 / Math.Sqrt(3.0); }
            else if (Shape == FiveLevelMode.Value2 || Shape == FiveLevelMode.Value3)
            { result = 1.0; }
            else if (Shape == FiveLevelMode.Value1)
            { result = Math.Sqrt(3.0) / 2.0; }
            else if (Shape == FiveLevelMode.Value4) { throw new Exception("Needs implementation"); }
            return result;
        }

        /// <summary>
        /// Compares the canvas ratio Width/Height with a per-shape threshold. A true result means
        /// width is the binding dimension, so GetCellSize sizes cells from the column count and
        /// GrowGrid adds columns and then fits rows. For example, with Value3 a canvas of 800 by
        /// 1000 has a ratio of 0.8, which is below 1.0, so it counts as narrow. For Value0 and
        /// Value2 the threshold is 7/(3√3) ≈ 1.347.
        /// </summary>
        public bool IsAspectNarrow()
        {
            if (Shape == FiveLevelMode.Value0 || Shape == FiveLevelMode.Value2)
            { return Width * 1.0 / Height < (7.0 / (3.0 * Math.Sqrt(3.0))); }
            else if (Shape == FiveLevelMode.Value1)
            { return Width * 1.0 / Height < (3.0 * Math.Sqrt(3.0) / 7.0); }
            else if (Shape == FiveLevelMode.Value3)
            { return Width * 1.0 / Height < 1.0; }
            else if (Shape == FiveLevelMode.Value4)
            { return Width * 1.0 / Height < (2.0 / Math.Sqrt(3.0)); }
            // A Shape not listed is treated as wide, so the row count governs the size.
            return false;
        }

        /// <summary>
        /// Returns the cell size that fits the current grid into width by height. The binding
        /// dimension is chosen by IsAspectNarrow, which reads the Width and Height fields rather
        /// than these arguments; this matters when FindCellsToFill passes bitmap pixel sizes.
        /// </summary>
        public double GetCellSize(double width, double height)
        {
            // An empty grid has no meaningful cell size, so 0 is returned instead of deriving one
            // from a zero count.
            if (GridRowCount == 0 || GridColumnCount == 0) { return 0.0; }
            // For example, with Value3, a width of 800 and 8 columns, the size is 800·√2/9 ≈
            // 125.7.
            if (IsAspectNarrow()) { return GetSizeForColumns(width, GridColumnCount); } //Rectangle Width
            return GetSizeForRows(height, GridRowCount); //Rectangle Height
        }
        /// <summary>
        /// This is the inverse of GetWidthForColumns: GetWidthForColumns(columns, size, Shape)
        /// equals width for the returned size. For Value0 with width 1000 and 8 columns, the size
        /// is 1000/12.5 = 80.
        /// </summary>
        public double GetSizeForColumns(double width, int columns) // Rectangle Width
        {
            // Value2 uses the same lattice formulas as Value0. SampleCell draws its cells as
            // ellipses within the same bounds.
            if (Shape == FiveLevelMode.Value0 || Shape == FiveLevelMode.Value2)
            { return width / (1.5 * columns + 0.5); }
            else if (Shape == FiveLevelMode.Value1)
            { return width * 2.0 / (Math.Sqrt(3.0) * (columns + 1.0)); }
            else if (Shape == FiveLevelMode.Value3)
            { return width * Math.Sqrt(2.0) / (columns + 1.0); }
            else if (Shape == FiveLevelMode.Value4)
            { return width * 2.0 / (columns + 1.0); }
            // An unlisted Shape yields 0.
            return 0.0;
        }
        /// <summary>
        /// This is the inverse of GetHeightForRows: GetHeightForRows(rows, size, Shape)
        /// equals height for the returned size. For Value0 with height 1000 and 8 rows, the size is
        /// 2000/(√3·9) ≈ 128.3.
        /// </summary>
        public double GetSizeForRows(double height, int rows) // Rectangle Height
        {
            // For Value1, a height of 1000 and 8 rows gives 2000/(3·8+1) = 80. GetHeightForRows(8,
            // 80, Value1) gives 1000 back.
            if (Shape == FiveLevelMode.Value0 || Shape == FiveLevelMode.Value2) 
            { return height * 2.0 / (Math.Sqrt(3.0) * (1 + rows)); }
            else if (Shape == FiveLevelMode.Value1)
            { return (2.0 * height) / (3 * rows + 1.0); }
            else if (Shape == FiveLevelMode.Value3)
            { return height * Math.Sqrt(2.0) / (rows + 1.0); }
            else if (Shape == FiveLevelMode.Value4)
            { return height * 2.0 / (Math.Sqrt(3.0) * rows); }
            // An unlisted Shape yields 0.
            return 0.0;
        }

        /// <summary>
        /// For Value4 the inset is 70% of the normal one.
        /// </summary>
        public double GetInset(double width, double height)
        {
            // The gap between the cell outline and the clipped picture scales with the cell size.
            // For example, a size of 80 and a CellSpacing of 0.05 give an inset of 4, and 2.8 for
            // Value4. HitTestCell and DrawContent both use this value, so the clickable area
            // matches the drawn area.
            double inset = GetCellSize(width, height) * CellSpacing;
            if (Shape == FiveLevelMode.Value4) { inset = 0.7 * inset; }
            return inset;
        }

        /// <summary>
        /// This is the span that count rows take along the height. GrowGrid and ShrinkGrid
        /// compare it with Height, so it must stay consistent with GetSizeForRows.
        /// </summary>
        public static double GetHeightForRows(int count, double cellSize, FiveLevelMode shape)
        {
            // For Value1, 8 rows at size 80 span 80·0.5·(1+24) = 1000, which matches the
            // GetSizeForRows example. Value0 and Value2 add one half-row of √3/2·size for the
            // stagger.
            if (shape == FiveLevelMode.Value0 || shape == FiveLevelMode.Value2)
            { return cellSize * 0.5 * Math.Sqrt(3.0) * (1 + count); }
            else if (shape == FiveLevelMode.Value1)
            { return cellSize * 0.5 * (1 + 3 * count); }
            else if (shape == FiveLevelMode.Value3)
            { return cellSize * 0.5 * Math.Sqrt(2.0) * (1 + count); }
            else if (shape == FiveLevelMode.Value4)
            { return cellSize * 0.5 * Math.Sqrt(3.0) * count; }
            // An unlisted Shape spans 0, which would make the fill loops in GrowGrid and
            // ShrinkGrid run without bound.
            return 0.0;
        }
        /// <summary>
        /// Horizontal span of count columns at a given cell size, and the inverse of
        /// GetSizeForColumns. For Value0, 8 columns at size 80 give 80·(0.5+12) = 1000. GrowGrid
        /// and ShrinkGrid keep adding columns while the span of one more column stays strictly
        /// below Width.
        /// </summary>
        public static double GetWidthForColumns(int count, double cellSize, FiveLevelMode shape)
        {
            if (shape == FiveLevelMode.Value0 || shape == FiveLevelMode.Value2)
            { return cellSize * (0.5 + 1.5 * count); }
            else if (shape == FiveLevelMode.Value1)
            { return cellSize * Math.Sqrt(3.0) * 0.5 * (1.0 + count); }
            else if (shape == FiveLevelMode.Value3)
            { return cellSize * 0.5 * Math.Sqrt(2.0) * (1 + count); }
            else if (shape == FiveLevelMode.Value4)
            { return cellSize * 0.5 * (1.0 + count); }
            // An unlisted Shape spans 0.
            return 0.0;
        }

        /// <summary>
        /// Rebuilds the grid from nothing, calling GrowGrid until the active cell count reaches the
        /// target. With keepCount the target is the current active count, so refitting after a
        /// resize keeps about the same number of cells.
        /// </summary>
        public override void FitGridToCellCount(bool keepCount)
        {
            int targetCount = GetTargetCellCount();
            // The current count has to be read before the dimensions are zeroed on the next lines;
            // afterwards CountActiveCells would return 0.
            if (keepCount) { targetCount = CountActiveCells(); }
            GridRowCount = 0;
            // With both counts at 0, the first GrowGrid call seeds the grid at DefaultGridSize by
            // DefaultGridSize. If the target is 0, the loop never runs and the grid stays empty.
            GridColumnCount = 0;
            
            // Without keepCount, the target is GetTargetCellCount (500) cells.
            while (CountActiveCells() < targetCount)
            {
                GrowGrid(); //Expand
            }
        }
        /// <summary>
        /// Enlarges the grid by one unit of its binding dimension and refills the other one. On a
        /// narrow canvas it adds a column (or seeds 8 by 8), derives the cell size from the
        /// columns, and then adds rows while one more row still fits strictly inside Height. On a
        /// wide canvas it does the same with the roles swapped. The other dimension is only ever
        /// increased here, never reduced.
        /// </summary>
        public override void GrowGrid()
        {
            double shapeWidth;
            if (IsAspectNarrow()) 
            { 
                if (GridColumnCount == 0)
                { 
                    // Both counts are seeded together, so the row-fitting loop below starts from
                    // DefaultGridSize rows.
                    GridColumnCount = DefaultGridSize; 
                    GridRowCount = DefaultGridSize; 
                }
                else { GridColumnCount++; } 
                shapeWidth = GetCellSize(Width, Height);
                // Worked example for Value3 at 800 by 1000: the size is about 125.7 and each row
                // spans 88.9. Starting at 8 rows, 9 rows span 888.9 and 10 rows span 977.8, both
                // below 1000, while 11 rows span 1066.7, so the grid ends with 10 rows.
                while (GetHeightForRows(GridRowCount + 1, shapeWidth, Shape) < Height) { GridRowCount++; } 
            }
            else 
            { 
                if (GridRowCount == 0) 
                { 
                    GridRowCount = DefaultGridSize;
                    GridColumnCount = DefaultGridSize;
                }
                else { GridRowCount++; }
                shapeWidth = GetCellSize(Width, Height);
                // This mirrors the narrow branch: the cell size now comes from the rows, and
                // columns are added while one more column still fits strictly inside Width.
                while (GetWidthForColumns(GridColumnCount + 1, shapeWidth, Shape) < Width) { GridColumnCount++; } 
            }
            ResetAll();
        }

        /// <summary>
        /// Reduces the grid by one unit of its binding dimension and recomputes the other dimension
        /// from DefaultGridSize upward. Unlike GrowGrid, this can also lower the other dimension.
        /// Nothing changes unless both counts exceed DefaultGridSize, so repeated calls stop at the
        /// default size.
        /// </summary>
        public override void ShrinkGrid()
        {
            if (GridRowCount > DefaultGridSize && GridColumnCount > DefaultGridSize)
            {
                // Both dimensions start at DefaultGridSize; the branch below overwrites one with
                // the current count minus one and grows the other until it fills the canvas.
                int rows = DefaultGridSize, columns = DefaultGridSize;
                
                if (IsAspectNarrow())
                {
                    columns = GridColumnCount;
                    columns--; //one less column is also included in the displayed count since we compared using < and not <=
                    double shapeWidth = GetSizeForColumns(Width, columns);
                    while (GetHeightForRows(rows + 1, shapeWidth, Shape) < Height) { rows++; }
                }
                else
                { 
                    rows = GridRowCount;
                    rows--; //one less row is also included in the displayed count since we compared using < and not <=
                    double shapeWidth = GetSizeForRows(Height, rows);
                    while (GetWidthForColumns(columns + 1, shapeWidth, Shape) < Width) { columns++; }
                }

                GridRowCount = rows;
                GridColumnCount = columns;
                ResetAll();
            }
        }
        /// <summary>
        /// Active cells inside the current grid only; the two-cell margin used for drawing and
        /// filling is not counted.
        /// </summary>
        public int CountActiveCells()
        {
            return CountCells(GridRowCount, GridColumnCount);
        }
        /// <summary>
        /// Counts cells that pass IsCellActive in rows by columns. IsCellActive bounds-checks
        /// against the current grid, so passing more rows or columns than the grid has adds
        /// nothing. An 8 by 8 grid of a lattice shape has 32 active cells, where row and column
        /// parity match.
        /// </summary>
        public int CountCells(int rows, int columns)
        {
            if (rows == 0 || columns == 0) { return 0; }
            int total = 0;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < columns; col++)
                {
                    if (IsCellActive(row, col)) { total++; }
                }
            }
            return total;
        }

        /// <summary>
        /// Active cells are the checkerboard positions whose row and column parity match, such as
        /// (0,0), (1,1) and (0,2) but not (0,1), restricted to the grid itself. Value4 keeps every
        /// position.
        /// </summary>
        private bool IsCellActive(int row, int column)
        {
            if (row < 0 || row >= GridRowCount || column < 0 || column >= GridColumnCount) { return false; }

            if (Shape == FiveLevelMode.Value0 || 
                Shape == FiveLevelMode.Value1 ||
                Shape == FiveLevelMode.Value2 ||
                Shape == FiveLevelMode.Value3)
            {
                bool isRowEven = Math.Abs(row % 2) == 0;
                bool isColEven = Math.Abs(column % 2) == 0;
                return (isColEven && isRowEven) || ((!isColEven && !isRowEven));
            }
            else if (Shape == FiveLevelMode.Value4)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same parity rule as IsCellActive, but the range extends two rows and two columns past
        /// each edge, from -2 to count+1. This is the range every drawing, hit-test and sampling
        /// loop walks, and GetCellKey's +2 offset keeps its keys non-negative.
        /// </summary>
        private bool IsGridCell(int row, int column)
        {
            if (row < -2 || row >= (GridRowCount + 2) || column < -2 || column >= (GridColumnCount + 2)) { return false; }
            if (Shape == FiveLevelMode.Value0 ||
              Shape == FiveLevelMode.Value1 ||
              Shape == FiveLevelMode.Value2 ||
              Shape == FiveLevelMode.Value3)
            {
                // C# % keeps the sign of the dividend, so -1 % 2 is -1. Math.Abs turns it into 1,
                // which keeps the parity test correct in the negative margin; for example, (-1,-1)
                // is a grid cell.
                bool isRowEven = Math.Abs(row % 2) == 0;
                bool isColEven = Math.Abs(column % 2) == 0;
                return (isRowEven && isColEven) || ((!isRowEven && !isColEven));
            }
            else if (Shape == FiveLevelMode.Value4)
            { return true; }
            return false;
        }

        #region Common
        /// <summary>
        /// Returns the key of the first non-empty cell whose inset, clipped geometry contains the
        /// point, scanning the same extended range and using the same inset, second inset and
        /// corner radius as DrawContent. A click in the gap between cells, on an empty cell, or
        /// before generation has produced cells returns -1.
        /// </summary>
        public override int HitTestCell(Point point, double width, double height)
        {
            double cornerRadius = 0.0;
            double inset = GetInset(width, height);
            double secondInset = 0.0; 
            double cellSize = GetCellSize(width, height);
            if (Cells.Count > 0 && !NeedsGeneration)
            {
                for (int row = -2; row <= (GridRowCount + 1); row++)
                {
                    for (int column = -2; column <= (GridColumnCount + 1); column++)
                    {
                        if (!IsGridCell(row, column)) { continue; }
                        int key = GetCellKey(row, column);
                        if (!Cells.ContainsKey(key)) { continue; }
                        // The cast holds because CreateCell and Generate store HexShapeFactory
                        // instances in Cells.
                        HexShapeFactory cell = (HexShapeFactory)Cells[key];
                        if (cell == null || cell.IsEmpty()) { continue; }
                        Geometry geomFill = HexShapeFactory.CreateInsetGeometry(inset, secondInset, cellSize, cornerRadius, width, height, GridRowCount, GridColumnCount, row, column, Shape);
                        if (geomFill.FillContains(point)) { return key; }
                    }
                }
            }
            return -1;
        }
        #endregion

        #region Load and Cache
        /// <summary>
        /// Adds Shape to the base state as an int under "hxexsh". Dictionary.Add throws if that key
        /// is already present in the dictionary passed in.
        /// </summary>
        public override Dictionary<object, object> FillStateDictionary(Dictionary<object, object> state, bool excludeSelection)
        {
            base.FillStateDictionary(state, excludeSelection);
            state.Add("hxexsh", (int)Shape);
            return state;
        }

        /// <summary>
        /// The base state is loaded first, and Shape is then restored from "hxexsh". The stored
        /// value is unboxed as a long before narrowing, so it has to arrive as a boxed long; any
        /// other boxed type throws InvalidCastException. When "hxexsh" is missing, a true "hexcirc"
        /// flag selects Value2.
        /// </summary>
        public override void LoadStateDictionary(Dictionary<object, object> state)
        {
            base.LoadStateDictionary(state);
            bool hexCircle = false;
            if (state.ContainsKey("hexcirc")) { hexCircle = (bool)state["hexcirc"]; }
            // The early return means "hexcirc" is ignored whenever "hxexsh" is present.
            if (state.ContainsKey("hxexsh")) { Shape = (FiveLevelMode)(int)((long)state["hxexsh"]); return; }
            Shape = FiveLevelMode.Value0; //by default it will be of Hexagon shape don't change it like we did in 2.0
            if (hexCircle){Shape = FiveLevelMode.Value2;}
        }
        /// <summary>
        /// Supplying HexShapeFactory here is what lets the casts in hit-testing, drawing, mouse
        /// handling and cropping succeed for base-created cells.
        /// </summary>
        public override CellBase CreateCell()
        {
            return new HexShapeFactory();
        }
        #endregion

        /// <summary>
        /// Rows and columns run from -2, so adding 2 keeps every key non-negative. For example,
        /// (-2, -2) gives key 0, and (0, 3) gives 2*CellKeyRowStride + 5. Decoding with / and % only
        /// round-trips while column + 2 &lt; CellKeyRowStride, which requires GridColumnCount + 3 &lt;
        /// CellKeyRowStride.
        /// </summary>
        private static int GetCellKey(int row, int column)
        {
            return ((row + 2) * CellKeyRowStride) + column + 2;
        }

        /// <summary>
        /// Inverse of GetCellKey for the row: the key 2*CellKeyRowStride+5 gives
        /// (2*CellKeyRowStride+5)/CellKeyRowStride - 2 = 0.
        /// </summary>
        private static int GetRowFromKey(int key)
        {
            return (key / CellKeyRowStride) - 2;
        }

        /// <summary>
        /// Inverse of GetCellKey for the column: the same key gives 5 - 2 = 3. Because the key is
        /// never negative, % returns a value from 0 to CellKeyRowStride-1.
        /// </summary>
        private static int GetColumnFromKey(int key)
        {
            return (key % CellKeyRowStride) - 2;
        }

        #region Outline And Canvas
        /// <summary>
        /// Draws a 1-pixel outline of every lattice position in the extended range, at full cell
        /// size with no inset, whether or not it holds a picture. Export skips guides entirely, so
        /// they never appear in saved output. All outlines go into one DrawingVisual appended to
        /// the container.
        /// </summary>
        public override void DrawGridGuides(ContainerVisual containerVisual, double width, double height, bool isExport)
        {
            if (isExport) { return; }
            double shapeWidth = GetCellSize(width, height);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                Pen pen = new Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 170, 170, 170)), 1.0);
                for (int row = -2; row <= (GridRowCount + 1); row++)
                {
                    for (int column = -2; column <= (GridColumnCount + 1); column++)
                    {
                        if (IsGridCell(row, column))
                        {
                            Geometry geom = HexShapeFactory.CreateGeometry(shapeWidth, width, height, GridRowCount, GridColumnCount, row, column, Shape);
                            drawingContext.DrawGeometry(null, pen, geom);
                        }
                    }
                }
            }
            containerVisual.Children.Add(drawingVisual);
        }

        /// <summary>
        /// Draws every non-empty cell's picture clipped to its inset geometry, then the selection
        /// outline and, while a drag is in progress, a translucent copy of the selected picture.
        /// Cells are first grouped by image name so that cells sharing a picture are drawn one
        /// after another. Cells whose bounds fall entirely above or below the visible band, with 1
        /// pixel of slack, are skipped.
        /// </summary>
        public override void DrawContent(ContainerVisual containerVisual, double width, double height, double visibleTop, double visibleHeight, bool isExport, BackgroundWorker backgroundWorker, double progressStart, double progressRange)
        {
            if (Cells.Count == 0) { return; }
            Rect selectedRect = new Rect();
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                double cornerRadius = 0.0;
                double inset = GetInset(width, height);
                double secondInset = 0.0;
                double opacity = 1.0;
                double cellSize = GetCellSize(width, height);
                // Nothing is drawn from Cells until generation is complete; the guides are drawn
                // separately.
                if (Cells.Count > 0 && !NeedsGeneration)
                {
                    Dictionary<string, List<int>> keysByImage = new Dictionary<string, List<int>>();
                    for (int row = -2; row <= (GridRowCount + 1); row++)
                    {
                        for (int column = -2; column <= (GridColumnCount + 1); column++)
                        {
                            if (!IsGridCell(row, column)) { continue; }
                            int key = GetCellKey(row, column);
                            if (!Cells.ContainsKey(key)) { continue; }
                            CellBase cell = Cells[key];
                            if (cell == null || cell.IsEmpty()) { continue; }
                            if (!keysByImage.ContainsKey(cell.ImageName)) { keysByImage[cell.ImageName] = new List<int>(); }
                            keysByImage[cell.ImageName].Add(key);
                        }
                    }

                    int index = 0;
                    foreach (KeyValuePair<string, List<int>> kvp in keysByImage)
                    {
                        List<int> keys = kvp.Value;
                        foreach (int key in keys)
                        {
                            index++;
                            // During export, progress is reported every 1 + Cells.Count/100 cells;
                            // with 500 cells that is every 6th. For example, index 300 with a
                            // start of 20 and a range of 60 reports 20 + 0.6·60 = 56.
                            if (backgroundWorker != null && isExport && index % (1 + (Cells.Count / 100)) == 0)
                            {
                                backgroundWorker.ReportProgress((int) (progressStart + ((1.0 * index / Cells.Count) * progressRange)));
                            }
                            int row = GetRowFromKey(key);
                            int column = GetColumnFromKey(key);
                            HexShapeFactory cell = (HexShapeFactory)Cells[key];
                            Rect rect = HexShapeFactory.GetInsetBounds(inset, secondInset, cellSize, width, height, GridRowCount, GridColumnCount, row, column, Shape);
                            if (rect.Y + rect.Height < (visibleTop - 1.0) || rect.Y > (visibleTop + visibleHeight + 1.0)) { continue; }
                            if (cell.IsEmpty()) { continue; }
                            Geometry geom = HexShapeFactory.CreateInsetGeometry(inset, secondInset, cellSize, cornerRadius, width, height, GridRowCount, GridColumnCount, row, column, Shape);

                            TransformGroup transformGroup = new TransformGroup();
                            // For a mirrored cell, the matrix (-1,0,0,1) flips x and then shifts
                            // by rect.X+rect.Width. A local x of 0 therefore lands on the right
                            // edge and a local x of rect.Width lands on rect.X. Either way the
                            // picture is drawn in the local rectangle (0,0,width,height).
                            if (cell.IsMirrored) { transformGroup.Children.Add(new MatrixTransform(-1.0, 0.0, 0.0, 1.0, rect.X + rect.Width, rect.Y)); }
                            else { transformGroup.Children.Add(new TranslateTransform(rect.X, rect.Y)); }
                            // The clip is pushed before the transform, so it is in canvas
                            // coordinates and matches the geometry HitTestCell uses. The two Pop
                            // calls below remove the transform and then the clip.
                            drawingContext.PushClip(geom);
                            drawingContext.PushTransform(transformGroup);
                            ImagePlacement placement = null;
                            if (ImagePlacements.ContainsKey(cell.ImageName))
                            {
                                placement = ImagePlacements[cell.ImageName];
                            }
                            // Placement is looked up per image name, so every cell showing the
                            // same picture is cropped the same way.
                            DrawImageOnContext(drawingContext, cell.ImageName, isExport, false, new Rect(0.0, 0.0, rect.Width, rect.Height), placement, opacity, cornerRadius - secondInset);
                            drawingContext.Pop();
                            drawingContext.Pop();

                            if (!isExport && SelectedImagePos == key)
                            {
                                // selectedRect is captured only if the selected cell was drawn in
                                // this pass. It stays an empty Rect if the cell was skipped as
                                // off-screen.
                                selectedRect = rect;
                                // A wider white stroke under a narrower blue one leaves a blue
                                // outline with a white edge on each side.
                                drawingContext.DrawGeometry(null, new Pen(System.Windows.Media.Brushes.White, 2.5), geom);
                                drawingContext.DrawGeometry(null, new Pen(System.Windows.Media.Brushes.Blue, 1.5), geom);
                            }
                        }
                    }
                }
            }
            containerVisual.Children.Add(drawingVisual);

            if (SelectedImagePos >= 0 && !isExport) //Render Selected Point
            {
                // The drag preview appears only while panning, with CurrentDragMode other than
                // Value9 or Value10, and only for a non-empty selected cell.
                HexShapeFactory selectedCell = (HexShapeFactory)Cells[SelectedImagePos];
                if (IsPanning && CurrentDragMode != OrdinalPosition.Value9 && CurrentDragMode != OrdinalPosition.Value10 && !selectedCell.IsEmpty())
                {
                    // The preview is offset from the selected cell by the mouse movement since the
                    // press (LastPoint minus PressPoint) and drawn at 0.7 opacity on top of the
                    // content visual.
                    Rect dragRect = new Rect(selectedRect.X + (LastPoint.X - PressPoint.X), selectedRect.Y + (LastPoint.Y - PressPoint.Y), selectedRect.Width, selectedRect.Height);
                    ImagePlacement placement = null;
                    if (ImagePlacements.ContainsKey(selectedCell.ImageName))
                    {
                        placement = ImagePlacements[selectedCell.ImageName];
                    }
                    DrawImageOnVisualTop(containerVisual, selectedCell.ImageName, isExport, false, dragRect, placement, 0.7);
                }
            }
        }
        #endregion

        #region For Find Empty Cells
        /// <summary>
        /// Lattice distance between two grid cells minus one, or -1 if either position is not a
        /// grid cell. Row and column parity match, so rowGap+columnGap is always even and the
        /// halving is exact. For Value0, (0,0) to (4,0) is two steps and returns 1, (0,0) to (1,1)
        /// returns 0, and (0,0) to (0,2) returns 1. Because of the minus one, CanPlaceImage's test
        /// distance &gt;= DuplicateSpacing skips only cells more than DuplicateSpacing steps away.
        /// </summary>
        private int GetCellDistance(int row1, int column1, int row2, int column2)
        {
            if (!IsGridCell(row1, column1) || !IsGridCell(row2, column2)) { return -1; }     
            int rowGap = Math.Abs(row1 - row2);
            int columnGap = Math.Abs(column1 - column2);

            if (Shape == FiveLevelMode.Value0 || Shape == FiveLevelMode.Value2)
            {
                if (rowGap >= columnGap)
                {
                    return ((rowGap + columnGap) / 2) - 1; //-1 as -1 is used to check gap as greater than or equal to gap on successfull 
                }
                return columnGap - 1;
            }
            else if (Shape == FiveLevelMode.Value1)
            {
                // Value1 swaps the roles of rows and columns compared with Value0: its one-step
                // neighbours are (0,±2) and (±1,±1).
                if (columnGap >= rowGap)
                {
                    return ((rowGap + columnGap) / 2) - 1; //-1 as -1 is used to check gap as greater than or equal to gap on successfull 
                }
                return rowGap - 1;
            }
            else if (Shape == FiveLevelMode.Value3)
            {
                // Value3 counts (±2,0), (0,±2) and (±1,±1) as one step, so the distance is half
                // the Manhattan gap.
                return ((rowGap + columnGap) / 2) - 1; //-1 as -1 is used to check gap as greater than or equal to gap on successfull 
            }
            throw new Exception("Needs Implementation");
        }

        /// <summary>
        /// Returns false when a cell within DuplicateSpacing lattice steps of (row, column) already
        /// holds the same image name. The square window of ±2·DuplicateSpacing rows and columns is
        /// large enough because one step moves at most two rows or columns. With a DuplicateSpacing
        /// of 0, the window holds only the cell itself, which is skipped, so every name is allowed.
        /// Names are compared with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        private bool CanPlaceImage(string imageName, int row, int column, Dictionary<int, string> placedImages)
        {
            int firstRow = row - (2 * DuplicateSpacing); 
            int firstColumn = column - (2 * DuplicateSpacing);
            int lastRow = row + (2 * DuplicateSpacing);
            int lastColumn = column + (2 * DuplicateSpacing);
            bool allowed = true;
            for (int otherRow = firstRow; otherRow <= lastRow; otherRow++)
            {
                for (int otherColumn = firstColumn; otherColumn <= lastColumn; otherColumn++)
                {
                    if (!IsGridCell(otherRow, otherColumn)) { continue; }
                    if (otherRow == row && otherColumn == column) { continue; }
                    if (GetCellDistance(row, column, otherRow, otherColumn) >= DuplicateSpacing) { continue; } //Check dist here
                    if (!placedImages.ContainsKey(GetCellKey(otherRow, otherColumn))) { continue; }

                    string otherImage = placedImages[GetCellKey(otherRow, otherColumn)];
                    // After the first clash the result stays false for the rest of the scan.
                    if (imageName.Equals(otherImage)) { allowed = false; break; }
                }
            }
            return allowed;
        }
        #endregion
        /// <summary>
        /// Returns the largest n whose full neighbourhood fits within the picture count: 3n(n+1)+1
        /// cells for the hex-like shapes (1, 7, 19, 37 and so on) and (2n+1)² for Value3 (1, 9, 25
        /// and so on). For example, 20 pictures give 2 for the hex-like shapes, since 19 ≤ 20 &lt;
        /// 37, and 1 for Value3, since 9 ≤ 20 &lt; 25. A count of 0 gives -1.
        /// </summary>
        public int GetLayerCount(int pictureCount)
        {
            int result = 0;

            if (Shape == FiveLevelMode.Value0 ||
                Shape == FiveLevelMode.Value2 ||
                Shape == FiveLevelMode.Value1)
            {
                while ((3 * result * (result + 1) + 1) <= pictureCount) { result++; }
                result = result - 1;
            }
            else if (Shape == FiveLevelMode.Value3)
            {
                while (((2 * result + 1) * (2 * result + 1)) <= pictureCount) { result++; }
                result = result - 1;
            }
            else
            {
                throw new Exception("Needs Implementation");
            }
            return result;
        }
        #region Generate Mosaic
        /// <summary>
        /// Returns an error dictionary when there is no shape image or no picture, and null on
        /// success. Progress runs through 5 and 10, then 10 to 80 while the grid grows, 85, and
        /// then 85 to 95 during placement. The grid is grown until the number of cells to fill is
        /// at least the number of pictures. Pictures are then assigned in CellsToFill order from a
        /// shuffled list, skipping any name that would repeat too close by.
        /// </summary>
        public override Dictionary<string, string> Generate(BackgroundWorker backgroundWorker)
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

            // Set before placement because CanPlaceImage reads it. Deriving it from the picture
            // count keeps each cell's checked neighbourhood smaller than the name list.
            DuplicateSpacing = GetLayerCount(ImageNames.Count);
            ClearSelectionIndices();
            Cells.Clear();
            backgroundWorker.ReportProgress(5);

            FindCellsToFill(backgroundWorker);
            backgroundWorker.ReportProgress(10);
            // Cell shortfall before any growth. If it is zero or negative, the loop below never
            // runs, so it is never divided by.
            double initialMissing = ImageNames.Count - CellsToFill.Count;
            while (CellsToFill.Count < ImageNames.Count)
            {
                GrowGrid();
                FindCellsToFill(backgroundWorker);
                // For example, with 100 pictures and 40 cells at first, the shortfall is 60. After
                // growing to 70 cells the report is 10 + 70·(60-30)/60 = 45.
                if (CellsToFill.Count < ImageNames.Count) { backgroundWorker.ReportProgress((int)((10) + (70.0 * (initialMissing - (ImageNames.Count - CellsToFill.Count))) / initialMissing)); }
            }

            backgroundWorker.ReportProgress(85);
            // Records each placed name by key. CanPlaceImage checks neighbours against it, and the
            // final log counts the distinct names in it.
            Dictionary<int, string> placedImages = new Dictionary<int, string>(GridRowCount * GridColumnCount); //intialize once
            List<string> names = new List<string>();
            foreach (string name in ImageNames)
            {
                names.Add(name);
            }

            List<string> shuffledNames = AppUtilities.Shuffle<string>(names);
            int totalFilled = 0;
            int index = 0;
            // The index carries over from one cell to the next, so each cell first tries the name
            // after the one last placed.
            foreach (int key in CellsToFill)
            {
                int row = GetRowFromKey(key);
                int column = GetColumnFromKey(key);

                index %= shuffledNames.Count;
                string imageName = shuffledNames[index];
                // This loop only ends because the neighbourhood CanPlaceImage checks holds fewer
                // other cells than there are names in shuffledNames: 3n(n+1) for the hex shapes and
                // (2n+1)²-1 for Value3. With distinct names, at least one always passes.
                while (!CanPlaceImage(imageName, row, column, placedImages))
                {
                    index = (index + 1) % shuffledNames.Count;
                    imageName = shuffledNames[index];
                }
                // Cells was cleared earlier, so after this loop only the keys in CellsToFill hold
                // cells.
                Cells[key] = new HexShapeFactory(imageName);

                placedImages[key] = imageName;
                index = (index + 1) % shuffledNames.Count;
                totalFilled++;
                if (totalFilled % 10 == 0)
                {
                    backgroundWorker.ReportProgress((int) (85 + ((1.0 * totalFilled / CellsToFill.Count) * 10)));
                }
            }

            // Distinct names actually placed, used only for the log line.
            HashSet<string> hashSet = new HashSet<string>();
            foreach (int key in CellsToFill)
            {
                hashSet.Add(placedImages[key]);
            }

            AppUtilities.Log("Total Pictures: " + ImageNames.Count + " Used Pictures: " + hashSet.Count + " duplicate spacing:" + DuplicateSpacing);//Debug
            return null;
        }
        /// <summary>
        /// Rebuilds CellsToFill and CellsToFillSet for the current grid. It renders a preview
        /// bitmap, samples every extended-range cell's polygon into CellColors, and marks a cell as
        /// covered when its mean red value is below GetFillThreshold. FillStyle Value0 and Value2
        /// take every covered cell. Value1 keeps only covered cells with at least one neighbour
        /// that is uncovered or off the lattice, so only the border of the covered area is filled.
        /// SortCellsToFill then fixes the order in which Generate assigns pictures.
        /// </summary>
        private void FindCellsToFill(BackgroundWorker backgroundWorker)
        {
            // New collections are created on every call, so a call after GrowGrid does not keep
            // keys from the smaller grid. The Value1 branch appends to these empty collections.
            CellsToFill = new List<int>(GridRowCount * GridColumnCount); //intialize once
            CellsToFillSet = new Dictionary<int, bool>(GridRowCount * GridColumnCount); //intialize once

            RenderTargetBitmap renderTargetBitmap = RenderPreviewBitmap(1024);
            byte[] pixelBuffer1 = AppUtilities.GetPixelBytes(renderTargetBitmap);

            // Cell size and vertices are computed in bitmap pixels so they line up with the pixel
            // buffer. Which dimension binds still comes from Width and Height through
            // IsAspectNarrow.
            double cellSize = GetCellSize(renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight);
            for (int row = -2; row <= (GridRowCount + 1); row++)
            {
                for (int column = -2; column <= (GridColumnCount + 1); column++)
                {
                    if (IsGridCell(row, column))
                    {
                        int key = GetCellKey(row, column);

                        ArrayList arrayList = HexShapeFactory.BuildVertices(cellSize, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, GridRowCount, GridColumnCount, row, column, Shape);
                        PaletteParameters pictureSamplingInfo = SampleCell(pixelBuffer1, arrayList, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight);
                        if (pictureSamplingInfo == null) { continue; }
                        CellColors[key] = pictureSamplingInfo;
                    }
                }
            }

            List<int> list = new List<int>(GridRowCount * GridColumnCount);
            Dictionary<int, bool> coveredCells = new Dictionary<int, bool>(GridRowCount * GridColumnCount);
            for (int row = -2; row <= (GridRowCount + 1); row++)
            {
                for (int column = -2; column <= (GridColumnCount + 1); column++)
                {
                    if (!IsGridCell(row, column)) { continue; }
                    int key = GetCellKey(row, column);

                    PaletteParameters pictureSamplingInfo = CellColors[key];
                    // SampleCell gives a cell with no pixels inside the bitmap a red value of 1.0.
                    // That is above both thresholds, so such cells are never covered.
                    if (pictureSamplingInfo != null && pictureSamplingInfo.R < GetFillThreshold())
                    {
                        coveredCells[key] = true;
                        list.Add(key);
                    }
                }
            }

            // Value0 and Value2 fill the whole covered area; Value1 fills only its edge.
            if (FillStyle == TripleState.Value0 || FillStyle == TripleState.Value2)
            {
                CellsToFill = list; CellsToFillSet = coveredCells;
            }
            else if (FillStyle == TripleState.Value1)
            {
                for (int row = -2; row <= (GridRowCount + 1); row++)
                {
                    for (int column = -2; column <= (GridColumnCount + 1); column++)
                    {
                        if (!IsGridCell(row, column)) { continue; }
                        int key = GetCellKey(row, column);
                    
                        bool allPresent = true;
                        if (!coveredCells.ContainsKey(key)) { continue; }

                        List<Dimensions> collectionColRow = new List<Dimensions>();

                        // These neighbour offsets are the same steps that GetCellDistance counts
                        // as one for each shape.
                        if (Shape == FiveLevelMode.Value0 || Shape == FiveLevelMode.Value2)
                        {
                            collectionColRow.Add(new Dimensions(row - 1, column - 1));
                            collectionColRow.Add(new Dimensions(row + 1, column - 1));
                            
                            collectionColRow.Add(new Dimensions(row + 2, column));
                            
                            collectionColRow.Add(new Dimensions(row + 1, column + 1));
                            collectionColRow.Add(new Dimensions(row - 1, column + 1));

                            collectionColRow.Add(new Dimensions(row - 2, column));
                        }
                        else if (Shape == FiveLevelMode.Value1)
                        {
                            collectionColRow.Add(new Dimensions(row, column - 2));

                            collectionColRow.Add(new Dimensions(row + 1, column - 1));
                            collectionColRow.Add(new Dimensions(row + 1, column + 1));
                            collectionColRow.Add(new Dimensions(row, column + 2));

                            collectionColRow.Add(new Dimensions(row - 1, column + 1));
                            collectionColRow.Add(new Dimensions(row - 1, column - 1));
                        }
                        else if (Shape == FiveLevelMode.Value3)
                        {
                            collectionColRow.Add(new Dimensions(row, column - 2));

                            collectionColRow.Add(new Dimensions(row + 1, column - 1));
                            collectionColRow.Add(new Dimensions(row + 2, column));
                            
                            collectionColRow.Add(new Dimensions(row + 1, column + 1));
                            collectionColRow.Add(new Dimensions(row, column + 2));
                            
                            collectionColRow.Add(new Dimensions(row - 1, column + 1));
                            collectionColRow.Add(new Dimensions(row - 2, column));
                            collectionColRow.Add(new Dimensions(row - 1, column - 1));
                        }
                        else if (Shape == FiveLevelMode.Value4)
                        {
                            throw new Exception("Needs implementation");
                        }

                        foreach(Dimensions point in collectionColRow)
                        {
                            if (IsGridCell(point.Row, point.Column))
                            {
                                int neighbourKey = GetCellKey(point.Row, point.Column);
                                if (!coveredCells.ContainsKey(neighbourKey)){allPresent = false; }
                            }
                            else{allPresent = false;}
                        }
                        
                        // A covered cell counts as an edge if any neighbour is uncovered or not a
                        // grid cell. Cells on the outermost margin row always count, since their
                        // outward neighbours fall outside the extended range.
                        if (!allPresent)
                        {
                            CellsToFillSet[key] = true;
                            CellsToFill.Add(key);
                        }
                    }
                }
            }

            SortCellsToFill();
            AppUtilities.Log("Total Cells To Be Filled: " + CellsToFill.Count);

        }
        #region Convert Image to Mosaic
        /// <summary>
        /// Averages the pixels that lie inside a cell's shape, using an ellipse for Value2 and the
        /// vertex polygon otherwise, over the cell's floored and ceiled bounding box clipped to the
        /// bitmap. It keeps the overall mean, 2 by 2 quadrant means (R0 top-left, R1 top-right, R2
        /// bottom-left, R3 bottom-right) and 3 by 3 band means, where Ra holds index
        /// 3·rowBand+colBand (Ra0 top-left through Ra8 bottom-right).
        /// </summary>
        private PaletteParameters SampleCell(byte[] pixels, ArrayList vertices, int pixelWidth, int pixelHeight)
        {
            PaletteParameters pictureSamplingInfo = new PaletteParameters();
            Rect rect = AppUtilities.GetBounds(vertices);
            int left = (int)(Math.Floor(rect.X));
            int top = (int)(Math.Floor(rect.Y));
            int width = (int)(Math.Ceiling(rect.Width));
            int height = (int)(Math.Ceiling(rect.Height));
            Geometry geom = null;
            if (Shape == FiveLevelMode.Value2)
            { geom = new EllipseGeometry(AppUtilities.GetBounds(vertices)); }
            else{ geom = AppUtilities.CreatePolygonGeometry(vertices, 0.0); }

            // The split lines are inclusive upper bounds. For example, with left 10 and width 30,
            // middleCol is 25, col_5 is 20 and col_6 is 30, so columns 10 to 20 form the first
            // third, 21 to 30 the second and 31 to 39 the third.
            int middleCol = left + (width / 2);
            int middleRow = top + (height / 2);

            int col_5 = left + (width/3);
            int col_6 = left + (2 * width / 3);
            int row_5 = top + (height / 3);
            int row_6 = top + (2 * height / 3);

            int pixelCount = 0,
            surrounding5050Count01 = 0, surrounding5050Count10 = 0, surrounding5050Count11 = 0, surrounding5050Count00 = 0,

            surrounding53Count00 = 0, surrounding53Count01 = 0, surrounding53Count11 = 0, surrounding53Count10 = 0,
            surrounding133Count21 = 0,
            surrounding133Count12 = 0, surrounding133Count22 = 0, surrounding133Count02 = 0, surrounding133Count20 = 0;

            // The offsets treat the buffer as 4 bytes per pixel in blue, green, red, alpha order,
            // with rows of pixelWidth*4 bytes. Dividing by 256 maps 255 to about 0.996.
            int stride = pixelWidth * 4;
            for (int col = left; col < (left + width); col++)
            {
                for (int row = top; row < (top + height); row++)
                {
                    if ((col >= 0 && col < pixelWidth) && (row >= 0 && row < pixelHeight) && geom.FillContains(new Point(col, row)))
                    {
                        int offset = (row * stride) + (4 * col);
                        double r = pixels[offset + 2] / 256.0, g = pixels[offset + 1] / 256.0, b = pixels[offset + 0] / 256.0, a = pixels[offset + 3] / 256.0;
                        pictureSamplingInfo.Alpha += a; pictureSamplingInfo.R += r; pictureSamplingInfo.G += g; pictureSamplingInfo.B += b;
                        pixelCount++;

                        if (col <= middleCol && row <= middleRow)
                        {
                            pictureSamplingInfo.R0 += r; pictureSamplingInfo.G0 += g; pictureSamplingInfo.B0 += b;
                            surrounding5050Count00++;
                        }
                        else if (col <= middleCol && row > middleRow)
                        {
                            pictureSamplingInfo.R2 += r; pictureSamplingInfo.G2 += g; pictureSamplingInfo.B2 += b;
                            surrounding5050Count01++;
                        }
                        else if (col > middleCol && row <= middleRow)
                        {
                            pictureSamplingInfo.R1 += r; pictureSamplingInfo.G1 += g; pictureSamplingInfo.B1 += b;
                            surrounding5050Count10++;
                        }
                        else if (col > middleCol && row > middleRow)
                        {
                            pictureSamplingInfo.R3 += r; pictureSamplingInfo.G3 += g; pictureSamplingInfo.B3 += b;
                            surrounding5050Count11++;
                        }

                        if (col <= col_5 && row <= row_5) {
                            pictureSamplingInfo.Ra0 += r; pictureSamplingInfo.Ga0 += g; pictureSamplingInfo.Ba0 += b;
                            surrounding53Count00++;
                        }
                        else if (col <= col_5 && row > row_5 && row <= row_6) {
                            pictureSamplingInfo.Ra3 += r; pictureSamplingInfo.Ga3 += g; pictureSamplingInfo.Ba3 += b;
                            surrounding53Count01++;
                        }
                        else if (col <= col_5 && row > row_6)
                        {
                            pictureSamplingInfo.Ra6 += r; pictureSamplingInfo.Ga6 += g; pictureSamplingInfo.Ba6 += b;
                            surrounding133Count20++;
                        }
                        else if (col > col_5 && col <= col_6 && row <= row_5)
                        {
                            pictureSamplingInfo.Ra1 += r; pictureSamplingInfo.Ga1 += g; pictureSamplingInfo.Ba1 += b;
                            surrounding53Count10++;
                        }
                        else if (col > col_5 && col <= col_6 && row > row_5 && row <= row_6)
                        {
                            pictureSamplingInfo.Ra4 += r; pictureSamplingInfo.Ga4 += g; pictureSamplingInfo.Ba4 += b;
                            surrounding53Count11++;
                        }
                        else if (col > col_5 && col <= col_6 && row > row_6)
                        {
                            pictureSamplingInfo.Ra7 += r; pictureSamplingInfo.Ga7 += g; pictureSamplingInfo.Ba7 += b;
                            surrounding133Count21++;
                        }
                        else if (col > col_6 && row <= row_5)
                        {
                            pictureSamplingInfo.Ra2 += r; pictureSamplingInfo.Ga2 += g; pictureSamplingInfo.Ba2 += b;
                            surrounding133Count02++;
                        }
                        else if (col > col_6 && row > row_5 && row <= row_6)
                        {
                            pictureSamplingInfo.Ra5 += r; pictureSamplingInfo.Ga5 += g; pictureSamplingInfo.Ba5 += b;
                            surrounding133Count12++;
                        }
                        else if (col > col_6 && row > row_6)
                        {
                            pictureSamplingInfo.Ra8 += r; pictureSamplingInfo.Ga8 += g; pictureSamplingInfo.Ba8 += b;
                            surrounding133Count22++;
                        }
                    }
                }
            }
            // The overall means must be finished before the region loop below, because any empty
            // region falls back to them.
            if (pixelCount > 0)
            {
                pictureSamplingInfo.Alpha = pictureSamplingInfo.Alpha / pixelCount;
                pictureSamplingInfo.R = pictureSamplingInfo.R / pixelCount;
                pictureSamplingInfo.G = pictureSamplingInfo.G / pixelCount;
                pictureSamplingInfo.B = pictureSamplingInfo.B / pixelCount;
            }
            else { pictureSamplingInfo.Alpha = 1.0; pictureSamplingInfo.R = 1.0; pictureSamplingInfo.G = 1.0; pictureSamplingInfo.B = 1.0; }
            // Each quadrant and band is divided by its own pixel count; one with no pixels takes
            // the overall mean instead of dividing by zero.
            if (surrounding5050Count00 > 0)
            {
                pictureSamplingInfo.R0 = pictureSamplingInfo.R0 / surrounding5050Count00;
                pictureSamplingInfo.G0 = pictureSamplingInfo.G0 / surrounding5050Count00;
                pictureSamplingInfo.B0 = pictureSamplingInfo.B0 / surrounding5050Count00;
            }
            else { pictureSamplingInfo.R0 = pictureSamplingInfo.R; pictureSamplingInfo.G0 = pictureSamplingInfo.G; pictureSamplingInfo.B0 = pictureSamplingInfo.B; }
            if (surrounding5050Count10 > 0)
            {
                pictureSamplingInfo.R1 = pictureSamplingInfo.R1 / surrounding5050Count10;
                pictureSamplingInfo.G1 = pictureSamplingInfo.G1 / surrounding5050Count10;
                pictureSamplingInfo.B1 = pictureSamplingInfo.B1 / surrounding5050Count10;
            }
            else { pictureSamplingInfo.R1 = pictureSamplingInfo.R; pictureSamplingInfo.G1 = pictureSamplingInfo.G; pictureSamplingInfo.B1 = pictureSamplingInfo.B; }
            if (surrounding5050Count01 > 0)
            {
                pictureSamplingInfo.R2 = pictureSamplingInfo.R2 / surrounding5050Count01;
                pictureSamplingInfo.G2 = pictureSamplingInfo.G2 / surrounding5050Count01;
                pictureSamplingInfo.B2 = pictureSamplingInfo.B2 / surrounding5050Count01;
            }
            else { pictureSamplingInfo.R2 = pictureSamplingInfo.R; pictureSamplingInfo.G2 = pictureSamplingInfo.G; pictureSamplingInfo.B2 = pictureSamplingInfo.B; }
            if (surrounding5050Count11 > 0)
            {
                pictureSamplingInfo.R3 = pictureSamplingInfo.R3 / surrounding5050Count11;
                pictureSamplingInfo.G3 = pictureSamplingInfo.G3 / surrounding5050Count11;
                pictureSamplingInfo.B3 = pictureSamplingInfo.B3 / surrounding5050Count11;
            }
            else { pictureSamplingInfo.R3 = pictureSamplingInfo.R; pictureSamplingInfo.G3 = pictureSamplingInfo.G; pictureSamplingInfo.B3 = pictureSamplingInfo.B; }


            if (surrounding53Count00 > 0)
            {
                pictureSamplingInfo.Ra0 = pictureSamplingInfo.Ra0 / surrounding53Count00;
                pictureSamplingInfo.Ga0 = pictureSamplingInfo.Ga0 / surrounding53Count00;
                pictureSamplingInfo.Ba0 = pictureSamplingInfo.Ba0 / surrounding53Count00;
            }
            else { pictureSamplingInfo.Ra0 = pictureSamplingInfo.R; pictureSamplingInfo.Ga0 = pictureSamplingInfo.G; pictureSamplingInfo.Ba0 = pictureSamplingInfo.B; }
            if (surrounding53Count10 > 0)
            {
                pictureSamplingInfo.Ra1 = pictureSamplingInfo.Ra1 / surrounding53Count10;
                pictureSamplingInfo.Ga1 = pictureSamplingInfo.Ga1 / surrounding53Count10;
                pictureSamplingInfo.Ba1 = pictureSamplingInfo.Ba1 / surrounding53Count10;
            }
            else { pictureSamplingInfo.Ra1 = pictureSamplingInfo.R; pictureSamplingInfo.Ga1 = pictureSamplingInfo.G; pictureSamplingInfo.Ba1 = pictureSamplingInfo.B; }
            if (surrounding133Count02 > 0)
            {
                pictureSamplingInfo.Ra2 = pictureSamplingInfo.Ra2 / surrounding133Count02;
                pictureSamplingInfo.Ga2 = pictureSamplingInfo.Ga2 / surrounding133Count02;
                pictureSamplingInfo.Ba2 = pictureSamplingInfo.Ba2 / surrounding133Count02;
            }
            else { pictureSamplingInfo.Ra2 = pictureSamplingInfo.R; pictureSamplingInfo.Ga2 = pictureSamplingInfo.G; pictureSamplingInfo.Ba2 = pictureSamplingInfo.B; }
            if (surrounding53Count01 > 0)
            {
                pictureSamplingInfo.Ra3 = pictureSamplingInfo.Ra3 / surrounding53Count01;
                pictureSamplingInfo.Ga3 = pictureSamplingInfo.Ga3 / surrounding53Count01;
                pictureSamplingInfo.Ba3 = pictureSamplingInfo.Ba3 / surrounding53Count01;
            }
            else { pictureSamplingInfo.Ra3 = pictureSamplingInfo.R; pictureSamplingInfo.Ga3 = pictureSamplingInfo.G; pictureSamplingInfo.Ba3 = pictureSamplingInfo.B; }
            if (surrounding53Count11 > 0)
            {
                pictureSamplingInfo.Ra4 = pictureSamplingInfo.Ra4 / surrounding53Count11;
                pictureSamplingInfo.Ga4 = pictureSamplingInfo.Ga4 / surrounding53Count11;
                pictureSamplingInfo.Ba4 = pictureSamplingInfo.Ba4 / surrounding53Count11;
            }
            else { pictureSamplingInfo.Ra4 = pictureSamplingInfo.R; pictureSamplingInfo.Ga4 = pictureSamplingInfo.G; pictureSamplingInfo.Ba4 = pictureSamplingInfo.B; }
            if (surrounding133Count12 > 0)
            {
                pictureSamplingInfo.Ra5 = pictureSamplingInfo.Ra5 / surrounding133Count12;
                pictureSamplingInfo.Ga5 = pictureSamplingInfo.Ga5 / surrounding133Count12;
                pictureSamplingInfo.Ba5 = pictureSamplingInfo.Ba5 / surrounding133Count12;
            }
            else { pictureSamplingInfo.Ra5 = pictureSamplingInfo.R; pictureSamplingInfo.Ga5 = pictureSamplingInfo.G; pictureSamplingInfo.Ba5 = pictureSamplingInfo.B; }
            if (surrounding133Count20 > 0)
            {
                pictureSamplingInfo.Ra6 = pictureSamplingInfo.Ra6 / surrounding133Count20;
                pictureSamplingInfo.Ga6 = pictureSamplingInfo.Ga6 / surrounding133Count20;
                pictureSamplingInfo.Ba6 = pictureSamplingInfo.Ba6 / surrounding133Count20;
            }
            else { pictureSamplingInfo.Ra6 = pictureSamplingInfo.R; pictureSamplingInfo.Ga6 = pictureSamplingInfo.G; pictureSamplingInfo.Ba6 = pictureSamplingInfo.B; }
            if (surrounding133Count21 > 0)
            {
                pictureSamplingInfo.Ra7 = pictureSamplingInfo.Ra7 / surrounding133Count21;
                pictureSamplingInfo.Ga7 = pictureSamplingInfo.Ga7 / surrounding133Count21;
                pictureSamplingInfo.Ba7 = pictureSamplingInfo.Ba7 / surrounding133Count21;
            }
            else { pictureSamplingInfo.Ra7 = pictureSamplingInfo.R; pictureSamplingInfo.Ga7 = pictureSamplingInfo.G; pictureSamplingInfo.Ba7 = pictureSamplingInfo.B; }
            if (surrounding133Count22 > 0)
            {
                pictureSamplingInfo.Ra8 = pictureSamplingInfo.Ra8 / surrounding133Count22;
                pictureSamplingInfo.Ga8 = pictureSamplingInfo.Ga8 / surrounding133Count22;
                pictureSamplingInfo.Ba8 = pictureSamplingInfo.Ba8 / surrounding133Count22;
            }
            else { pictureSamplingInfo.Ra8 = pictureSamplingInfo.R; pictureSamplingInfo.Ga8 = pictureSamplingInfo.G; pictureSamplingInfo.Ba8 = pictureSamplingInfo.B; }

            return pictureSamplingInfo;
        }
        #endregion
        #endregion
        #region Mouse Handling
        /// <summary>
        /// Handles a press: a miss clears the selection, and a single click selects the hit cell. A
        /// Ctrl-click on the cell that is already selected deselects it instead. A non-empty
        /// selection also gets its tool buttons and a hand cursor. Clicks with a ClickCount other
        /// than 1 leave the selection unchanged.
        /// </summary>
        public override void OnCanvasMouseDown(CollageRenderHost renderHost, Point position, double width, double height, MouseButtonEventArgs e)
        {
            CurrentDragMode = OrdinalPosition.Value15;
            
            if (CurrentDragMode != OrdinalPosition.Value9 && CurrentDragMode != OrdinalPosition.Value10)
            {
                // HitTestCell returns only keys of non-empty cells, so any hit found here holds a
                // picture.
                int hitKey = HitTestCell(position, width, height);
                if (hitKey < 0) { ClearSelectedImage(); return; }
                if (e.ClickCount == 1) 
                {
                    if (SelectedImagePos == hitKey)
                    {
                        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            ClearSelectedImage();
                            return;
                        }
                    }

                    CellBase cell = Cells[hitKey];
                    ClearSelectedItem();
                    SelectedImagePos = hitKey;

                    if (!cell.IsEmpty())
                    {
                        PlaceToolButtons(width, height);
                        renderHost.Cursor = Cursors.Hand;
                    }
                }
            }
        }

        /// <summary>
        /// Every move sets IsPanning. DrawContent reads it to draw the drag preview, and
        /// OnCanvasMouseUp clears it.
        /// </summary>
        public override void OnCanvasMouseMove(CollageRenderHost renderHost, Point position, double width, double height)
        {
            IsPanning = true;
        }

        /// <summary>
        /// Ends a drag. When the release lands on a different cell, the two cells' objects are
        /// swapped in Cells and the selection moves with the picture. HitTestCell only returns
        /// non-empty cells, so both sides of the swap hold pictures. Tool buttons are repositioned
        /// and the drag mode is reset even when nothing moves.
        /// </summary>
        public override void OnCanvasMouseUp(CollageRenderHost renderHost, Point position, double width, double height, MouseButtonEventArgs e)
        {
            IsPanning = false;
            if (SelectedImagePos >= 0)
            {
                renderHost.Cursor = Cursors.Arrow;
                if (CurrentDragMode != OrdinalPosition.Value9 && CurrentDragMode != OrdinalPosition.Value10)
                {
                    int target = HitTestCell(position, width, height);
                    if (target >= 0 && SelectedImagePos != target)
                    {
                        HexShapeFactory draggedCell = (HexShapeFactory)Cells[SelectedImagePos];
                        if (!draggedCell.IsEmpty())
                        {
                            HexShapeFactory targetCell = (HexShapeFactory)Cells[target];
                            Cells[target] = draggedCell;
                            Cells[SelectedImagePos] = targetCell;
                            SelectedImagePos = target;
                        }
                    }
                }
                PlaceToolButtons(width, height);
            }
            CurrentDragMode = OrdinalPosition.Value15;
        }
        #endregion

        #region Select, Move, Filter Tools
        /// <summary>
        /// Opens the crop dialog for the selected non-empty cell, passing the cell's aspect ratio
        /// and orientation so the crop frame matches its shape, together with any stored placement
        /// for that image name.
        /// </summary>
        public override void OpenCellCropDialog()
        {
            if (SelectedImagePos >= 0)
            {
                HexShapeFactory item = (HexShapeFactory)Cells[SelectedImagePos];
                if (!item.IsEmpty())
                {
                    CropDialog cropDialog = new CropDialog();
                    cropDialog.Owner = (Window)OwnerHost;
                    ImagePlacement value = null;
                    if (ImagePlacements.ContainsKey(item.ImageName))
                    {
                        value = ImagePlacements[item.ImageName];
                    }
                    BitmapImage bitmapImage = GetCachedImage(item.ImageName, true, 1024);
                    // When GetCachedImage(name, true, 1024) gives null, the dialog falls back to
                    // GetCachedImage(name, false, -1).
                    if (bitmapImage == null) { bitmapImage = GetCachedImage(item.ImageName, false, -1); }
                    cropDialog.Open(bitmapImage, GetCellAspectRatio(), value, true, GetPictureOrientation(), null);
                }
            }
        }

        /// <summary>
        /// Stores the placement under the selected cell's image name rather than under the cell.
        /// DrawContent looks placements up by name, so every cell showing that picture is redrawn
        /// with the new crop.
        /// </summary>
        public override void ApplyPlacement(double scale, ImagePlacement placement)
        {
            if (SelectedImagePos >= 0)
            {
                HexShapeFactory item = (HexShapeFactory)Cells[SelectedImagePos];
                if (!item.IsEmpty())
                {
                    ImagePlacements[item.ImageName] = placement;
                }
            }
        }
        #endregion
    }
}
