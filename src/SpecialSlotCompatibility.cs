using System;

namespace OrdemDoArtesao
{
    internal static class SpecialSlotCompatibility
    {
        private const int StandardRows = 4;

        /// <summary>
        /// Rows past the standard four are special slots that other plug-ins add to the player's
        /// inventory. With a height of 5, rows 0 to 3 are sortable.
        /// </summary>
        internal static int GetSortableRows(int height) => Math.Min(height, StandardRows);
    }
}
