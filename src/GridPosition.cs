/*
 * Holds an immutable X/Y cell and flattens it to a row-major index; (2, 1) with width 5 gives 7.
 */
#pragma warning disable S3218

namespace OrdemDoArtesao
{
    internal struct GridPosition
    {
        internal readonly int X;
        internal readonly int Y;

        internal GridPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        internal int Key(int width) => (Y * width) + X;
    }
}
