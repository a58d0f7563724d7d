/*
 * Draws a small square toggle for a boolean Binding and flips that value on click. The same
 * 13-pixel square is used to measure, hit-test and paint the box. A left-button press is accepted,
 * and the release inverts the bound value inside one BeginChange/EndChange pair and then repaints
 * the canvas.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Geometry.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace CanvasControls
{
    internal sealed class CheckboxWidget : Element
    {
        private readonly Binding<bool> _binding;

        public CheckboxWidget(
          Binding<bool> binding)
        {
            this._binding = binding;
        }

        public override SizeF MeasureSize()
        {
            return new SizeF(14f, 14f);
        }

        private RectangleF GetBoxRect()
        {
            float size = 13f;
            // The box is a 13-pixel square pinned to the left edge and centred vertically. With
            // bounds 14 px high, its top sits 0.5 px below the bounds' top.
            return new RectangleF(this.Bounds.X, this.Bounds.Y + (this.Bounds.Height - size) / 2.0f, size, size);
        }

        public override Element HitTest(PointF point)
        {
            // The hit area grows by 2 px on every side, so a 17×17 region around the box counts as
            // a hit. Points outside it return null.
            return !RectangleF.Inflate(this.GetBoxRect(), 2f, 2f).Contains(point) ? null : this;
        }

        public override void Draw(
          PaintArgs args)
        {
            bool isChecked = this._binding.Getter();
            RectangleF box = this.GetBoxRect();
            // When checked, the box fills with the background colour and gets a white tick drawn
            // over it. When unchecked, it fills with the accent colour and drawing stops here.
            CanvasStyle.FillRoundedRect(args.Graphics, box, isChecked ? CanvasStyle.BackgroundColor : CanvasStyle.AccentColor, args.Alpha, CanvasStyle.CornerFlags.All);
            if (!isChecked)
                return;
            using (Pen pen = new Pen(CanvasStyle.ScaleAlpha(Color.White, args.Alpha), 1.6f))
            {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                pen.LineJoin = LineJoin.Round;
                // The three tick points are fractions of the box's width and height, so the mark
                // scales with the box.
                args.Graphics.DrawLines(pen, new PointF[3]
                {
                    new PointF(box.X + box.Width * 0.24f, box.Y + box.Height * 0.52f),
                    new PointF(box.X + box.Width * 0.43f, box.Y + box.Height * 0.72f),
                    new PointF(box.X + box.Width * 0.77f, box.Y + box.Height * 0.3f)
                });
            }
        }

        public override bool ResetToDefault()
        {
            return Element.ApplyDefault(this._binding);
        }

        public override bool HandleMouseDown(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            return e.Button == MouseButtons.Left;
        }

        public override void HandleMouseUp(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            this._binding.Owner.BeginChange();
            // Reads the current value and writes back its negation, so each release toggles the
            // value exactly once.
            this._binding.Setter(!this._binding.Getter());
            this._binding.Owner.EndChange();
            canvas.Invalidate();
        }
    }
}
