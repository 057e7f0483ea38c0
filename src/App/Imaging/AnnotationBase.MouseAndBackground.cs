/*
 * Routes pointer moves and releases for an annotation element, either to the element's own
 * handlers or to the snapping and processing paths, depending on the lock flags and the two index
 * values; it also limits hover to a rectangle and paints backgrounds. HandleMove and HandleRelease
 * use the same branching, and each first shifts LastPoint into PrevPoint. RenderContent fills a
 * container with a solid color or a tiled pattern, then may add the background image through
 * RenderLayer. RenderScaled reuses RenderLayer to build a bitmap whose longer side equals the
 * requested size.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    abstract partial class AnnotationBase
    {
        #region Методы для клика

        /// <summary>
        /// Routing depends on PicturesLocked, TextLocked, CurrentIndex and SelectedImageIndex, and the order of the
        /// two calls differs per branch. When both PicturesLocked and TextLocked are set, only the stored
        /// points change.
        /// </summary>
        public void HandleMove(CollageVisualHost FCC, Point clickPoint, double tempWidth_4,
                                                                        double tempHeight_4)
        {
            // PrevPoint must be copied before LastPoint is overwritten; in the other order both
            // would hold the new click point.
            PrevPoint = new Point(LastPoint.X, LastPoint.Y);
            LastPoint = new Point(clickPoint.X, clickPoint.Y);

            if (!PicturesLocked && !TextLocked)
            {
                if (CurrentIndex == 0 && SelectedImageIndex != 0)
                {
                    OnMouseMove(FCC, clickPoint, tempWidth_4, tempHeight_4);
                    // With CurrentIndex 0 the element's own handler runs first, and the snapping
                    // move follows only when SelectedImageIndex is exactly 1.
                    if (SelectedImageIndex != 1)
                        return;

                    MoveWithSnapping(FCC, clickPoint, tempWidth_4, tempHeight_4);

                    return;
                }

                // This branch is reached when CurrentIndex is not 0 or SelectedImageIndex is 0,
                // and snapping runs first. The element handler follows only when CurrentIndex is
                // 1, so CurrentIndex 2 gets snapping alone.
                MoveWithSnapping(FCC, clickPoint, tempWidth_4, tempHeight_4);
                if (CurrentIndex != 1) return;
                OnMouseMove(FCC, clickPoint, tempWidth_4, tempHeight_4);
                return;
            }
            // With only pictures locked, just the snapping path runs. With only text locked, just
            // the element handler runs.
            if (PicturesLocked && !TextLocked)
            {
                MoveWithSnapping(FCC, clickPoint, tempWidth_4, tempHeight_4);
                return;
            }
            if (TextLocked && !PicturesLocked)
            {
                OnMouseMove(FCC, clickPoint, tempWidth_4, tempHeight_4);
            }
        }
        /// <summary>
        /// The bounds check is inclusive on all four sides, so with width 200 a point at X 200
        /// still counts as hovering, while X -0.5 does not.
        /// </summary>
        public virtual void UpdateHover(CollageVisualHost FCC, Point clickPoint, double tempWidth_4, double tempHeight_4)
        {
            if (clickPoint.X >= 0)
            {
                if (clickPoint.X <= tempWidth_4)
                {
                    if (clickPoint.Y >= 0)
                    {
                        if (clickPoint.Y <= tempHeight_4)
                        {
                            OnHovered(FCC, clickPoint, tempWidth_4, tempHeight_4);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The default does nothing, so hover has an effect only in types that override this.
        /// </summary>
        public virtual void OnHovered(CollageVisualHost FCC, Point clickPoint, double width, double height)
        {
        }

        /// <summary>
        /// Follows the same routing as HandleMove, with OnMouseUp as the element handler and
        /// ProcessMouseUp as the general path. The event args are passed through unchanged.
        /// </summary>
        public void HandleRelease(CollageVisualHost FCC, Point clickPoint, double tempWidth_4, double tempHeight_4, MouseButtonEventArgs e)
        {
            PrevPoint = new Point(LastPoint.X, LastPoint.Y);
            LastPoint = new Point(clickPoint.X, clickPoint.Y);

            if (!PicturesLocked && !TextLocked)
            {
                if (CurrentIndex == 0 && SelectedImageIndex != 0)
                {
                    OnMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
                    if (SelectedImageIndex != 1)
                        return;

                    ProcessMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
                    return;
                }
                ProcessMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
                if (CurrentIndex != 1) return;
                OnMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
                return;
            }
            if (PicturesLocked && !TextLocked)
            {
                ProcessMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
                return;
            }
            if (TextLocked && !PicturesLocked)
            {
                OnMouseUp(FCC, clickPoint, tempWidth_4, tempHeight_4, e);
            }
        }
        #endregion

        #region Методы визуализации

        public void RenderContent(ContainerVisual CV, double width, double height, bool IfLorneriaTransparent)
        {
            // The color fill is drawn even when IfLorneriaTransparent is set; the pattern branch
            // is skipped in that case.
            if (BackgroundMode == Choice.Color)
            {
                DrawingVisual DV = new DrawingVisual();
                using (DrawingContext DC = DV.RenderOpen())
                {
                    DC.DrawRectangle(new SolidColorBrush(BackgroundColor), null, new Rect(0, 0, width, height));
                }
                CV.Children.Add(DV);
            }
            else if (BackgroundMode == Choice.Pattern && !IfLorneriaTransparent)
            {
                // The tile counts round up by adding one and then truncating. For width 250 and a
                // 100-wide tile, 3.5 becomes 3 columns covering 300. For width exactly 200 it
                // still gives 3, one column past the edge.
                var ww = (int)(width / PatternTile.Width + 1);
                var hh = (int)(height / PatternTile.Height + 1);
                for (int i = 0; i < ww; i++)
                {
                    for (int j = 0; j < hh; j++)
                    {
                        DrawingVisual DV = new DrawingVisual();
                        using (DrawingContext DC = DV.RenderOpen())
                        {
                            DC.DrawImage(PatternTile, new Rect(i * PatternTile.Width,
                                j * PatternTile.Height, PatternTile.Width, PatternTile.Height));
                        }
                        CV.Children.Add(DV);
                    }
                }
            }
            // The background image is layered over the fill only for NotGenerated elements that
            // have an image and are not in transparent mode, using offset 2.
            if (NotGenerated && !IfLorneriaTransparent && BackgroundImage != null)
            {
                RenderLayer(CV, width, height, 2, IfLorneriaTransparent);
            }
        }

        public void RenderLayer(ContainerVisual CV, double width, double height,
                                                                double offset, bool IfLorneriaTransparent)
        {
            // Draws over the whole area from the origin, using the element's BackgroundAlignment
            // and the caller's offset.
            DrawImage(CV, null, IfLorneriaTransparent, false, new Rect(0, 0, width, height), BackgroundAlignment, offset);
        }

        public RenderTargetBitmap RenderScaled(int size)
        {
            int pixelWidth, pixelHeight;
            // The longer side gets size and the other side keeps the aspect ratio, truncated to an
            // integer. For Width 400, Height 200 and size 100 this gives 100 by 50. Equal sides
            // take the else branch, which gives size by size.
            if (Width > Height)
            {
                pixelWidth = size;
                pixelHeight = (int)(pixelWidth * ((double)Height / Width));
            }
            else
            {
                pixelHeight = size;
                pixelWidth = (int)(pixelHeight * ((double)Width / Height));
            }

            DrawingVisual DV = new DrawingVisual();
            // A DrawingVisual is a ContainerVisual, so it can receive the layer directly, here
            // with offset 100 and transparent mode on.
            RenderLayer(DV, pixelWidth, pixelHeight, 100, true);

            RenderTargetBitmap RTB = new RenderTargetBitmap(pixelWidth, pixelHeight, AppConstants.DefaultPixelsPerInch, AppConstants.DefaultPixelsPerInch, PixelFormats.Pbgra32);
            RTB.Render(DV);
            return RTB;
        }
        #endregion

    }
}
