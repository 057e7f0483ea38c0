/*
 * Draws a thumbnail of a ShapeDrawingWindow's shapes into a DrawingVisual that this element keeps
 * as its visual child. OnRender rebuilds that visual each time it runs with Shape set, and the
 * VisualChildrenCount and GetVisualChild overrides expose the children collection so WPF renders
 * it. With Shape null, OnRender changes nothing and any earlier thumbnail stays.
 */
namespace App.Imaging {
    public class ShapeHost : System.Windows.FrameworkElement {
        
        public ShapeDrawingWindow Shape;
        
        private System.Windows.Media.VisualCollection children;
        
        public ShapeHost() : 
                base() {
            this.children = new System.Windows.Media.VisualCollection(this);
        }
        
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
            if ((this.Shape != null)) {
                // if this is called, then remove the children
                this.children.Clear();
                // The crop rectangle comes from the owning window, which must be a MainWindow3 or
                // the cast throws, and is based on the element's current size.
                System.Windows.Rect cropRect = ((MainWindow3)(this.Shape.Owner)).ComputeCropRect(new System.Windows.Rect(PackedData.ReadDouble(1524), PackedData.ReadDouble(1532), this.ActualWidth, this.ActualHeight));
                System.Windows.Media.DrawingVisual thumbnailVisual = new System.Windows.Media.DrawingVisual();
                System.Windows.Media.DrawingContext ctdc = thumbnailVisual.RenderOpen();
                try {
                    // Clip to a rounded rectangle
                    ctdc.PushClip(new System.Windows.Media.RectangleGeometry(cropRect, PackedData.ReadDouble(1540), PackedData.ReadDouble(1548)));
                    // Fill the background
                    ctdc.DrawGeometry(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(((byte)(PackedData.ReadInt(1556))), ((byte)(PackedData.ReadInt(1560))), ((byte)(PackedData.ReadInt(1564))), ((byte)(PackedData.ReadInt(1568))))), null, new System.Windows.Media.RectangleGeometry(cropRect));
                    // Draw the shapes in the thumbnail
                    this.Shape.RenderShapes(ctdc, cropRect);
                    // Outline the brush position in the thumbnail.
                    System.Windows.Rect rectangleInThumbnail = new System.Windows.Rect((this.Shape.LastPointX - this.Shape.BrushSize 
                                    * PackedData.ReadDouble(1572)), (this.Shape.LastPointY - this.Shape.BrushSize 
                                    * PackedData.ReadDouble(1580)), this.Shape.BrushSize, this.Shape.BrushSize);
                    // The outline is a circle of diameter BrushSize, its corner shifted from the
                    // last pointer position by BrushSize times stored factors.
                    System.Windows.Media.Geometry brushGeometry = new System.Windows.Media.EllipseGeometry(rectangleInThumbnail);
                    System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(((byte)(PackedData.ReadInt(1588))), ((byte)(PackedData.ReadInt(1592))), ((byte)(PackedData.ReadInt(1596))), ((byte)(PackedData.ReadInt(1600))))), PackedData.ReadDouble(1604));
                    ctdc.DrawGeometry(null, pen, brushGeometry);
                    // Pop undoes the PushClip so the clip stack is balanced before the context
                    // closes.
                    ctdc.Pop();
                }
                finally {
                    // Closing in finally commits what was drawn to thumbnailVisual even if a draw
                    // call throws.
                    ctdc.Close();
                }
                // Adding the visual to the collection is what makes it appear, since WPF reads
                // children through the overrides below.
                this.children.Add(thumbnailVisual);
            }
        }
        
        protected override int VisualChildrenCount {
            get {
                return this.children.Count;
            }
        }
        
        protected override System.Windows.Media.Visual GetVisualChild(int index) {
            return this.children[index];
        }
    }
}
