using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using App.Geometry.Params;
using App.Strings;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;
using HarmonyLib;

namespace QuickParam.Patches
{
    /// <summary>
    /// Korige den opadrettede kant øverst i ribbon-panelerne.
    /// </summary>
    [HarmonyPatch]
    internal static class RibbonPanelBorderPatch
    {
        /// <summary>
        /// Finder den private GH_RibbonPanel-tegnemetode.
        /// </summary>
        private static MethodBase Target() =>
            AccessTools.Method(
                typeof(GH_RibbonPanel),
                StringTable.GetString304(),
                null,
                null
            );

        /// <summary>
        /// Anvender kun patchen når Grasshoppers metode findes i denne version.
        /// </summary>
        private static bool Prepare() => Target() is not null;

        /// <summary>
        /// Returnerer den GH_RibbonPanel-metode som Harmony skal patch'e.
        /// </summary>
        private static MethodBase TargetMethod() => Target();

        /// <summary>
        /// Erstatter original header-rendering når QuickParam-tema er aktivt.
        /// </summary>
        private static bool Prefix(GH_RibbonPanel __instance, Graphics g, string panelName, Bitmap ___m_foldouticon)
        {
            // With no active palette, returning true lets Grasshopper's own header drawing run
            // unchanged.
            PaletteColors? colors = RibbonThemer.ActivePalette();

            if (colors is null)
            {
                return true;
            }

            Rectangle content = __instance.ContentRegion;
            Rectangle headerRectangle = __instance.PanelBarRegion();

            using var outer = GH_RibbonPainter.PanelOuterBorder(content);
            using var bottomBar = GH_RibbonPainter.PanelBottomBar(content);
            using var brush = new SolidBrush(colors.Header);
            using var pen = new Pen(colors.PanelBorder);

            // Only the bottom bar is filled when the content is at least UiAdjust(24) tall.
            // Shorter panels get the whole outer path filled instead.
            g.FillPath(
                brush,
                content.Height >= Global_Proc.UiAdjust(24) ? bottomBar : outer
            );
            g.DrawPath(pen, outer);

            int foldoutSize = Global_Proc.UiAdjust(11);
            bool hasPanelName = !string.IsNullOrEmpty(panelName);

            using var font = __instance.RibbonFont();

            // The foldout icon is drawn only when there is no name, or the name is narrower than
            // the header minus UiAdjust(15). A long name therefore keeps the full width and hides
            // the icon.
            if (
                !hasPanelName
                || GH_FontServer.StringWidth(panelName, font)
                    < headerRectangle.Width - Global_Proc.UiAdjust(15)
            )
            {
                if (___m_foldouticon is not null)
                {
                    g.DrawImage(
                        ___m_foldouticon,
                        headerRectangle.Right - foldoutSize,
                        headerRectangle.Y + Global_Proc.UiAdjust(2),
                        foldoutSize,
                        foldoutSize
                    );
                }

                // This shrinks the text area by UiAdjust(10) so the centred name does not run into
                // the icon.
                headerRectangle.Width -= Global_Proc.UiAdjust(10);
            }

            if (hasPanelName)
            {
                // This moves the text rectangle up one pixel before centring the name.
                headerRectangle.Y--;

                using var textBrush = new SolidBrush(colors.HeaderText);

                g.DrawString(
                    panelName,
                    font,
                    textBrush,
                    headerRectangle,
                    GH_TextRenderingConstants.CenterCenter
                );
            }

            // Returning false skips Grasshopper's own drawing, so this method is the only header
            // painter while a palette is active.
            return false;
        }
    }

    /// <summary>
    /// Tilpasser hoveren i ribbon'en.
    /// </summary>
    [HarmonyPatch]
    internal static class RibbonHoverPatch
    {
        /// <summary>
        /// Finder den private GH_Ribbon-hover-tegnemetode.
        /// </summary>
        private static MethodBase Target() =>
            AccessTools.Method(
                typeof(GH_Ribbon),
                StringTable.GetString305(),
                null,
                null
            );

        /// <summary>
        /// Anvender kun patchen når Grasshoppers metode findes i denne version.
        /// </summary>
        private static bool Prepare() => Target() is not null;

        /// <summary>
        /// Returnerer den GH_Ribbon-hovermetode som Harmony skal patch'e.
        /// </summary>
        private static MethodBase TargetMethod() => Target();

