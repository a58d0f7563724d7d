// Stand-in for the Grasshopper host: the capsule drawing kit (palettes, capsules, fonts, text formats, state tags) in plain form.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Grasshopper.Kernel
{
    public enum GH_StateTagLayoutDirection { Left, Right }

    /// <summary>The icons drawn beside a parameter for its data settings; this stand-in makes none, so the list stays empty.</summary>
    public class GH_StateTagList : List<object>
    {
        /// <summary>
        /// Both methods do nothing in this stub, while Grasshopper's tag list places each of its
        /// tags beside the given bounds and draws them.
        /// </summary>
        public void Layout(Rectangle bounds, GH_StateTagLayoutDirection direction) { }
        public void RenderStateTags(Graphics graphics) { }
    }

    public static class GH_FontServer
    {
        public static Font StandardAdjusted { get; } = new Font(FontFamily.GenericSansSerif, 7f);
        public static Font StandardBold { get; } = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold);
        public static float StringWidth(string text, Font font) => MeasureString(text, font).Width;
        public static SizeF MeasureString(string text, Font font) => TextRenderer.MeasureText(text ?? "", font);
    }

    public class GH_InstanceDescription : IGH_InstanceDescription
    {
        public GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
    }
}

namespace Grasshopper.GUI
{
    public static class GH_GraphicsUtil
    {
        /// <summary>Marks an obsolete object: a red cross over its icon.</summary>
        public static void RenderObjectOverlay(Graphics graphics, IGH_DocumentObject obj, Rectangle box)
        {
            using var pen = new Pen(Color.FromArgb(200, 200, 40, 40), 2f);
            graphics.DrawLine(pen, box.Left, box.Top, box.Right, box.Bottom);
            graphics.DrawLine(pen, box.Right, box.Top, box.Left, box.Bottom);
        }

        public static float Distance(PointF a, PointF b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }

    public static class GH_TextRenderingConstants
    {
        public static StringFormat NearCenter { get; } = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
        public static StringFormat FarCenter { get; } = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
        public static StringFormat CenterCenter { get; } = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_Palette { Normal, Hidden, Warning, Error, Black }

    public enum GH_Orientation { horizontal_center }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill, Color edge, Color text) { Fill = fill; Edge = edge; Text = text; }
        public Color Fill { get; }
        public Color Edge { get; }
        public Color Text { get; }
    }

    public static class GH_CapsuleRenderEngine
    {
        public static System.Drawing.Drawing2D.GraphicsPath CreateRoundedRectangle(RectangleF box, float radius) => GH_Attributes<IGH_DocumentObject>.RoundedRectangle(box, radius);

        /// <summary>The palette of an object's runtime state: red for errors, orange for warnings.</summary>
        public static GH_Palette GetImpliedPalette(IGH_ActiveObject obj) =>
            obj.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? GH_Palette.Error
            : obj.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;

        /// <summary>Fill, edge and text colours; selected objects are green, locked ones faded.</summary>
        public static GH_PaletteStyle GetImpliedStyle(GH_Palette palette, bool selected, bool locked, bool hidden)
        {
            var fill = palette == GH_Palette.Error ? Color.FromArgb(200, 80, 70) : palette == GH_Palette.Warning ? Color.FromArgb(240, 160, 60)
                : palette == GH_Palette.Black ? Color.FromArgb(40, 40, 40) : palette == GH_Palette.Hidden ? Color.FromArgb(170, 170, 170) : Color.FromArgb(200, 200, 200);
            if (selected) fill = Color.FromArgb(140, 200, 120);
            if (locked) fill = Color.FromArgb(120, fill);
            return new GH_PaletteStyle(fill, selected ? Color.FromArgb(40, 120, 40) : Color.FromArgb(60, 60, 60), palette == GH_Palette.Black ? Color.White : Color.Black);
        }
    }

    /// <summary>A rounded box with grips on its sides, and an optional text; drawn plainly.</summary>
    public class GH_Capsule : IDisposable
    {
        private readonly RectangleF box, textBox;
        private readonly GH_Palette palette;
        private readonly string text;
        private readonly Font font;
        private readonly List<float> inputGrips = new List<float>(), outputGrips = new List<float>();

        private GH_Capsule(RectangleF box, GH_Palette palette, string text = null, Font font = null, RectangleF? textBox = null)
        {
            this.box = box; this.palette = palette; this.text = text; this.font = font; this.textBox = textBox ?? box;
            RenderEngine = new Engine(box);
        }

        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette) => new GH_Capsule(box, palette);
        /// <summary>
        /// Radius and highlight are ignored here: every capsule gets the same 3-pixel corners and
        /// no highlight band, whereas Grasshopper shapes the corners and the highlight from these
        /// two values.
        /// </summary>
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int radius, int highlight) => new GH_Capsule(box, palette);
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text) => new GH_Capsule(box, palette, text, null, textBox);

        /// <summary>
        /// Orientation, radius and highlight are dropped in this stub, unlike Grasshopper, which
        /// uses them to lay out the text and to shape the capsule.
        /// </summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textBox, GH_Palette palette, string text, Font font, GH_Orientation orientation, int radius, int highlight) =>
            new GH_Capsule(box, palette, text, font, textBox);

        public Engine RenderEngine { get; }

        public void AddInputGrip(float y) => inputGrips.Add(y);
        public void AddOutputGrip(float y) => outputGrips.Add(y);

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden) =>
            Render(graphics, GH_CapsuleRenderEngine.GetImpliedStyle(palette, selected, locked, hidden));

        public void Render(Graphics graphics, GH_PaletteStyle style)
        {
            using (var path = GH_Attributes<IGH_DocumentObject>.RoundedRectangle(box, 3f))
            using (var brush = new SolidBrush(style.Fill))
            using (var pen = new Pen(style.Edge))
            {
                graphics.FillPath(brush, path);
                graphics.DrawPath(pen, path);
            }
            foreach (var y in inputGrips) GH_Attributes<IGH_DocumentObject>.RenderGrip(graphics, new PointF(box.Left, y));
            foreach (var y in outputGrips) GH_Attributes<IGH_DocumentObject>.RenderGrip(graphics, new PointF(box.Right, y));
            if (text != null)
                using (var brush = new SolidBrush(style.Text))
                    graphics.DrawString(text, font ?? GH_FontServer.StandardAdjusted, brush, textBox, GH_TextRenderingConstants.CenterCenter);
        }

        public void Dispose() { }

        public class Engine
        {
            private readonly RectangleF box;

            internal Engine(RectangleF box) { this.box = box; }

            /// <summary>The message in a strip under the capsule.</summary>
            public void RenderMessage(Graphics graphics, string message, GH_PaletteStyle style)
            {
                using var brush = new SolidBrush(Color.Black);
                graphics.DrawString(message, GH_FontServer.StandardAdjusted, brush, new RectangleF(box.X, box.Bottom, box.Width, 20), GH_TextRenderingConstants.CenterCenter);
            }

            public void RenderIcon(Graphics graphics, Image icon, RectangleF target, int offsetX, int offsetY) =>
                graphics.DrawImage(icon, target.X + (target.Width - 24) / 2 + offsetX, target.Y + (target.Height - 24) / 2 + offsetY, 24, 24);
        }
    }
}
