/*
 * Defines an abstract grid annotation whose row count, column count and cell spacing start from
 * packed defaults and are saved and restored through a dictionary under shared string keys.
 * Subclasses supply hit testing, evaluation and counting. DropImages uses HitTest to put a new
 * cell into EntriesById and records the hit index in SelectedImageIndex, which IsReady reads
 * later. Swapping or applying a range rebuilds the grid and resets state. ReadState clamps the
 * spacing into the range given by the min and max getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace App.Imaging
{
    /// <summary>
    /// Plain holder of three dimensions that the constructor sets directly, with no validation.
    /// </summary>
    class Size3D
    {
        public double Width;
        public double Height;
        public double Depth;
        public Size3D(double width,double height,double depth)
        {
            this.Width = width;
            this.Height = height;
            this.Depth = depth;
        }
    }
    abstract class Shape : AnnotationBase
    {
        public int RowCount;
        public int ColumnCount;
        public double CellSpacing;

        /// <summary>
        /// DropImages treats any result below a packed threshold as a miss and ignores the drop.
        /// </summary>
        public abstract int HitTest(Point point, double scaleX, double scaleY);
        public abstract double Evaluate(bool flag);
        public abstract int GetCount();

        /// <summary>
        /// These defaults are not clamped to the cell spacing range; only ReadState clamps.
        /// </summary>
        public Shape()
        {
            // Each of the three fields is read from its own packed offset.
            this.RowCount = PackedData.ReadInt(11132);
            this.ColumnCount = PackedData.ReadInt(11136);
            this.CellSpacing = PackedData.ReadDouble(11140);
        }

        /// <summary>
        /// The bound is read from packed data on every call rather than cached, and ReadState calls
        /// each getter up to twice.
        /// </summary>
        public double GetMinCellSpacing()
        {
            return (double)PackedData.ReadDouble(11080);
        }

        public double GetMaxCellSpacing()
        {
            return (double)PackedData.ReadDouble(11088);
        }

        public override void SwapRange(int mode)
        {
            this.ClearSelectionIndices();
            // Swaps only when the current orientation disagrees with the mode. For example,
            // 200x300 with mode 0 becomes 300x200. ClearSelectionIndices runs even when no swap happens.
            if ((mode == 0 && this.Height > this.Width)
                || (mode == PackedData.ReadInt(11096) && this.Height < this.Width))
            {
                var temp = this.Height;
                this.Height = this.Width;
                this.Width = temp;
                // The grid is rebuilt for the swapped orientation before state is reset, the
                // reverse of the order in ApplyRange.
                this.RebuildGrid(PackedData.ReadInt(11100) != 0);
                this.ResetState();
            }
        }

        public override void ApplyRange(PlacedItem item)
        {
            // The base update runs first, so the reset and rebuild see the item already applied.
            base.ApplyRange(item);
            this.ResetState();
            this.RebuildGrid(PackedData.ReadInt(11104) != 0);
        }

        public override void DropImages(Point point, double scaleX, double scaleY, List<int> indices)
        {
            // When NotGenerated is true the whole drop is a no-op, so no cell is created and the
            // selection is untouched.
            if (this.NotGenerated == false)
            {
                var index = this.HitTest(point, scaleX, scaleY);
                if (index >= PackedData.ReadInt(11108))
                {
                    // The previous selection is cleared before the new cell is built and
                    // registered.
                    this.ClearSelectedImage();

                    Cell cell = this.CreateCell();
                    cell.Text = (string)SingletonHolder0162.Invoke(Items, SelfHolder132.Invoke(indices, PackedData.ReadInt(11112)));
                    // The new cell is stored under the hit index.
                    Holder083.Invoke(this.EntriesById, index, cell);
                    // SelectedImageIndex stores the hit entry index, which IsReady later uses as the key into
                    // EntriesById.
                    this.SelectedImageIndex = index;
                }
            }
        }
        public override Dictionary<object, object> ToDictionary(Dictionary<object, object> data, bool full)
        {
            Dictionary<object, object> result = base.ToDictionary(data, full);

            // The three keys match those read in ReadState, so a saved dictionary restores the
            // same fields.
            InstanceHolder48.Invoke(data, StringTable.GetString(25984), this.RowCount);
            InstanceHolder48.Invoke(data, StringTable.GetString(25991), this.ColumnCount);
            InstanceHolder48.Invoke(data, StringTable.GetString(25998), this.CellSpacing);
            return data;
        }

        public override void ReadState(Dictionary<object, object> data)
        {
            base.ReadState(data);
            if (SelfHolder007.Invoke(data, StringTable.GetString(25984)))
            {
                // The double cast unboxes the stored value as a 64-bit integer, so a value boxed
                // as any other type throws InvalidCastException instead of converting.
                this.RowCount = (Int32)(Int64)SingletonHolder083.Invoke(data, StringTable.GetString(25984));
            }
            if (SelfHolder007.Invoke(data, StringTable.GetString(25991)))
            {
                this.ColumnCount = (Int32)(Int64)SingletonHolder083.Invoke(data, StringTable.GetString(25991));
            }
            if (SelfHolder007.Invoke(data, StringTable.GetString(25998)))
            {
                // Spacing is converted rather than unboxed, so stored values of other numeric
                // types are accepted.
                this.CellSpacing = SelfHolder058.ToDouble(SingletonHolder083.Invoke(data, StringTable.GetString(25998)));
            }
            // Clamping runs after every restore, even when the spacing key is absent, so a default
            // spacing outside the range is pulled in too. Max is tested before min, so if min
            // exceeds max, min wins.
            if (this.CellSpacing > this.GetMaxCellSpacing())
            {
                this.CellSpacing = this.GetMaxCellSpacing();
            }
            if (this.CellSpacing < this.GetMinCellSpacing())
            {
                this.CellSpacing = this.GetMinCellSpacing();
            }
        }

        public virtual bool IsReady()
        {
            // Index checks run only when the selection passes a packed threshold; otherwise the
            // fallback flag is returned.
            if (this.SelectedImageIndex >= PackedData.ReadInt(11116))
            {
                if (InstanceHolder109.Invoke(this.EntriesById, SelectedImageIndex))
                {
                    bool success = SelfHolder028.Invoke(this.EntriesById, SelectedImageIndex);
                    // The selection is cleared once the entry check succeeds, so a second call
                    // falls through to the fallback result.
                    this.ClearSelectedImage();
                    if (InstanceHolder126.Invoke(this.EntriesById) <= PackedData.ReadInt(11120))
                    {
                        // State is reset only when the count of EntriesById falls to a packed
                        // limit or below.
                        this.ResetState();
                    }
                    return PackedData.ReadInt(11124) != 0;
                }
            }
            return PackedData.ReadInt(11128) != 0;
        }
    }
}
