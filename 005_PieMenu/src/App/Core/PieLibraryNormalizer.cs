using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PieMenu.Model;

namespace App.Core
{
    // Makes a deserialized library safe to run and lists what a user should be told.
    internal static class PieLibraryNormalizer
    {
        // Repairs a deserialized library in place: trims names, adds the collections the
        // contract omits when empty, and drops entries that cannot work at run time.
        public static void Normalize(PieLibrary library)
        {
            if (library.Pies == null)
            {
                library.Pies = new List<PieDefinition>();
            }

            // A null entry cannot be saved or drawn, so it leaves at load.
            library.Pies.RemoveAll(pie => pie == null);

            foreach (PieDefinition pie in library.Pies)
            {
                // Trimming matters because pies are later matched by name, ignoring case.
                pie.Name = string.IsNullOrWhiteSpace(pie.Name) ? "Untitled pie" : pie.Name.Trim();

                if (pie.Groups == null)
                {
                    pie.Groups = new List<PieGroup>();
                }

                // A slot that is not defined cannot be drawn.
                pie.Groups.RemoveAll(group => group == null || !PieDirections.IsDefined(group.Slot));

                foreach (PieGroup group in pie.Groups)
                {
                    if (group.Rows == null)
                    {
                        group.Rows = new List<List<PieButton>>();
                    }

                    // Null rows are skipped here and removed just below.
                    foreach (List<PieButton> row in group.Rows.Where(row => row != null))
                    {
                        row.RemoveAll(button => button == null);
                        foreach (PieButton button in row)
                        {
                            if (button.Label == null)
                            {
                                button.Label = string.Empty;
                            }
                            if (button.Components == null)
                            {
                                button.Components = new List<ComponentRef>();
                            }

                            // A reference survives if it has either an Id or a Name; only one with
                            // both blank is dropped.
                            button.Components.RemoveAll(reference => reference == null
                                || (string.IsNullOrWhiteSpace(reference.Id)
                                    && string.IsNullOrWhiteSpace(reference.Name)));
                        }
                    }

                    // This also drops rows that became empty when their null items were removed.
                    group.Rows.RemoveAll(row => row == null || row.Count == 0);
                }

                // A group without rows has nothing to draw but would still hold its sector,
                // and two groups on one slot would overdraw each other and leave one unreachable.
                pie.Groups.RemoveAll(group => group.Rows.Count == 0);
                // Empty groups are removed first, so they cannot claim a slot ahead of a later
                // group that has items. After that the first group in list order keeps the slot.
                // Example: groups on 3, 3 and 5 keep the first 3 and the 5.
                var occupied = new HashSet<PieDirection>();
                pie.Groups.RemoveAll(group => !occupied.Add(group.Slot));
            }
        }

        // Lists triggers without a main key, enabled pies sharing a chord, items without an
        // action and components that cannot be resolved.
        public static List<string> BuildWarnings(PieLibrary library)
        {
            var warnings = new List<string>();
            // The first enabled pie with a chord claims it, and each later enabled pie with that
            // chord gets a warning naming the claimant. Disabled pies neither claim nor conflict.
            var claimedChords = new Dictionary<Keys, string>();

            foreach (PieDefinition pie in library.Pies)
            {
                if (!string.IsNullOrWhiteSpace(pie.Trigger))
                {
                    Keys chord = pie.TriggerChord;
                    // A chord without a main key is reported once and is not checked for
                    // conflicts.
                    if (!KeyChords.HasMainKey(chord))
                    {
                        warnings.Add(ResourceStrings.Strings.InvalidTriggerStart() + pie.Name
                            + ResourceStrings.Strings.InvalidTriggerMiddle() + pie.Trigger
                            + ResourceStrings.Strings.InvalidTriggerEnd());
                    }
                    else
                    {
                        string owner;
                        if (pie.Enabled && claimedChords.TryGetValue(chord, out owner))
                        {
                            warnings.Add(KeyChords.FormatChord(chord)
                                + ResourceStrings.Strings.ChordConflictPart1() + owner
                                + ResourceStrings.Strings.ChordConflictPart2() + pie.Name
                                + ResourceStrings.Strings.ChordConflictPart3() + owner
                                + ResourceStrings.Strings.ChordConflictPart4());
                        }
                        else if (pie.Enabled)
                        {
                            claimedChords[chord] = pie.Name;
                        }
                    }
                }

                foreach (PieButton button in pie.Groups.SelectMany(group => group.Buttons))
                {
                    // Components are checked only on items that have an action, so an item gets at
                    // most one no-action warning.
                    if (!button.HasAction)
                    {
                        warnings.Add(ResourceStrings.Strings.ButtonWarningStart() + DisplayLabel(button)
                            + ResourceStrings.Strings.ButtonWarningInPie() + pie.Name
                            + ResourceStrings.Strings.NoActionWarningEnd());
                    }
                    else
                    {
                        foreach (ComponentRef reference in button.Components
                            .Where(reference => ButtonIconLoader.FindProxy(reference) is null))
                        {
                            warnings.Add(ResourceStrings.Strings.ButtonWarningStart() + DisplayLabel(button)
                                + ResourceStrings.Strings.ButtonWarningInPie() + pie.Name
                                + ResourceStrings.Strings.MissingComponentWarningMiddle()
                                + (reference.Name ?? reference.Id)
                                + ResourceStrings.Strings.MissingComponentWarningEnd());
                        }
                    }
                }
            }

            return warnings;
        }

        // The item's own label, else its default label.
        private static string DisplayLabel(PieButton button)
        {
            if (!string.IsNullOrWhiteSpace(button.Label))
            {
                return button.Label;
            }

            return button.DefaultLabel;
        }
    }
}
