namespace Collage
{
    /// <summary>
    /// Plain row and column pair; the constructor stores values without any range check.
    /// </summary>
    internal class Dimensions
    {
        public int Row;

        public int Column;

        public Dimensions(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }
}