        /// <summary>
        /// Erstatter original hover-rendering og holder fast i det nuværende tema.
        /// </summary>
        private static bool Prefix(
            GH_Ribbon __instance,
            Graphics g,
            ref GH_RibbonItem ___m_focus_item
        )
        {
            PaletteColors? colors = RibbonThemer.ActivePalette();

            if (colors is null)
            {
                return true;
            }

            // With no focused item there is nothing to highlight, and Grasshopper's method is
            // still skipped.
            if (___m_focus_item is null)
            {
                return false;
            }

            Point cursor = __instance.PointToClient(Cursor.Position);

            // The cursor has left the item. Clearing the private field through ref means later
            // calls take the null branch until Grasshopper sets a new focus item.
            if (!___m_focus_item.Contains(cursor))
            {
                ___m_focus_item = null;

                return false;
            }

            Rectangle rectangle = ___m_focus_item.ContentRegion;

            // Grow the item's region by UiAdjust(1) on every side.
            rectangle.Inflate(Global_Proc.UiAdjust(1), Global_Proc.UiAdjust(1));

            // DrawRectangle outlines Width+1 by Height+1 pixels. Shrinking by one keeps the border
            // on the same pixels as the fill.
            rectangle.Width--;
            rectangle.Height--;

            using (var fill = new SolidBrush(colors.RowHover))
            {
                g.FillRectangle(fill, rectangle);
            }

            using (var border = new Pen(colors.ItemBorder))
            {
                g.DrawRectangle(border, rectangle);
            }

            return false;
        }
    }

    /// <summary>
    /// Synkroniserer ribbon-dropdowns med det aktive tema.
    /// </summary>
    [HarmonyPatch]
    internal static class RibbonDropdownPatch
    {
        /// <summary>
        /// Finder den interne GH_RibbonDropdown-metode.
        /// </summary>
        private static MethodBase Target() =>
            AccessTools.Method(
                typeof(GH_RibbonDropdown),
                StringTable.GetString306(),
                null,
                null
            );

        /// <summary>
        /// Anvender kun patchen når Grasshoppers metode findes i denne version.
        /// </summary>
        private static bool Prepare() => Target() is not null;

        /// <summary>
        /// Returnerer den GH_RibbonDropdown-metode som Harmony skal patch'e.
        /// </summary>
        private static MethodBase TargetMethod() => Target();

        /// <summary>
        /// Anvender temaet efter Grasshoppers egen opbygning af dropdownen.
        /// </summary>
        private static void Postfix(GH_RibbonDropdown __instance)
        {
            // As a postfix this runs after Grasshopper has built the dropdown. With no palette its
            // own colours remain.
            PaletteColors? colors = RibbonThemer.ActivePalette();

            if (colors is null)
            {
                return;
            }

            __instance.BackColor = colors.Surface;
            __instance.ForeColor = colors.InputText;

            // Only direct children and their children are recoloured. Deeper descendants keep
            // their colours.
            foreach (Control panel in __instance.Controls)
            {
                foreach (Control child in panel.Controls)
                {
                    child.BackColor = colors.Surface;
                }
            }
        }
    }

    /// <summary>
    /// Korige baggrundsfarven for knapper i ribbon-dropdownen, når QuickParam-temaet er aktivt.
    /// </summary>
    [HarmonyPatch]
    internal static class RibbonDropdownHoverPatch
    {
        /// <summary>
        /// Finder den private hover-metode for ribbon-dropdownknappen.
        /// </summary>
        private static MethodBase Target() =>
            AccessTools.Method(
                typeof(GH_RibbonDropdown),
                StringTable.GetString307(),
                null,
                null
            );

        /// <summary>
        /// Anvender kun patchen når Grasshoppers metode findes i denne version.
        /// </summary>
        private static bool Prepare() => Target() is not null;

        /// <summary>
        /// Returnerer den hover-metode som Harmony skal patch'e.
        /// </summary>
        private static MethodBase TargetMethod() => Target();

        /// <summary>
        /// Erstatter knappens baggrundsfarve med QuickParam-temaet.
        /// </summary>
        private static bool Prefix(object sender)
        {
            PaletteColors? colors = RibbonThemer.ActivePalette();

            // If the sender is not a Control, there is nothing to recolour, so Grasshopper's
            // handler runs.
            if (colors is null || sender is not Control control)
            {
                return true;
            }

            control.BackColor = colors.RowHover;
            // Refresh repaints at once, so the hover colour shows without waiting for a later
            // paint.
            control.Refresh();

            return false;
        }
    }
}
