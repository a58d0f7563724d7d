/*
 * Edits a bound number on the canvas by horizontal dragging, by clicking side arrows, or by typing
 * into a text editor. A left press records the start position, value and modifier keys and opens a
 * BeginChange. Mouse movement beyond a 3-pixel threshold becomes a drag that maps pixel distance
 * to whole steps. On release the widget either ends the drag, steps by one, or opens the text
 * editor, and each of these paths closes the change with EndChange. Step size comes from the
 * modifier keys, results are clamped to an optional minimum, and typed text is parsed as a number
 * or a Grasshopper expression.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App.Geometry.Params;
using App.Strings;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Expressions;

namespace CanvasControls
{
    internal sealed class NumericSliderWidget : Element
    {
        private const float DragThreshold = 3f;
        private readonly Binding<double> _binding;
        private readonly bool _isInteger;
        private readonly string _label;
        /// <summary>
        /// This lower bound is applied to every drag, step and typed value; the default of negative
        /// infinity leaves values unbounded.
        /// </summary>
        private readonly double _minimum;
        private bool _pressed;
        private bool _dragging;
        private float _dragStartX;
        /// <summary>
        /// The drag baseline is the value and x position that step counts are measured from. It is
        /// reset when the drag starts and whenever the modifier keys change.
        /// </summary>
        private double _dragStartValue;
        private Keys _dragModifiers;

        public NumericSliderWidget(
          Binding<double> binding,
          bool isInteger,
          string label = null,
          double minimum = double.NegativeInfinity)
        {
            this._binding = binding;
            this._isInteger = isInteger;
            this._label = label;
            this._minimum = minimum;
        }

        private bool HasArrows()
        {
            // Arrows appear only on an ungrouped widget at least 26 px wide. The same test gates
            // the 10-pixel arrow click zones in HandleMouseUp.
            return !this.IsGrouped && this.Bounds.Width >= 26f;
        }

        private string DisplayText()
        {
            return NumericSliderWidget.FormatNumber(this._binding.Getter(), this._isInteger);
        }

        public static string FormatNumber(
          double value,
          bool isInteger)
        {
            if (double.IsNaN(value))
                return StringTable.GetString351();
            // Integers round to whole numbers and other values to 4 decimals, so 2.3456789 becomes
            // 2.3457 before formatting.
            value = Math.Round(value, isInteger ? 0 : 4);
            // Rounding can produce negative zero, for example when -0.00001 rounds to -0. Negative
            // zero compares equal to 0.0, and reassigning the literal turns it into positive zero
            // so no minus sign is shown.
            if (value == 0.0)
                value = 0.0;
            return isInteger ? ((long)value).ToString(CultureInfo.CurrentCulture) : value.ToString(StringTable.GetString352(), CultureInfo.CurrentCulture);
        }

        public override SizeF MeasureSize()
        {
            float width = CanvasStyle.MeasureTextWidth(this.DisplayText());
            if (this._label != null)
                width += CanvasStyle.MeasureTextWidth(this._label) + 3f;
            // Grouped widgets take the text width plus 8. Ungrouped ones reserve at least 14 px
            // for text plus 24 more, with a 38-pixel floor, so 10 px of text gives the larger of
            // ClampWidth(38) and 38.
            return this.IsGrouped ? new SizeF(Element.ClampWidth(width + 8f), 14f) : new SizeF(Math.Max(Element.ClampWidth(Math.Max(width, 14f) + 20f + 4f), 38f), 14f);
        }

        public override void Draw(
          PaintArgs args)
        {
            RectangleF bounds = this.Bounds;
            CanvasStyle.FillRoundedRect(args.Graphics, bounds, this._pressed ? CanvasStyle.AccentHighlight : CanvasStyle.AccentColor, args.Alpha, this.Corners);
            // Text is inset 9 px from each side when arrows are drawn, and 4 px otherwise.
            RectangleF textRect = this.HasArrows() ? RectangleF.Inflate(bounds, -9f, 0.0f) : RectangleF.Inflate(bounds, -4f, 0.0f);
            Color textColor = args.IsEmpty ? CanvasStyle.TextShadow : CanvasStyle.TextColor;
            if (this._label != null)
            {
                CanvasStyle.DrawLabel(args.Graphics, this._label, textRect, CanvasStyle.TextShadow, args.Alpha, Element.LeftFormat, null);
                float labelWidth = CanvasStyle.MeasureTextWidth(this._label) + 3f;
                // The value is right-aligned in the space left after the label and a 3-pixel gap,
                // which is the same extra width MeasureSize adds for the label.
                RectangleF valueRect = RectangleF.FromLTRB(textRect.X + labelWidth, textRect.Y, textRect.Right, textRect.Bottom);
                CanvasStyle.DrawLabel(args.Graphics, this.DisplayText(), valueRect, textColor, args.Alpha, Element.RightFormat, null);
            }
            else
                CanvasStyle.DrawLabel(args.Graphics, this.DisplayText(), textRect, textColor, args.Alpha, Element.CenterFormat, null);
            if (!this.HasArrows() || args.IsLocked)
                return;
            CanvasStyle.DrawSideArrows(args.Graphics, bounds, args.Alpha);
        }

        public override bool ResetToDefault()
        {
            return Element.ApplyDefault(this._binding);
        }

        public override bool HandleMouseDown(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left)
                return false;
            this._pressed = true;
            this._dragging = false;
            this._dragStartX = e.ControlLocation.X;
            this._dragStartValue = this._binding.Getter();
            // The modifiers are captured at press time so that a later change can be detected
            // during the drag.
            this._dragModifiers = Control.ModifierKeys;
            if ((this._dragModifiers & Keys.Alt) != Keys.None)
                MenuActivationHook.HookMenuActivate();
            // This change is closed on release by whichever branch runs in HandleMouseUp.
            this._binding.Owner.BeginChange();
            canvas.Invalidate();
            return true;
        }

        public override void HandleMouseMove(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            // Nothing happens unless a press is active and DataEditorSettings.AutoSize() returns
            // true.
            if (!this._pressed || !DataEditorSettings.AutoSize())
                return;
            float x = e.ControlLocation.X;
            if (!this._dragging)
            {
                // Movement of up to 3 px still counts as a click. Once that is exceeded, the
                // baseline x moves to the current position, so the value does not jump by the
                // threshold distance.
                if (Math.Abs(x - this._dragStartX) <= DragThreshold)
                    return;
                this._dragging = true;
                this._dragStartX = x;
                NumericSliderWidget.SetDragCursor(canvas, true);
            }
            Keys modifiers = Control.ModifierKeys;
            if ((modifiers & Keys.Alt) != Keys.None)
                MenuActivationHook.HookMenuActivate();
            // Changing the modifiers mid-drag rebases on the current value and position, so the
            // new step size applies only to movement from this point on.
            if (modifiers != this._dragModifiers)
            {
                this._dragStartValue = this._binding.Getter();
                this._dragStartX = x;
                this._dragModifiers = modifiers;
            }
            double step = this.GetStep(modifiers);
            // Decimals move one step per 3 px and integers per 6 px, divided by the scale factor,
            // which is floored at 0.01. At scale 1, a 15-pixel move on a decimal with no modifiers
            // gives 5 steps of 0.1, adding 0.5 to the start value.
            double pixelsPerStep = (this._isInteger ? 6.0 : 3.0) / Math.Max(0.01, DataEditorSettings.ScaleFactor());
            double steps = Math.Round((x - this._dragStartX) / pixelsPerStep);
            double value = NumericSliderWidget.SnapToStep(this._dragStartValue + steps * step, step);
            if (value < this._minimum)
                value = this._minimum;
            // The write and repaint are skipped when the result equals the current value.
            if (value == this._binding.Getter())
                return;
            this._binding.Setter(value);
            canvas.Invalidate();
        }

        public override void HandleMouseUp(
          GH_Canvas canvas,
          GH_CanvasMouseEvent e)
        {
            if (!this._pressed)
                return;
            this._pressed = false;
            if (this._dragging)
            {
                this._dragging = false;
                NumericSliderWidget.SetDragCursor(canvas, false);
                this._binding.Owner.EndChange();
            }
            else if (this.HasArrows() && e.CanvasLocation.X < this.Bounds.X + 10f)
            {
                // A click, as opposed to a drag, within 10 px of the left edge decrements the
                // value. The right edge increments it, and anywhere else opens the text editor.
                this.StepValue(-1);
            }
            else if (this.HasArrows() && e.CanvasLocation.X > this.Bounds.Right - 10f)
            {
                this.StepValue(1);
            }
            else
            {
                double value = this._binding.Getter();
                // For decimals, the editor receives the value rounded to 12 places with a separate
                // table format, which is more precise than the 4 places shown on the widget.
                string text = this._isInteger ? NumericSliderWidget.FormatNumber(value, true) : Math.Round(value, 12).ToString(StringTable.GetString229(), CultureInfo.CurrentCulture);
                // The press's change is closed before the editor opens. OnTextEntered opens its
                // own BeginChange/EndChange pair when the text is accepted.
                this._binding.Owner.EndChange();
                Element.ShowTextEditor(canvas, this.Bounds, text, this.OnTextEntered);
            }
            canvas.Invalidate();
        }

        private void StepValue(int direction)
        {
            double step = this.GetStep(Control.ModifierKeys);
            // Uses the modifiers held at release, rounds to 10 decimals to drop floating-point
            // drift such as 0.1 + 0.2, and then clamps to the minimum.
            double value = Math.Max(this._minimum, Math.Round(this._binding.Getter() + direction * step, 10));
            this._binding.Setter(value);
            this._binding.Owner.EndChange();
        }

        private void OnTextEntered(string text)
        {
            // Text that cannot be parsed leaves the value untouched.
            if (!NumericSliderWidget.TryParseNumber(text, out double value))
                return;
            if (this._isInteger)
                value = Math.Round(value);
            this._binding.Owner.BeginChange();
            this._binding.Setter(Math.Max(this._minimum, value));
            this._binding.Owner.EndChange();
        }

        private double GetStep(Keys modifiers)
        {
            // The base step is 1 for integers and 0.1 otherwise. Ctrl multiplies it by 10 and
            // takes priority over Shift, which divides by 10 only for decimals: a decimal with
            // Shift steps by 0.01, and an integer with Ctrl steps by 10.
            double step = this._isInteger ? 1.0 : 0.1;
            if ((modifiers & Keys.Control) != Keys.None)
                step *= 10.0;
            else if ((modifiers & Keys.Shift) != Keys.None && !this._isInteger)
                step /= 10.0;
            return step;
        }

        private static double SnapToStep(double value, double step)
        {
            double snapped = Math.Round(value / step) * step;
            // Keeps one more decimal place than the step's magnitude, clamped to 0..12. A step of
            // 0.1 gives ceil(1) + 1 = 2 places, 0.01 gives 3, and 10 gives 0, which strips
            // floating-point drift left after the snap.
            int decimals = Math.Max(0, Math.Min(12, (int)Math.Ceiling(-Math.Log10(step)) + 1));
            return Math.Round(snapped, decimals);
        }

        public static bool TryParseNumber(string text, out double result)
        {
            result = 0.0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            // The current culture is tried first and the invariant culture second, so "1.5" still
            // parses where the comma is the decimal separator.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out result) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return true;
            try
            {
                // If plain parsing fails, the text is evaluated as an expression. Only finite
                // numeric results count, and any exception from the parser makes the method return
                // false.
                GH_Variant variant = new GH_ExpressionParser(false).Evaluate(text);
                if (variant != null && variant.IsNumeric)
                {
                    result = variant._Double;
                    return !double.IsNaN(result) && !double.IsInfinity(result);
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static void SetDragCursor(
          GH_Canvas canvas,
          bool dragging)
        {
            // While dragging, the cursor named by a string-table entry is attached to the canvas;
            // when dragging ends, ResetCursor is called instead.
            if (dragging)
                Instances.CursorServer.AttachCursor(canvas, StringTable.GetString353());
            else
                Instances.CursorServer.ResetCursor(canvas);
        }
    }
}
