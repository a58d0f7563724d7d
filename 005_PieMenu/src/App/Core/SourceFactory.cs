using PieMenu.Model;

namespace App.Core
{
    // Where a selection dropped into a pie goes: a new group in a free sector, or the end of
    // a row of the group in a sector.
    internal sealed class SourceFactory
    {
        private readonly PieDirection direction;
        private readonly int row;

        private SourceFactory(PieDirection direction, int row)
        {
            this.direction = direction;
            this.row = row;
        }

        // A new group in the free sector.
        public static SourceFactory Create(PieDirection freeSlot)
        {
            return new SourceFactory(freeSlot, -1);
        }

        // The row (counted from 0) of the group in the sector.
        public static SourceFactory Create(PieDirection dir, int row)
        {
            return new SourceFactory(dir, row);
        }

        public PieDirection Direction() => direction;

        public int Row() => row;

        public bool IsNewGroup() => row < 0;
    }
}
