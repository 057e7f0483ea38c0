/*
 * Hosts a VisualCollection for MainWindow to fill. On each render pass it asks Main to rebuild the
 * zoomed picture visuals at the element's current size, and the child overrides expose that
 * collection to WPF's visual tree.
 */
using System.Windows;
using System.Windows.Media;

namespace Collage
{
    public class CollageRenderHost : FrameworkElement
    {
        public MainWindow Main;

        private VisualCollection visuals;

        public CollageRenderHost()
        {
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Main is assigned from outside; until it is set, a render pass leaves the collection
            // unchanged.
            if (Main != null)
            {
                Main.BuildZoomedPictureVisual(visuals, base.ActualWidth, base.ActualHeight);
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return visuals.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }
    }
}
