using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper;

namespace App.Geometry.Params
{
    /// <summary>
    /// Farverne som båndets temapatches tegner med.
    /// </summary>
    internal sealed class PaletteColors
    {
        public Color Header, PanelBorder, HeaderText, RowHover, ItemBorder, Surface, InputText;
    }

    /// <summary>
    /// Båndets tema: QuickParams farver, mens skinnet er slået til; uden palet tegner båndet som før.
    /// </summary>
    internal static class RibbonThemer
    {
        /// <summary>
        /// Returns null while the skin is off, and callers then draw with their default colours.
        /// </summary>
        public static PaletteColors ActivePalette()
        {
            if (!SkinManager.IsEnabled())
            {
                return null;
            }
            Color accent = DataEditorSettings.AccentColor(), text = DataEditorSettings.HighlightColor(), background = DataEditorSettings.BackgroundColor();
            // Each channel is the midpoint of accent and background, e.g. R 200 and 40 give 120.
            // FromArgb with three arguments is always fully opaque.
            Color hover = Color.FromArgb((accent.R + background.R) / 2, (accent.G + background.G) / 2, (accent.B + background.B) / 2);
            return new PaletteColors { Header = background, PanelBorder = accent, HeaderText = text, RowHover = hover, ItemBorder = accent, Surface = background, InputText = text };
        }
    }

    /// <summary>
    /// Skift af båndets tema fra værktøjslinjen; valget gemmes med de øvrige indstillinger.
    /// </summary>
    internal static class SkinManager
    {
        public static bool IsEnabled() => DataEditorSettings.Skin();

        public static void ToggleSkin()
        {
            DataEditorSettings.Skin(!IsEnabled());
            // Redraws the editor if one is open, so the new theme shows at once.
            Instances.DocumentEditor?.Refresh();
        }
    }

    /// <summary>
    /// Små ikoner til menuen og værktøjslinjen.
    /// </summary>
    internal static class ToolbarIcons
    {
        /// <summary>
        /// En måler: en halv skive med viser.
        /// </summary>
        public static Image GetGaugeIcon() => RenderIcon(16, (g, scale) =>
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The pen width scales with the icon: 2 px at 16 px, 4 px at 32 px.
            using var pen = new Pen(DataEditorSettings.AccentColor(), 2f * scale);
            g.DrawArc(pen, 2f * scale, 4f * scale, 12f * scale, 12f * scale, 180f, 180f);
            g.DrawLine(pen, 8f * scale, 10f * scale, 12f * scale, 5f * scale);
        });

        /// <summary>
        /// To firkanter over hinanden.
        /// </summary>
        public static Image GetOverlapIcon() => RenderIcon(16, (g, scale) =>
        {
            using var brush = new SolidBrush(DataEditorSettings.AccentColor());
            // The grey outline uses a stock pen of fixed width that is not scaled.
            g.DrawRectangle(Pens.DimGray, 1f * scale, 1f * scale, 9f * scale, 9f * scale);
            g.FillRectangle(brush, 6f * scale, 6f * scale, 9f * scale, 9f * scale);
        });

        /// <summary>
        /// Tegner et kvadratisk ikon; tegningen får målestokken for en 16 px tegning.
        /// </summary>
        public static Bitmap RenderIcon(int size, Action<Graphics, float> draw)
        {
            var bitmap = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Scale is size / 16, so a 24 px icon draws at 1.5.
                draw(g, size / 16f);
            }
            return bitmap;
        }
    }

    /// <summary>
    /// Billeder i den ønskede størrelse.
    /// </summary>
    internal static class Icon
    {
        /// <summary>
        /// Returns a new bitmap on every call, which the caller owns.
        /// </summary>
        public static Image Image(Image image, int size) => new Bitmap(image, size, size);
    }

    /// <summary>
    /// Delens billeder; der er ingen billedfil, så tandhjulet er en tom pladsholder.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A single blank 16 px bitmap is shared by every caller.
        /// </summary>
        public static Bitmap gear { get; } = new Bitmap(16, 16);
    }
}
