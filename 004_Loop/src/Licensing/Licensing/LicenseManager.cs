using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using App.Resources;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;

using Rhino;

using WinFormsMenuItem = System.Windows.Forms.ToolStripMenuItem;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;

namespace Licensing;

internal static class LicenseManager {
    private const string LicenceMenuName = "mnuAS_00_Licence";
    private const string UpdateMenuName = "mnuAS_00_Update";

    private static Timer? RefreshTimer;

    public static void Initialize() {
        G.y = static () => Instances.ComponentServer.Libraries
            .FirstOrDefault(static z => z.Assembly == typeof(LicenseManager).Assembly)?.Location;
        if (ClaimFlag(StringTable.LoadString103())) {
            J.G();

            var interval = TimeSpan.FromHours(1);
            RefreshTimer = new Timer(static _ => J.G(), null, interval, interval);
            _ = Task.Run(static () => n.A());
        }

        f.A(static z => {
            AddMenuItems(z);
            if (!RhinoApp.IsRunningHeadless && !J.c() && ClaimFlag(StringTable.LoadString233()) && IsNewVersion()) {
                ShowLicenceDialog(z);
            }
        }, 0);
    }

    private static bool IsNewVersion() {
        string z = typeof(LicenseManager).Assembly.GetName().Version?.ToString(3) ?? StringTable.LoadString5();
        GH_SettingsServer aa = Instances.Settings;
        if (aa.GetValue(StringTable.LoadString104(), StringTable.LoadString5()) == z) {
            return false;
        }
        aa.SetValue(StringTable.LoadString104(), z);
        aa.WritePersistentSettings();
        return true;
    }

    private static bool ClaimFlag(string z) {
        var aa = AppDomain.CurrentDomain;
        lock (typeof(AppDomain)) {
            if (aa.GetData(z) is not null) {
                return false;
            }
            aa.SetData(z, true);
            return true;
        }
    }

    public static void ShowLicenceDialog(System.Windows.Forms.IWin32Window? z = null) {
        using var aa = new O();
        aa.ShowDialog(z ?? Instances.DocumentEditor);
    }

    private static void AddMenuItems(GH_DocumentEditor z) {
        var editor = z;
        var menu = f.A(editor);

        if (menu is null || menu.DropDownItems.ContainsKey(StringTable.LoadString105())) return;

        var licenceItem = new WinFormsMenuItem(StringTable.LoadString106()) { Name = StringTable.LoadString105() };
        licenceItem.Click += (s, args) => ShowLicenceDialog(editor);
        menu.DropDownItems.Insert(Math.Min(1, menu.DropDownItems.Count), licenceItem);

        var updateItem = new WinFormsMenuItem { Name = StringTable.LoadString107(), Visible = false };
        updateItem.Click += static (s, args) => {
            if (n.A(J.C())) {
                OpenUrl(J.B());
                return;
            }
            RhinoApp.RunScript(StringTable.LoadString234(), false);
        };
        menu.DropDownItems.Insert(menu.DropDownItems.IndexOf(licenceItem) + 1, updateItem);

        menu.DropDownOpening += (s, args) => {
            i state = J.C();
            licenceItem.Text = StringTable.LoadString235() + (state.ai == DataFormat.Gamma ? StringTable.LoadString236() : state.aK.TrimEnd('.')) + StringTable.LoadString237();

            string? update = n.a(state);
            updateItem.Visible = update is not null;
            updateItem.Text = update ?? StringTable.LoadString5();
        };
    }

    private static void OpenUrl(string z) {
        try {
            Process.Start(new ProcessStartInfo(z) { UseShellExecute = true });
        } catch (Exception ex) {
            WinFormsMessageBox.Show(ex.Message, StringTable.LoadString7());
        }
    }

    public static void RunOnUiThread(Action z) {
        if (J.c()) {
            z();
            return;
        }
        var callback = z;
        ZoneScheduler.A(() => {
            var delayTimer = new System.Windows.Forms.Timer { Interval = 2_000 };
            delayTimer.Tick += (s, args) => {
                if (!J.c()) return;

                delayTimer.Stop(); delayTimer.Dispose();
                try {
                    callback();
                } catch (Exception ex) {
                    ErrorLogger.A(ex);
                }
            };
            delayTimer.Start();
        });
    }

    public static bool CheckLicence(GH_ActiveObject z) {
        i aa = J.C();
        if (aa.A()) {
            return true;
        }
        z.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
            StringTable.LoadString108() + aa.aK + StringTable.LoadString109());
        return false;
    }
}
