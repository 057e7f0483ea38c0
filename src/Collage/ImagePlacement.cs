using System;
using System.Collections.Generic;

namespace Collage
{
    /// <summary>
    /// How a picture is cropped into its cell. Scale 1 is the largest crop of the cell's aspect
    /// ratio that fits in the picture, and larger values zoom in. CenterX and CenterY are the
    /// centre of the crop as a fraction of the picture's width and height.
    /// </summary>
    public class ImagePlacement
    {
        public double Scale = 1.0;
        public double CenterX = 0.5;
        public double CenterY = 0.5;

        public Dictionary<object, object> ToDictionary()
        {
            Dictionary<object, object> data = new Dictionary<object, object>();
            data.Add(AppConstants.PhotoCenterXKey, this.CenterX);
            data.Add(AppConstants.PhotoCenterYKey, this.CenterY);
            data.Add(AppConstants.PhotoScaleKey, this.Scale);
            return data;
        }

        /// <summary>
        /// Json.NET gives numbers back as double or long, so they are read with Convert.ToDouble.
        /// A missing key keeps its default.
        /// </summary>
        public static ImagePlacement FromDictionary(Dictionary<object, object> data)
        {
            ImagePlacement placement = new ImagePlacement();
            if (data.ContainsKey(AppConstants.PhotoCenterXKey))
                placement.CenterX = Convert.ToDouble(data[AppConstants.PhotoCenterXKey]);
            if (data.ContainsKey(AppConstants.PhotoCenterYKey))
                placement.CenterY = Convert.ToDouble(data[AppConstants.PhotoCenterYKey]);
            if (data.ContainsKey(AppConstants.PhotoScaleKey))
                placement.Scale = Convert.ToDouble(data[AppConstants.PhotoScaleKey]);
            return placement;
        }
    }
}
