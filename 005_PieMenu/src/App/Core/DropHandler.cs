using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Overlay;
using PieMenu.Model;

namespace App.Core
{
    // Stores a canvas selection as a new snippet button of a pie.
    internal static class DropHandler
    {
        // Serialises the selection, asks for the button's label, and inserts the button into the
        // named pie of the live library at the target; then saves the library.
        public static void Handle(Form owner, int ownerId, string pieName, SourceFactory target, GH_Document doc, List<IGH_DocumentObject> objs)
        {
            // Nothing is stored without a target, a document and at least one object, and no
            // message is shown.
            if (target == null || doc == null || objs == null || objs.Count == 0)
            {
                return;
            }

            var button = new PieButton();
            try
            {
                List<ComponentRef> components;
                // A serialisation failure stops here, before the label prompt, so neither the
                // library nor the pie is touched.
                button.Snippet = SnippetSerializer.SerializeSnippet(doc, objs, out components);
                button.Components = components;
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
                MessageBox.Show(owner, ResourceStrings.Strings.SnippetFailed() + exception.Message, pieName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string label = InputPromptForm.Prompt(owner, ResourceStrings.Strings.DropTitlePrefix() + pieName,
                ResourceStrings.Strings.LabelColumn(), button.DefaultLabel);
            // Null only on cancel; a blank entry arrives as an empty string and is kept as the
            // label.
            if (label == null)
            {
                return;
            }

            button.Label = label;
            PieLibrary library = LibrarySettings.Library;
            // The pie is looked up after the prompt and may be gone by then; the button is then
            // dropped and the drop is only logged.
            PieDefinition pie = library.Find(pieName);
            if (pie == null)
            {
                App.Dialogs.Logger.LogMessage("No pie named " + pieName);
                return;
            }

            // Changes the live library in place, so if the save below fails the button stays in
            // memory but not on disk.
            Insert(pie, target, button);
            try
            {
                LibrarySettings.Save(library);
            }
            catch (Exception exception)
            {
                App.Dialogs.Logger.LogException(exception);
            }

            // Runs even when the save failed.
            ViewRefresher.Refresh();
        }

        // A new plain group when the sector is free; else the end of the row, or a new last
        // row when the row is gone.
        private static void Insert(PieDefinition pie, SourceFactory target, PieButton button)
        {
            // The group is found by the target's direction; a free sector gets a new group with
            // one row.
            PieGroup group = pie.GroupAt(target.Direction());
            if (group == null)
            {
                pie.Groups.Add(new PieGroup
                {
                    Slot = target.Direction(),
                    Rows = { new List<PieButton> { button } },
                });
            }
            else if (!target.IsNewGroup() && target.Row() < group.Rows.Count)
            {
                // A stale or too-large row index falls through to a new row instead of throwing.
                group.Rows[target.Row()].Add(button);
            }
            else
            {
                group.Rows.Add(new List<PieButton> { button });
            }
        }
    }
}
