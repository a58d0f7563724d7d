using PieMenu.Model;

namespace App.Core
{
    // Where a dragged group or button is to go: the kind of drop, the sector, and the group and
    // buttons involved (any of them may be null).
    internal sealed class PieSlot
    {
        private readonly Marker kind;
        private readonly PieDirection direction;
        private readonly PieGroup group;
        private readonly PieButton button;
        private readonly PieButton target;

        public PieSlot(Marker kind, PieDirection direction, PieGroup group, PieButton button, PieButton target)
        {
            this.kind = kind;
            this.direction = direction;
            this.group = group;
            this.button = button;
            this.target = target;
        }

        public Marker Kind() => kind;

        public PieDirection Direction() => direction;

        public PieGroup Group() => group;

        public PieButton Button() => button;

        public PieButton TargetButton() => target;
    }
}
