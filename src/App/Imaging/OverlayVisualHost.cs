/*
 * Hosts a private VisualCollection parented to this element and leaves drawing to the owner
 * window's RenderContent, passing that collection and two values derived from this element; child
 * count and lookup read the same collection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Imaging
{
    public class OverlayVisualHost : FrameworkElement
    {
        public MainWindow3 Owner;

        private VisualCollection visuals;

        public OverlayVisualHost()
        {
            visuals = new VisualCollection(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Rendering is skipped entirely while Owner is null.
            if (Owner != null)
            {
                Owner.RenderContent(visuals, SelfHolder015.CallStatic(this), SharedInstanceHolder52.CallStatic(this));
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return SelfHolder077.Call(visuals);
            }
        }

        /// <summary>
        /// Indexes come from WPF within the count reported above.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return SelfHolder121.Call(visuals, index);
        }
    }
}
