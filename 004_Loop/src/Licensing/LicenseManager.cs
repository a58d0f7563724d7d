/*
 * Connects licensing to the Grasshopper editor. Initialize sets a fallback for finding the
 * assembly location, then starts a background licence check and an hourly re-check, once per app
 * domain. When the editor is ready, it adds licence and update items to a menu and may show the
 * licence dialog once per new version. The menu items read their status from
 * App.Dialogs.LicenseManager each time the menu opens. RunOnUiThread defers work until a licence
 * is present, and CheckLicence adds an error to a component when the status is not active.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using App.Dialogs;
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

    /// <summary>
    /// Holds the hourly re-check timer so that it stays reachable for the life of the process.
    /// </summary>
    private static Timer? RefreshTimer;

    public static void Initialize() {
        // Finds the assembly location by matching this assembly among Grasshopper's loaded
        // libraries, and yields null when no library matches.
        LicenseCheck.LocationFallback = static () => Instances.ComponentServer.Libraries
            .FirstOrDefault(static z => z.Assembly == typeof(LicenseManager).Assembly)?.Location;
        // ClaimFlag succeeds only for the first caller in the app domain, so a second load does
        // not start another check or timer.
        if (ClaimFlag(StringTable.LoadString103())) {
            App.Dialogs.LicenseManager.StartBackgroundCheck();

            var interval = TimeSpan.FromHours(1);
            // The first re-check fires one hour after start and then every hour after that, on a
            // thread-pool thread.
            RefreshTimer = new Timer(static _ => App.Dialogs.LicenseManager.StartBackgroundCheck(), null, interval, interval);
            // The returned task is discarded, so Initialize does not wait for the update check to
            // finish.
            _ = Task.Run(static () => UpdateChecker.CheckAsync());
        }

        MenuBuilder.RunWhenReady(static z => {
            AddMenuItems(z);
            // The dialog opens only with a UI, when not licensed, for the first claimant of this
            // flag and on a changed version. IsNewVersion is tested last because it writes the
            // version to settings, and short-circuiting keeps that write from happening when an
            // earlier test fails.
            if (!RhinoApp.IsRunningHeadless && !App.Dialogs.LicenseManager.IsLicensed && ClaimFlag(StringTable.LoadString233()) && IsNewVersion()) {
                ShowLicenceDialog(z);
            }
        }, 0);
    }

    /// <summary>
    /// Compares the three-part assembly version, such as 1.2.3, with the one saved in Grasshopper
    /// settings. On a mismatch it saves and persists the new value and returns true, so the next
    /// call with the same version returns false.
    /// </summary>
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
        // Locking on the AppDomain type makes the check and the set one step across threads, so
        // two callers cannot both find the key missing.
        lock (typeof(AppDomain)) {
            if (aa.GetData(z) is not null) {
                return false;
            }
            aa.SetData(z, true);
            return true;
        }
    }

    /// <summary>
    /// The form is disposed once the modal dialog closes. When no owner is given, the document
    /// editor becomes its parent.
    /// </summary>
    public static void ShowLicenceDialog(System.Windows.Forms.IWin32Window? z = null) {
        using var aa = new LookupForm();
        aa.ShowDialog(z ?? Instances.DocumentEditor);
    }

    private static void AddMenuItems(GH_DocumentEditor z) {
        var editor = z;
        var menu = MenuBuilder.GetSeedMenu(editor);

        // Returns early when the seed menu is missing or already holds the licence item, so
        // repeated calls never add the items twice.
        if (menu is null || menu.DropDownItems.ContainsKey(StringTable.LoadString105())) return;

        var licenceItem = new WinFormsMenuItem(StringTable.LoadString106()) { Name = StringTable.LoadString105() };
        licenceItem.Click += (s, args) => ShowLicenceDialog(editor);
        // Math.Min places the item at index 1, or at index 0 when the menu is empty.
        menu.DropDownItems.Insert(Math.Min(1, menu.DropDownItems.Count), licenceItem);

        // The item starts hidden, and the DropDownOpening handler shows it only when an update
        // message exists.
        var updateItem = new WinFormsMenuItem { Name = StringTable.LoadString107(), Visible = false };
        updateItem.Click += static (s, args) => {
            // With a valid licence the item opens the activation URL. Otherwise it runs a Rhino
            // command taken from the string table.
            if (UpdateChecker.HasValidLicense(App.Dialogs.LicenseManager.CurrentStatus)) {
                OpenUrl(App.Dialogs.LicenseManager.ActivationUrl);
                return;
            }
            RhinoApp.RunScript(StringTable.LoadString234(), false);
        };
        menu.DropDownItems.Insert(menu.DropDownItems.IndexOf(licenceItem) + 1, updateItem);

        // The text is rebuilt each time the menu opens, so it reflects the status at that moment
        // rather than when the menu was built.
        menu.DropDownOpening += (s, args) => {
            LicenseState state = App.Dialogs.LicenseManager.CurrentStatus;
            // The Secondary channel shows a fixed string in place of the status message. Other
            // messages have their trailing periods trimmed before being wrapped in the prefix and
            // suffix.
            licenceItem.Text = StringTable.LoadString235() + (state.Status == Channel.Secondary ? StringTable.LoadString236() : state.Message.TrimEnd('.')) + StringTable.LoadString237();

            string? update = UpdateChecker.BuildMessage(state);
            updateItem.Visible = update is not null;
            updateItem.Text = update ?? StringTable.LoadString5();
        };
    }

    /// <summary>
    /// Opens the URL through the shell. Any failure is shown in a message box instead of escaping
    /// the click handler.
    /// </summary>
    private static void OpenUrl(string z) {
        try {
            Process.Start(new ProcessStartInfo(z) { UseShellExecute = true });
        } catch (Exception ex) {
            WinFormsMessageBox.Show(ex.Message, StringTable.LoadString7());
        }
    }

    /// <summary>
    /// Runs the callback at once when licensed. Otherwise it waits for an idle moment, then polls
    /// every two seconds and runs the callback on the first tick that finds a licence. The timer is
    /// stopped first, so the callback runs only once, and any exception it throws is logged. If a
    /// licence never arrives, the callback never runs.
    /// </summary>
    public static void RunOnUiThread(Action z) {
        if (App.Dialogs.LicenseManager.IsLicensed) {
            z();
            return;
        }
        var callback = z;
        IdleDispatcher.EnqueueOnIdle(() => {
            // A Windows Forms timer ticks on the thread that created it, which here is the thread
            // running this idle callback.
            var delayTimer = new System.Windows.Forms.Timer { Interval = 2_000 };
            delayTimer.Tick += (s, args) => {
                if (!App.Dialogs.LicenseManager.IsLicensed) return;

                delayTimer.Stop(); delayTimer.Dispose();
                try {
                    callback();
                } catch (Exception ex) {
                    Logger.LogException(ex);
                }
            };
            delayTimer.Start();
        });
    }

    /// <summary>
    /// Returns true when the current status is active. Otherwise it adds an error that includes the
    /// status message to the component and returns false.
    /// </summary>
    public static bool CheckLicence(GH_ActiveObject z) {
        LicenseState aa = App.Dialogs.LicenseManager.CurrentStatus;
        if (aa.IsActive) {
            return true;
        }
        z.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
            StringTable.LoadString108() + aa.Message + StringTable.LoadString109());
        return false;
    }
}
