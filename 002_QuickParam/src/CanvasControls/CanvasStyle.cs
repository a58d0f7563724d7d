/*
 * Draws the small canvas controls and supplies their shared look: two cached fonts derived from
 * the Grasshopper standard font, colors derived from DataEditorSettings, alpha scaling, and
 * rounded-rectangle, label and arrow painting. Every drawing helper runs its color through
 * ScaleAlpha, so one fade value can dim a whole control at once. The fonts are rebuilt lazily
 * whenever GH_FontServer hands out a different standard font instance. Rounded shapes come from
 * CreateRoundedPath, which callers can also use directly with any CornerFlags mix.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using App.Geometry.Params;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    internal static class CanvasStyle
    {
        public const float WideMargin = 14f;
        public const float ItemPadding = 10f;
        public const float HeaderHeight = 24f;
        public const float SmallMargin = 4f;
        public const float CornerRadius = 3f;
        public const float ArrowInset = 3f;
        public const float HairlineWidth = 1f;
        public const float OutlineWidth = 1f;

        /// <summary>
        /// Each cached font is paired with the StandardAdjusted instance it was built from, so a
        /// change of that instance can be detected by reference.
        /// </summary>
        private static Font? regularFont;
        private static Font? regularFontSource;
        private static Font? boldFont;
        private static Font? boldFontSource;

        public static Font BoldFont
        {
            get
            {
                Font standardAdjusted = GH_FontServer.StandardAdjusted;
                // The comparison is by reference, not by value, so any new font object from
                // GH_FontServer triggers a rebuild even if it looks the same; a 10pt standard font
                // gives a 7.2pt bold font.
                if (boldFont == null || !ReferenceEquals(standardAdjusted, boldFontSource))
                {
                    boldFontSource = standardAdjusted;
                    boldFont = new Font(standardAdjusted.FontFamily, standardAdjusted.Size * 0.72f, FontStyle.Bold, standardAdjusted.Unit);
                }

                return boldFont;
            }
        }

        public static Font RegularFont
        {
            get
            {
                Font standardAdjusted = GH_FontServer.StandardAdjusted;
                // Same caching rule as BoldFont; a 10pt standard font gives an 8.75pt regular
                // font.
                if (regularFont == null || !ReferenceEquals(standardAdjusted, regularFontSource))
                {
                    regularFontSource = standardAdjusted;
                    regularFont = new Font(standardAdjusted.FontFamily, standardAdjusted.Size * 0.875f, FontStyle.Regular, standardAdjusted.Unit);
                }

                return regularFont;
            }
        }

        public static Color AccentColor
        {
            get { return DataEditorSettings.AccentColor(); }
        }

        public static Color AccentHighlight
        {
            // Each RGB channel is raised by 17 and capped at 255, keeping alpha, so (250, 100, 0)
            // becomes (255, 117, 17).
            get { return Lighten(DataEditorSettings.AccentColor(), 17); }
        }

        public static Color TextColor
        {
            get { return DataEditorSettings.HighlightColor(); }
        }

        public static Color TextShadow
        {
            // The highlight color is moved 45% toward the accent color but keeps the highlight's
            // alpha; a red channel of 200 against an accent of 100 gives 200 - 100 * 0.45 = 155.
            get { return Color.FromArgb(DataEditorSettings.HighlightColor().A, Blend(DataEditorSettings.HighlightColor(), DataEditorSettings.AccentColor(), 0.45f)); }
        }

        public static Color SelectionOrange
        {
            get { return Color.FromArgb(255, 190, 120); }
        }

        public static Color BackgroundColor
        {
            get { return DataEditorSettings.BackgroundColor(); }
        }

        /// <summary>
        /// Returns 0 for null or empty text; otherwise the measured width with the regular font,
        /// plus 2 units of slack.
        /// </summary>
        public static float MeasureTextWidth(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            return GH_FontServer.MeasureString(text!, RegularFont).Width + 2f;
        }

        /// <summary>
        /// A faded control gets half of the canvas zoom-fade alpha, using integer division.
        /// </summary>
        public static int ZoomFadeAlpha(bool faded)
        {
            int zoomFadeLow = GH_Canvas.ZoomFadeLow;
            return faded ? zoomFadeLow / 2 : zoomFadeLow;
        }

        /// <summary>
        /// Multiplies the color's own alpha by alpha/255 and clamps the result to 0..255; A = 200
        /// with alpha = 128 gives 200 * 128 / 255 = 100 after integer division.
        /// </summary>
        public static Color ScaleAlpha(Color color, int alpha)
        {
            return Color.FromArgb(Math.Max(0, Math.Min(255, color.A * alpha / 255)), color);
        }

        public static void FillRoundedRect(Graphics graphics, RectangleF rect, Color color, int alpha, CornerFlags corners = CornerFlags.All)
        {
            // Rectangles less than 1 unit wide or high are skipped entirely.
            if (!(rect.Width < 1f) && !(rect.Height < 1f))
            {
                using GraphicsPath path = CreateRoundedPath(rect, CornerRadius, corners);
                using SolidBrush brush = new SolidBrush(ScaleAlpha(color, alpha));
                graphics.FillPath(brush, path);
            }
        }

        public static void DrawLabel(Graphics graphics, string? text, RectangleF rect, Color color, int alpha, StringFormat format, Font? font = null)
        {
            // Nothing is drawn for empty text, a rectangle narrower than 2 units, or an alpha
            // below 20.
            if (!string.IsNullOrEmpty(text) && !(rect.Width < 2f) && alpha >= 20)
            {
                using SolidBrush brush = new SolidBrush(ScaleAlpha(color, alpha));
                graphics.DrawString(text, font ?? RegularFont, brush, rect, format);
            }
        }

        /// <summary>
        /// Draws a left-pointing triangle 5 units inside the left edge and a mirrored
        /// right-pointing one 5 units inside the right edge, each 3.5 wide and 5.4 high, vertically
        /// centered.
        /// </summary>
        public static void DrawSideArrows(Graphics graphics, RectangleF rect, int alpha)
        {
            using SolidBrush brush = new SolidBrush(ScaleAlpha(TextShadow, alpha));
            float centerY = rect.Y + rect.Height / 2f;
            float leftX = rect.X + 5f;
            float rightX = rect.Right - 5f;
            graphics.FillPolygon(brush, new PointF[]
            {
                new PointF(leftX - 2f, centerY),
                new PointF(leftX + 1.5f, centerY - 2.7f),
                new PointF(leftX + 1.5f, centerY + 2.7f),
            });
            graphics.FillPolygon(brush, new PointF[]
            {
                new PointF(rightX + 2f, centerY),
                new PointF(rightX - 1.5f, centerY - 2.7f),
                new PointF(rightX - 1.5f, centerY + 2.7f),
            });
        }

        /// <summary>
        /// Draws a downward triangle 6 units wide whose center sits 6 units in from the right edge.
        /// </summary>
        public static void DrawDropdownArrow(Graphics graphics, RectangleF rect, int alpha)
        {
            using SolidBrush brush = new SolidBrush(ScaleAlpha(TextShadow, alpha));
            float arrowX = rect.Right - 5f - 1f;
            float centerY = rect.Y + rect.Height / 2f;
            graphics.FillPolygon(brush, new PointF[]
            {
                new PointF(arrowX - 3f, centerY - 1.5f),
                new PointF(arrowX + 3f, centerY - 1.5f),
                new PointF(arrowX, centerY + 2f),
            });
        }

        /// <summary>
        /// The caller owns the returned path and must dispose it.
        /// </summary>
        public static GraphicsPath CreateRoundedPath(RectangleF rect, float radius, CornerFlags corners = CornerFlags.All)
        {
            GraphicsPath graphicsPath = new GraphicsPath();
            // The arc diameter is capped by the shorter side, so radius 3 on a rectangle 4 high
            // gives a diameter of 4 rather than 6.
            float diameter = Math.Min(radius * 2f, Math.Min(rect.Width, rect.Height));
            // A tiny diameter or no rounded corner falls back to a plain rectangle.
            if (diameter <= 0.5f || corners == CornerFlags.None)
            {
                graphicsPath.AddRectangle(rect);
                return graphicsPath;
            }

            // Corners are added clockwise from top-left; an unrounded corner gets a zero-length
            // line at the exact corner point, so the figure still passes through it.
            if ((corners & CornerFlags.TopLeft) != 0)
                graphicsPath.AddArc(rect.Left, rect.Top, diameter, diameter, 180f, 90f);
            else
                graphicsPath.AddLine(rect.Left, rect.Top, rect.Left, rect.Top);
            if ((corners & CornerFlags.TopRight) != 0)
                graphicsPath.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270f, 90f);
            else
                graphicsPath.AddLine(rect.Right, rect.Top, rect.Right, rect.Top);
            if ((corners & CornerFlags.BottomRight) != 0)
                graphicsPath.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0f, 90f);
            else
                graphicsPath.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);
            if ((corners & CornerFlags.BottomLeft) != 0)
                graphicsPath.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90f, 90f);
            else
                graphicsPath.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Bottom);
            // Closing the figure draws the left edge from the bottom-left corner back to the
            // start.
            graphicsPath.CloseFigure();
            return graphicsPath;
        }

        private static Color Lighten(Color color, int amount)
        {
            return Color.FromArgb(color.A, Math.Min(255, color.R + amount), Math.Min(255, color.G + amount), Math.Min(255, color.B + amount));
        }

        private static Color Blend(Color from, Color to, float t)
        {
            // Linear interpolation by t on RGB only; the result is opaque, so callers must set
            // alpha themselves.
            return Color.FromArgb((int) (from.R + (to.R - from.R) * t), (int) (from.G + (to.G - from.G) * t), (int) (from.B + (to.B - from.B) * t));
        }

        [Flags]
        public enum CornerFlags
        {
            None        = 0,
            TopLeft     = 1,
            TopRight    = 2,
            BottomRight = 4,
            BottomLeft  = 8,
            /// <summary>
            /// Left is TopLeft | BottomLeft, Right is TopRight | BottomRight, and All is every
            /// corner.
            /// </summary>
            Left        = 9,
            Right       = 6,
            All         = 15,
        }
    }
}
