using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Collage
{
    /// <summary>
    /// A cell of a layout showing one picture, named by ImageName; a cell without one is empty.
    /// The grid and hexagon layouts take a picture's crop from CollageBase.ImagePlacements;
    /// CropSettings is the cell's own crop.
    /// </summary>
    internal abstract class CellBase
    {
        public string ImageName;
        public ImagePlacement CropSettings;
        public bool IsMirrored;

        public CellBase()
        {
        }

        public CellBase(string imageName)
        {
            this.ImageName = imageName;
        }

        public bool IsEmpty()
        {
            return this.ImageName == null;
        }

        /// <summary>
        /// Nothing in this program hides a cell, so every cell counts as shown.
        /// </summary>
        public bool IsTemporaryHidden()
        {
            return false;
        }

        #region serialization functions

        public virtual Dictionary<object, object> SaveState(Dictionary<object, object> data)
        {
            data.Add(AppConstants.PhotoPathKey, this.ImageName);
            if (this.CropSettings != null)
                data.Add(AppConstants.CropSettingsKey, this.CropSettings.ToDictionary());
            return data;
        }

        /// <summary>
        /// Reads a dictionary that came through Json.NET, where the crop is a JObject.
        /// </summary>
        public virtual void LoadState(Dictionary<object, object> data)
        {
            if (data.ContainsKey(AppConstants.PhotoPathKey))
                this.ImageName = (string)data[AppConstants.PhotoPathKey];
            if (data.ContainsKey(AppConstants.CropSettingsKey))
                this.CropSettings = ImagePlacement.FromDictionary(((JObject)data[AppConstants.CropSettingsKey]).ToObject<Dictionary<object, object>>());
        }

        #endregion
    }
}
