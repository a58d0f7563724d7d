using System;
using System.Collections.Generic;
using System.Linq;
using PieMenu.Model;

namespace App.Core
{
    // Moves a group to another sector, and any item between groups and rows.
    internal static class PieLayoutEditor
    {
        // Applies a placement request and returns the sector the moved item or group ends
        // up in, or null when the request cannot be applied.
        public static PieDirection? PlaceButton(PieDefinition pie, PieSlot request)
        {
            // A First request moves a whole group, so no item needs to be found.
            if (request.Kind() == Marker.First)
            {
                if (request.Group() == null)
                {
                    return null;
                }

                // Any group already on that direction swaps into the old slot, so the requested
                // direction is always where this group ends up.
                MoveGroupToSlot(pie, request.Group(), request.Direction());
                return request.Direction();
            }

            PieButton selected = request.Button();
            PieGroup source = selected == null
                ? null
                : pie.Groups.FirstOrDefault(group => group.Buttons.Contains(selected));
            // A null item, or one in no group of this pie, gives null before anything is removed.
            if (source == null)
            {
                return null;
            }

            // A lone item sent to a new sector takes its whole group along.
            if (request.Kind() == Marker.Second && source.Buttons.Count() == 1)
            {
                MoveGroupToSlot(pie, source, request.Direction());
                return request.Direction();
            }

            List<PieButton> targetRow = null;
            PieGroup target = null;
            // The target's group and row are resolved before the selected item is taken out, so a
            // failed lookup leaves the layout unchanged.
            if (request.TargetButton() != null)
            {
                target = pie.Groups.FirstOrDefault(
                    group => group.Buttons.Contains(request.TargetButton()));
                targetRow = target != null
                    ? target.Rows.FirstOrDefault(row => row.Contains(request.TargetButton()))
                    : null;
                if (target == null || targetRow == null)
                {
                    return null;
                }
            }

            // An item goes into a row beside another item, and into an existing group only.
            if ((request.TargetButton() == selected && (request.Kind() == Marker.Fifth || request.Kind() == Marker.Sixth))
                || (request.Kind() == Marker.Seventh && pie.GroupAt(request.Direction()) == null))
            {
                return null;
            }

            // Every check that can return null runs before this point, so a refused request never
            // half-applies. Remove drops only the first match in each row.
            foreach (List<PieButton> row in source.Rows)
            {
                row.Remove(selected);
            }

            switch (request.Kind())
            {
                case Marker.Second:
                    pie.Groups.Add(new PieGroup
                    {
                        Slot = request.Direction(),
                        Title = source.IsPlain ? null : ResourceStrings.Strings.NewGroupTitle(),
                        Rows = { new List<PieButton> { selected } },
                    });
                    break;

                case Marker.Seventh:
                    pie.GroupAt(request.Direction())?.Rows.Add(new List<PieButton> { selected });
                    break;

                case Marker.Third:
                case Marker.Fourth:
                    // Prune runs only after the switch, so a target row emptied by the removal
                    // above still has its index here.
                    int rowIndex = target.Rows.IndexOf(targetRow);
                    target.Rows.Insert(
                        request.Kind() == Marker.Third ? rowIndex : rowIndex + 1,
                        new List<PieButton> { selected });
                    break;

                case Marker.Fifth:
                case Marker.Sixth:
                    // The target differs from the selected item here, so it is still in the row
                    // after the removal. Example: row [A, B, C] with A placed after C gives [B, C]
                    // and index 1, so A goes in at 2 and the row is [B, C, A].
                    int index = targetRow.IndexOf(request.TargetButton());
                    targetRow.Insert(
                        request.Kind() == Marker.Fifth ? index : index + 1,
                        selected);
                    break;
            }

            // Only the source can have lost items, and its group is deleted when its last item
            // left.
            Prune(pie, source);
            // The group is looked up again because the item may now be in a new group or in the
            // target's group rather than at the requested direction.
            return pie.Groups.FirstOrDefault(gr => gr.Buttons.Contains(selected))?.Slot;
        }

        // Moves a group to another sector, swapping with the group already there. The
        // moved group keeps its items, so only the slots change.
        public static void MoveGroupToSlot(PieDefinition pie, PieGroup group, PieDirection direction)
        {
            // A null group or an unchanged slot is a no-op.
            if (group == null || direction == group.Slot)
            {
                return;
            }

            PieGroup displaced = pie.GroupAt(direction);
            if (displaced != null)
            {
                // The displaced group takes the old slot before it is overwritten. Example: moving
                // from 2 to 6 while X sits on 6 puts X on 2.
                displaced.Slot = group.Slot;
            }

            group.Slot = direction;
        }

        // Removes an item, deleting its group when that group is left with nothing.
        public static bool RemoveButton(PieDefinition pie, PieButton target)
        {
            PieGroup group = pie.Groups.FirstOrDefault(gr => gr.Buttons.Contains(target));
            if (group == null)
            {
                return false;
            }

            // Every row is searched, because the lookup only reports the group.
            foreach (List<PieButton> row in group.Rows)
            {
                row.Remove(target);
            }

            Prune(pie, group);
            return true;
        }

        // Drops emptied rows, and the group itself when no row is left.
        private static void Prune(PieDefinition pie, PieGroup group)
        {
            group.Rows.RemoveAll(row => row.Count == 0);
            if (group.Rows.Count == 0)
            {
                pie.Groups.Remove(group);
            }
        }
    }
}
