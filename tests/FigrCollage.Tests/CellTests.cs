using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using Xunit;

namespace Collage.Tests
{
    public class CellTests
    {
        // A design file is JSON: numbers come back as long or double, nested dictionaries as JObject.
        private static Dictionary<object, object> ThroughDesignFile(Dictionary<object, object> data)
        {
            return JsonConvert.DeserializeObject<Dictionary<object, object>>(JsonConvert.SerializeObject(data));
        }

        [Fact]
        public void FreeformTileKeepsItsPathPositionRotationAndScaleThroughSaveAndOpen()
        {
            MosaicTile tile = new MosaicTile(@"C:\Pictures\beach.jpg");
            tile.Position = new Point(0.25, 0.75);
            tile.Rotation = -12;
            tile.Scale = 1.5;

            MosaicTile opened = new MosaicTile();
            opened.LoadState(ThroughDesignFile(tile.SaveState(new Dictionary<object, object>())));

            Assert.Equal(@"C:\Pictures\beach.jpg", opened.ImageName);
            Assert.Equal(new Point(0.25, 0.75), opened.Position);
            Assert.Equal(-12, opened.Rotation);
            Assert.Equal(1.5, opened.Scale);
        }

        [Fact]
        public void GridCellKeepsItsCropAndAnEmptyCellStaysEmpty()
        {
            ImageItem cell = new ImageItem("a.jpg");
            cell.CropSettings = new ImagePlacement();
            cell.CropSettings.CenterY = 0.2;
            ImageItem opened = new ImageItem();
            opened.LoadState(ThroughDesignFile(cell.SaveState(new Dictionary<object, object>())));
            Assert.False(opened.IsEmpty());
            Assert.Equal(0.2, opened.CropSettings.CenterY);

            ImageItem empty = new ImageItem();
            ImageItem openedEmpty = new ImageItem("old.jpg");
            openedEmpty.LoadState(ThroughDesignFile(empty.SaveState(new Dictionary<object, object>())));
            Assert.True(openedEmpty.IsEmpty());
        }

        [Fact]
        public void TileSavedWithoutScaleOpensAtScaleOne()
        {
            Dictionary<object, object> data = new Dictionary<object, object>();
            data[AppConstants.PhotoPathKey] = "a.jpg";

            MosaicTile tile = new MosaicTile();
            tile.LoadState(ThroughDesignFile(data));

            Assert.Equal(1.0, tile.Scale);
        }
    }
}
