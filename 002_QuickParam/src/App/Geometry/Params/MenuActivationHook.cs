/*
 * Returns keyboard focus to the active Grasshopper canvas when the editor's main menu activates
 * shortly after HookMenuActivate was called. HookMenuActivate stamps the time and subscribes once
 * per menu strip. The handler acts only within 10 seconds of the last stamp, then clears the
 * stamp, so one call covers at most one activation.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using App.Strings;
using Grasshopper;

namespace App.Geometry.Params;

internal static class MenuActivationHook
{
    private sealed class MenuFocusReset
    {
        public MenuStrip Menu;

        internal void FocusCanvasAfterMenu()
        {
            try
            {
                if (keyboardActiveProperty != null)
                {
                    keyboardActiveProperty.SetValue(Menu, false);
                }
                else
                {
                    SendKeys.Send(StringTable.GetString348());
                }

                Instances.ActiveCanvas?.Focus();
            }
            catch (Exception ex)
            {
                App.Dialogs.Logger.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Non-public ToolStrip instance property named by a StringTable entry; when the lookup yields
    /// null, a key sequence is sent instead.
    /// </summary>
    private static readonly PropertyInfo? keyboardActiveProperty = typeof(ToolStrip).GetProperty(StringTable.GetString289(), BindingFlags.Instance | BindingFlags.NonPublic);

    private static MenuStrip? hookedMenu;

    private static DateTime lastHookTime = DateTime.MinValue;

    public static void HookMenuActivate()
    {
        lastHookTime = DateTime.UtcNow;
        MenuStrip menuStrip = Instances.DocumentEditor?.MainMenuStrip;
        if (menuStrip == null || menuStrip == hookedMenu)
        {
            return;
        }

        hookedMenu = menuStrip;
        menuStrip.MenuActivate += delegate (object sender, EventArgs _)
        {
            if ((DateTime.UtcNow - lastHookTime).TotalSeconds > 10.0)
            {
                return;
            }

            lastHookTime = DateTime.MinValue;
            MenuFocusReset reset = new()
            {
                Menu = (MenuStrip)sender
            };
            // Deferred with BeginInvoke so the reset runs after the menu's own activation handling
            // has finished.
            reset.Menu.BeginInvoke(new Action(reset.FocusCanvasAfterMenu));
        };
    }
}
