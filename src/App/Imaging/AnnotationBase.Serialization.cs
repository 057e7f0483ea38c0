/*
 * Flattens an annotation into a key/value map for serialization. It writes into a dictionary the
 * caller passes in and returns that same instance. Keys come from StringTable lookups. Children,
 * cells, frames and attribute styles become nested lists or maps through their own ToDictionary
 * calls or GeometryHelper.
 */
using System.Collections;
using System.Collections.Generic;

namespace App.Imaging
{
    internal abstract partial class AnnotationBase
    {
        /// <summary>
        /// Overridable so derived annotations can add keys. When excludeState is true, the four
        /// index and lock values are left out while all content is still written.
        /// </summary>
        public virtual Dictionary<object, object> ToDictionary(Dictionary<object, object> values, bool excludeState)
        {
            values[StringTable.GetString(27137)] = StringTable.GetString(27160);

            if (excludeState == false)
            {
                values[StringTable.GetString(27326)] = CurrentIndex;
                values[StringTable.GetString(27357)] = SelectedImageIndex;
                values[StringTable.GetString(27390)] = PicturesLocked;
                values[StringTable.GetString(27407)] = TextLocked;
            }

            values[StringTable.GetString(11892)] = SeriesType;
            values[StringTable.GetString(27424)] = Items;
            values[StringTable.GetString(27429)] = Height;
            values[StringTable.GetString(27432)] = Width;
            values[StringTable.GetString(27435)] = Resolution;
            // Enums are stored as their int values, so renumbering Mode or BackgroundMode changes
            // how stored maps read back.
            values[StringTable.GetString(27444)] = (int)Mode;

            if (BackgroundAlignment != null)
            {
                values[StringTable.GetString(27457)] = GeometryHelper.SerializeStyle(BackgroundAlignment);
            }
            else
            {
                // Drops a style left in a reused map, so a null BackgroundAlignment reads back as absent.
                values.Remove(StringTable.GetString(27457));
            }

            values[StringTable.GetString(27470)] = (int)BackgroundMode;

            // Written only for a non-null, non-empty array; otherwise the key is neither set nor
            // removed.
            if (ImageBytes != null && ImageBytes.Length > 0)
            {
                values[StringTable.GetString(27479)] = GeometryHelper.EncodeBytes(ImageBytes);
            }

            values[StringTable.GetString(27490)] = GeometryHelper.EncodeColor(BackgroundColor);

            // Each child becomes its own map, kept in enumeration order.
            ArrayList children = new ArrayList();

            foreach (CanvasItem child in Children)
            {
                children.Add(child.ToDictionary());
            }

            values[StringTable.GetString(27495)] = children;

            Dictionary<string, Dictionary<object, object>> entries = new Dictionary<string, Dictionary<object, object>>();

            // Integer ids become string keys, so id 7 is stored under "7".
            foreach (KeyValuePair<int, Cell> entry in EntriesById)
            {
                entries[entry.Key.ToString()] = entry.Value.ToDictionary();
            }

            // Unlike the indexer assignments, Add throws ArgumentException if the key already
            // exists, so this key and the frames and attributes keys need a map that does not yet
            // hold them.
            values.Add(StringTable.GetString(27500), entries);
            values[StringTable.GetString(27513)] = PageCount;

            // When Frames is null the key is left out entirely rather than stored as an empty map.
            if (Frames != null)
            {
                Dictionary<string, Dictionary<object, object>> frames = new Dictionary<string, Dictionary<object, object>>();

                foreach (KeyValuePair<int, CachedItem> frame in Frames)
                {
                    frames[frame.Key.ToString()] = frame.Value.ToDictionary();
                }

                values.Add(StringTable.GetString(27524), frames);
            }

            values[StringTable.GetString(27541)] = NotGenerated;

            Dictionary<string, Dictionary<object, object>> attributes = new Dictionary<string, Dictionary<object, object>>();

            foreach (KeyValuePair<string, ImageAlignment> attribute in Attributes)
            {
                attributes[attribute.Key] = GeometryHelper.SerializeStyle(attribute.Value);
            }

            values.Add(StringTable.GetString(27552), attributes);

            return values;
        }
    }
}
