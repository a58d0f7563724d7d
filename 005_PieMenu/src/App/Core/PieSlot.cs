using PieMenu.Model;

namespace App.Core
{
    // Where a dragged group or button is to go: the kind of drop, the sector, and the group and
    // buttons involved (any of them may be null).
    internal sealed class PieSlot
    {
        private readonly Marker owner;
        private readonly PieDirection direction;
        private readonly PieGroup group;
        private readonly PieButton button;
        private readonly PieButton alternate;

        public PieSlot(Marker owner, PieDirection direction, PieGroup group, PieButton button, PieButton alternate)
        {
            this.owner = owner;
            this.direction = direction;
            this.group = group;
            this.button = button;
            this.alternate = alternate;
        }

        public Marker Owner() => owner;

        public PieDirection Direction() => direction;

        public PieGroup Group() => group;

        public PieButton Button() => button;

        public PieButton AlternateButton() => alternate;
    }
}
