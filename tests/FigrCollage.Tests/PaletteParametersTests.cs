using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

namespace Collage.Tests
{
    public class PaletteParametersTests
    {
        private static PaletteParameters Colour(double r, double g, double b)
        {
            PaletteParameters p = new PaletteParameters();
            p.R = r; p.G = g; p.B = b;
            p.R0 = r; p.G0 = g; p.B0 = b;
            return p;
        }

        [Fact]
        public void KeepsItsValuesThroughToDictionaryAndFromDictionary()
        {
            PaletteParameters original = Colour(12, 130, 250);
            original.Ra3 = 77;
            // Through JSON, as a design file carries the cell analysis.
            string json = JsonConvert.SerializeObject(original.ToDictionary());
            PaletteParameters copy = PaletteParameters.FromDictionary(JsonConvert.DeserializeObject<Dictionary<object, object>>(json));
            Assert.Equal(12, copy.R);
            Assert.Equal(130, copy.G);
            Assert.Equal(250, copy.B);
            Assert.Equal(77, copy.Ra3);
        }

        [Fact]
        public void SizeEntryComparerOrdersCellKeysByTheirAnalysis()
        {
            Dictionary<int, PaletteParameters> cells = new Dictionary<int, PaletteParameters>();
            cells[1] = Colour(200, 0, 0);
            cells[2] = Colour(10, 0, 0);
            cells[3] = Colour(90, 0, 0);
            SizeEntryComparer comparer = new SizeEntryComparer();
            comparer.SetEntries(cells);
            List<int> keys = new List<int> { 1, 2, 3 };
            keys.Sort(comparer);
            Assert.Equal(new List<int> { 2, 3, 1 }, keys);
        }
    }
}
