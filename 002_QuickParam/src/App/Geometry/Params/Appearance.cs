using System;
using System.Drawing;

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
    /// Båndets tema; uden palet tegner båndet som før.
    /// </summary>
    internal static class RibbonThemer
    {
        public static PaletteColors ActivePalette() => null;
    }

    /// <summary>
    /// Skift af båndets tema fra værktøjslinjen.
    /// </summary>
    internal static class SkinManager
    {
        public static bool IsEnabled() => false;

        public static void ApplySkin() { }
    }

    /// <summary>
    /// Lag der lægger redigeringsfelter ved komponenternes input; slået til når dets patches er lagt på.
    /// </summary>
    internal static class ComponentLayout
    {
        public static bool Enabled;
    }

    /// <summary>
    /// Små ikoner til menuen og værktøjslinjen.
    /// </summary>
    internal static class ToolbarIcons
    {
        public static Image GetGaugeIcon() => RenderIcon(16, (g, scale) => { });

        public static Image GetOverlapIcon() => RenderIcon(16, (g, scale) => { });

        /// <summary>
        /// Tegner et kvadratisk ikon; tegningen får målestokken for en 16 px tegning.
        /// </summary>
        public static Bitmap RenderIcon(int size, Action<Graphics, float> draw)
        {
            var bitmap = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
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
        public static Image Image(Image image, int size) => new Bitmap(image, size, size);
    }

    /// <summary>
    /// Delens billeder; der er ingen billedfil, så tandhjulet er en tom pladsholder.
    /// </summary>
    internal static class Resources
    {
        public static Bitmap gear { get; } = new Bitmap(16, 16);
    }
}
