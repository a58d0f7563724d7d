/*
 * Shows a bound date and time as formatted text and edits it through a DateTimePicker hosted in a
 * canvas drop-down. The same StringTable format string feeds both the displayed text and the
 * picker's custom format, so what the widget shows matches what the picker edits. Every change in
 * the picker is written to the binding at once and the canvas repainted. A closing hook keeps the
 * drop-down open in one specific case while the picker has focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using App.Geometry.Params;
using App.Strings;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    internal sealed class DateTimeWidget : Element
    {
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        private readonly Binding<DateTime> _binding;

        public DateTimeWidget(
          Binding<DateTime> binding)
        {
            this._binding = binding;
        }

        private string DisplayText()
        {
            // The text is recomputed from the binding on every call, so both measuring and drawing
            // always reflect the current value.
            return this._binding.Getter().ToString(StringTable.GetString350());
        }

        public override SizeF MeasureSize()
        {
            // The extra 8 pixels of width give the 4-pixel inset on each side that Draw applies
            // with Inflate(-4, 0).
            return new SizeF(CanvasStyle.MeasureTextWidth(this.DisplayText()) + 8f, 14f);
        }

        public override void Draw(
          PaintArgs args)
        {
            CanvasStyle.FillRoundedRect(args.Graphics, this.Bounds, CanvasStyle.AccentColor, args.Alpha, this.Corners);
            // The text uses the shadow colour when args.IsEmpty is set, and the normal text colour
            // otherwise.
            CanvasStyle.DrawLabel(args.Graphics, this.DisplayText(), RectangleF.Inflate(this.Bounds, -4f, 0.0f), args.IsEmpty ? CanvasStyle.TextShadow : CanvasStyle.TextColor, args.Alpha, Element.CenterFormat, null);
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
            DateTimeWidget.DateTimeMenuHandler handler = new DateTimeWidget.DateTimeMenuHandler();
            handler.Owner = this;
            handler.Canvas = canvas;
            ToolStripDropDown dropDown = new ToolStripDropDown();
            handler.picker = new DateTimePicker()
            {
                Value = this._binding.Getter(),
                Format = DateTimePickerFormat.Custom,
                CustomFormat = StringTable.GetString350(),
                Width = 160
            };
            // Subscribing to ValueChanged sends every intermediate change made in the picker to
            // the binding, not only the last one.
            handler.picker.ValueChanged += handler.OnValueChanged;
            GH_DocumentObject.Menu_AppendCustomItem(dropDown, handler.picker);
            dropDown.Closing += handler.OnMenuClosing;
            Element.ShowDropDown(canvas, e, dropDown, this._binding.Owner);
        }

        /// <summary>
        /// Holds the widget, the picker and the canvas so the two event handlers can reach them
        /// after HandleMouseUp returns.
        /// </summary>
        private sealed class DateTimeMenuHandler
        {
            public DateTimeWidget Owner;
            public DateTimePicker picker;
            public GH_Canvas Canvas;

            internal void OnValueChanged(object sender, EventArgs e)
            {
                this.Owner._binding.Setter(this.picker.Value);
                this.Canvas.Invalidate();
            }

            internal void OnMenuClosing(
              object sender,
              ToolStripDropDownClosingEventArgs e)
            {
                // Cancels the close only when it comes from a click elsewhere in the application
                // while the picker still has focus. Any other close reason, or an unfocused
                // picker, lets the drop-down close normally.
                if (e.CloseReason != ToolStripDropDownCloseReason.AppClicked || !this.picker.Focused)
                    return;
                e.Cancel = true;
            }
        }
    }
}
