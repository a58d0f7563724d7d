// Stand-in for the Grasshopper host: object attributes (position, size, grips, plain drawing and mouse responses on the canvas).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        IGH_DocumentObject DocObject { get; }
        IGH_Attributes Parent { get; set; }
        IGH_Attributes GetTopLevel { get; }
        bool HasInputGrip { get; }
        bool HasOutputGrip { get; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
        void ExpireLayout();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        protected const float ParamHeight = 20f;
        protected static readonly Font Font = new Font(FontFamily.GenericSansSerif, 7f);

        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public virtual PointF Pivot { get; set; }
        public virtual RectangleF Bounds { get; set; }
        public bool Selected { get; set; }
        public IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent == null ? this : Parent.GetTopLevel;
        public virtual bool HasInputGrip => true;
        public virtual bool HasOutputGrip => true;
        public virtual PointF InputGrip => new PointF(Bounds.Left, (Bounds.Top + Bounds.Bottom) / 2);
        public virtual PointF OutputGrip => new PointF(Bounds.Right, (Bounds.Top + Bounds.Bottom) / 2);

        public virtual void ExpireLayout() { }

        /// <summary>Lays the object out from its pivot; the canvas calls this before it paints or picks.</summary>
        public void PerformLayout() => Layout();

        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);

        /// <summary>Wires into the owner's inputs in the wire channel; a plain capsule with the nickname in the object channel.</summary>
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires && Owner is IGH_Param param) RenderIncomingWires(graphics, param);
            if (channel == GH_CanvasChannel.Objects) RenderCapsule(graphics, Bounds, Owner.NickName, Owner as IGH_ActiveObject);
        }

        protected static void RenderIncomingWires(Graphics graphics, IGH_Param param)
        {
            if (param.WireDisplay == GH_ParamWireDisplay.hidden) return;
            using var pen = new Pen(Color.FromArgb(150, 0, 0, 0), 2f);
            foreach (var source in param.Sources)
                using (var path = GH_Painter.ConnectionPath(param.Attributes.InputGrip, source.Attributes.OutputGrip, GH_WireDirection.left, GH_WireDirection.right))
                    graphics.DrawPath(pen, path);
        }

        /// <summary>Fills a rounded box in the colour of the object's runtime state, outlined green when selected, with a centred text.</summary>
        protected void RenderCapsule(Graphics graphics, RectangleF box, string text, IGH_ActiveObject state, Color? fill = null)
        {
            var level = state?.RuntimeMessageLevel ?? GH_RuntimeMessageLevel.Blank;
            var colour = fill ?? (level == GH_RuntimeMessageLevel.Error ? Color.FromArgb(200, 80, 70) : level == GH_RuntimeMessageLevel.Warning ? Color.FromArgb(240, 160, 60) : Color.FromArgb(200, 200, 200));
            using (var path = RoundedRectangle(box, 3f))
            using (var brush = new SolidBrush(colour))
            using (var pen = new Pen(Selected ? Color.FromArgb(40, 160, 40) : Color.FromArgb(60, 60, 60), Selected ? 2f : 1f))
            {
                graphics.FillPath(brush, path);
                graphics.DrawPath(pen, path);
            }
            if (text != null) DrawText(graphics, text, box, StringAlignment.Center);
        }

        protected static void DrawText(Graphics graphics, string text, RectangleF box, StringAlignment alignment)
        {
            using var format = new StringFormat { Alignment = alignment, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
            graphics.DrawString(text, Font, Brushes.Black, box, format);
        }

        protected internal static void RenderGrip(Graphics graphics, PointF grip)
        {
            var box = new RectangleF(grip.X - 3, grip.Y - 3, 6, 6);
            graphics.FillEllipse(Brushes.White, box);
            graphics.DrawEllipse(Pens.Black, box);
        }

        internal static GraphicsPath RoundedRectangle(RectangleF box, float radius)
        {
            var path = new GraphicsPath();
            float d = Math.Min(radius * 2, Math.Min(box.Width, box.Height));
            if (d <= 0) { path.AddRectangle(box); return path; }
            path.AddArc(box.Left, box.Top, d, d, 180, 90);
            path.AddArc(box.Right - d, box.Top, d, d, 270, 90);
            path.AddArc(box.Right - d, box.Bottom - d, d, d, 0, 90);
            path.AddArc(box.Left, box.Bottom - d, d, d, 90, 90);
            path.CloseFigure();
            return path;
        }

        /// <summary>Whether objects are drawn with their icon rather than their name.</summary>
        public static bool IsIconMode(GH_IconDisplayMode mode) => mode == GH_IconDisplayMode.icon;

        protected static float TextWidth(string text) => TextRenderer.MeasureText(text ?? "", Font).Width;

        /// <summary>Writes where the object sits and how big it is drawn.</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetDouble("PivotX", Pivot.X);
            writer.SetDouble("PivotY", Pivot.Y);
            writer.SetDouble("Width", Bounds.Width);
            writer.SetDouble("Height", Bounds.Height);
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            Pivot = new PointF((float)reader.GetDouble("PivotX"), (float)reader.GetDouble("PivotY"));
            return true;
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }

    /// <summary>Inputs down the left, outputs down the right, the icon (or nickname) in the body, the message below.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        protected RectangleF m_innerBounds;

        /// <summary>New attributes of a component take its parameters as their children.</summary>
        public GH_ComponentAttributes(IGH_Component owner) : base(owner)
        {
            foreach (var param in owner.Params.Input.Concat(owner.Params.Output)) param.Attributes.Parent = this;
        }

        /// <summary>The zoomable buttons that add and remove variable parameters; this stand-in does not draw them.</summary>
        protected void RenderVariableParameterUI(GH_Canvas canvas, Graphics graphics) { }

        protected override void Layout()
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float left = inputs.Select(p => TextWidth(p.NickName)).DefaultIfEmpty(0).Max() + 12;
            float right = outputs.Select(p => TextWidth(p.NickName)).DefaultIfEmpty(0).Max() + 12;
            float body = Owner.Icon_24x24 != null ? 28 : TextWidth(Owner.NickName) + 8;
            float height = Math.Max(Math.Max(inputs.Count, outputs.Count) * ParamHeight, 2 * ParamHeight);
            Bounds = new RectangleF(Pivot.X, Pivot.Y, left + body + right, height);
            m_innerBounds = new RectangleF(Pivot.X + left, Pivot.Y, body, height);
            for (int i = 0; i < inputs.Count; i++)
                inputs[i].Attributes.Bounds = new RectangleF(Pivot.X, Pivot.Y + i * height / inputs.Count, left, height / inputs.Count);
            for (int i = 0; i < outputs.Count; i++)
                outputs[i].Attributes.Bounds = new RectangleF(m_innerBounds.Right, Pivot.Y + i * height / outputs.Count, right, height / outputs.Count);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
                foreach (var input in Owner.Params.Input) RenderIncomingWires(graphics, input);
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, Bounds, null, Owner);
            var icon = Owner.Icon_24x24;
            if (icon != null) graphics.DrawImage(icon, m_innerBounds.X + 2, m_innerBounds.Y + (m_innerBounds.Height - 24) / 2, 24, 24);
            else DrawText(graphics, Owner.NickName, m_innerBounds, StringAlignment.Center);
            foreach (var input in Owner.Params.Input)
            {
                DrawText(graphics, input.NickName, RectangleF.Inflate(input.Attributes.Bounds, -4, 0), StringAlignment.Near);
                RenderGrip(graphics, input.Attributes.InputGrip);
            }
            foreach (var output in Owner.Params.Output)
            {
                DrawText(graphics, output.NickName, RectangleF.Inflate(output.Attributes.Bounds, -4, 0), StringAlignment.Far);
                RenderGrip(graphics, output.Attributes.OutputGrip);
            }
            if (!string.IsNullOrEmpty(Owner.Message))
                DrawText(graphics, Owner.Message, new RectangleF(Bounds.X, Bounds.Bottom, Bounds.Width, ParamHeight), StringAlignment.Center);
        }
    }

    /// <summary>A parameter on its own on the canvas: a box with its nickname and a grip on each side.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        private readonly GH_StateTagList m_stateTags;
        private Rectangle m_iconBox;

        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { m_stateTags = owner.StateTags; }

        protected override void Layout()
        {
            float width = Math.Max(50, TextWidth(Owner.NickName) + 12);
            Bounds = new RectangleF(Pivot.X - width / 2, Pivot.Y - ParamHeight / 2, width, ParamHeight); // A floating parameter is centred on its pivot.
            m_iconBox = Rectangle.Round(Bounds);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;
            m_stateTags.RenderStateTags(graphics);
            RenderGrip(graphics, InputGrip);
            RenderGrip(graphics, OutputGrip);
        }
    }

    /// <summary>A component's parameter: laid out and drawn by the component.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { Parent = parent; }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
    }
}
