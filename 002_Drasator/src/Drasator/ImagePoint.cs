namespace Drasator
{
    /// <summary>
    /// A pixel position in an image, X the column and Y the row.
    /// </summary>
    public struct ImagePoint
    {
        public int X;

        public int Y;
    }
}
