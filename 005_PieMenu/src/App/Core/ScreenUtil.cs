using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace App.Core
{
    // Screens, windows, the pointer and the keys held, through Windows Forms.
    internal static class ScreenUtil
    {
        // The keys held down, as the canvas reports them (fed by the pie menu's start).
        internal static readonly HashSet<int> HeldKeys = new HashSet<int>();

        public static float GetDpiScale(IntPtr handle)
        {
            using (Graphics graphics = Graphics.FromHwnd(handle))
            {
                return graphics.DpiX / 96f;
            }
        }

        public static Rectangle GetWindowBounds(IntPtr handle)
        {
            Control control = Control.FromHandle(handle);
            return control == null ? Rectangle.Empty : control.RectangleToScreen(control.ClientRectangle);
        }

        public static Rectangle GetScreenBounds(Point point, out Rectangle workingArea)
        {
            Screen screen = Screen.FromPoint(point);
            workingArea = screen.WorkingArea;
            return screen.Bounds;
        }

        public static Point GetCursorPosition() => Cursor.Position;

        public static void SetCursorPosition(Point point) => Cursor.Position = point;

        public static bool IsKeyDown(int virtualKey) => HeldKeys.Contains(virtualKey);
    }
}
