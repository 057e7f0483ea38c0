using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace App.Imaging
{
    abstract class AnnotationBase
    {
        public const int MaxItems = 1000000;
        public const double ReferenceScale = 767.83331d;
        public const double SmoothingRatio = 0.75d;
        public const double Tolerance = 2.5E-3d;
        public MainWindow3 ActiveToolbar;
        public string SeriesType;
        public ArrayList Items;
        public Dictionary<string, BitmapImage> ImageCache;
        public Dictionary<string, ImageAlignment> Attributes;
        public long Height;
        public long Width;
        public long Resolution;
        public Phase Mode;
        public byte[] ImageBytes;
        public string CurrentFileName;
        public BitmapImage BackgroundImage;
        public RenderTargetBitmap CachedBitmap;
        public Color BackgroundColor;
        public ImageAlignment BackgroundAlignment;
        public Choice BackgroundMode;
        public ArrayList Children;
        public Dictionary<int, Cell> EntriesById;
        public int PageCount;
        public bool IsLocked;
        public bool IsReadOnly;
        public Dictionary<string, CachedItem> LayersByName;
        public Dictionary<int, CachedItem> Frames;
        public List<int> Keys;
        public Dictionary<int, bool> VisibilityById;
        public bool NotGenerated;
        public bool IsDirty;
        public int SelectedImageIndex;
        public int CurrentIndex;
        public bool IsDragging;
        public bool HasHighlight;
        public Rank DragMode;
        public bool ShowGrid;
        public bool PicturesLocked;
        public bool TextLocked;
        public Point OriginPoint;
        public Point LastPoint;
        public Point PrevPoint;
        public Point MinPoint;
        public Point MaxPoint;
        public Point PanStart;
        public Point PanEnd;
        public BitmapImage IconZoomIn;
        public BitmapImage IconZoomOut;
        public BitmapImage IconRotateLeft;
        public BitmapImage IconRotateRight;
        public BitmapImage IconFit;
        public BitmapImage IconDelete;
        public BitmapImage PatternTile;
        public BitmapImage IconPrint;
        public BitmapImage IconHelp;
        public bool IsAnimating;
        public double StartRotation;
        public double ScaleY;
        public int ZoomLevel;
        public bool HasOverlay;
        public ArrayList UndoStack;
        public ArrayList LowerValues;
        public abstract Cell CreateCell();
        public abstract void RebuildGrid(bool keepCellCount);
        public abstract void GrowGrid();
        public abstract void ShrinkGrid();
        public abstract void DropImages(Point point, double scaleX, double scaleY, List<int> selection);
        public abstract Dictionary<string, string> GenerateLayout(BackgroundWorker worker);
        public abstract void RenderLayer(ContainerVisual visual, double scaleX, double scaleY, bool isPreview);
        public abstract void OnMouseDown(CollageVisualHost collagePreview, Point point, double scaleX, double scaleY, MouseButtonEventArgs e);
        public abstract void OnMouseMove(CollageVisualHost collagePreview, Point point, double scaleX, double scaleY);
        public abstract void OnMouseUp(CollageVisualHost collagePreview, Point point, double scaleX, double scaleY, MouseButtonEventArgs e);
        public abstract void RenderTiles(ContainerVisual visual, double scaleX, double scaleY, double offsetX, double offsetY, bool isPreview, BackgroundWorker worker, double width, double height);
        public abstract void CropSelectedImage();
        public abstract void SetSelectedImageAlignment(double zoom, ImageAlignment alignment);
        /// <summary>
        /// LayersByName, UndoStack, LowerValues, ActiveToolbar and SeriesType are not assigned here
        /// and stay null until set elsewhere.
        /// </summary>
        public AnnotationBase() 
        {
            Items = new ArrayList();
            ImageCache = new Dictionary<string, BitmapImage>();
            Attributes = new Dictionary<string, ImageAlignment>();
            Height = PlacedItem.GetRowCount();
            Width = PlacedItem.GetColumnCount();
            Resolution = PackedData.ReadInt(17420);
            Mode = (Phase)PackedData.ReadInt(17424);
            // A negative length read here makes the array allocation throw.
            ImageBytes = new byte[PackedData.ReadInt(17428)];
            BackgroundImage = null;
            CachedBitmap = null;
            // Each value is cast to byte unchecked, so only its low eight bits survive, and 300
            // becomes 44. The arguments are alpha, red, green, blue in that order.
            BackgroundColor = Color.FromArgb((byte)PackedData.ReadInt(17432), (byte)PackedData.ReadInt(17436), (byte)PackedData.ReadInt(17440), (byte)PackedData.ReadInt(17444));
            BackgroundMode = (Choice)PackedData.ReadInt(17448);
            Children = new ArrayList();
            EntriesById = new Dictionary<int, Cell>();
            IsLocked = PackedData.ReadInt(17452) != 0;
            IsReadOnly = PackedData.ReadInt(17456) != 0;
            PageCount = PackedData.ReadInt(17460);
            Frames = new Dictionary<int, CachedItem>();
            Keys = new List<int>();
            VisibilityById = new Dictionary<int, bool>();
            NotGenerated = PackedData.ReadInt(17464) != 0;
            IsDirty = PackedData.ReadInt(17468) != 0;
            SelectedImageIndex = PackedData.ReadInt(17472);
            CurrentIndex = PackedData.ReadInt(17476);
            IsDragging = PackedData.ReadInt(17480) != 0;
            HasHighlight = PackedData.ReadInt(17484) != 0;
            DragMode = (Rank)PackedData.ReadInt(17488);
            ShowGrid = PackedData.ReadInt(17492) != 0;
            PicturesLocked = PackedData.ReadInt(17496) != 0;
            TextLocked = PackedData.ReadInt(17500) != 0;
            // The Uri constructor throws if a string is not a valid URI, and that aborts
            // construction of the whole object.
            IconZoomIn = new BitmapImage(new Uri(StringTable.GetString(28009)));
            IconZoomOut = new BitmapImage(new Uri(StringTable.GetString(28124)));
            IconRotateLeft = new BitmapImage(new Uri(StringTable.GetString(28229)));
            IconRotateRight = new BitmapImage(new Uri(StringTable.GetString(28324)));
            IconFit = new BitmapImage(new Uri(StringTable.GetString(28433)));
            IconDelete = new BitmapImage(new Uri(StringTable.GetString(28540)));
            PatternTile = new BitmapImage(new Uri(StringTable.GetString(28635)));
            IconPrint = new BitmapImage(new Uri(StringTable.GetString(28765)));
            IconHelp = new BitmapImage(new Uri(StringTable.GetString(28901)));
            IsAnimating = PackedData.ReadInt(17504) != 0;
            ZoomLevel = PackedData.ReadInt(17508);
            MinPoint = new Point(PackedData.ReadDouble(17512), PackedData.ReadDouble(17520));
            MaxPoint = new Point(PackedData.ReadDouble(17528), PackedData.ReadDouble(17536));
            PanEnd = new Point(PackedData.ReadDouble(17544), PackedData.ReadDouble(17552));
            PanStart = new Point(PackedData.ReadDouble(17560), PackedData.ReadDouble(17568));
            return;
        }
        public RenderTargetBitmap RenderScaledBitmap()
        {
            int i5, i4;

            // The sides are scaled by the ratio of Height to Width, so the bitmap keeps
            // the collage's proportions. The arithmetic runs in double and is truncated to int
            // only once at the end. RenderTargetBitmap rejects sizes below 1, so both bases must
            // be positive. Equal sides take the second branch.
            if (Width > Height)
            {
                i5 = PackedData.ReadInt(15268);
                i4 = (int)(i5 * (Height * PackedData.ReadDouble(15272) / Width));
            }
            else
            {
                i4 = PackedData.ReadInt(15280);
                i5 = (int)(i4 * (Width * PackedData.ReadDouble(15284) / Height));
            }

            // i5 is passed as the pixel width and i4 as the pixel height.
            RenderTargetBitmap rtb = new RenderTargetBitmap(i5, i4, PackedData.ReadDouble(15292), PackedData.ReadDouble(15300), PixelFormats.Default);
            return rtb;
        }
        /// <summary>
        /// Only two BackgroundMode values have their own code, and every other value falls through to
        /// the last one.
        /// </summary>
        public int GetBackgroundModeIndex() 
        {
            if ((int)BackgroundMode == PackedData.ReadInt(15308))
            {
                return PackedData.ReadInt(15312);
            }
            else
            {
                if ((int)BackgroundMode == PackedData.ReadInt(15316))
                {
                    return PackedData.ReadInt(15320);
                }
                else
                {
                    return PackedData.ReadInt(15324);
                }
            }
        }
        /// <summary>
        /// Builds the whole set on each call, and an override of CollectVisibleNames changes this
        /// count as well.
        /// </summary>
        public virtual int CountDistinctNames() 
        {
            return CollectVisibleNames().Count;
        }
        public virtual HashSet<string> CollectVisibleNames() 
        {
            HashSet<string> names = new HashSet<string>();
            // When NotGenerated is set, the set stays empty, so CountDistinctNames returns 0.
            // Cells sharing a name count once, and a null Name is kept as one entry.
            if (NotGenerated == false) 
            {
                foreach (Cell cell in EntriesById.Values)
                {
                    if (cell.IsExcluded() == false)
                    {
                        names.Add(cell.Name);
                    }
                }
            }
            return names;
        }
        
        /// <summary>
        /// Counts every cell, excluded ones too, unlike CountDistinctNames.
        /// </summary>
        public virtual int CountEntries() 
        {
            return EntriesById.Count;
        }
        public virtual void ResetState() 
        {
            NotGenerated = PackedData.ReadInt(15328) != 0;
            ClearSelectionIndices();
            EntriesById.Clear();
            Frames.Clear();
            // The constructor never creates LayersByName, so it can still be null here.
            if (LayersByName != null)
            {
                LayersByName.Clear();
            }

            return;
        }
        /// <summary>
        /// Euclidean distance, for example (0,0) to (3,4) gives 5.
        /// </summary>
        public double MeasureDistance(Point from, Point to)
        {
            double num2 = to.X - from.X;
            double num1 = to.Y - from.Y;
            return Math.Sqrt(num2 * num2 + num1 * num1);
        }
        public void ClearSelectionIndices()
        {
            SelectedImageIndex = PackedData.ReadInt(15332);
            CurrentIndex = PackedData.ReadInt(15336);
            return;
        }
        public void ClearSelectedImage()
        {
            SelectedImageIndex = PackedData.ReadInt(15340);
            return;
        }
        public void ClearSelectedItem()
        {
            CurrentIndex = PackedData.ReadInt(15344);
            return;
        }
        public int FindHitIndex(Point point, double scaleX, double scaleY)
        {
            // The index counts down, so Children later in the list are tested first and win where
            // items overlap. Every child must be a CanvasItem or the cast throws.
            for (int i = Children.Count - PackedData.ReadInt(15348); i >= PackedData.ReadInt(15356); i -= PackedData.ReadInt(15352))
            {
                CanvasItem lay = (CanvasItem)Children[i];
                if (lay.HitTest(point, scaleX, scaleY, Width, Height) == true) 
                {
                    return i;
                }
            }
            // Returned when no child is hit, so callers must tell it apart from a real index.
            return PackedData.ReadInt(15360);
        }
        /// <summary>
        /// Returns the items in random order. Items is copied into a working list, and each
        /// pass takes a random element out of that copy, so no element is drawn twice. Items itself
        /// is left unchanged. With three items, the draws come from 3, then 2, then 1 remaining.
        /// </summary>
        public ArrayList ShuffleItems()
        {
            ArrayList remaining = new ArrayList(Items.Count);
            ArrayList list2;
            foreach (object obj2 in Items)
            {
                remaining.Add(obj2);
            }
            list2 = new ArrayList(Items.Count);
            for (int i = PackedData.ReadInt(15364); i < Items.Count; i += PackedData.ReadInt(15368))
            {
                int j = GeometryHelper.RandomIndex(remaining.Count);
                list2.Add(remaining[j]);
                remaining.RemoveAt(j);
            }
            return list2;
        }
    }
}
