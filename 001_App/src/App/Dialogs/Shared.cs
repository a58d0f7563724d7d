/*
 * Draws a set of precision-level icons and provides small helpers for the editor. IconPainter
 * describes each level's mark once, in DrawMark, against a private canvas interface. GdiPainter
 * renders that mark into a Graphics scaled from a 256-unit frame, and SvgWriter turns it into SVG
 * elements, so bitmaps and markup share the same geometry. MenuBuilder uses IdleDispatcher to
 * retry until the editor's main menu strip exists, then builds the product menu after File and
 * slots items in by name order. LicenseCheck hashes the assembly file with SHA-256 and caches the
 * result, CanvasHotkeys passes handlers through AppDomain data, and Logger writes exceptions and
 * messages to Rhino's command line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using App.Localization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.UI.Controls;

namespace App.Dialogs
{

/// <summary>
/// Every coordinate below is in a fixed 256 by 256 frame. Callers either scale that frame onto real
/// pixels (DrawIcon) or emit it as-is (BuildMarkup, BuildSvg).
/// </summary>
internal static class IconPainter {
    /// <summary>
    /// Ink and Paper swap roles: the mark is Paper on an Ink background, and Ink when no background
    /// is drawn.
    /// </summary>
    internal static readonly Color InkColor = Color.FromArgb(20, 20, 19), PaperColor = Color.FromArgb(250, 249, 245);
    internal static readonly Color AccentColor = Color.FromArgb(217, 119, 87), MutedColor = Color.FromArgb(176, 174, 165);
    /// <summary>
    /// With these values the bracket legs sit at x = 128 ± 46, so 82 and 174. They run from y 184
    /// up to 118, and the arc top reaches 118 − 46 = 72.
    /// </summary>
    private const float FrameSize = 256f, Center = 128f, BracketTop = 118f, BracketBottom = 184f, BracketRadius = 46f, StrokeWidth = 20f;
    public const float ShadowRatio = 0.08f, HighlightRatio = 0.17f;
    /// <summary>
    /// Both painters implement every primitive, so DrawMark can target either one. A shape added
    /// here needs a matching GDI and SVG version, or bitmaps and markup will differ.
    /// </summary>
    private interface IIconCanvas {
        void FillRoundedRect(Color color);
        void DrawBracket(float centerX, float arcY, float endY, float radius, float width, Color color);
        void DrawLine(float x1, float y1, float x2, float y2, float width, Color color);
        void DrawCurve(PointF[] points, float width, Color color);
        void DrawRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color);
        void DrawArc(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color);
        void DrawPointer(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color);
        void FillCircle(float centerX, float centerY, float radius, Color color);
        void FillPolygon(PointF[] points, Color color);
        void FillCurvedShape(PointF[] points, Color color);
        void FillRect(float x, float y, float width, float height, Color color);
    }
    /// <summary>
    /// Draws straight into the given Graphics, which keeps whatever transform DrawIcon set. Each
    /// call creates and disposes its own pen, brush or path.
    /// </summary>
    private sealed class GdiPainter : IIconCanvas { private readonly Graphics graphics; public GdiPainter(Graphics target) { this.graphics = target; }
        /// <summary>
        /// Round caps and joins match the stroke-linecap and stroke-linejoin "round" attributes
        /// that SvgWriter.AppendStroke writes.
        /// </summary>
        private Pen CreatePen(float width, Color color) { return new Pen(color, width) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round }; }
		/// <summary>Fills the full app-icon background squircle with the given colour.</summary>
		public void FillRoundedRect(Color color) { using (GraphicsPath path = IconPainter.CreateSquirclePath()) using (SolidBrush brush = new SolidBrush(color)) { graphics.FillPath(brush, path); } }
        /// <summary>
        /// Builds one open path: up the left leg, then a 180° arc starting at 180°, then down the
        /// right leg. In y-down space a positive sweep from 180° passes through 270°, so the arc
        /// bulges upward.
        /// </summary>
        public void DrawBracket(float centerX, float arcY, float endY, float radius, float width, Color color) { using (GraphicsPath path = new GraphicsPath()){using (Pen pen = CreatePen(width, color)){ path.AddLine(centerX - radius, endY, centerX - radius, arcY); path.AddArc(centerX - radius, arcY - radius, 2f * radius, 2f * radius, 180f, 180f); path.AddLine(centerX + radius, arcY, centerX + radius, endY); graphics.DrawPath(pen, path); }}}
        public void DrawLine(float x1, float y1, float x2, float y2, float width, Color color) { using (Pen pen = CreatePen(width, color)) { graphics.DrawLine(pen, x1, y1, x2, y2); } }
        /// <summary>
        /// DrawBeziers needs 3n+1 points. The four-point call in DrawMark is one segment, and
        /// DrawWave's seven points are two.
        /// </summary>
        public void DrawCurve(PointF[] points, float width, Color color) { using (Pen pen = CreatePen(width, color)) { graphics.DrawBeziers(pen, points); } }
        /// <summary>
        /// Corners are traced top-left, top-right, bottom-right, bottom-left, each as a quarter arc
        /// of diameter 2·radius. CloseFigure then adds the left edge.
        /// </summary>
        public void DrawRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color) { float diameter = 2f * radius; using (GraphicsPath path = new GraphicsPath()){using (Pen pen = CreatePen(strokeWidth, color)){ path.AddArc(x, y, diameter, diameter, 180f, 90f); path.AddArc(x + width - diameter, y, diameter, diameter, 270f, 90f); path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0f, 90f); path.AddArc(x, y + height - diameter, diameter, diameter, 90f, 90f); path.CloseFigure(); graphics.DrawPath(pen, path); }}}
        /// <summary>
        /// Angles are in degrees from the +x axis, and positive sweeps turn clockwise on screen
        /// because y grows downward.
        /// </summary>
        public void DrawArc(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color) { using (Pen pen = CreatePen(width, color)) { graphics.DrawArc(pen, centerX - radius, centerY - radius, 2f * radius, 2f * radius, startAngle, sweepAngle); } }
        /// <summary>
        /// The flat end cap stops the stroke exactly at the arc end, where ArrowHead puts the base
        /// of its triangle. A round cap would poke out past the arrow's base.
        /// </summary>
        public void DrawPointer(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color) { using (Pen pen = CreatePen(width, color)) { pen.EndCap = LineCap.Flat; graphics.DrawArc(pen, centerX - radius, centerY - radius, 2f * radius, 2f * radius, startAngle, sweepAngle); } FillPolygon(IconPainter.ArrowHead(centerX, centerY, radius, startAngle + sweepAngle, width), color); }
        public void FillCircle(float centerX, float centerY, float radius, Color color) { using (SolidBrush brush = new SolidBrush(color)) { graphics.FillEllipse(brush, centerX - radius, centerY - radius, 2f * radius, 2f * radius); } }
        public void FillPolygon(PointF[] points, Color color) { using (SolidBrush brush = new SolidBrush(color)) { graphics.FillPolygon(brush, points); } }
        /// <summary>
        /// AddBeziers takes 3n+1 points and CloseFigure joins the last point back to the first.
        /// DrawMark's shapes already start and end on the same point.
        /// </summary>
        public void FillCurvedShape(PointF[] points, Color color) { using (GraphicsPath path = new GraphicsPath()){using (SolidBrush brush = new SolidBrush(color)){ path.AddBeziers(points); path.CloseFigure(); graphics.FillPath(brush, path); }}}
        public void FillRect(float x, float y, float width, float height, Color color) { using (SolidBrush brush = new SolidBrush(color)) { graphics.FillRectangle(brush, x, y, width, height); } }
    }
    /// <summary>Emits standalone SVG markup for the same primitives the GDI painter draws.</summary>
    private sealed class SvgWriter : IIconCanvas {
        /// <summary>
        /// Fragments are appended in call order, so later elements paint over earlier ones, the
        /// same layering the GDI painter produces.
        /// </summary>
        private readonly StringBuilder markup = new StringBuilder();
        /// <summary>
        /// Returns only the accumulated elements with no surrounding svg root. BuildMarkup adds a
        /// wrapper; BuildSvg does not.
        /// </summary>
        public string Markup() { return this.markup.ToString(); }
        /// <summary>
        /// Rounds to two decimals and always uses '.' as the decimal point, whatever the user's
        /// locale. For example, 105.3589 becomes "105.36".
        /// </summary>
        private static string Format(float value) { return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Writes only the red, green and blue bytes, so alpha is dropped. AccentColor (217, 119,
        /// 87) becomes #D97757.
        /// </summary>
        private static string ToHex(Color color) { return "#" + color.R.ToString("X2", CultureInfo.InvariantCulture) + color.G.ToString("X2", CultureInfo.InvariantCulture) + color.B.ToString("X2", CultureInfo.InvariantCulture); }
        private static string Format(PointF point) { return Format(point.X) + " " + Format(point.Y); }
        /// <summary>
        /// Stroke styling here mirrors CreatePen, which keeps outlined shapes the same width and
        /// end shape in both outputs.
        /// </summary>
        private void AppendStroke(string pathData, Color color, float width) { this.markup.Append("<path d=\"").Append(pathData).Append("\" fill=\"none\" stroke=\"").Append(ToHex(color)).Append("\" stroke-width=\"").Append(Format(width)).Append("\" stroke-linecap=\"round\" stroke-linejoin=\"round\"/>"); }
        private void AppendFill(string pathData, Color color) { this.markup.Append("<path d=\"").Append(pathData).Append("\" fill=\"").Append(ToHex(color)).Append("\"/>"); }
		/// <summary>Emits the full app-icon background rectangle (inset 20.48, corner radius 43.52) filled with the given colour.</summary>
		public void FillRoundedRect(Color color) { float inset = 20.480000f, size = IconPainter.FrameSize - 2f * inset; this.markup.Append("<rect x=\"").Append(Format(inset)).Append("\" y=\"").Append(Format(inset)).Append("\" width=\"").Append(Format(size)).Append("\" height=\"").Append(Format(size)).Append("\" rx=\"").Append(Format(43.52f)).Append("\" fill=\"").Append(ToHex(color)).Append("\"/>"); }
        /// <summary>
        /// With the bracket constants this emits "M82 184V118A46 46 0 0 1 174 118V184". Sweep flag
        /// 1 runs clockwise in y-down SVG, giving the same upward arc as the GDI version.
        /// </summary>
        public void DrawBracket(float centerX, float arcY, float endY, float radius, float width, Color color) { this.AppendStroke("M" + Format(centerX - radius) + " " + Format(endY) + "V" + Format(arcY) + "A" + Format(radius) + " " + Format(radius) + " 0 0 1 " + Format(centerX + radius) + " " + Format(arcY) + "V" + Format(endY), color, width); }
        /// <summary>
        /// A second coordinate pair after M is treated as an implicit line-to, so no L command is
        /// needed.
        /// </summary>
        public void DrawLine(float x1, float y1, float x2, float y2, float width, Color color) { this.AppendStroke("M" + Format(x1) + " " + Format(y1) + " " + Format(x2) + " " + Format(y2), color, width); }
        public void DrawCurve(PointF[] points, float width, Color color) { this.AppendStroke(BezierPath(points), color, width); }
        /// <summary>
        /// Starts with M at points[0], so at least one point is required. Each following group of
        /// three becomes a C segment, and leftover points that don't fill a triple are dropped.
        /// </summary>
        private static string BezierPath(PointF[] points) { var path = new StringBuilder("M" + Format(points[0])); for (int index = 1; index + 2 < points.Length; index += 3) { path.Append(" C" + Format(points[index]) + " " + Format(points[index + 1]) + " " + Format(points[index + 2])); } return path.ToString(); }
        public void DrawRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color) { this.markup.Append("<rect x=\"").Append(Format(x)).Append("\" y=\"").Append(Format(y)).Append("\" width=\"").Append(Format(width)).Append("\" height=\"").Append(Format(height)).Append("\" rx=\"").Append(Format(radius)).Append("\" fill=\"none\" stroke=\"").Append(ToHex(color)).Append("\" stroke-width=\"").Append(Format(strokeWidth)).Append("\"/>"); }
        /// <summary>
        /// The large-arc flag is set only for sweeps over 180°; the 270° track in the High mark
        /// gets "1". A full 360° arc would start and end on one point and draw nothing in SVG, so
        /// DrawMark splits full rings into two halves.
        /// </summary>
        public void DrawArc(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color) { PointF start = IconPainter.PointOnCircle(centerX, centerY, radius, startAngle), end = IconPainter.PointOnCircle(centerX, centerY, radius, startAngle + sweepAngle); this.AppendStroke("M" + Format(start) + "A" + Format(radius) + " " + Format(radius) + " 0 " + (sweepAngle > 180f ? "1" : "0") + " 1 " + Format(end), color, width); }
        /// <summary>
        /// A butt linecap matches the GDI painter's flat end cap, so the arc ends where the
        /// arrowhead triangle begins.
        /// </summary>
        public void DrawPointer(float centerX, float centerY, float radius, float startAngle, float sweepAngle, float width, Color color) { PointF start = IconPainter.PointOnCircle(centerX, centerY, radius, startAngle), end = IconPainter.PointOnCircle(centerX, centerY, radius, startAngle + sweepAngle); this.markup.Append("<path d=\"M").Append(Format(start)).Append("A").Append(Format(radius)).Append(" ").Append(Format(radius)).Append(" 0 ").Append(sweepAngle > 180f ? "1" : "0").Append(" 1 ").Append(Format(end)).Append("\" fill=\"none\" stroke=\"").Append(ToHex(color)).Append("\" stroke-width=\"").Append(Format(width)).Append("\" stroke-linecap=\"butt\"/>"); this.FillPolygon(IconPainter.ArrowHead(centerX, centerY, radius, startAngle + sweepAngle, width), color); }
        public void FillCircle(float centerX, float centerY, float radius, Color color) { this.markup.Append("<circle cx=\"").Append(Format(centerX)).Append("\" cy=\"").Append(Format(centerY)).Append("\" r=\"").Append(Format(radius)).Append("\" fill=\"").Append(ToHex(color)).Append("\"/>"); }
        /// <summary>
        /// Writes M before the first pair and spaces before the rest (implicit line-tos), then Z
        /// closes the polygon back to its start.
        /// </summary>
        public void FillPolygon(PointF[] points, Color color) { var path = new StringBuilder(); for (var index = 0; index < points.Length; index++) { path.Append(index == 0 ? "M" : " ").Append(Format(points[index])); } this.AppendFill(path.Append('Z').ToString(), color); }
        public void FillCurvedShape(PointF[] points, Color color) { this.AppendFill(BezierPath(points) + "Z", color); }
        public void FillRect(float x, float y, float width, float height, Color color) { this.markup.Append("<rect x=\"").Append(Format(x)).Append("\" y=\"").Append(Format(y)).Append("\" width=\"").Append(Format(width)).Append("\" height=\"").Append(Format(height)).Append("\" fill=\"").Append(ToHex(color)).Append("\"/>"); }
    }
    /// <summary>
    /// Each listed Precision value maps to its own string-table entry. Any other value falls to one
    /// shared default string.
    /// </summary>
    public static string GetLabel(Precision precision) { switch (precision) { case Precision.Low: return StringTable.GetString6(); case Precision.LowMedium: return StringTable.GetString7(); case Precision.Medium: return StringTable.GetString8(); case Precision.HighMedium: return StringTable.GetString9(); case Precision.High: return StringTable.GetString10(); case Precision.VeryHigh: return StringTable.GetString11(); case Precision.Maximum: return StringTable.GetString12(); default: return StringTable.GetString13(); } }
    /// <summary>
    /// The caller owns and must dispose the returned bitmap. Clearing to transparent first keeps
    /// the corners outside the rounded background see-through.
    /// </summary>
    public static Bitmap RenderBitmap(Precision precision, int size) { Bitmap bitmap = new Bitmap(size, size); using (Graphics graphics = Graphics.FromImage(bitmap)) { graphics.SmoothingMode = SmoothingMode.AntiAlias; graphics.PixelOffsetMode = PixelOffsetMode.HighQuality; graphics.Clear(Color.Transparent); DrawIcon(graphics, precision, new RectangleF(0f, 0f, size, size), true); } return bitmap; }
    /// <summary>
    /// Saves the Graphics state and restores it in finally, so the caller's transform and smoothing
    /// come back even if drawing throws. Bounds of 32×32 give a scale of 32/256 = 0.125 on each
    /// axis.
    /// </summary>
    public static void DrawIcon(Graphics graphics, Precision precision, RectangleF bounds, bool withBackground) { GraphicsState state = graphics.Save(); try { graphics.SmoothingMode = SmoothingMode.AntiAlias; graphics.TranslateTransform(bounds.X, bounds.Y); graphics.ScaleTransform(bounds.Width / FrameSize, bounds.Height / FrameSize); GdiPainter painter = new GdiPainter(graphics); if (withBackground) { painter.FillRoundedRect(InkColor); } DrawMark(painter, precision, withBackground ? PaperColor : InkColor); } finally { graphics.Restore(state); } }
    /// <summary>
    /// Applies the same background and colour rule as DrawIcon, then places the icon elements
    /// between string-table fragments, with the precision label in between.
    /// </summary>
    public static string BuildMarkup(Precision precision, bool withBackground) { SvgWriter writer = new SvgWriter(); if (withBackground) { writer.FillRoundedRect(InkColor); } DrawMark(writer, precision, withBackground ? PaperColor : InkColor); return StringTable.GetString14() + GetLabel(precision) + StringTable.GetString15() + writer.Markup() + StringTable.GetString16(); }
    /// <summary>
    /// Always draws the background with a Paper mark and returns only the element markup, with no
    /// wrapper or label.
    /// </summary>
    public static string BuildSvg(Precision precision) { SvgWriter writer = new SvgWriter(); writer.FillRoundedRect(InkColor); DrawMark(writer, precision, PaperColor); return writer.Markup(); }
    /// <summary>
    /// Draw order inside each case sets the layering. For High, the needle ends at 300°: 128 +
    /// 40·0.5 = 148 and 140 − 40·0.866 ≈ 105.36. For Maximum, the ring is two 180° arcs so that SVG
    /// can render it. Unlisted precisions fall to the three-wave default.
    /// </summary>
    private static void DrawMark(IIconCanvas canvas, Precision precision, Color foreground) { switch (precision) { case Precision.Low: canvas.DrawBracket(Center, BracketTop, BracketBottom, BracketRadius, StrokeWidth, foreground); canvas.FillCircle(Center, BracketTop, 15f, AccentColor); return; case Precision.LowMedium: canvas.DrawBracket(Center, BracketTop, BracketBottom, BracketRadius, StrokeWidth, foreground); canvas.DrawLine(Center, BracketBottom, Center, 150f, 10f, AccentColor); canvas.FillCurvedShape(new PointF[] { new PointF(Center, 152f), new PointF(129f, 132f), new PointF(142f, 120f), new PointF(162f, BracketTop), new PointF(162f, 138f), new PointF(150f, 152f), new PointF(Center, 152f) }, AccentColor); canvas.FillCurvedShape(new PointF[] { new PointF(Center, 162f), new PointF(127f, 148f), new PointF(116f, 138f), new PointF(98f, 137f), new PointF(98f, 153f), new PointF(109f, 162f), new PointF(Center, 162f) }, AccentColor); return; case Precision.Medium: canvas.DrawBracket(Center, BracketTop, BracketBottom, BracketRadius, StrokeWidth, foreground); canvas.DrawLine(113f, 106f, 113f, BracketBottom, 9f, foreground); canvas.DrawLine(143f, 106f, 143f, BracketBottom, 9f, foreground); canvas.DrawLine(94f, 150f, 162f, 150f, 13f, AccentColor); return; case Precision.HighMedium: canvas.DrawCurve(new PointF[] { new PointF(62f, 160f), new PointF(BracketTop, 160f), new PointF(138f, 96f), new PointF(194f, 96f) }, 18f, foreground); canvas.FillCircle(62f, 160f, 15f, foreground); canvas.FillCircle(194f, 96f, 15f, foreground); canvas.DrawLine(160f, 70f, 98f, 186f, 16f, AccentColor); return; case Precision.High: canvas.DrawArc(Center, 140f, 66f, 135f, 270f, StrokeWidth, MutedColor); canvas.DrawArc(Center, 140f, 66f, 135f, 165f, StrokeWidth, AccentColor); canvas.DrawLine(Center, 140f, Center + 40f * (float)Math.Cos(ToRadians(300f)), 140f + 40f * (float)Math.Sin(ToRadians(300f)), 14f, foreground); canvas.FillCircle(Center, 140f, 15f, foreground); return; case Precision.VeryHigh: canvas.DrawPointer(Center, Center, 60f, 196f, 128f, 18f, foreground); canvas.DrawPointer(Center, Center, 60f, 16f, 128f, 18f, AccentColor); return; case Precision.Maximum: canvas.DrawArc(Center, Center, 30f, 0f, 180f, 14f, MutedColor); canvas.DrawArc(Center, Center, 30f, 180f, 180f, 14f, MutedColor); canvas.DrawArc(Center, Center, 30f, 235f, 70f, 14f, AccentColor); canvas.FillCircle(Center, 58f, 16f, foreground); canvas.FillCircle(198f, Center, 16f, foreground); canvas.FillCircle(Center, 198f, 16f, foreground); canvas.FillCircle(58f, Center, 16f, foreground); return; default: DrawWave(canvas, 92f, 13f, foreground); DrawWave(canvas, Center, 24f, AccentColor); DrawWave(canvas, 164f, 13f, foreground); return; } }
    /// <summary>
    /// Seven points make two cubic segments from x 58 to 198. They crest above the baseline, cross
    /// it at x 128, then dip below. Control points sit 1.3 × amplitude away, so an amplitude of 24
    /// puts them at baseline ∓ 31.2.
    /// </summary>
    private static void DrawWave(IIconCanvas canvas, float baseline, float amplitude, Color color) { canvas.DrawCurve(new PointF[] { new PointF(58f, baseline), new PointF(82f, baseline - (amplitude * 1.3f)), new PointF(104f, baseline - (amplitude * 1.3f)), new PointF(Center, baseline), new PointF(152f, baseline + (amplitude * 1.3f)), new PointF(174f, baseline + (amplitude * 1.3f)), new PointF(198f, baseline) }, 16f, color); }
    private static float ToRadians(float degrees) { return (float)(degrees * Math.PI / 180.0); }
    /// <summary>
    /// Degrees are measured from +x and turn clockwise on screen. For example, center (128, 128),
    /// radius 60, angle 0 gives (188, 128).
    /// </summary>
    private static PointF PointOnCircle(float centerX, float centerY, float radius, float angle) { return new PointF(centerX + (radius * (float)Math.Cos(ToRadians(angle))), centerY + (radius * (float)Math.Sin(ToRadians(angle)))); }
    /// <summary>
    /// Returns a triangle whose base straddles the arc end radially (±0.75·size) and whose tip sits
    /// further along the circle. With width 18: size = 34.2, the tip moves 30.78 units of arc (≈
    /// 29.4° at radius 60), and the base runs from radius 34.35 to 85.65.
    /// </summary>
    private static PointF[] ArrowHead(float centerX, float centerY, float radius, float angle, float width) { var size = width * 1.9f; var tip = PointOnCircle(centerX, centerY, radius, angle + ((size * 0.9f) / radius * 180f / (float)Math.PI)); var inner = PointOnCircle(centerX, centerY, radius - (size * 0.75f), angle); var outer = PointOnCircle(centerX, centerY, radius + (size * 0.75f), angle); return new PointF[] { tip, inner, outer }; }
    /// <summary>The squircle (rounded square) background path on the fixed 256px frame.</summary>
    private static GraphicsPath CreateSquirclePath() { const float inset = 20.48f, diameter = 87.04f, size = FrameSize - 2f * inset; GraphicsPath path = new GraphicsPath(); path.AddArc(inset, inset, diameter, diameter, 180f, 90f); path.AddArc(inset + size - diameter, inset, diameter, diameter, 270f, 90f); path.AddArc(inset + size - diameter, inset + size - diameter, diameter, diameter, 0f, 90f); path.AddArc(inset, inset + size - diameter, diameter, diameter, 90f, 90f); path.CloseFigure(); return path; }
}

/// <summary>
/// Checks that the assembly file on disk contains a SHA-256 digest of itself, computed with the
/// digest's own 32 bytes set to zero.
/// </summary>
internal static class LicenseCheck {
    /// <summary>
    /// LocationFallback is consulted only when Assembly.Location is empty, as it is for assemblies
    /// loaded from bytes. cachedResult stays null until a file has actually been read and verified.
    /// </summary>
    internal static Func<string> LocationFallback; private static bool? cachedResult;
    [System.Runtime.CompilerServices.SpecialName]
    public static bool IsLicensed()
    {
        // Once a verification has run, every later call returns its stored outcome without
        // touching the disk.
        if (cachedResult is bool cached) { return cached; }
        var location = typeof(LicenseCheck).Assembly.Location;
        if (string.IsNullOrEmpty(location)) { location = LocationFallback?.Invoke(); }
        // A missing path or missing file returns true without caching, so a later call checks
        // again.
        if (string.IsNullOrEmpty(location) || !File.Exists(location)) { return true; }
        byte[] image;
        // Read failures (I/O or access) also return true uncached.
        try { image = File.ReadAllBytes(location); }
        catch (IOException) { return true; }
        catch (UnauthorizedAccessException) { return true; }
        // Only this path caches, so the result is stored only after the file bytes were hashed.
        return (cachedResult = VerifySignature(image, Digests.AssemblyDigest)).Value;
    }
    public static bool VerifySignature(byte[] data, byte[] digest)
    {
        // The digest must be exactly 32 bytes, the SHA-256 length. A null argument or any other
        // length returns false.
        if (data is null || digest is null || digest.Length != 32) { return false; }
        // The expected digest is stored inside the data itself, and only its first occurrence is
        // used.
        int offset = IndexOf(data, digest);
        if (offset < 0) { return false; }
        // Cloning leaves the caller's array untouched while the digest slot is zeroed.
        byte[] copy = (byte[])data.Clone(), hash;
        // If the digest sits at offset 4096, bytes 4096 through 4127 of the copy become zero
        // before hashing. The stored digest must therefore have been computed over the file with
        // that slot zeroed.
        Array.Clear(copy, offset, digest.Length);
        using (var sha = SHA256.Create()) { hash = sha.ComputeHash(copy); }
        int difference = 0;
        // ORs the XOR of all 32 byte pairs, so the loop always runs to the end rather than
        // stopping at the first mismatch.
        for (var index = 0; index < hash.Length; index++) { difference |= hash[index] ^ digest[index]; }
        return difference == 0;
    }
    private static int IndexOf(byte[] data, byte[] pattern)
    {
        // A plain scan that tries each start where the pattern still fits and returns the first
        // full match, or −1 if there is none.
        for (var start = 0; start + pattern.Length <= data.Length; start++)
        {
            var matched = 0; while (matched < pattern.Length && data[start + matched] == pattern[matched]) { matched++; }
            if (matched == pattern.Length) { return start; }
        }
        return -1;
    }
}

/// <summary>Menu items placed at declared positions inside the product's top-level menu.</summary>
internal static class MenuBuilder
{
    /// <summary>
    /// AboutItemName's "mnuAS_00_" prefix sorts before every MenuPosition key, keeping the version
    /// label and separator at the top of the menu.
    /// </summary>
    private const string SeedMenuName = "mnuAlravioSeed", AboutItemName = "mnuAS_00_About";
    /// <summary>Declared product-menu positions. Items are sorted by name, so the zero-padded int-prefixed
    /// keys land in position order.</summary>
    internal enum MenuPosition { SlotFive = 5, SlotTen = 10, SlotTwenty = 20, SlotThirty = 30, SlotForty = 40, SlotFifty = 50 }
    /// <summary>Runs an action to build the product menu once the editor's menu strip exists, retrying on idle.</summary>
    public static void RunWhenReady(Action<GH_DocumentEditor> onReady, int attempts = 0)
    {
        // If there is no editor yet, or its MainMenuStrip is null, the call is retried. Exceptions
        // thrown by onReady are logged and not rethrown.
        var editor = Instances.DocumentEditor; if (editor is { MainMenuStrip: { } }) { try { onReady(editor); } catch (Exception ex) { Logger.LogException(ex); } return; }
        // Calls with attempts 0 through 299 each queue another try, so there are at most 301
        // calls. After that the action is dropped silently.
        if (attempts < 300) { IdleDispatcher.EnqueueOnIdle(() => RunWhenReady(onReady, attempts + 1)); }
    }
    /// <summary>Inserts <paramref name="item"/> into the product menu at its declared position, keyed (sorted) by
    /// the zero-padded prefix; an existing item with the same key is replaced.</summary>
    public static void InsertMenuItem(GH_DocumentEditor editor, MenuPosition position, ToolStripMenuItem item)
    {
        // A null result means the editor has no menu strip, and the item is not added.
        ToolStripMenuItem seedMenu = GetOrCreateSeedMenu(editor); if (seedMenu is null) { return; }
        // SlotFive becomes "mnuAS_05_SlotFive" and SlotFifty becomes "mnuAS_50_SlotFifty".
        // Two-digit padding keeps ordinal name order equal to numeric order for values under 100.
        item.Name = "mnuAS_" + ((int)position).ToString("d2") + "_" + position.ToString();
        // Removing any item already using this name makes re-insertion replace it rather than add
        // a duplicate.
        int existing = seedMenu.DropDownItems.IndexOfKey(item.Name); if (existing >= 0) { seedMenu.DropDownItems.RemoveAt(existing); }
        // Inserts before the first item whose name compares greater, or at the end if none does.
        // "mnuAS_00_About" and "mnuAS_00_About_Sep" compare lower, so they stay first.
        int insertAt = seedMenu.DropDownItems.Count; for (int index = 0; index < seedMenu.DropDownItems.Count; index++) { if (string.CompareOrdinal(seedMenu.DropDownItems[index].Name, item.Name) > 0) { insertAt = index; break; } }
        seedMenu.DropDownItems.Insert(insertAt, item);
    }
    /// <summary>
    /// Despite the name, this creates the menu when it is missing, just as InsertMenuItem does.
    /// </summary>
    public static ToolStripMenuItem GetSeedMenu(GH_DocumentEditor editor) => GetOrCreateSeedMenu(editor);
    /// <summary>The product's top-level menu, created after the File menu with a version label and separator when missing.</summary>
    private static ToolStripMenuItem GetOrCreateSeedMenu(GH_DocumentEditor editor) { MenuStrip menuStrip = editor.MainMenuStrip; if (menuStrip is null) { return null; } if (menuStrip.Items[SeedMenuName] is ToolStripMenuItem seedMenu) { return seedMenu; } seedMenu = new ToolStripMenuItem(StringTable.GetString7()) { Name = SeedMenuName };
        // Version.ToString(3) shows three components, such as "v1.2.3". A ToolStripLabel displays
        // text but is not a clickable menu command.
        var version = typeof(MenuBuilder).Assembly.GetName().Version; seedMenu.DropDownItems.Add(new ToolStripLabel("v" + version.ToString(3), Palette.LoadBitmap(Precision.LowMedium, 16)) { Name = AboutItemName, ForeColor = SystemColors.GrayText, ToolTipText = "" });
        seedMenu.DropDownItems.Add(new ToolStripSeparator { Name = AboutItemName + "_Sep" });
        // The menu goes right after the item keyed "mnuFile", or at the end of the strip when that
        // key is absent.
        int fileIndex = menuStrip.Items.IndexOfKey("mnuFile"); menuStrip.Items.Insert(fileIndex >= 0 ? fileIndex + 1 : menuStrip.Items.Count, seedMenu); return seedMenu; }

    /// <summary>A Rhino-style checkbox toggle item: clicking flips the supplied flag and re-syncs its check state.</summary>
    public static ToolStripMenuItem CreateToggleItem(string text, Func<bool> isChecked, Action<bool> onChanged, string toolTip = null, Image image = null) { ToolStripMenuItem item = new ToolStripMenuItem(text, image) { Checked = isChecked() }; item.ToolTipText = toolTip; item.Click += (sender, args) => { onChanged(!isChecked()); item.Checked = isChecked(); }; return item; }
}

/// <summary>Per-process handoff of named canvas right-click handlers, stored on <see cref="AppDomain.CurrentDomain"/>
/// under a key qualified by the handler name.</summary>
internal static class CanvasHotkeys
{
    /// <summary>
    /// With GetKey this registers under "Alravio.CtrlRightClick".
    /// </summary>
    public const string HotkeyName = "CtrlRightClick";
    /// <summary>
    /// SetData overwrites any handler already stored under the same name in this AppDomain.
    /// </summary>
    public static void RegisterHandler(string name, Func<GH_Canvas, PointF, bool> handler) => AppDomain.CurrentDomain.SetData(GetKey(name), handler);
    public static bool TryHandleHotkey(string name, GH_Canvas canvas, PointF location)
    {
        // Returns false when nothing is stored or the stored object is not exactly this delegate
        // type; otherwise returns the handler's result. Exceptions are logged and become false.
        try { return AppDomain.CurrentDomain.GetData(GetKey(name)) is Func<GH_Canvas, PointF, bool> handler && handler(canvas, location); }
        catch (Exception ex) { Logger.LogException(ex); return false; }
    }
    private static string GetKey(string name) => "Alravio." + name;
}

/// <summary>Marshals an <see cref="System.Action"/> onto Rhino's UI thread via its idle loop.</summary>
internal static class IdleDispatcher
{
    /// <summary>
    /// Pending is shared across threads and guarded by locking on itself. scheduled is true from
    /// the first enqueue until OnIdle starts, so the Idle handler is attached only once per drain.
    /// OnIdle detaches before draining and runs a copy of the queue outside the lock, so actions
    /// queued during the drain trigger a fresh subscription for the next idle.
    /// </summary>
    private static readonly Queue<Action> Pending = new Queue<Action>(); private static bool scheduled;
    /// <summary>Queues <paramref name="action"/> to run on Rhino's UI thread at its next idle; safe from any thread, ignores a null action.</summary>
    public static void EnqueueOnIdle(Action action) { if (action is null) { return; } lock (Pending) { Pending.Enqueue(action); if (scheduled) { return; } scheduled = true; } Rhino.RhinoApp.Idle += OnIdle; }
    /// <summary>Queues <paramref name="action"/> like <see cref="EnqueueOnIdle"/> unless an equal delegate (same target and method) is already pending.</summary>
    public static void QueueOnce(Action action) { lock (Pending) { if (Pending.Contains(action)) { return; } } EnqueueOnIdle(action); }
    /// <summary>Idle handler — detaches itself, then drains and invokes all queued actions on the UI thread.</summary>
    private static void OnIdle(object sender, EventArgs args) { Rhino.RhinoApp.Idle -= OnIdle; List<Action> actions; lock (Pending) { scheduled = false; actions = new List<Action>(Pending); Pending.Clear(); } foreach (Action queued in actions) { try { queued(); } catch (Exception ex) { Logger.LogException(ex); } } }
}

/// <summary>Minimal diagnostics so a failure is visible in Rhino's command history rather than silent.</summary>
internal static class Logger
{
    /// <summary>
    /// Built once from the assembly's simple name followed by ": ", and prefixed to every line
    /// written.
    /// </summary>
    private static readonly string Prefix = typeof(Logger).Assembly.GetName().Name + ": ";
    /// <summary>Logs the exception's type and message with the plugin's name prefix.</summary>
    public static void LogException(Exception exception) => Rhino.RhinoApp.WriteLine(Prefix + exception.GetType().Name + ": " + exception.Message);
    /// <summary>Logs an ad-hoc message with the plugin's name prefix.</summary>
    public static void LogMessage(string message) => Rhino.RhinoApp.WriteLine(Prefix + message);
}

/// <summary>
/// Data-contract record whose serialized keys are the short names given in each DataMember
/// attribute, not the field names.
/// </summary>
[DataContract] internal sealed class LicenseInfo
{
    [DataMember(Name = "v")] public int Version;
    [DataMember(Name = "kind")] public string Kind;
    [DataMember(Name = "email")] public string Email;
    [DataMember(Name = "iat")] public long IssuedAt;
    [DataMember(Name = "exp")] public long ExpiresAt;
    [DataMember(Name = "upd")] public long UpdatedAt;
    [DataMember(Name = "end")] public long EndsAt;
    [DataMember(Name = "prod")] public string Product;
    [DataMember(Name = "key")] public string Key;
    [DataMember(Name = "mid")] public string MachineId;
    /// <summary>
    /// An ordinal, case-sensitive comparison with "lic". A null or differently cased Kind returns
    /// false.
    /// </summary>
    public bool IsKindValid() => this.Kind == "lic";
}

}
