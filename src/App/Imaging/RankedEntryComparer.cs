/*
 * Orders integer keys by the Rank of the CachedItem each key looks up, via SelfHolder042.GetEntry,
 * in the dictionary last passed to SetEntries.
 */
namespace App.Imaging
{
    public class RankedEntryComparer: System.Collections.Generic.IComparer<int>
    {
        private System.Collections.Generic.Dictionary<int, App.Imaging.CachedItem> entries;

        public RankedEntryComparer()
        {
        }

        /// <summary>
        /// The argument is cast, so a non-null value of another type throws InvalidCastException.
        /// </summary>
        public void SetEntries(object entries)
        {
            this.entries = (System.Collections.Generic.Dictionary<int, App.Imaging.CachedItem>) entries;
        }

        public int Compare(int a, int b)
        {
            App.Imaging.CachedItem first = App.Imaging.SelfHolder042.GetEntry(this.entries, a);
            App.Imaging.CachedItem second = App.Imaging.SelfHolder042.GetEntry(this.entries, b);
            // Ranks are compared only when both lookups yield an item; otherwise one fixed value
            // is returned.
            if ((first != null) && (second != null))
            {
                // The less, equal and greater cases each return a value read from PackedData, so
                // the sign convention is set there.
                if (first.Rank < second.Rank)
                {
                    return App.Imaging.PackedData.ReadInt(17576);
                }
                else if (first.Rank == second.Rank)
                {
                    return App.Imaging.PackedData.ReadInt(17580);
                }
                else
                {
                    return App.Imaging.PackedData.ReadInt(17584);
                }
            }
            else
            {
                return App.Imaging.PackedData.ReadInt(17588);
            }
        }
    }
}
