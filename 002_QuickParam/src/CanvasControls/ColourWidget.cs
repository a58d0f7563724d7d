/*
 * Shows a bound colour as a small swatch and lets the user replace it from Grasshopper's
 * colour-picker drop-down. Painting layers a checkerboard, the colour itself and an accent outline
 * on one rounded path shaped by this element's corner flags. A release builds the picker. A small
 * handler object carries the widget and canvas into the pick callback, which writes the chosen
 * colour and repaints.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Geometry.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    internal sealed class ColourWidget : Element
    {
        private readonly Binding<Color> _binding;

        public ColourWidget(
          Binding<Color> binding)
        {
            this._binding = binding;
        }

        public override SizeF MeasureSize()
        {
            return new SizeF(28f, 14f);
        }

        public override void Draw(
          PaintArgs args)
        {
            // All three layers share one rounded path, so the fill, pattern and outline line up
            // exactly.
            using (GraphicsPath path = CanvasStyle.CreateRoundedPath(this.Bounds, CanvasStyle.CornerRadius, this.Corners))
            {
                // The checkerboard is painted first, so a partly transparent colour lets the
                // pattern show through it.
                using (HatchBrush checker = new HatchBrush(HatchStyle.SmallCheckerBoard, CanvasStyle.ScaleAlpha(Color.White, args.Alpha), CanvasStyle.ScaleAlpha(Color.Silver, args.Alpha)))
                    args.Graphics.FillPath(checker, path);
                // The bound colour goes through ScaleAlpha with the paint alpha, in the same way
                // as the checker and outline colours.
                using (SolidBrush fill = new SolidBrush(CanvasStyle.ScaleAlpha(this._binding.Getter(), args.Alpha)))
                    args.Graphics.FillPath(fill, path);
                using (Pen pen = new Pen(CanvasStyle.ScaleAlpha(CanvasStyle.AccentColor, args.Alpha)))
                    args.Graphics.DrawPath(pen, path);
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
            ColourWidget.ColourMenuHandler handler = new ColourWidget.ColourMenuHandler();
            handler.Owner = this;
            handler.Canvas = canvas;
            ToolStripDropDown dropDown = new ToolStripDropDown();
            // The picker opens at the current colour, and each pick is routed to OnColourPicked on
            // the handler.
            GH_DocumentObject.Menu_AppendColourPicker(dropDown, this._binding.Getter(), handler.OnColourPicked);
            Element.ShowDropDown(canvas, e, dropDown, this._binding.Owner);
        }

        /// <summary>
        /// Holds the widget and canvas that the callback needs, since the picker callback receives
        /// only the picker and its event args.
        /// </summary>
        private sealed class ColourMenuHandler
        {
            public ColourWidget Owner;
            public GH_Canvas Canvas;

            internal void OnColourPicked(
              GH_ColourPicker sender,
              GH_ColourPickerEventArgs e)
            {
                this.Owner._binding.Setter(e.Colour);
                this.Canvas.Invalidate();
            }
        }
    }
}
