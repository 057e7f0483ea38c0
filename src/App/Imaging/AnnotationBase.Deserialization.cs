/*
 * Restores an annotation's state from a key/value dictionary built from JSON, and handles its
 * drawing and mouse input. ReadState clears and refills the collections. It falls back to packed
 * defaults for some missing scalars and keeps the old values for others. Nested objects are passed
 * to CanvasItem, the cells from CreateCell, CachedItem and GeometryHelper. Render draws a framed
 * icon into a caller's container. HandleMouseDown records the press point and then sends the event
 * to ProcessMouseDown, OnMouseDown or both, depending on PicturesLocked and TextLocked.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Imaging
{
    internal abstract partial class AnnotationBase
    {
        /// <summary>
        /// Expects values as Newtonsoft produces them from JSON: integers boxed as long, objects as
        /// JObject and arrays as JArray. Each integer is therefore unboxed as long before any
        /// narrowing to int or an enum, since unboxing straight to int would throw.
        /// </summary>
        public virtual void ReadState(Dictionary<object, object> state)
        {
            Items.Clear();
            // This key is read with the indexer and no ContainsKey check, so the dictionary must
            // hold it or a KeyNotFoundException is thrown. A null value casts to a null JArray and
            // leaves Items empty.
            var itemArray = (JArray)state[StringTable.GetString(27424)];
            if (itemArray != null)
            {
                foreach (var itemToken in itemArray)
                {
                    var itemValue = (JValue)itemToken;
                    Items.Add(((JToken)itemValue).ToObject<string>());
                }
            }

            if (state.ContainsKey(StringTable.GetString(27429)))
            {
                Height = (long)state[StringTable.GetString(27429)];
            }

            if (state.ContainsKey(StringTable.GetString(27432)))
            {
                Width = (long)state[StringTable.GetString(27432)];
            }

            if (state.ContainsKey(StringTable.GetString(27435)))
            {
                Resolution = (long)state[StringTable.GetString(27435)];
            }
            else
            {
                // A missing resolution, mode or selected image index falls back to a packed
                // default rather than keeping the previous value.
                Resolution = PackedData.ReadInt(15908);
            }

            if (state.ContainsKey(StringTable.GetString(27444)))
            {
                Mode = (Phase)(int)(long)state[StringTable.GetString(27444)];
            }
            else
            {
                Mode = (Phase)PackedData.ReadInt(15912);
            }

            // An absent style clears BackgroundAlignment. Keys handled without an else branch keep their
            // previous values instead.
            if (state.ContainsKey(StringTable.GetString(27457)))
            {
                BackgroundAlignment = GeometryHelper.ParseAlignment(((JToken)(JObject)state[StringTable.GetString(27457)]).ToObject<Dictionary<object, object>>());
            }
            else
            {
                BackgroundAlignment = null;
            }

            if (state.ContainsKey(StringTable.GetString(27470)))
            {
                BackgroundMode = (Choice)(int)(long)state[StringTable.GetString(27470)];
            }


            if (state.ContainsKey(StringTable.GetString(27577)))
            {
                CurrentFileName = (string)state[StringTable.GetString(27577)];
            }


            if (state.ContainsKey(StringTable.GetString(27479)))
            {
                ImageBytes = GeometryHelper.DecodeImage((string)state[StringTable.GetString(27479)]);
            }

            if (state.ContainsKey(StringTable.GetString(27490)))
            {
                BackgroundColor = GeometryHelper.ParseColor(((JToken)(JObject)state[StringTable.GetString(27490)]).ToObject<Dictionary<object, object>>());
            }


            // Children are rebuilt from Width and Height, so both must already be read
            // above. Note the order: width is passed before height.
            Children.Clear();
            if (state.ContainsKey(StringTable.GetString(27495)))
            {
                var childArray = (JArray)state[StringTable.GetString(27495)];
                if (childArray != null)
                {
                    foreach (JObject childObject in childArray)
                    {
                        var child = new CanvasItem();
                        // Each child is given the Width and Height that were just restored, so
                        // those two keys must be applied before this loop.
                        child.ReadState(((JToken)childObject).ToObject<Dictionary<object, object>>(), Width, Height);
                        Children.Add(child);
                    }
                }
            }


            EntriesById.Clear();
            if (state.ContainsKey(StringTable.GetString(27500)))
            {
                var entryObject = (JObject)state[StringTable.GetString(27500)];
                if (entryObject != null)
                {
                    foreach (var entry in entryObject)
                    {
                        // Object keys are parsed with int.Parse, so a non-numeric key throws
                        // FormatException partway through and leaves EntriesById partly filled.
                        var entryId = int.Parse(entry.Key);
                        var cellObject = (JObject)entry.Value;
                        var cellState = ((JToken)cellObject).ToObject<Dictionary<object, object>>();
                        // Each cell comes from CreateCell and then reads its own nested
                        // dictionary.
                        var cell = CreateCell();
                        cell.ReadState(cellState);
                        EntriesById[entryId] = cell;
                    }
                }
            }


            if (state.ContainsKey(StringTable.GetString(27513)))
            {
                PageCount = (int)(long)state[StringTable.GetString(27513)];
            }

            Frames.Clear();
            if (state.ContainsKey(StringTable.GetString(27524)))
            {
                var frameObject = (JObject)state[StringTable.GetString(27524)];
                if (frameObject != null)
                {
                    foreach (var frame in frameObject)
                    {
                        // Frame entries follow the same rule of numeric keys, but each value is
                        // built through CachedItem.FromDictionary rather than a cell's ReadState.
                        Frames[int.Parse(frame.Key)] = CachedItem.FromDictionary(((JToken)(JObject)frame.Value).ToObject<Dictionary<object, object>>());
                    }
                }
            }

            if (state.ContainsKey(StringTable.GetString(27541)))
            {
                NotGenerated = (bool)state[StringTable.GetString(27541)];
            }

            if (state.ContainsKey(StringTable.GetString(27326)))
            {
                var index = (int)(long)state[StringTable.GetString(27326)];
                // Relies on Children already being rebuilt above. With 3 children, a stored index
                // of 5 is ignored and CurrentIndex keeps whatever it held before.
                if ((index < Children.Count))
                {
                    CurrentIndex = index;
                }
            }

            if (state.ContainsKey(StringTable.GetString(27357)))
            {
                SelectedImageIndex = (int)(long)state[StringTable.GetString(27357)];
            }
            else
            {
                SelectedImageIndex = PackedData.ReadInt(15916);
            }

            if (state.ContainsKey(StringTable.GetString(27390)))
            {
                PicturesLocked = (bool)state[StringTable.GetString(27390)];
            }

            if (state.ContainsKey(StringTable.GetString(27407)))
            {
                TextLocked = (bool)state[StringTable.GetString(27407)];
            }

            Attributes.Clear();
            if (state.ContainsKey(StringTable.GetString(27552)))
            {
                var attributeObject = (JObject)state[StringTable.GetString(27552)];
                if (attributeObject != null)
                {
                    foreach (var attribute in attributeObject)
                    {
                        var attributeValue = (JObject)attribute.Value;
                        var attributeState = ((JToken)attributeValue).ToObject<Dictionary<object, object>>();
                        // Attribute names are kept as string keys, and each value is parsed the
                        // same way as the background alignment.
                        Attributes[attribute.Key] = GeometryHelper.ParseAlignment(attributeState);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one DrawingVisual per call and appends it to the container, so repeated calls
        /// stack visuals rather than replacing them.
        /// </summary>
        public void Render(Rect bounds, bool showBorder, ContainerVisual container)
        {
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                if (showBorder)
                {
                    // The border colour is taken from four packed bytes in alpha, red, green and
                    // blue order, and the pen thickness is also a packed value.
                    var borderPen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)PackedData.ReadInt(15920), (byte)PackedData.ReadInt(15924), (byte)PackedData.ReadInt(15928), (byte)PackedData.ReadInt(15932))), PackedData.ReadDouble(15936));
                    // The two packed doubles are the corner radii in x and y.
                    context.DrawRoundedRectangle(null, borderPen, bounds, PackedData.ReadDouble(15944), PackedData.ReadDouble(15952));
                }

                // The icon chosen depends on whether ZoomLevel equals a packed value. Either icon
                // is stretched to fill the bounds.
                if (ZoomLevel == PackedData.ReadInt(15960))
                {
                    context.DrawImage(IconPrint, bounds);
                }
                else
                {
                    context.DrawImage(IconHelp, bounds);
                }

            }

            // Added only after the using block has disposed the DrawingContext, which is when the
            // drawing content is committed to the visual.
            container.Children.Add(visual);
        }

        /// <summary>
        /// Empty virtual hook, so resizing does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void OnResized(double width, double height)
        {
        }

        public void DeleteSelectedItem()
        {
            // Delegates to RemoveCurrentItem, which decides what the current item is.
            RemoveCurrentItem();
        }

        public void SetBackgroundAlignment(ImageAlignment alignment)
        {
            BackgroundAlignment = alignment;
            // ResetState runs after every assignment, even when the alignment passed in is null.
            ResetState();
        }

        public void HandleMouseDown(CollageVisualHost collagePreview, Point point, double width, double height, MouseButtonEventArgs e)
        {
            // All three tracking points start at the press position as separate copies, so later
            // moves can measure from the origin and from the previous point independently.
            OriginPoint = new Point(point.X, point.Y);
            PrevPoint = new Point(point.X, point.Y);
            LastPoint = new Point(point.X, point.Y);
    #region Mode selection
            // Routing by flags: with nothing locked both handlers run, with only the pictures locked
            // only ProcessMouseDown runs, and with only the text locked only OnMouseDown runs. With
            // both locked nothing runs.
            if (!PicturesLocked)
            {
                if (!TextLocked)
                {
                    ProcessMouseDown(collagePreview, point, width, height, e);
                    // After ProcessMouseDown runs, OnMouseDown is reached only when CurrentIndex
                    // equals the packed value. Otherwise the event ends here.
                    if (CurrentIndex != PackedData.ReadInt(15964))
                    {
                        return;
                    }

                    OnMouseDown(collagePreview, point, width, height, e);
                    return;
                }
            }

            // Reached when the first branch was skipped, that is when the pictures are locked or
            // the text is locked.
            if (PicturesLocked && !TextLocked)
            {
                ProcessMouseDown(collagePreview, point, width, height, e);
                return;
            }

            if (TextLocked && !PicturesLocked)
            {
                OnMouseDown(collagePreview, point, width, height, e);
            }
    #endregion
        }
    }
}
