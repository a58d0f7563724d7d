/*
 * Shared geometry and colour helpers for the custom component drawing: a rounded-rectangle path
 * builder with per-corner control, a fade for locked objects, and the layout sizes and fill
 * colours the attributes class uses.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using App.Dialogs;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Licensing
{
  internal static class DrawingHelpers
  {
    public const float MinimumWidth = 132f;
    public const float HeaderHeight = 26f;
    public const float RowHeight = 20f;
    public const float CornerRadius = 3f;

    public static GraphicsPath CreateRoundedPath(RectangleF bounds, float radius)
    {
      return CreateRoundedPath(bounds, radius, true, true, true, true);
    }

    /// <summary>
    /// Builds one closed figure clockwise from the top-left. A rounded corner adds a quarter arc
    /// whose box is radius*2 across, and a square corner adds a zero-length line at the exact
    /// corner point. For example, bounds 0,0,100,20 with radius 3 puts the top-right arc in a 6x6
    /// box at x 94.
    /// </summary>
    public static GraphicsPath CreateRoundedPath(
      RectangleF bounds,
      float radius,
      bool topLeft,
      bool topRight,
      bool bottomRight,
      bool bottomLeft)
    {
      var path = new GraphicsPath();
      float diameter = radius * 2f;
      if (topLeft)
        path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
      else
        path.AddLine(bounds.Left, bounds.Top, bounds.Left, bounds.Top);
      if (topRight)
        path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
      else
        path.AddLine(bounds.Right, bounds.Top, bounds.Right, bounds.Top);
      if (bottomRight)
        path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
      else
        path.AddLine(bounds.Right, bounds.Bottom, bounds.Right, bounds.Bottom);
      if (bottomLeft)
        path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
      else
        path.AddLine(bounds.Left, bounds.Bottom, bounds.Left, bounds.Bottom);
      // Closing the figure draws the left edge back from the bottom-left corner to the start.
      path.CloseFigure();
      return path;
    }
    /// <summary>
    /// Only the alpha changes when locked, halved with integer division, so 255 becomes 127 and the
    /// RGB stays the same.
    /// </summary>
    public static Color FadeColor(Color c, bool locked) => locked ? Color.FromArgb(c.A / 2, c) : c;

    public static readonly Color DefaultBorderColor = Palette.Info;
    public static readonly Color DefaultEdgeColor = Palette.Info;
    public static readonly Color IdleFillColor = Color.White;
    public static readonly Color ActiveFillColor = Color.FromArgb(238, 236, 228);
  }
}
