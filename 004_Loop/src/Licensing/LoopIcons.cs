/*
 * Paints 24×24 icon bitmaps on a transparent, anti-aliased canvas. The loop-arrow and lines icons
 * are built once and kept in static fields, while GetIcon asks Palette for a bitmap on every call.
 * Image owns the bitmap and runs a paint callback. DrawArrow and DrawLines build their shapes from
 * Arc, an open circle with a triangular head, and Rounded, a rounded-square path.
 */
using App.Dialogs;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Licensing;

internal static class LoopIcons
{
    private static Bitmap? _loopArrowIcon;
    private static Bitmap? _linesIcon;
    public static Bitmap GetIcon() => Palette.LoadBitmap(Precision.VeryHigh, 24);
    /// <summary>
    /// The first call paints and stores the bitmap, and every later call returns that same
    /// instance, so callers share it and should not dispose it.
    /// </summary>
    public static Bitmap GetLoopArrowIcon() => _loopArrowIcon ??= Image(DrawArrow);
    public static Bitmap GetLinesIcon() => _linesIcon ??= Image(DrawLines);

    private static GraphicsPath Rounded(int r)
    {
        // m is an 8% margin, d is the corner diameter (34% of r) and s is the side of the square;
        // for r = 24 that gives m = 1.92, d = 8.16 and s = 20.16, so the square spans 1.92 to
        // 22.08.
        float m = r * 0.08f, d = 2 * r * 0.17f, s = r - 2f * m;
        var path = new GraphicsPath();
        path.AddArc(m, m, d, d, 180, 90);
        path.AddArc(m + s - d, m, d, d, 270, 90);
        path.AddArc(m + s - d, m + s - d, d, d, 0, 90);
        path.AddArc(m, m + s - d, d, d, 90, 90);
        path.CloseFigure();
        return path;
    }

    private static Bitmap Image(Action<Graphics> paint)
    {
        var bitmap = new Bitmap(24, 24);
        try
        {
            using var graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.Clear(Color.Transparent);
            // An exception from the paint callback is logged, and the partly painted bitmap is
            // still returned.
            paint(graphics);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        return bitmap;
    }

    private static void Arc(Graphics graphics, float x, float y, float r, Color color, float width)
    {
        using var pen = new Pen(color, width) { StartCap = LineCap.Round, EndCap = LineCap.Round };
        // The arc starts at 40° and sweeps 290°, so it ends at 330° and leaves a 70° gap; GDI+
        // measures angles clockwise because y points down.
        graphics.DrawArc(pen, x - r, y - r, 2 * r, 2 * r, 40, 290);
        double radians = 330 * Math.PI / 180;
        var point = new PointF(x + (float)(r * Math.Cos(radians)), y + (float)(r * Math.Sin(radians)));
        float length = r * 0.55f;
        using var brush = new SolidBrush(color);
        // The tip sits a quarter turn from the end angle, along the arc's direction of travel; the
        // two base corners lie on the radius, 0.9·length to either side of the arc end, so for r =
        // 7 (length 3.85) the base is about 6.9 wide.
        double tangent = radians + Math.PI / 2;
        var head = new PointF(point.X + (float)(length * Math.Cos(tangent)), point.Y + (float)(length * Math.Sin(tangent)));
        var left = new PointF(point.X + (float)(length * 0.9 * Math.Cos(radians)), point.Y + (float)(length * 0.9 * Math.Sin(radians)));
        var right = new PointF(point.X - (float)(length * 0.9 * Math.Cos(radians)), point.Y - (float)(length * 0.9 * Math.Sin(radians)));
        graphics.FillPolygon(brush, new[] { head, left, right });
    }

    private static void DrawArrow(Graphics graphics)
    {
        Arc(graphics, 12, 12, 7, Palette.Primary, 2f);
    }

    private static void DrawLines(Graphics graphics)
    {
        // A Surface-coloured rounded square fills the whole icon, a small arrow arc goes top left,
        // and three lines go bottom right at y = 13.5, 16.3 and 19.1, from x 13.5 to 19.
        using (var path = Rounded(24))
        using (var glow = new SolidBrush(Palette.Surface))
            graphics.FillPath(glow, path);
        Arc(graphics, 9.5f, 9.5f, 4.6f, Palette.Primary, 1.8f);
        using var slash = new Pen(Palette.Success, 1.6f) { StartCap = LineCap.Round, EndCap = LineCap.Round };
        for (int i = 0; i < 3; i++)
            graphics.DrawLine(slash, 13.5f, 13.5f + i * 2.8f, 19, 13.5f + i * 2.8f);
    }
}
