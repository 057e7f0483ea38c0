/*
 * Computes the outline of one cell in a tiled mosaic grid for five layouts chosen by
 * FiveLevelMode: flat-topped hexagons, pointy-topped hexagons, squares, diamonds and alternating
 * triangles. BuildVertices places the cell's corner points from its row and column, and uses
 * MosaicGenerator's row and column extents to center the whole grid inside width by height. The
 * inset variants pull those corners inward with OffsetCorners. The geometry and bounds methods
 * then turn the point lists into WPF geometries or rectangles through AppUtilities. The methods
 * that do this work are static and keep no shared state, so they can be called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Collage
{
    /// <summary>
    /// Derives from CellBase but keeps no instance state of its own; its state methods only forward
    /// to the base.
    /// </summary>
    internal class HexShapeFactory : CellBase
    {
        public HexShapeFactory()
        {
        }

        public HexShapeFactory(string name) : base(name)
        {
        }

        /// <summary>
        /// Bounding rectangle of the cell's corners with no inset applied; GetInsetBounds gives the
        /// inset version.
        /// </summary>
        public static Rect GetBounds(double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            return AppUtilities.GetBounds(BuildVertices(size, width, height, rows, columns, row, column, shape));
        }

        /// <summary>
        /// Returns the corners in order around the outline as boxed Point values; a shape value
        /// outside the five handled cases yields an empty list. The terms (width - columnsWidth) /
        /// 2 and (height - rowsHeight) / 2 shift every cell by the same margin, so the grid as a
        /// whole is centered in the given area.
        /// </summary>
        public static ArrayList BuildVertices(double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            double rowsHeight = MosaicGenerator.GetHeightForRows(rows, size, shape);
            double columnsWidth = MosaicGenerator.GetWidthForColumns(columns, size, shape);
            ArrayList arrayList = new ArrayList();
            if (shape == FiveLevelMode.Value0)
            {
                // Flat-topped hexagon of side size, with x at its top-left corner; columns step
                // 1.5 * size and each row index steps down half a hexagon height (sqrt(3)/2 *
                // size). For column 0, x = 0.5 * size, so the left vertex at x - 0.5 * size lands
                // exactly on the centering margin.
                double columnFactor = 0.5 + 1.5 * column;
                double x = size * columnFactor + (width - columnsWidth) / 2.0;
                double y = Math.Sqrt(3.0) * row * size * 0.5 + (height - rowsHeight) / 2.0;
                Point topLeft = new Point(x, y);
                Point topRight = new Point(x + size, y);
                Point right = new Point(x + 1.5 * size, y + 0.5 * Math.Sqrt(3.0) * size);
                Point bottomRight = new Point(x + size, y + Math.Sqrt(3.0) * size);
                Point bottomLeft = new Point(x, y + Math.Sqrt(3.0) * size);
                Point left = new Point(x - 0.5 * size, y + 0.5 * Math.Sqrt(3.0) * size);
                arrayList.Add(topLeft);
                arrayList.Add(topRight);
                arrayList.Add(right);
                arrayList.Add(bottomRight);
                arrayList.Add(bottomLeft);
                arrayList.Add(left);
            }
            else if (shape == FiveLevelMode.Value1)
            {
                // Pointy-topped hexagon, with x at the top vertex and so at its horizontal center;
                // columns step half a hexagon width (sqrt(3)/2 * size) and rows step 1.5 * size.
                // Column 0 puts the upper-left and lower-left corners on the centering margin.
                double columnFactor = 0.5 * column + 0.5;
                double x = columnFactor * Math.Sqrt(3.0) * size + (width - columnsWidth) / 2.0;
                double y = row * size * 1.5 + (height - rowsHeight) / 2.0;
                Point top = new Point(x, y);
                Point upperRight = new Point(x + size * Math.Sqrt(3.0) * 0.5, y + 0.5 * size);
                Point lowerRight = new Point(x + size * Math.Sqrt(3.0) * 0.5, y + 1.5 * size);
                Point bottom = new Point(x, y + 2.0 * size);
                Point lowerLeft = new Point(x - size * Math.Sqrt(3.0) * 0.5, y + 1.5 * size);
                Point upperLeft = new Point(x - size * Math.Sqrt(3.0) * 0.5, y + 0.5 * size);
                arrayList.Add(top);
                arrayList.Add(upperRight);
                arrayList.Add(lowerRight);
                arrayList.Add(bottom);
                arrayList.Add(lowerLeft);
                arrayList.Add(upperLeft);
            }
            else if (shape == FiveLevelMode.Value2)
            {
                // Square on the same anchor as the flat-topped hexagon, with side sqrt(3) * size
                // equal to that hexagon's height. Shifting x left by (side - size) / 2 centers it
                // on the hexagon: with size 10 the side is about 17.32, the shift about 3.66, and
                // the square's center stays at x + 5.
                double columnFactor = 0.5 + 1.5 * column;
                double x = size * columnFactor + (width - columnsWidth) / 2.0;
                double y = Math.Sqrt(3.0) * row * size * 0.5 + (height - rowsHeight) / 2.0;
                double side = Math.Sqrt(3.0) * size;
                x -= (side - size) / 2.0;
                Point topLeft = new Point(x, y);
                Point topRight = new Point(x + side, y);
                Point bottomRight = new Point(x + side, y + side);
                Point bottomLeft = new Point(x, y + side);
                arrayList.Add(topLeft);
                arrayList.Add(topRight);
                arrayList.Add(bottomRight);
                arrayList.Add(bottomLeft);
            }
            else if (shape == FiveLevelMode.Value3)
            {
                // Diamond with edges of length size, x at the top vertex and both width and height
                // sqrt(2) * size. Columns and rows both step half that diagonal, about 0.707 *
                // size.
                double columnFactor = 0.5 * column + 0.5;
                double x = columnFactor * Math.Sqrt(2.0) * size + (width - columnsWidth) / 2.0;
                double y = row * size * (1.0 / Math.Sqrt(2.0)) + (height - rowsHeight) / 2.0;
                Point top = new Point(x, y);
                Point right = new Point(x + size * Math.Sqrt(2.0) * 0.5, y + size * Math.Sqrt(2.0) * 0.5);
                Point bottom = new Point(x, y + size * Math.Sqrt(2.0));
                Point left = new Point(x - size * Math.Sqrt(2.0) * 0.5, y + size * Math.Sqrt(2.0) * 0.5);
                arrayList.Add(top);
                arrayList.Add(right);
                arrayList.Add(bottom);
                arrayList.Add(left);
            }
            else if (shape == FiveLevelMode.Value4)
            {
                // Triangles of side size alternate in direction: when row and column have the same
                // parity the triangle has a flat top edge and points down, otherwise it points up.
                // Math.Abs keeps negative indices working, since in C# -1 % 2 is -1. Both branches
                // start their left extent at 0.5 * column * size; row 0, column 1 is mixed parity,
                // so it points up with its apex at x = size and its base from 0.5 * size to 1.5 *
                // size.
                if (Math.Abs(column % 2) == 0 && Math.Abs(row % 2) == 0 || (Math.Abs(column % 2) == 1 && Math.Abs(row % 2) == 1))
                {
                    double x = 0.5 * column * size + (width - columnsWidth) / 2.0;
                    double y = Math.Sqrt(3.0) * 0.5 * row * size + (height - rowsHeight) / 2.0;
                    Point topLeft = new Point(x, y);
                    Point topRight = new Point(x + size, y);
                    Point bottom = new Point(x + 0.5 * size, y + size * Math.Sqrt(3.0) * 0.5);
                    arrayList.Add(topLeft);
                    arrayList.Add(topRight);
                    arrayList.Add(bottom);
                }
                else
                {
                    double x = 0.5 * size * (1 + column) + (width - columnsWidth) / 2.0;
                    double y = Math.Sqrt(3.0) * 0.5 * row * size + (height - rowsHeight) / 2.0;
                    Point top = new Point(x, y);
                    Point bottomRight = new Point(x + 0.5 * size, y + size * Math.Sqrt(3.0) * 0.5);
                    Point bottomLeft = new Point(x - 0.5 * size, y + size * Math.Sqrt(3.0) * 0.5);
                    arrayList.Add(top);
                    arrayList.Add(bottomRight);
                    arrayList.Add(bottomLeft);
                }
            }
            return arrayList;
        }

        /// <summary>
        /// Corners pulled in by inset; OffsetCorners decides how far each corner moves.
        /// </summary>
        public static ArrayList BuildInsetVertices(double inset, double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildVertices(size, width, height, rows, columns, row, column, shape);
            return OffsetCorners(inset, vertices);
        }

        /// <summary>
        /// Applies two offsets in turn. An offset keeps edge directions and corner angles, so while
        /// no edge collapses the result matches a single offset by inset + secondInset.
        /// </summary>
        public static ArrayList BuildDoubleInsetVertices(double inset, double secondInset, double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildVertices(size, width, height, rows, columns, row, column, shape);
            return OffsetCorners(secondInset, OffsetCorners(inset, vertices));
        }

        /// <summary>
        /// Moves each corner along its angle bisector so that it ends up distance away from both
        /// neighboring edges; for a convex outline a positive distance moves inward and a negative
        /// one outward. An empty list gives an empty list. Corners must be distinct and not
        /// collinear with their neighbors, since a zero edge length or a zero bisector divides by
        /// zero and yields non-finite coordinates.
        /// </summary>
        public static ArrayList OffsetCorners(double distance, ArrayList corners)
        {
            ArrayList arrayList = new ArrayList();
            for (int i = 0; i < corners.Count; i++)
            {
                // Neighbors wrap around: the first corner's previous point is the last corner, and
                // the last corner's next point is the first.
                Point previous = (Point)corners[(i - 1 + corners.Count) % corners.Count];
                Point current = (Point)corners[i % corners.Count];
                Point next = (Point)corners[(i + 1) % corners.Count];
                double toPrevious = AppUtilities.GetDistance(previous, current);
                double toNext = AppUtilities.GetDistance(current, next);
                double across = AppUtilities.GetDistance(previous, next);
                // Interior angle from the law of cosines on the triangle previous-current-next,
                // then halved; a square corner is 90 degrees, so halfAngle is 45 degrees.
                double halfAngle = Math.Acos((toPrevious * toPrevious + toNext * toNext - across * across) / (2.0 * toPrevious * toNext)) / 2.0;
                double previousX = (previous.X - current.X) / toPrevious;
                double previousY = (previous.Y - current.Y) / toPrevious;
                double nextX = (next.X - current.X) / toNext;
                double nextY = (next.Y - current.Y) / toNext;
                // The sum of the two unit edge vectors points along the bisector, into the
                // corner's interior angle.
                double bisectorX = previousX + nextX;
                double bisectorY = previousY + nextY;
                double bisectorLength = Math.Sqrt(bisectorX * bisectorX + bisectorY * bisectorY);
                // Scaling the bisector to distance / sin(halfAngle) places the corner distance
                // away from each edge. With distance 2, a square corner moves about 2.83 (2 in x
                // and 2 in y), a regular hexagon corner (120 degrees) about 2.31, and an
                // equilateral triangle corner (60 degrees) 4.
                bisectorX = bisectorX / bisectorLength * (distance / Math.Sin(halfAngle));
                bisectorY = bisectorY / bisectorLength * (distance / Math.Sin(halfAngle));
                arrayList.Add(new Point(current.X + bisectorX, current.Y + bisectorY));
            }
            return arrayList;
        }

        /// <summary>
        /// Outline after both insets. The square layout becomes an ellipse fitted to the inset
        /// square's bounds, which is a circle. The other layouts become polygons, and the value
        /// passed to CreatePolygonGeometry is reduced by secondInset.
        /// </summary>
        public static System.Windows.Media.Geometry CreateInsetGeometry(double inset, double secondInset, double size, double radius, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildDoubleInsetVertices(inset, secondInset, size, width, height, rows, columns, row, column, shape);
            if (shape == FiveLevelMode.Value2)
            {
                return new EllipseGeometry(AppUtilities.GetBounds(vertices));
            }
            return AppUtilities.CreatePolygonGeometry(vertices, radius - secondInset);
        }

        /// <summary>
        /// Like CreateInsetGeometry but with a single inset, and radius is passed through
        /// unchanged.
        /// </summary>
        public static System.Windows.Media.Geometry CreateOffsetGeometry(double inset, double size, double radius, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildInsetVertices(inset, size, width, height, rows, columns, row, column, shape);
            if (shape == FiveLevelMode.Value2)
            {
                return new EllipseGeometry(AppUtilities.GetBounds(vertices));
            }
            return AppUtilities.CreatePolygonGeometry(vertices, radius);
        }

        /// <summary>
        /// Cell outline with no inset, passing 0.0 to CreatePolygonGeometry; the square layout
        /// still becomes a circle.
        /// </summary>
        public static System.Windows.Media.Geometry CreateGeometry(double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildVertices(size, width, height, rows, columns, row, column, shape);
            if (shape == FiveLevelMode.Value2)
            {
                return new EllipseGeometry(AppUtilities.GetBounds(vertices));
            }
            return AppUtilities.CreatePolygonGeometry(vertices, 0.0);
        }

        /// <summary>
        /// Bounds after both insets, the same vertices CreateInsetGeometry uses for the polygon
        /// layouts.
        /// </summary>
        public static Rect GetInsetBounds(double inset, double secondInset, double size, double width, double height, int rows, int columns, int row, int column, FiveLevelMode shape)
        {
            ArrayList vertices = BuildDoubleInsetVertices(inset, secondInset, size, width, height, rows, columns, row, column, shape);
            return AppUtilities.GetBounds(vertices);
        }

        /// <summary>
        /// Adds nothing of its own and returns the same dictionary the base filled.
        /// </summary>
        public override Dictionary<object, object> SaveState(Dictionary<object, object> data)
        {
            base.SaveState(data);
            return data;
        }

        public override void LoadState(Dictionary<object, object> data)
        {
            base.LoadState(data);
        }
    }
}
