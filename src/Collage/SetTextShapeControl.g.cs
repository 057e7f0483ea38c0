#pragma warning disable 1591

namespace Collage {
    
    
    /// <summary>
    /// PreviewCanvas
    /// </summary>
    public class PreviewCanvas : System.Windows.FrameworkElement {
        
        public TextShapeWindow ShapeWindow;
        
        private System.Windows.Media.VisualCollection visuals;
        
        public PreviewCanvas() {
            this.visuals = new System.Windows.Media.VisualCollection(this);
        }
        
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
            if (this.ShapeWindow != null) {
                this.visuals.Clear();
                System.Windows.Rect fitRect = ((MainWindow)this.ShapeWindow.Owner).ComputeFitRect(new System.Windows.Rect(0, 0, this.ActualWidth, this.ActualHeight));
                System.Windows.Media.DrawingVisual visual = new System.Windows.Media.DrawingVisual();
                System.Windows.Media.DrawingContext context = visual.RenderOpen();
                context.DrawRectangle(System.Windows.Media.Brushes.White, null, fitRect);
                context.DrawImage(((MainWindow)this.ShapeWindow.Owner).RenderTextShape(), fitRect);
                context.Close();
                this.visuals.Add(visual);
            }
        }
        
        protected override int VisualChildrenCount {
            get {
                return this.visuals.Count;
            }
        }
        
        protected override System.Windows.Media.Visual GetVisualChild(int index) {
            return this.visuals[index];
        }
    }
}

#pragma warning restore 1591
