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
        private const string MergeKey = "Alravio.WireFlow.Merge";
        private const string KnifeKey = "Alravio.WireFlow.Knife";
        private const string ChainKnifeKey = "Alravio.WireFlow.ChainKnife";

        public static bool IsMergeEnabled() => Instances.Settings.GetValue(MergeKey, true);

        public static bool IsKnifeEnabled() => Instances.Settings.GetValue(KnifeKey, true);

        public static bool IsChainKnifeEnabled() => Instances.Settings.GetValue(ChainKnifeKey, true);

        private static void Set(string key, bool value)
        {
            Instances.Settings.SetValue(key, value);
            Instances.Settings.WritePersistentSettings();
        }

        public static void AddMenuItems(GH_DocumentEditor editor)
        {
            ToolStripMenuItem gestures = new ToolStripMenuItem("Wire gestures", Palette.WordmarkImage(Status.Active, 16));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem("Merge (Ctrl+Shift+right-drag)", IsMergeEnabled, value => Set(MergeKey, value),
                "Right-drag across objects to wire their outputs into a new Merge component"));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem("Knife (Alt+right-drag)", IsKnifeEnabled, value => Set(KnifeKey, value),
                "Right-drag across wires to cut them"));
            gestures.DropDownItems.Add(MenuInstaller.CreateToggleMenuItem("Relay (Shift+right-drag)", IsChainKnifeEnabled, value => Set(ChainKnifeKey, value),
                "Right-drag across wires to route them through a relay, one per source"));
            MenuInstaller.InsertSortedMenuItem(editor, MenuInstaller.MenuSlot.Third, gestures);
        }
    }
}
