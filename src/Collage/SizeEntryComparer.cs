/*
 * Orders integer keys by the R value of the PaletteParameters each key maps to. The dictionary
 * arrives as an object through SetEntries, which must be called before any comparison.
 */
using System.Collections.Generic;
using System.Collections;

namespace Collage
{
    public class SizeEntryComparer : IComparer<int>
    {
        private Dictionary<int, PaletteParameters> entries;
        public void SetEntries(object entriesObject)
        {
            this.entries = (Dictionary<int, PaletteParameters>)entriesObject;
        }
        public int Compare(int a, int b)
        {
            PaletteParameters first = this.entries[a];
            PaletteParameters second = this.entries[b];
            // A null entry on either side compares as equal, while a key absent from the
            // dictionary throws.
            if (first != null && second != null)
            {
                if (first.R < second.R)
                {
                    return -1;
                }
                if (first.R == second.R)
                {
                    return 0;
                }
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
