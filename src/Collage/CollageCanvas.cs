/*
 * Hosts drawing visuals that its Renderer rebuilds on each render pass at the element's current
 * size, and exposes them to WPF as this element's visual children.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
namespace Collage
{
	public class CollageCanvas : FrameworkElement
	{
		protected override void OnRender(DrawingContext drawingContext)
		{
			if (this.Renderer != null)
			{
				this.Renderer.BuildZoomedPictureVisual(this.visuals, base.ActualWidth, base.ActualHeight);
			}
		}
		protected override int VisualChildrenCount
		{
			get
			{
				return this.visuals.Count;
			}
		}

		protected override Visual GetVisualChild(int index)
		{
			return this.visuals[index];
		}

		public MainWindow Renderer;
		private VisualCollection visuals;

		public CollageCanvas()
		{
			// Passing this element as parent makes each visual added to the collection a child of
			// this element.
			this.visuals = new VisualCollection(this);
		}

	}
}
