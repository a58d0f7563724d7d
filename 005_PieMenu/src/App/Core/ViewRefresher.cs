using Grasshopper;

namespace App.Core
{
    // Shows the result of a change made through a pie.
    internal static class ViewRefresher
    {
        // Repaints the active canvas.
        public static void Refresh()
        {
            Instances.ActiveCanvas?.Invalidate();
        }
    }
}
