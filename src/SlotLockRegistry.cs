using System.Collections.Generic;

namespace OrdemDoArtesao
{
    /// <summary>
    /// The player's slots locked with Alt+L, kept in place when the player's inventory is sorted.
    /// </summary>
    internal static class SlotLockRegistry
    {
        private static readonly HashSet<GridPosition> Locked = new HashSet<GridPosition>();

        /// <summary>
        /// Returns true when the slot is now locked, false when it was unlocked.
        /// </summary>
        internal static bool Toggle(GridPosition slot)
        {
            if (Locked.Remove(slot)) return false;
            Locked.Add(slot);
            return true;
        }

        internal static void ReserveInside(int width, int height, HashSet<int> reserved)
        {
            foreach (GridPosition slot in Locked)
                if (slot.X >= 0 && slot.X < width && slot.Y >= 0 && slot.Y < height) reserved.Add(slot.Key(width));
        }
    }
}
