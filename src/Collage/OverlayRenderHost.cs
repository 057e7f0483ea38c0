/*
 * Hosts a VisualCollection that MainWindow rebuilds as the fit-to-view picture visuals on each
 * render pass, sized to the element. The child overrides expose that collection to WPF's visual
 * tree.
 */
using System.Windows;
using System.Windows.Media;

namespace Collage
{
    public class OverlayRenderHost : FrameworkElement
    {
        public MainWindow Main;

        private VisualCollection visuals;

        public OverlayRenderHost()
        {
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Main is assigned from outside; until it is set, a render pass leaves the collection
            // unchanged.
            if (Main != null)
            {
                Main.BuildFitPictureVisual(visuals, base.ActualWidth, base.ActualHeight);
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
