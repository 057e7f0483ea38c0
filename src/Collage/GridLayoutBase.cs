/*
 * Base class for grid collages. It holds the row count, column count and cell spacing, and leaves
 * hit-testing and the fill metrics to subclasses. Orientation changes and paper-size changes both
 * call ResetAll and FitGridToCellCount, though in opposite order. DropImages depends on the
 * subclass HitTestCell to turn a point into a cell index. The three grid values are written to the
 * state dictionary, and on load the spacing is clamped to the range from GetMinCellSpacing to
 * GetMaxCellSpacing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace Collage
{
    abstract class GridLayoutBase : CollageBase
    {
        public int GridRowCount = 2;
        public int GridColumnCount = 2;
        /// <summary>
        /// Spacing is stored as a fraction. LoadStateDictionary clamps it to the range 0 to 0.2.
        /// </summary>
        public double CellSpacing = 0.1;

        /// <summary>
        /// Returns an index into Cells for a point in a view of the given size. DropImages treats
        /// any negative result as a miss.
        /// </summary>
        public abstract int HitTestCell(Point point, double width, double height);

        public abstract double GetFillThreshold();
        public abstract int GetTargetCellCount();

        public double GetMinCellSpacing()
        {
            return 0;
        }

        public double GetMaxCellSpacing()
        {
            return 0.2;
        }

        public override void SetOrientation(int orientation)
        {
            ClearSelectionIndices();
            // Width and Height are swapped only when the current shape disagrees with the request.
            // After orientation 0, Width is at least Height. After orientation 1, Height is at
            // least Width. A square page is never swapped. Example: 600 wide by 400 high with
            // orientation 1 becomes 400 wide by 600 high.
            if ((orientation == 0 && Height > Width) || (orientation == 1 && Height < Width))
            {
                int t = Height;
                Height = Width;
                Width = t;
                FitGridToCellCount(true);
                ResetAll();
            }
        }

        public override void ApplyImageSize(PaperSize paperSize)
        {
            base.ApplyImageSize(paperSize);
            ResetAll();
            FitGridToCellCount(true);
        }

        public override void DropImages(Point point, double width, double height, List<int> imageIndices)
        {
            // Drops are ignored while NeedsGeneration is set. Only the first entry of imageIndices
            // is used: the hit cell is replaced by a new cell holding that image, and the new cell
            // is selected.
            if (!NeedsGeneration)
            {
                int cellIndex = HitTestCell(point, width, height);
                if (cellIndex >= 0)
                {
                    ClearSelectedImage();
                    CellBase cell = CreateCell();
                    cell.ImageName = (string)ImageNames[imageIndices[0]];
                    Cells[cellIndex] = cell;
                    SelectedImagePos = cellIndex;
                }
            }
        }

        public override Dictionary<object, object> FillStateDictionary(Dictionary<object, object> state, bool excludeSelection)
        {
            base.FillStateDictionary(state, excludeSelection);
            state.Add(AppConstants.GridRowCountKey, GridRowCount);
            state.Add(AppConstants.GridColumnCountKey, GridColumnCount);
            state.Add(AppConstants.CollageSpacingKey, CellSpacing);
            return state;
        }

        public override void LoadStateDictionary(Dictionary<object, object> state)
        {
            base.LoadStateDictionary(state);
            if (state.ContainsKey(AppConstants.GridRowCountKey))
            {
                GridRowCount = (int)(long)state[AppConstants.GridRowCountKey];
            }
            if (state.ContainsKey(AppConstants.GridColumnCountKey))
            {
                GridColumnCount = (int)(long)state[AppConstants.GridColumnCountKey];
            }
            if (state.ContainsKey(AppConstants.CollageSpacingKey))
            {
                CellSpacing = Convert.ToDouble(state[AppConstants.CollageSpacingKey]);
            }
            // The clamp runs even when no spacing key was present. For example, 0.35 becomes 0.2
            // and -0.1 becomes 0.
            if (CellSpacing > GetMaxCellSpacing())
            {
                CellSpacing = GetMaxCellSpacing();
            }
            if (CellSpacing < GetMinCellSpacing())
            {
                CellSpacing = GetMinCellSpacing();
            }
        }
    }
}
