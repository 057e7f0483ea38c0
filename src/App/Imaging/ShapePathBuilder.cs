/*
 * Computes the corner points of one grid cell's polygon and turns them into WPF Geometry or Rect
 * values; the inputs are a cell size, the drawing area, the row and column counts, the cell's row
 * and column, and a ModeKind. BuildPoints is the only place corners are made. Every other static
 * method calls it first, then either uses the list as it is or passes it once or twice through
 * BuildArcPoints, which moves each corner along a direction taken from its two neighbours. The
 * Create...Geometry methods pick one of two GeometryHelper routes, depending on whether mode
 * equals a packed constant. The class declares no fields, and its instance members only forward to
 * Cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace App.Imaging
{
    /// <summary>
    /// All shape logic is static and works only on its arguments, so calls need no instance and no
    /// set-up order; the inherited Cell behaviour is reached through the two constructors and the
    /// state overrides.
    /// </summary>
    internal class ShapePathBuilder : Cell
    {
        public ShapePathBuilder()
        {
        }

        /// <summary>
        /// Passes name unchanged to the Cell constructor and adds nothing of its own.
        /// </summary>
        public ShapePathBuilder(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Rebuilds the corner list on every call and nothing is cached, so the Rect always matches
        /// what BuildPoints gives for the same arguments.
        /// </summary>
        public static Rect ComputeBounds(double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            return GeometryHelper.cbbb9fbfae530df93174419302b5d204a(BuildPoints(size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode));
        }

        /// <summary>
        /// Each call returns a new list whose corners are added in a fixed walking order per
        /// branch. That order matters, because BuildArcPoints treats neighbouring entries as
        /// adjacent corners of a closed polygon.
        /// </summary>
        public static ArrayList BuildPoints(double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            // gridHeight comes from rowCount and gridWidth from columnCount, both scaled by size
            // and mode. Every branch subtracts them from the area size, so the whole grid moves
            // with any space left over.
            double gridHeight = ContourLayer.ComputeEdgeStart(rowCount, size, mode);
            double gridWidth = ContourLayer.ComputeEdgeEnd(columnCount, size, mode);
            ArrayList points = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
            double left;
            double top;
            // The branches are tested in order. The first compares mode to the literal 0 and the
            // rest compare it to packed integers. A mode that matches none of them returns the
            // list from Holder107 with no corners added by this method.
            if (mode == 0)
            {
                // left grows linearly with column in steps of size times a packed factor. The term
                // after the plus is the leftover width (areaWidth − gridWidth) divided by a packed
                // constant.
                left = size * (PackedData.ReadDouble(13324) + PackedData.ReadDouble(13332) * column) + (areaWidth - gridWidth) / PackedData.ReadDouble(13340);
                // top depends only on row, scaled by size and by two packed factors; row 0 gives
                // just the leftover-height term.
                top = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13348)) * row * size * PackedData.ReadDouble(13356) + (areaHeight - gridHeight) / PackedData.ReadDouble(13364);
                // Six corners are built here: two share the line at top, the third, fourth and
                // fifth sit further down, and the sixth is placed to the left of left.
                Point first = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref first, left, top);
                Point second = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref second, left + size, top);
                Point third = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref third, left + PackedData.ReadDouble(13372) * size, top + PackedData.ReadDouble(13380) * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13388)) * size);
                Point fourth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref fourth, left + size, top + SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13396)) * size);
                Point fifth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref fifth, left, top + SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13404)) * size);
                Point sixth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref sixth, left - PackedData.ReadDouble(13412) * size, top + PackedData.ReadDouble(13420) * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13428)) * size);
                // The corners are appended in the order they were built, so the polygon is walked
                // first → sixth and closes back to first.
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, first);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, second);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, third);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, fourth);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, fifth);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, sixth);
            }
            else if ((int)mode == PackedData.ReadInt(13436))
            {
                // Unlike the first branch, the column term is multiplied by a value taken from
                // SingletonHolder003 before size is applied, so these cells are spaced differently
                // across a row.
                double hexLeft = (PackedData.ReadDouble(13440) * column + PackedData.ReadDouble(13448)) * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13456)) * size + (areaWidth - gridWidth) / PackedData.ReadDouble(13464);
                // hexTop scales row linearly by size and one packed factor and has no
                // SingletonHolder003 term, unlike top in the first branch.
                double hexTop = row * size * PackedData.ReadDouble(13472) + (areaHeight - gridHeight) / PackedData.ReadDouble(13480);
                Point first = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref first, hexLeft, hexTop);
                Point second = new Point();
                // The second and third corners are offset to the right of hexLeft, the fifth and
                // sixth to the left, and the fourth sits straight below first at hexLeft.
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref second, hexLeft + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13488)) * PackedData.ReadDouble(13496), hexTop + PackedData.ReadDouble(13504) * size);
                Point third = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref third, hexLeft + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13512)) * PackedData.ReadDouble(13520), hexTop + PackedData.ReadDouble(13528) * size);
                Point fourth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref fourth, hexLeft, hexTop + PackedData.ReadDouble(13536) * size);
                Point fifth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref fifth, hexLeft - size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13544)) * PackedData.ReadDouble(13552), hexTop + PackedData.ReadDouble(13560) * size);
                Point sixth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref sixth, hexLeft - size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13568)) * PackedData.ReadDouble(13576), hexTop + PackedData.ReadDouble(13584) * size);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, first);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, second);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, third);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, fourth);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, fifth);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, sixth);
            }
            else if ((int)mode == PackedData.ReadInt(13592))
            {
                // squareLeft and squareTop are computed the same way as left and top in the first
                // branch, but from their own packed constants.
                double squareLeft = size * (PackedData.ReadDouble(13596) + PackedData.ReadDouble(13604) * column) + (areaWidth - gridWidth) / PackedData.ReadDouble(13612);
                double squareTop = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13620)) * row * size * PackedData.ReadDouble(13628) + (areaHeight - gridHeight) / PackedData.ReadDouble(13636);
                // side is derived from size, so the square can be wider or narrower than one
                // column step.
                double side = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13644)) * size;
                // Moving squareLeft by (side − size) divided by a packed constant keeps a resized
                // square anchored to its column slot rather than to the slot's left edge.
                squareLeft -= (side - size) / PackedData.ReadDouble(13652);
                // Corners run top-left, top-right, bottom-right, bottom-left. With WPF's downward
                // y axis that traces the square clockwise on screen.
                Point topLeft = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref topLeft, squareLeft, squareTop);
                Point topRight = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref topRight, squareLeft + side, squareTop);
                Point bottomRight = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref bottomRight, squareLeft + side, squareTop + side);
                Point bottomLeft = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref bottomLeft, squareLeft, squareTop + side);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, topLeft);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, topRight);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, bottomRight);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, bottomLeft);
            }
            else if ((int)mode == PackedData.ReadInt(13660))
            {
                // diamondLeft spaces columns like hexLeft in the hexagon branch, but with its own
                // packed constants.
                double diamondLeft = (PackedData.ReadDouble(13664) * column + PackedData.ReadDouble(13672)) * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13680)) * size + (areaWidth - gridWidth) / PackedData.ReadDouble(13688);
                // The row step here divides a packed constant by a SingletonHolder003 value, which
                // differs from the hexagon branch's plain linear step.
                double diamondTop = row * size * (PackedData.ReadDouble(13696) / SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13704))) + (areaHeight - gridHeight) / PackedData.ReadDouble(13712);
                // Four corners: first and third share diamondLeft and differ only in y, while
                // second lies to the right and fourth to the left.
                Point first = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref first, diamondLeft, diamondTop);
                Point second = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref second, diamondLeft + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13720)) * PackedData.ReadDouble(13728), diamondTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13736)) * PackedData.ReadDouble(13744));
                Point third = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref third, diamondLeft, diamondTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13752)));
                Point fourth = new Point();
                SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref fourth, diamondLeft - size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13760)) * PackedData.ReadDouble(13768), diamondTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13776)) * PackedData.ReadDouble(13784));
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, first);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, second);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, third);
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, fourth);
            }
            else if ((int)mode == PackedData.ReadInt(13792))
            {
                // pointsUp picks one of the two triangle layouts below for this cell, from packed
                // remainder tests on column and row.
                bool pointsUp;
                // If either processed remainder is non-zero, the inner test decides. Only when
                // both are zero does the constant at 13824 fix the orientation.
                if (AsterHolder.c1e2335350c6377d02a94d53c8e8c9c13(column % PackedData.ReadInt(13796)) != 0 || AsterHolder.c1e2335350c6377d02a94d53c8e8c9c13(row % PackedData.ReadInt(13800)) != 0)
                {
                    // When the column remainder matches the packed value, the row remainder
                    // decides the orientation; any other column remainder falls back to a packed
                    // constant.
                    if (AsterHolder.c1e2335350c6377d02a94d53c8e8c9c13(column % PackedData.ReadInt(13804)) == PackedData.ReadInt(13808))
                        pointsUp = AsterHolder.c1e2335350c6377d02a94d53c8e8c9c13(row % PackedData.ReadInt(13812)) == PackedData.ReadInt(13816);
                    else
                        pointsUp = PackedData.ReadInt(13820) != 0;
                }
                else
                {
                    pointsUp = PackedData.ReadInt(13824) != 0;
                }

                if (pointsUp)
                {
                    // Cells of this orientation step across by a packed multiple of size per
                    // column. Nearby cells can therefore share edges, since each one's width is
                    // size.
                    double triangleLeft = PackedData.ReadDouble(13828) * column * size + (areaWidth - gridWidth) / PackedData.ReadDouble(13836);
                    double triangleTop = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13844)) * PackedData.ReadDouble(13852) * row * size + (areaHeight - gridHeight) / PackedData.ReadDouble(13860);
                    Point first = new Point();
                    // The first two corners lie on the line at triangleTop, size apart; the third
                    // is offset from first in both x and y.
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref first, triangleLeft, triangleTop);
                    Point second = new Point();
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref second, triangleLeft + size, triangleTop);
                    Point third = new Point();
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref third, triangleLeft + PackedData.ReadDouble(13868) * size, triangleTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13876)) * PackedData.ReadDouble(13884));
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, first);
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, second);
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, third);
                }
                else
                {
                    // A packed integer is added to column before the sum is scaled. This shifts
                    // triangles of this orientation by a fixed number of column steps compared
                    // with the other branch.
                    double triangleLeft = PackedData.ReadDouble(13892) * size * (PackedData.ReadInt(13900) + column) + (areaWidth - gridWidth) / PackedData.ReadDouble(13904);
                    double triangleTop = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13912)) * PackedData.ReadDouble(13920) * row * size + (areaHeight - gridHeight) / PackedData.ReadDouble(13928);
                    Point first = new Point();
                    // The first corner is at (triangleLeft, triangleTop). The other two share a y
                    // offset: one lies to the right of triangleLeft and one to the left.
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref first, triangleLeft, triangleTop);
                    Point second = new Point();
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref second, triangleLeft + PackedData.ReadDouble(13936) * size, triangleTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13944)) * PackedData.ReadDouble(13952));
                    Point third = new Point();
                    SingletonHolder0282.c1e2335350c6377d02a94d53c8e8c9c13(ref third, triangleLeft - PackedData.ReadDouble(13960) * size, triangleTop + size * SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(PackedData.ReadDouble(13968)) * PackedData.ReadDouble(13976));
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, first);
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, second);
                    SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, third);
                }
            }

            // The caller owns the returned list; nothing in this class keeps a reference to it.
            return points;
        }

        /// <summary>
        /// Moves every corner once by offset and keeps the same number and order of corners that
        /// BuildPoints produced.
        /// </summary>
        public static ArrayList BuildArcPath(double offset, double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildPoints(size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            return BuildArcPoints(offset, points);
        }

        /// <summary>
        /// Applies BuildArcPoints twice: first with offset, then with extraOffset on the already
        /// moved corners. The second pass works on the new geometry, so its directions can differ
        /// from those of the first.
        /// </summary>
        public static ArrayList BuildCurvePath(double offset, double extraOffset, double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildPoints(size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            return BuildArcPoints(extraOffset, BuildArcPoints(offset, points));
        }

        /// <summary>
        /// Treats points as a closed ring and returns one moved point per visited index in the same
        /// order. Consecutive points must be distinct, since with doubles a zero edge length gives
        /// NaN or infinity rather than an exception.
        /// </summary>
        public static ArrayList BuildArcPoints(double distance, ArrayList points)
        {
            ArrayList result = Holder107.c1e2335350c6377d02a94d53c8e8c9c13();
            // The start index, step and count are read at run time; only the count comes from
            // points itself.
            for (int index = PackedData.ReadInt(13984); index < SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(points); index += PackedData.ReadInt(14012))
            {
                // Adding the count before taking the remainder keeps the previous index
                // non-negative at the start of the ring, so the first corner's neighbour wraps to
                // the last one.
                Point previous = (Point)SingletonHolder0162.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, (index - PackedData.ReadInt(13988) + SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(points)) % SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(points));
                Point current = (Point)SingletonHolder0162.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, index % SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(points));
                Point next = (Point)SingletonHolder0162.cb7165ea8d6e2d44b82f0e32b5e976cf5(points, (index + PackedData.ReadInt(13992)) % SingletonHolder019.cb7165ea8d6e2d44b82f0e32b5e976cf5(points));
                double toPrevious = GeometryHelper.c121c34d635c910941d034acee5f8aa4f(previous, current);
                double toNext = GeometryHelper.c121c34d635c910941d034acee5f8aa4f(current, next);
                double across = GeometryHelper.c121c34d635c910941d034acee5f8aa4f(previous, next);
                // The argument combines the squared distances to previous and next with the
                // squared chord between them. The result is divided by a packed constant to give
                // halfAngle.
                double halfAngle = SingletonHolder0752.c1e2335350c6377d02a94d53c8e8c9c13((toPrevious * toPrevious + toNext * toNext - across * across) / (PackedData.ReadDouble(13996) * toPrevious * toNext)) / PackedData.ReadDouble(14004);
                // Each direction term divides a coordinate difference by the matching edge
                // distance, so longer edges do not pull the shift harder than shorter ones.
                double previousDirX = (SingletonHolder0972.c1e2335350c6377d02a94d53c8e8c9c13(ref previous) - SingletonHolder0972.c1e2335350c6377d02a94d53c8e8c9c13(ref current)) / toPrevious;
                double previousDirY = (SharedHolder116.c1e2335350c6377d02a94d53c8e8c9c13(ref previous) - SharedHolder116.c1e2335350c6377d02a94d53c8e8c9c13(ref current)) / toPrevious;
                double nextDirX = (SingletonHolder0972.c1e2335350c6377d02a94d53c8e8c9c13(ref next) - SingletonHolder0972.c1e2335350c6377d02a94d53c8e8c9c13(ref current)) / toNext;
                double nextDirY = (SharedHolder116.c1e2335350c6377d02a94d53c8e8c9c13(ref next) - SharedHolder116.c1e2335350c6377d02a94d53c8e8c9c13(ref current)) / toNext;
                // The shift direction is the sum of the two per-edge terms. It becomes zero when
                // previous and next lie in exactly opposite directions from current, which then
                // makes length zero.
                double shiftX = previousDirX + nextDirX;
                double shiftY = previousDirY + nextDirY;
                double length = SingletonHolder003.c1e2335350c6377d02a94d53c8e8c9c13(shiftX * shiftX + shiftY * shiftY);
                // The direction is normalised by length and scaled by distance divided by a value
                // from halfAngle, so sharper corners move further for the same distance.
                shiftX = shiftX / length * (distance / SingletonHolder120.c1e2335350c6377d02a94d53c8e8c9c13(halfAngle));
                shiftY = shiftY / length * (distance / SingletonHolder120.c1e2335350c6377d02a94d53c8e8c9c13(halfAngle));
                // A new Point is appended; the input list and its points are left unchanged.
                SelfHolder064.cb7165ea8d6e2d44b82f0e32b5e976cf5(result, new Point(SingletonHolder0972.c1e2335350c6377d02a94d53c8e8c9c13(ref current) + shiftX, SharedHolder116.c1e2335350c6377d02a94d53c8e8c9c13(ref current) + shiftY));
            }

            return result;
        }

        /// <summary>
        /// Corner points come from the two-pass curve path. The radius passed on is cornerRadius −
        /// extraOffset, which compensates for the second pass.
        /// </summary>
        public static Geometry CreateCurveGeometry(double offset, double extraOffset, double size, double cornerRadius, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildCurvePath(offset, extraOffset, size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            // For the mode equal to the packed value at 14016, the geometry is built from the Rect
            // that GeometryHelper derives from the points, not from the points themselves.
            if ((int)mode == PackedData.ReadInt(14016))
                return SingletonHolder040.c1e2335350c6377d02a94d53c8e8c9c13(GeometryHelper.cbbb9fbfae530df93174419302b5d204a(points));
            else
                return GeometryHelper.cd9899abadfbfc00fff0e13c90887a4cc(points, cornerRadius - extraOffset);
        }

        /// <summary>
        /// Same routing as CreateCurveGeometry, but over one offset pass, with cornerRadius passed
        /// through unchanged.
        /// </summary>
        public static Geometry CreateArcGeometry(double offset, double size, double cornerRadius, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildArcPath(offset, size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            if ((int)mode == PackedData.ReadInt(14020))
                return SingletonHolder040.c1e2335350c6377d02a94d53c8e8c9c13(GeometryHelper.cbbb9fbfae530df93174419302b5d204a(points));
            else
                return GeometryHelper.cd9899abadfbfc00fff0e13c90887a4cc(points, cornerRadius);
        }

        /// <summary>
        /// Works on the raw corners with no offset pass. The non-matching route uses a packed
        /// constant radius instead of a caller value.
        /// </summary>
        public static Geometry CreateOutlineGeometry(double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildPoints(size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            if ((int)mode == PackedData.ReadInt(14024))
                return SingletonHolder040.c1e2335350c6377d02a94d53c8e8c9c13(GeometryHelper.cbbb9fbfae530df93174419302b5d204a(points));
            else
                return GeometryHelper.cd9899abadfbfc00fff0e13c90887a4cc(points, PackedData.ReadDouble(14028));
        }

        /// <summary>
        /// Uses the same two passes as CreateCurveGeometry, so the Rect matches the curve
        /// geometry's corner points.
        /// </summary>
        public static Rect ComputeCurveBounds(double offset, double extraOffset, double size, double areaWidth, double areaHeight, int rowCount, int columnCount, int row, int column, ModeKind mode)
        {
            ArrayList points = BuildCurvePath(offset, extraOffset, size, areaWidth, areaHeight, rowCount, columnCount, row, column, mode);
            return GeometryHelper.cbbb9fbfae530df93174419302b5d204a(points);
        }

        /// <summary>
        /// Adds no entries of its own and returns the same dictionary instance that was passed in,
        /// after Cell has filled it.
        /// </summary>
        public override Dictionary<System.Object, System.Object> SaveState(Dictionary<System.Object, System.Object> state)
        {
            base.SaveState(state);
            return state;
        }

        /// <summary>
        /// Restores only what Cell reads; this class has no fields to restore.
        /// </summary>
        public override void RestoreState(Dictionary<System.Object, System.Object> state)
        {
            base.RestoreState(state);
        }
    }
}
