using System.Drawing;

namespace App.Core
{
    // The two fonts of the editor that the suite's layout kit (App.Dialogs.Layout) does not have.
    internal static class LayoutMetrics
    {
        /// <summary>
        /// Created on first use and kept for the process.
        /// </summary>
        private static Font mono;
        private static Font strong;

        public static Font Mono() => mono ?? (mono = new Font(FontFamily.GenericMonospace, 9f));

        public static Font StrongFont() => strong ?? (strong = new Font(App.Dialogs.Layout.BodyFont(), FontStyle.Bold));
    }
}
