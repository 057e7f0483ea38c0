using System;
using System.Windows;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Collage
{
    /// <summary>
    /// Position is the center as a fraction of canvas width and height. Scale multiplies the size
    /// the layout derives from the cell diagonal. The parameterless constructor leaves Scale at 0,
    /// so callers must set it, as DropImages does, or LoadState supplies it.
    /// </summary>
    class MosaicTile : ImageItem
    {
        public Point Position; // cell's center point (normalized)
        public int Rotation; // rotation in degrees
        public double Scale;

        public MosaicTile()
        {
        }

        public MosaicTile(string filepath) : base(filepath)
        {
            this.Position = new Point(0.5, 0.5);
            this.Rotation = 0;
            this.Scale = 1;
        }

        public double GetRotationRadians()
        {
            return AppUtilities.DegreeToRadians(Rotation);
        }

        public double GetMinScale()
        {
            return 0.25;
        }

        public double GetMaxScale()
        {
            return 20;
        }
        
        #region serialization functions

        public override Dictionary<object, object> SaveState(Dictionary<object, object> photoitem)
        {
            base.SaveState(photoitem);           

            photoitem.Add("ppce", AppUtilities.GetPointInfo(this.Position));
            photoitem.Add("ppro", this.Rotation);
            photoitem.Add("ppsca", this.Scale);

            return photoitem;
        }

        public override void LoadState(Dictionary<object, object> photoitem)
        {
            base.LoadState(photoitem);

            if (photoitem.ContainsKey("ppce"))
                this.Position = AppUtilities.GetAsPoint(((JObject)photoitem["ppce"]).ToObject<Dictionary<object, object>>());

            // The integer is unboxed as long before narrowing; unboxing a boxed long straight to
            // int throws.
            if (photoitem.ContainsKey("ppro"))
                this.Rotation = (int)(long)photoitem["ppro"];

            // A missing scale falls back to 1 rather than 0, which would draw the picture with no
            // size.
            if (photoitem.ContainsKey("ppsca"))
                this.Scale = Convert.ToDouble(photoitem["ppsca"]);
            else
                this.Scale = 1;
        }

        #endregion
    }
}
