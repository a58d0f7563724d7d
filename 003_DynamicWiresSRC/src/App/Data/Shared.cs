/*
 * Draws a status icon once through a small drawing interface, so the same shapes come out either
 * as GDI+ pixels or as SVG text. It also holds the plugin's shared Rhino and Grasshopper plumbing:
 * a click-handler slot stored on the AppDomain, a queue that runs work on Rhino's idle event,
 * logging to the Rhino command line, and ordered insertion into a menu on the Grasshopper main
 * menu strip. The file ends with a SHA-256 check of the plugin assembly against a 32-byte value
 * embedded in it, and with parsing of a payload signed with ECDSA P-256. Nearly all literal text
 * comes from StringTable accessors.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace App.Data
{
    /// <summary>
    /// Every icon is designed on a 256×256 grid; each back end maps that grid to its output, GDI+
    /// by scaling and SVG by writing the grid coordinates directly.
    /// </summary>
    internal static class ComponentIcons
    {
        public const float ThinRatio = 0.08f;
        public const float ThickRatio = 0.17f;
        /// <summary>
        /// Design-grid edge length; DrawIcon divides the target size by it to get the scale factor.
        /// </summary>
        private const float NominalSize = 256f;
        /// <summary>
        /// Half of NominalSize, the horizontal and vertical middle of the design grid.
        /// </summary>
        private const float Center = 128f;
        /// <summary>
        /// Arch geometry shared by the Unknown, Ready and Waiting icons: legs from y 184 up to y
        /// 118, topped by a semicircle of radius 46 drawn with a 20-unit stroke.
        /// </summary>
        private const float ArchTop = 118f;
        private const float ArchBottom = 184f;
        private const float ArchRadius = 46f;
        private const float ArchWidth = 20f;

        /// <summary>
        /// Ink is the dark tile and light-mode symbol colour, Paper the symbol colour on a dark
        /// tile; Accent and Muted are used for highlights regardless of mode.
        /// </summary>
        public static readonly Color InkColor = Color.FromArgb(20, 20, 19);
        public static readonly Color PaperColor = Color.FromArgb(250, 249, 245);
        public static readonly Color AccentColor = Color.FromArgb(217, 119, 87);
        public static readonly Color MutedColor = Color.FromArgb(176, 174, 165);

        /// <summary>
        /// Maps each Status to its display text from the string table; an unlisted value falls
        /// through to a separate default entry.
        /// </summary>
        public static string GetLabel(Status status)
        {
            switch (status)
            {
                case Status.Unknown:
                    return StringTable.Text6();
                case Status.Ready:
                    return StringTable.Text7();
                case Status.Waiting:
                    return StringTable.Text8();
                case Status.Active:
                    return StringTable.Text9();
                case Status.Paused:
                    return StringTable.Text10();
                case Status.Closed:
                    return StringTable.Text11();
                case Status.Deleted:
                    return StringTable.Text12();
                // Any Status value outside the listed members, for example a cast integer, gets
                // this text; Draw uses the wave icon for the same case.
                default:
                    return StringTable.Text13();
            }
        }

        /// <summary>
        /// Renders the dark variant into a new size×size ARGB bitmap with a transparent background,
        /// so pixels outside the rounded tile stay clear; the caller owns and must dispose the
        /// returned bitmap.
        /// </summary>
        public static Bitmap RenderBitmap(Status status, int size)
        {
            Bitmap bitmap = new Bitmap(size, size);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.Clear(Color.Transparent);
                DrawIcon(graphics, status, new RectangleF(0, 0, size, size), true);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws into an existing Graphics at any rectangle by scaling the 256 grid. For a 24×24
        /// area the factor is 24/256 = 0.09375, so the circle radius 15 becomes about 1.4 pixels.
        /// </summary>
        public static void DrawIcon(Graphics graphics, Status status, RectangleF area, bool dark)
        {
            // The transform and smoothing changes below are undone by Restore in finally, so the
            // caller's Graphics is unchanged even if drawing throws.
            GraphicsState state = graphics.Save();
            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TranslateTransform(area.X, area.Y);
                // X and Y scale separately, so a non-square area stretches the icon rather than
                // letting it overflow.
                graphics.ScaleTransform(area.Width / NominalSize, area.Height / NominalSize);
                GdiIconCanvas canvas = new GdiIconCanvas(graphics);
                // Light mode draws no tile, so the ink-coloured symbol sits directly on whatever
                // the caller already painted.
                if (dark)
                {
                    canvas.FillBackground(InkColor);
                }
                Draw(canvas, status, dark ? PaperColor : InkColor);
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// Builds a complete SVG document: a table prefix, the status label, a second table string,
        /// the drawn shapes, then a closing string.
        /// </summary>
        public static string BuildSvgDocument(Status status, bool dark)
        {
            SvgIconCanvas canvas = new SvgIconCanvas();
            if (dark)
            {
                canvas.FillBackground(InkColor);
            }
            Draw(canvas, status, dark ? PaperColor : InkColor);
            // The label text is inserted as-is between two table strings.
            return StringTable.Text14() + GetLabel(status) + StringTable.Text15() + canvas.GetSvg() + StringTable.Text16();
        }

        /// <summary>
        /// Returns only the dark-variant shape markup, without the surrounding document strings
        /// from BuildSvgDocument.
        /// </summary>
        public static string BuildSvgBody(Status status)
        {
            SvgIconCanvas canvas = new SvgIconCanvas();
            canvas.FillBackground(InkColor);
            Draw(canvas, status, PaperColor);
            return canvas.GetSvg();
        }

        /// <summary>
        /// Single source of icon geometry: every shape is issued through IIconCanvas in design-grid
        /// units, so the GDI+ and SVG outputs match shape for shape. Calls run in order, and later
        /// shapes paint over earlier ones.
        /// </summary>
        private static void Draw(IIconCanvas canvas, Status status, Color symbol)
        {
            // The default branch covers any value not listed here, matching the default text in
            // GetLabel.
            switch (status)
            {
                case Status.Unknown:
                    canvas.StrokeBracket(Center, ArchTop, ArchBottom, ArchRadius, ArchWidth, symbol);
                    canvas.FillCircle(Center, ArchTop, 15, AccentColor);
                    break;
                case Status.Ready:
                    canvas.StrokeBracket(Center, ArchTop, ArchBottom, ArchRadius, ArchWidth, symbol);
                    canvas.StrokeLine(Center, ArchBottom, Center, 150, 10, AccentColor);
                    canvas.FillBezierPath(new[] { new PointF(Center, 152), new PointF(129, 132), new PointF(142, 120), new PointF(162, ArchTop), new PointF(162, 138), new PointF(150, 152), new PointF(Center, 152) }, AccentColor);
                    canvas.FillBezierPath(new[] { new PointF(Center, 162), new PointF(127, 148), new PointF(116, 138), new PointF(98, 137), new PointF(98, 153), new PointF(109, 162), new PointF(Center, 162) }, AccentColor);
                    break;
                case Status.Waiting:
                    canvas.StrokeBracket(Center, ArchTop, ArchBottom, ArchRadius, ArchWidth, symbol);
                    canvas.StrokeLine(113, 106, 113, ArchBottom, 9, symbol);
                    canvas.StrokeLine(143, 106, 143, ArchBottom, 9, symbol);
                    canvas.StrokeLine(94, 150, 162, 150, 13, AccentColor);
                    break;
                case Status.Active:
                    canvas.StrokeBezier(new[] { new PointF(62, 160), new PointF(ArchTop, 160), new PointF(138, 96), new PointF(194, 96) }, 18, symbol);
                    canvas.FillCircle(62, 160, 15, symbol);
                    canvas.FillCircle(194, 96, 15, symbol);
                    canvas.StrokeLine(160, 70, 98, 186, 16, AccentColor);
                    break;
                case Status.Paused:
                    // Two arcs on the same circle, both starting at 135°: a muted 270° track, then
                    // a 165° accent arc over its first part. Angles grow clockwise because y
                    // points down.
                    canvas.StrokeArc(Center, 140, 66, 135, 270, ArchWidth, MutedColor);
                    canvas.StrokeArc(Center, 140, 66, 135, 165, ArchWidth, AccentColor);
                    // Needle end at 300° and radius 40: cos 300° = 0.5 gives x = 128 + 20 = 148,
                    // and sin 300° ≈ −0.866 gives y ≈ 140 − 34.64 = 105.36, so the needle points
                    // up and to the right.
                    canvas.StrokeLine(Center, 140, Center + 40 * (float)Math.Cos(ToRadians(300)), 140 + 40 * (float)Math.Sin(ToRadians(300)), 14, symbol);
                    canvas.FillCircle(Center, 140, 15, symbol);
                    break;
                case Status.Closed:
                    canvas.StrokeArcWithTail(Center, Center, 60, 196, 128, 18, symbol);
                    canvas.StrokeArcWithTail(Center, Center, 60, 16, 128, 18, AccentColor);
                    break;
                case Status.Deleted:
                    // The full ring is drawn as two 180° arcs because in SVG an arc whose start
                    // and end points coincide draws nothing; the accent arc from 235° to 305° then
                    // covers the top of the ring.
                    canvas.StrokeArc(Center, Center, 30, 0, 180, 14, MutedColor);
                    canvas.StrokeArc(Center, Center, 30, 180, 180, 14, MutedColor);
                    canvas.StrokeArc(Center, Center, 30, 235, 70, 14, AccentColor);
                    canvas.FillCircle(Center, 58, 16, symbol);
                    canvas.FillCircle(198, Center, 16, symbol);
                    canvas.FillCircle(Center, 198, 16, symbol);
                    canvas.FillCircle(58, Center, 16, symbol);
                    break;
                default:
                    // Three stacked S-curves at y 92, 128 and 164; the middle one is
                    // accent-coloured and has almost twice the amplitude.
                    DrawWave(canvas, 92, 13, symbol);
                    DrawWave(canvas, Center, 24, AccentColor);
                    DrawWave(canvas, 164, 13, symbol);
                    break;
            }
        }

        /// <summary>
        /// Seven points make a start point plus two cubic segments from x 58 to 198 through the
        /// centre. Control points sit 1.3×amplitude above, then below, the midline: with middle 128
        /// and amplitude 24 they land at y 96.8 and 159.2.
        /// </summary>
        private static void DrawWave(IIconCanvas canvas, float middle, float amplitude, Color color)
        {
            canvas.StrokeBezier(new[] { new PointF(58, middle), new PointF(82, middle - amplitude * 1.3f), new PointF(104, middle - amplitude * 1.3f), new PointF(Center, middle), new PointF(152, middle + amplitude * 1.3f), new PointF(174, middle + amplitude * 1.3f), new PointF(198, middle) }, 16, color);
        }

        private static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180d);
        }

        /// <summary>
        /// Point on a circle at an angle in degrees, in y-down screen coordinates, so 90° is
        /// straight below the centre.
        /// </summary>
        private static PointF Point(float centerX, float centerY, float radius, float degrees)
        {
            return new PointF(centerX + radius * (float)Math.Cos(ToRadians(degrees)), centerY + radius * (float)Math.Sin(ToRadians(degrees)));
        }

        /// <summary>
        /// Triangle for an arrowhead at the end of an arc. Its base lies across the arc at the end
        /// angle, ±0.75·span from the radius, and its tip lies 0.9·span further along the arc.
        /// StrokeArcWithTail calls it with the stroke width as size.
        /// </summary>
        private static PointF[] Arrow(float centerX, float centerY, float radius, float degrees, float size)
        {
            float span = size * 1.9f;
            // The arc length 0.9·span is turned into degrees by dividing by the radius. For radius
            // 60 and size 18: span = 34.2, giving 30.78/60 ≈ 0.513 rad ≈ 29.4° past the end, while
            // the base runs from radius 34.35 to 85.65.
            PointF tip = Point(centerX, centerY, radius, degrees + span * 0.9f / radius * 180 / (float)Math.PI);
            PointF inner = Point(centerX, centerY, radius - span * 0.75f, degrees);
            PointF outer = Point(centerX, centerY, radius + span * 0.75f, degrees);
            return new[] { tip, inner, outer };
        }

        /// <summary>
        /// Rounded tile used as the dark background in GDI+: inset 20.48 on each side leaves a
        /// 215.04 square, and each corner is a quarter of an 87.04-diameter circle, joined
        /// clockwise from the top-left.
        /// </summary>
        private static GraphicsPath CreateSquirclePath()
        {
            // These values must match SvgIconCanvas.FillBackground, where 43.52, half of 87.04, is
            // the corner radius.
            float inset = 20.48f;
            float diameter = 87.04f;
            float size = NominalSize - 2 * inset;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(inset, inset, diameter, diameter, 180, 90);
            path.AddArc(inset + size - diameter, inset, diameter, diameter, 270, 90);
            path.AddArc(inset + size - diameter, inset + size - diameter, diameter, diameter, 0, 90);
            path.AddArc(inset, inset + size - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Drawing surface in design-grid units. Colours and stroke widths are passed per call, so
        /// implementations keep no style state between calls.
        /// </summary>
        private interface IIconCanvas
        {
            void FillBackground(Color color);
            void StrokeBracket(float centerX, float top, float bottom, float radius, float width, Color color);
            void StrokeLine(float x1, float y1, float x2, float y2, float width, Color color);
            void StrokeBezier(PointF[] points, float width, Color color);
            void StrokeRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color);
            void StrokeArc(float centerX, float centerY, float radius, float start, float sweep, float width, Color color);
            void StrokeArcWithTail(float centerX, float centerY, float radius, float start, float sweep, float width, Color color);
            void FillCircle(float centerX, float centerY, float radius, Color color);
            void FillPolygon(PointF[] points, Color color);
            void FillBezierPath(PointF[] points, Color color);
            void FillRect(float x, float y, float width, float height, Color color);
        }

        /// <summary>
        /// Draws directly onto a Graphics whose transform DrawIcon has already set up. Each call
        /// creates and disposes its own pen, brush or path.
        /// </summary>
        private sealed class GdiIconCanvas : IIconCanvas
        {
            private readonly Graphics graphics;

            public GdiIconCanvas(Graphics graphics)
            {
                this.graphics = graphics;
            }

            /// <summary>
            /// Round caps and joins match the rounded stroke ends used by the SVG output.
            /// </summary>
            private Pen CreatePen(float width, Color color)
            {
                return new Pen(color, width) { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round };
            }

            public void FillBackground(Color color)
            {
                using (GraphicsPath path = CreateSquirclePath())
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.FillPath(brush, path);
                }
            }

            /// <summary>
            /// Arch shape: the left leg rises from bottom to top, a 180° arc starting at 180°
            /// passes over the top (through 270°, which is up in y-down coordinates), and the right
            /// leg comes back down. The pieces form one path, so the corners join smoothly.
            /// </summary>
            public void StrokeBracket(float centerX, float top, float bottom, float radius, float width, Color color)
            {
                using (GraphicsPath path = new GraphicsPath())
                using (Pen pen = CreatePen(width, color))
                {
                    path.AddLine(centerX - radius, bottom, centerX - radius, top);
                    // The arc's bounding square is centred on (centerX, top), so the semicircle
                    // sits above the legs' upper ends.
                    path.AddArc(centerX - radius, top - radius, 2 * radius, 2 * radius, 180, 180);
                    path.AddLine(centerX + radius, top, centerX + radius, bottom);
                    graphics.DrawPath(pen, path);
                }
            }

            public void StrokeLine(float x1, float y1, float x2, float y2, float width, Color color)
            {
                using (Pen pen = CreatePen(width, color))
                {
                    graphics.DrawLine(pen, x1, y1, x2, y2);
                }
            }

            /// <summary>
            /// DrawBeziers needs 3n+1 points; the arrays passed from Draw have 4 or 7.
            /// </summary>
            public void StrokeBezier(PointF[] points, float width, Color color)
            {
                using (Pen pen = CreatePen(width, color))
                {
                    graphics.DrawBeziers(pen, points);
                }
            }

            public void StrokeRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color)
            {
                float diameter = 2 * radius;
                using (GraphicsPath path = new GraphicsPath())
                using (Pen pen = CreatePen(strokeWidth, color))
                {
                    path.AddArc(x, y, diameter, diameter, 180, 90);
                    path.AddArc(x + width - diameter, y, diameter, diameter, 270, 90);
                    path.AddArc(x + width - diameter, y + height - diameter, diameter, diameter, 0, 90);
                    path.AddArc(x, y + height - diameter, diameter, diameter, 90, 90);
                    path.CloseFigure();
                    graphics.DrawPath(pen, path);
                }
            }

            public void StrokeArc(float centerX, float centerY, float radius, float start, float sweep, float width, Color color)
            {
                using (Pen pen = CreatePen(width, color))
                {
                    graphics.DrawArc(pen, centerX - radius, centerY - radius, 2 * radius, 2 * radius, start, sweep);
                }
            }

            /// <summary>
            /// Arc followed by a filled arrowhead at its end angle. Closed draws two of these half
            /// a turn apart: start angles 196 and 16, each sweeping 128°.
            /// </summary>
            public void StrokeArcWithTail(float centerX, float centerY, float radius, float start, float sweep, float width, Color color)
            {
                using (Pen pen = CreatePen(width, color))
                {
                    // A flat end cap keeps the round cap from showing past the arrowhead that
                    // covers the arc's end.
                    pen.EndCap = LineCap.Flat;
                    graphics.DrawArc(pen, centerX - radius, centerY - radius, 2 * radius, 2 * radius, start, sweep);
                }
                // Called after the pen is disposed; the arrow reuses the stroke width as its size,
                // so thicker arcs get larger heads.
                FillPolygon(Arrow(centerX, centerY, radius, start + sweep, width), color);
            }

            public void FillCircle(float centerX, float centerY, float radius, Color color)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.FillEllipse(brush, centerX - radius, centerY - radius, 2 * radius, 2 * radius);
                }
            }

            public void FillPolygon(PointF[] points, Color color)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.FillPolygon(brush, points);
                }
            }

            /// <summary>
            /// The point arrays used here end where they start, and CloseFigure closes the outline
            /// before filling.
            /// </summary>
            public void FillBezierPath(PointF[] points, Color color)
            {
                using (GraphicsPath path = new GraphicsPath())
                using (SolidBrush brush = new SolidBrush(color))
                {
                    path.AddBeziers(points);
                    path.CloseFigure();
                    graphics.FillPath(brush, path);
                }
            }

            public void FillRect(float x, float y, float width, float height, Color color)
            {
                using (SolidBrush brush = new SolidBrush(color))
                {
                    graphics.FillRectangle(brush, x, y, width, height);
                }
            }
        }

        /// <summary>
        /// Writes each shape as an SVG element into one shared builder in call order. GetSvg
        /// returns the markup accumulated so far, and nothing clears it, so each icon uses a new
        /// instance.
        /// </summary>
        private sealed class SvgIconCanvas : IIconCanvas
        {
            private readonly StringBuilder builder = new StringBuilder();

            public string GetSvg()
            {
                return builder.ToString();
            }

            /// <summary>
            /// Rounds to two decimals and formats with the invariant culture, so the decimal
            /// separator does not follow the user's locale.
            /// </summary>
            private static string FormatCoordinate(float value)
            {
                return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
            }

            private static string ColorHex(Color color)
            {
                return StringTable.Text159() + color.R.ToString(StringTable.Text160()) + color.G.ToString(StringTable.Text160()) + color.B.ToString(StringTable.Text160());
            }

            private static string PointString(PointF point)
            {
                return FormatCoordinate(point.X) + StringTable.Text161() + FormatCoordinate(point.Y);
            }

            /// <summary>
            /// Stroked path element: the given path data, stroke colour and stroke width, wrapped
            /// in table strings.
            /// </summary>
            private void Path(string data, Color color, float width)
            {
                builder.Append(StringTable.Text162()).Append(data).Append(StringTable.Text163()).Append(ColorHex(color)).Append(StringTable.Text164()).Append(FormatCoordinate(width)).Append(StringTable.Text165());
            }

            /// <summary>
            /// Filled path element: the same path data with a fill colour instead of a stroke.
            /// </summary>
            private void Path(string data, Color color)
            {
                builder.Append(StringTable.Text162()).Append(data).Append(StringTable.Text166()).Append(ColorHex(color)).Append(StringTable.Text167());
            }

            /// <summary>
            /// SVG counterpart of CreateSquirclePath: a rounded rectangle at the same 20.48 inset
            /// and 215.04 size, with corner radius 43.52.
            /// </summary>
            public void FillBackground(Color color)
            {
                float inset = 20.48f;
                float size = NominalSize - 2 * inset;
                builder.Append(StringTable.Text168()).Append(FormatCoordinate(inset)).Append(StringTable.Text169()).Append(FormatCoordinate(inset)).Append(StringTable.Text170()).Append(FormatCoordinate(size)).Append(StringTable.Text171()).Append(FormatCoordinate(size)).Append(StringTable.Text172()).Append(FormatCoordinate(43.52f)).Append(StringTable.Text166()).Append(ColorHex(color)).Append(StringTable.Text167());
            }

            public void StrokeBracket(float centerX, float top, float bottom, float radius, float width, Color color)
            {
                // Same arch as the GDI+ version: from the bottom of the left leg, up to the top,
                // an arc of the given radius across to the right leg's top, then down.
                Path(StringTable.Text173() + FormatCoordinate(centerX - radius) + StringTable.Text161() + FormatCoordinate(bottom) + StringTable.Text174() + FormatCoordinate(top) + StringTable.Text175() + FormatCoordinate(radius) + StringTable.Text161() + FormatCoordinate(radius) + StringTable.Text176() + FormatCoordinate(centerX + radius) + StringTable.Text161() + FormatCoordinate(top) + StringTable.Text174() + FormatCoordinate(bottom), color, width);
            }

            public void StrokeLine(float x1, float y1, float x2, float y2, float width, Color color)
            {
                Path(StringTable.Text173() + FormatCoordinate(x1) + StringTable.Text161() + FormatCoordinate(y1) + StringTable.Text177() + FormatCoordinate(x2) + StringTable.Text161() + FormatCoordinate(y2), color, width);
            }

            public void StrokeBezier(PointF[] points, float width, Color color)
            {
                Path(PointData(points), color, width);
            }

            /// <summary>
            /// Path data for a cubic chain: the first point, then one segment per following group
            /// of three points. For 7 points the loop runs at i = 1 and i = 4. Points left over
            /// after the last complete group are dropped.
            /// </summary>
            private static string PointData(PointF[] points)
            {
                StringBuilder data = new StringBuilder(StringTable.Text173() + PointString(points[0]));
                for (int i = 1; i + 2 < points.Length; i += 3)
                {
                    data.Append(StringTable.Text178()).Append(PointString(points[i])).Append(StringTable.Text161()).Append(PointString(points[i + 1])).Append(StringTable.Text161()).Append(PointString(points[i + 2]));
                }
                return data.ToString();
            }

            public void StrokeRoundedRect(float x, float y, float width, float height, float radius, float strokeWidth, Color color)
            {
                builder.Append(StringTable.Text168()).Append(FormatCoordinate(x)).Append(StringTable.Text169()).Append(FormatCoordinate(y)).Append(StringTable.Text170()).Append(FormatCoordinate(width)).Append(StringTable.Text171()).Append(FormatCoordinate(height)).Append(StringTable.Text172()).Append(FormatCoordinate(radius)).Append(StringTable.Text163()).Append(ColorHex(color)).Append(StringTable.Text164()).Append(FormatCoordinate(strokeWidth)).Append(StringTable.Text167());
            }

            /// <summary>
            /// SVG arcs are written by endpoint, so the start and end points are computed with
            /// Point and the sweep only picks flags.
            /// </summary>
            public void StrokeArc(float centerX, float centerY, float radius, float start, float sweep, float width, Color color)
            {
                PointF from = ComponentIcons.Point(centerX, centerY, radius, start);
                PointF end = ComponentIcons.Point(centerX, centerY, radius, start + sweep);
                // One of two flag strings is chosen depending on whether the sweep exceeds 180°,
                // the point where the SVG large-arc choice changes. The Paused track (270°) takes
                // the first, its 165° overlay the second.
                Path(StringTable.Text173() + PointString(from) + StringTable.Text175() + FormatCoordinate(radius) + StringTable.Text161() + FormatCoordinate(radius) + StringTable.Text179() + (sweep > 180 ? StringTable.Text181() : StringTable.Text180()) + StringTable.Text182() + PointString(end), color, width);
            }

            /// <summary>
            /// Arc element written inline with its own closing string, then the same Arrow triangle
            /// the GDI+ canvas uses, filled in the arc's colour.
            /// </summary>
            public void StrokeArcWithTail(float centerX, float centerY, float radius, float start, float sweep, float width, Color color)
            {
                PointF from = ComponentIcons.Point(centerX, centerY, radius, start);
                PointF end = ComponentIcons.Point(centerX, centerY, radius, start + sweep);
                builder.Append(StringTable.Text183()).Append(PointString(from)).Append(StringTable.Text175()).Append(FormatCoordinate(radius)).Append(StringTable.Text161()).Append(FormatCoordinate(radius)).Append(StringTable.Text179()).Append(sweep > 180 ? StringTable.Text181() : StringTable.Text180()).Append(StringTable.Text182()).Append(PointString(end)).Append(StringTable.Text163()).Append(ColorHex(color)).Append(StringTable.Text164()).Append(FormatCoordinate(width)).Append(StringTable.Text184());
                FillPolygon(Arrow(centerX, centerY, radius, start + sweep, width), color);
            }

            public void FillCircle(float centerX, float centerY, float radius, Color color)
            {
                builder.Append(StringTable.Text185()).Append(FormatCoordinate(centerX)).Append(StringTable.Text186()).Append(FormatCoordinate(centerY)).Append(StringTable.Text187()).Append(FormatCoordinate(radius)).Append(StringTable.Text166()).Append(ColorHex(color)).Append(StringTable.Text167());
            }

            /// <summary>
            /// Closed polygon: the first point uses the opening command string, each later point
            /// the line command, and a closing string is appended before filling.
            /// </summary>
            public void FillPolygon(PointF[] points, Color color)
            {
                StringBuilder data = new StringBuilder();
                for (int i = 0; i < points.Length; i++)
                {
                    data.Append(i == 0 ? StringTable.Text173() : StringTable.Text177()).Append(PointString(points[i]));
                }
                Path(data.Append(StringTable.Text188()).ToString(), color);
            }

            public void FillBezierPath(PointF[] points, Color color)
            {
                // Filled Bezier shape: the cubic chain from PointData followed by the same closing
                // string as FillPolygon.
                Path(PointData(points) + StringTable.Text188(), color);
            }

            public void FillRect(float x, float y, float width, float height, Color color)
            {
                builder.Append(StringTable.Text168()).Append(FormatCoordinate(x)).Append(StringTable.Text169()).Append(FormatCoordinate(y)).Append(StringTable.Text170()).Append(FormatCoordinate(width)).Append(StringTable.Text171()).Append(FormatCoordinate(height)).Append(StringTable.Text166()).Append(ColorHex(color)).Append(StringTable.Text167());
            }
        }
    }

    /// <summary>
    /// Passes a click handler between code that shares no types, using AppDomain data.
    /// RegisterHandler stores the delegate under a slot derived from the product id, and
    /// TryInvokeHandler looks it up on demand.
    /// </summary>
    internal static class CanvasClickBridge
    {
        public const string CtrlRightClickKey = "CtrlRightClick";

        /// <summary>
        /// A later registration for the same product id replaces the earlier one.
        /// </summary>
        public static void RegisterHandler(string productId, Func<GH_Canvas, PointF, bool> entry)
        {
            AppDomain.CurrentDomain.SetData(SlotName(productId), entry);
        }

        /// <summary>
        /// Returns false when no handler is registered, when the stored value is not this delegate
        /// type, or when the handler throws (the exception is logged); otherwise it returns the
        /// handler's own result.
        /// </summary>
        public static bool TryInvokeHandler(string productId, GH_Canvas canvas, PointF pivot)
        {
            try
            {
                Func<GH_Canvas, PointF, bool> entry = AppDomain.CurrentDomain.GetData(SlotName(productId)) as Func<GH_Canvas, PointF, bool>;
                return entry != null && entry(canvas, pivot);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
                return false;
            }
        }

        /// <summary>
        /// Slot name is a fixed table prefix followed by the product id, so each product id gets a
        /// separate slot.
        /// </summary>
        private static string SlotName(string productId)
        {
            return StringTable.Text17() + productId;
        }
    }

    /// <summary>
    /// Runs posted actions on Rhino's Idle event. The queue and the scheduled flag are guarded by a
    /// lock on Queue, so callers on any thread can post.
    /// </summary>
    internal static class IdleDispatcher
    {
        /// <summary>
        /// True while an Idle subscription is pending; it prevents subscribing the handler more
        /// than once per batch.
        /// </summary>
        private static bool scheduled;
        private static readonly Queue<Action> Queue = new Queue<Action>();

        /// <summary>
        /// Null work is ignored. Only the post that finds nothing scheduled subscribes to Idle;
        /// later posts just join the queue.
        /// </summary>
        public static void PostToIdle(Action work)
        {
            if (work == null)
            {
                return;
            }
            lock (Queue)
            {
                Queue.Enqueue(work);
                if (scheduled)
                {
                    return;
                }
                scheduled = true;
            }
            // Subscribes outside the lock; the flag was already set under the lock, so a
            // concurrent post cannot subscribe a second time.
            Rhino.RhinoApp.Idle += Idle;
        }

        /// <summary>
        /// Unsubscribes first and takes a snapshot of the queue, so actions posted while this batch
        /// runs start a new Idle subscription instead of being added to this loop.
        /// </summary>
        private static void Idle(object sender, EventArgs e)
        {
            Rhino.RhinoApp.Idle -= Idle;
            List<Action> work;
            lock (Queue)
            {
                scheduled = false;
                // Copying and clearing under the lock keeps each action in exactly one batch.
                work = new List<Action>(Queue);
                Queue.Clear();
            }
            // All actions in the snapshot run serially on Rhino's idle pump thread,
            // so Rhino and Grasshopper UI mutations are serialized in FIFO order.
            foreach (Action item in work)
            {
                try
                {
                    item();
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }
        }
    }

    /// <summary>
    /// Writes to the Rhino command line with the assembly name and a table separator as the prefix.
    /// </summary>
    internal static class Logger
    {
        /// <summary>
        /// Computed once per type load from the assembly's simple name.
        /// </summary>
        private static readonly string Prefix = string.Concat(typeof(Logger).Assembly.GetName().Name, StringTable.Text18());

        public static void LogException(Exception exception)
        {
            // Only the exception type name and message are written; the stack trace is not.
            Rhino.RhinoApp.WriteLine(Prefix + exception.GetType().Name + StringTable.Text18() + exception.Message);
        }

        public static void LogMessage(string message)
        {
            Rhino.RhinoApp.WriteLine(Prefix + message);
        }
    }

    /// <summary>
    /// Adds items to one shared plugin menu on Grasshopper's main menu strip, ordered by MenuSlot.
    /// </summary>
    internal static class MenuInstaller
    {
        /// <summary>
        /// Gaps between the values leave room for slots in between; each value is written into the
        /// item name that InsertSortedMenuItem sorts on.
        /// </summary>
        public enum MenuSlot
        {
            First = 5,
            Second = 10,
            Third = 20,
            Fourth = 30,
            Fifth = 40,
            Sixth = 50
        }

        /// <summary>
        /// Runs the action once the document editor and its menu strip exist. Until then it
        /// re-posts itself through IdleDispatcher for up to 300 more idle passes, and after that it
        /// stops without running the action. Exceptions from the action are logged.
        /// </summary>
        public static void RunWhenEditorReady(Action<GH_DocumentEditor> action, int attempt = 0)
        {
            GH_DocumentEditor editor = Instances.DocumentEditor;
            if (editor != null && editor.MainMenuStrip != null)
            {
                try
                {
                    action(editor);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                return;
            }
            if (attempt < 300)
            {
                IdleDispatcher.PostToIdle(() => RunWhenEditorReady(action, attempt + 1));
            }
        }

        /// <summary>
        /// Places the item by name in ordinal order within the plugin menu. An item already there
        /// with the same slot name is removed first, so repeated installs replace instead of
        /// duplicating.
        /// </summary>
        public static void InsertSortedMenuItem(GH_DocumentEditor editor, MenuSlot order, ToolStripMenuItem item)
        {
            ToolStripMenuItem suiteMenu = GetOrCreateSuiteMenu(editor);
            if (suiteMenu == null)
            {
                return;
            }
            // The name combines the numeric slot, formatted with a table format string, a
            // separator and the slot's enum name; names are compared ordinally, so this string
            // decides the position.
            item.Name = StringTable.Text19() + ((int)order).ToString(StringTable.Text20()) + StringTable.Text21() + order.ToString();
            int existing = suiteMenu.DropDownItems.IndexOfKey(item.Name);
            if (existing >= 0)
            {
                suiteMenu.DropDownItems.RemoveAt(existing);
            }
            int insertAt = suiteMenu.DropDownItems.Count;
            // Inserts before the first existing entry whose name sorts after the new one, or at
            // the end if there is none. The header label and separator also take part, by their
            // own names.
            for (int i = 0; i < suiteMenu.DropDownItems.Count; i++)
            {
                if (string.CompareOrdinal(suiteMenu.DropDownItems[i].Name, item.Name) > 0)
                {
                    insertAt = i;
                    break;
                }
            }
            suiteMenu.DropDownItems.Insert(insertAt, item);
        }

        public static ToolStripMenuItem GetPluginMenu(GH_DocumentEditor editor)
        {
            return GetOrCreateSuiteMenu(editor);
        }

        /// <summary>
        /// Finds the plugin menu on the strip by its table name, or builds it with a version header
        /// and a separator. Returns null while the editor has no menu strip.
        /// </summary>
        private static ToolStripMenuItem GetOrCreateSuiteMenu(GH_DocumentEditor editor)
        {
            MenuStrip menuStrip = editor.MainMenuStrip;
            if (menuStrip == null)
            {
                return null;
            }
            ToolStripMenuItem suiteMenu = menuStrip.Items[StringTable.Text22()] as ToolStripMenuItem;
            if (suiteMenu != null)
            {
                return suiteMenu;
            }
            // The menu caption reuses the same table entry as the Ready status label.
            suiteMenu = new ToolStripMenuItem(StringTable.Text7());
            suiteMenu.Name = StringTable.Text22();
            Version version = typeof(MenuInstaller).Assembly.GetName().Version;
            // Greyed header showing the assembly version's first three parts, with the Ready icon
            // at 16 pixels.
            suiteMenu.DropDownItems.Add(new ToolStripLabel(StringTable.Text23() + version.ToString(3), Palette.WordmarkImage(Status.Ready, 16)) { Name = StringTable.Text24(), ForeColor = SystemColors.GrayText, ToolTipText = StringTable.Text25() });
            ToolStripSeparator separator = new ToolStripSeparator();
            separator.Name = StringTable.Text26();
            suiteMenu.DropDownItems.Add(separator);
            // Placed just after the strip item named by this table key when it exists, otherwise
            // at the end of the strip.
            int fileAt = menuStrip.Items.IndexOfKey(StringTable.Text27());
            menuStrip.Items.Insert(fileAt >= 0 ? fileAt + 1 : menuStrip.Items.Count, suiteMenu);
            return suiteMenu;
        }

        /// <summary>
        /// Toggle item whose check mark is read from current on creation and again after each
        /// click.
        /// </summary>
        public static ToolStripMenuItem CreateToggleMenuItem(string title, Func<bool> current, Action<bool> set, string tooltip = null, Image image = null)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(title, image) { Checked = current() };
            item.ToolTipText = tooltip;
            // Each click sets the negation of the current value, then re-reads it, so the check
            // mark shows the stored value even if set changes or ignores the request.
            item.Click += (sender, e) =>
            {
                set(!current());
                item.Checked = current();
            };
            return item;
        }
    }

    /// <summary>
    /// Checks that the plugin assembly's file matches a 32-byte SHA-256 value embedded inside it.
    /// The result is cached after the first full comparison.
    /// </summary>
    internal static class LicenseVerifier
    {
        /// <summary>
        /// Optional source for the assembly path, consulted only when Assembly.Location is empty.
        /// </summary>
        internal static Func<string> AssemblyPathFallback;
        /// <summary>
        /// Null until a file has been read and hashed; cases that return early are not cached and
        /// are re-checked on the next call.
        /// </summary>
        private static bool? cachedResult;

        public static bool IsLicensed()
        {
            if (cachedResult.HasValue)
            {
                return cachedResult.Value;
            }
            string path = typeof(LicenseVerifier).Assembly.Location;
            if (string.IsNullOrEmpty(path))
            {
                path = AssemblyPathFallback?.Invoke();
            }
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return true;
            }
            byte[] content;
            try
            {
                content = File.ReadAllBytes(path);
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
            // Caches whichever result the hash comparison gives.
            cachedResult = VerifyEmbeddedHash(content, Licensing.LicenseConfig.KeyBytes);
            return cachedResult.Value;
        }

        /// <summary>
        /// Finds the first occurrence of hash in content and zeroes those 32 bytes in a copy. It
        /// then hashes the copy with SHA-256 and compares the digest to hash, so the value can sit
        /// inside the very bytes it covers. Null input, a wrong hash length, or a hash not found in
        /// content returns false.
        /// </summary>
        public static bool VerifyEmbeddedHash(byte[] content, byte[] hash)
        {
            if (content == null || hash == null || hash.Length != 32)
            {
                return false;
            }
            int offset = IndexOf(content, hash);
            if (offset < 0)
            {
                return false;
            }
            // The copy leaves the caller's array untouched.
            byte[] copy = (byte[])content.Clone();
            Array.Clear(copy, offset, hash.Length);
            byte[] digest;
            using (SHA256 sha = SHA256.Create())
            {
                digest = sha.ComputeHash(copy);
            }
            // OR-ing the XOR of every byte pair checks all 32 bytes without stopping at the first
            // mismatch; any differing bit makes the result nonzero.
            int difference = 0;
            for (int i = 0; i < digest.Length; i++)
            {
                difference |= digest[i] ^ hash[i];
            }
            return difference == 0;
        }

        /// <summary>
        /// Linear search returning the first start index where pattern matches fully, or −1; starts
        /// too close to the end to fit the pattern are never tried.
        /// </summary>
        private static int IndexOf(byte[] content, byte[] pattern)
        {
            for (int start = 0; start + pattern.Length <= content.Length; start++)
            {
                int matched = 0;
                while (matched < pattern.Length && content[start + matched] == pattern[matched])
                {
                    matched++;
                }
                if (matched == pattern.Length)
                {
                    return start;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// JSON payload with short member names. The four long fields are numeric times whose unit the
    /// payload format defines.
    /// </summary>
    [DataContract]
    internal sealed class LicensePayload
    {
        [DataMember(Name = "v")]
        public int Version;

        [DataMember(Name = "prod")]
        public string Product;

        [DataMember(Name = "kind")]
        public string Kind;

        [DataMember(Name = "key")]
        public string Key;

        [DataMember(Name = "email")]
        public string Email;

        [DataMember(Name = "mid")]
        public string MemberId;

        [DataMember(Name = "iat")]
        public long IssuedAt;

        [DataMember(Name = "exp")]
        public long ExpiresAt;

        [DataMember(Name = "upd")]
        public long UpdatedAt;

        [DataMember(Name = "end")]
        public long EndsAt;

        /// <summary>
        /// Exact ordinal comparison with a table string; a null Kind is false.
        /// </summary>
        public bool HasExpectedKind()
        {
            return Kind == StringTable.Text28();
        }
    }

    /// <summary>
    /// Parses a compact token made of a base64url body and a base64url signature separated by a
    /// dot, verifies the signature, and only then deserializes the body.
    /// </summary>
    internal static class TokenVerifier
    {
        /// <summary>
        /// The signature argument is decoded as a 65-byte uncompressed P-256 public key: a leading
        /// 4 followed by 32-byte X and Y. Any malformed part, a failed verification or any thrown
        /// exception gives null.
        /// </summary>
        public static LicensePayload ParseAndVerify(string compact, string signature)
        {
            if (String.IsNullOrEmpty(compact) || String.IsNullOrEmpty(signature))
            {
                return null;
            }
            // Uses the first dot. An empty body or empty signature part is rejected here; extra
            // dots stay in the signature part and make its decoding throw, which also gives null.
            int separator = compact.IndexOf('.');
            if (separator <= 0 || separator == compact.Length - 1)
            {
                return null;
            }
            try
            {
                byte[] body = TokenVerifier.DecodeBase64Url(compact.Substring(0, separator));
                byte[] sig = TokenVerifier.DecodeBase64Url(compact.Substring(separator + 1));
                byte[] encoded = Convert.FromBase64String(signature);
                // The 64-byte signature is the raw r‖s pair that ECDsa.VerifyData expects by
                // default.
                if (encoded.Length != 65 || encoded[0] != 4 || sig.Length != 64)
                {
                    return null;
                }
                ECParameters parameters = new ECParameters();
                parameters.Curve = ECCurve.NamedCurves.nistP256;
                parameters.Q = new ECPoint();
                parameters.Q.X = TokenVerifier.Range(encoded, 1, 32);
                parameters.Q.Y = TokenVerifier.Range(encoded, 1 + 32, 32);
                using (ECDsa ecdsa = ECDsa.Create(parameters))
                {
                    if (!ecdsa.VerifyData(body, sig, HashAlgorithmName.SHA256))
                    {
                        return null;
                    }
                }
                // Deserialization runs only on bytes whose signature has been checked; a payload
                // that fails to parse still ends in the catch.
                return App.Dialogs.JsonHelper.Deserialize<LicensePayload>(body);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies count bytes from offset into a new array; the caller has already checked the
        /// source length.
        /// </summary>
        private static byte[] Range(byte[] source, int offset, int count)
        {
            byte[] result = new byte[count];
            Buffer.BlockCopy(source, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Maps the URL-safe characters back to '+' and '/' and appends a table string chosen by
        /// length mod 4 before standard decoding.
        /// </summary>
        public static byte[] DecodeBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            // Remainders 0 and 1 append nothing; a remainder of 1 cannot be valid base64 and makes
            // FromBase64String throw.
            switch (text.Length % 4)
            {
                case 2:
                    text += StringTable.Text29();
                    break;
                case 3:
                    text += StringTable.Text30();
                    break;
            }
            return Convert.FromBase64String(text);
        }
    }
}
