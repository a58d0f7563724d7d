/*
 * Three gesture switches, each a boolean in the Grasshopper settings under a key from StringTable,
 * defaulting to true when unset. Set writes the value and persists the settings straight away.
 * AddMenuItems builds a submenu with one toggle for each gesture, using the matching getter and a
 * setter bound to that gesture's key, and inserts it into the editor's third menu slot.
 */
using System.Windows.Forms;
using App.Data;
using Grasshopper;
using Grasshopper.GUI;
using Resources;

namespace WireFlow.Plugin
{
    // The three gesture toggles: kept in the Grasshopper settings, switched from the suite menu.
    internal static class Settings
    {
        /// <summary>
        /// The keys are read once, when the class is first used, and the getters and setters share
        /// them.
        /// </summary>
        private static readonly string MergeKey = StringTable.Text126();
        private static readonly string KnifeKey = StringTable.Text127();
        private static readonly string RelayKey = StringTable.Text128();

        public static bool IsMergeEnabled() => Instances.Settings.GetValue(MergeKey, true);

        public static bool IsKnifeEnabled() => Instances.Settings.GetValue(KnifeKey, true);

        public static bool IsRelayEnabled() => Instances.Settings.GetValue(RelayKey, true);

        private static void Set(string key, bool value)
        {
            Instances.Settings.SetValue(key, value);
            // Persisting on every change means a toggle survives even if the host does not save
            // its settings on exit.
            Instances.Settings.WritePersistentSettings();
        }

        public static void AddMenuItems(GH_DocumentEditor editor)
        {
            // The 16 px icon comes from the palette's bitmap cache, so it is the same object other
            // callers get.
            ToolStripMenuItem gestures = new ToolStripMenuItem(StringTable.Text129(), Palette.WordmarkImage(Status.Active, 16));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem(StringTable.Text130(), IsMergeEnabled, value => Set(MergeKey, value),
                StringTable.Text131()));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem(StringTable.Text132(), IsKnifeEnabled, value => Set(KnifeKey, value),
                StringTable.Text133()));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem(StringTable.Text134(), IsRelayEnabled, value => Set(RelayKey, value),
                StringTable.Text135()));
            MenuInstaller.InsertSortedMenuItem(editor, MenuInstaller.MenuSlot.Third, gestures);
        }
    }
}
