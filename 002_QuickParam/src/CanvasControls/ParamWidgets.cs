/*
 * Interactive elements that read and write their value only through a Binding. EditableText shows
 * a string; a left press arms it, and the matching release opens Grasshopper's text box, whose
 * accepted text goes through Assign. SegmentedSelector draws one segment per label, highlights the
 * segment whose index equals the bound value, and writes a new index when the mouse is released
 * over another segment. Every write is wrapped in the owner's BeginChange/EndChange and followed
 * by canvas.Invalidate so the canvas repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using App.Geometry.Params;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    /// <summary>
    /// Tekstfelt der åbner Grasshoppers tekstboks ved klik.
    /// </summary>
    internal sealed class EditableText : Element
    {
        private readonly Binding<string> binding;

        /// <summary>
        /// Valgfri overskrift til venstre for værdien.
        /// </summary>
        private readonly string label;

        /// <summary>
        /// Låser feltet, så det kun viser værdien.
        /// </summary>
        private readonly bool readOnly;

        public EditableText(Binding<string> binding, bool readOnly, string label = null)
        {
            this.binding = binding;
            this.readOnly = readOnly;
            this.label = label;
        }

        /// <summary>
        /// Set by an accepted left press and cleared by the next mouse-up. While it is set, the
        /// field draws with the highlight colour.
        /// </summary>
        private bool armed;

        /// <summary>
        /// Den aktuelle tekst, aldrig null.
        /// </summary>
        private string Text => binding.Getter() ?? string.Empty;

        public override SizeF MeasureSize()
        {
            // Width is 8 units of padding plus the text width, with at least 10 units for text.
            // For example, 30-wide text gives 38, and empty text gives 18. A label adds its width
            // plus 3. ClampWidth then keeps the result between 24 and the configured spacing.
            float width = 8 + Math.Max(CanvasStyle.MeasureTextWidth(Text), 10);

            if (label is not null)
            {
                width += CanvasStyle.MeasureTextWidth(label) + 3;
            }

            return new SizeF(ClampWidth(width), 14);
        }

        public override void Draw(PaintArgs context)
        {
            // The read-only fill is the accent colour with each RGB channel lowered by 12.
            Color background = readOnly
                ? Color.FromArgb(
                    CanvasStyle.AccentColor.A,
                    CanvasStyle.AccentColor.R - 12,
                    CanvasStyle.AccentColor.G - 12,
                    CanvasStyle.AccentColor.B - 12)
                : CanvasStyle.AccentColor;

            CanvasStyle.FillRoundedRect(
                context.Graphics,
                Bounds,
                armed ? CanvasStyle.AccentHighlight : background,
                context.Alpha,
                Corners
            );

            // 4 units of horizontal padding inside the fill.
            RectangleF textBounds = RectangleF.Inflate(Bounds, -4, 0);

            if (label is not null)
            {
                CanvasStyle.DrawLabel(
                    context.Graphics,
                    label,
                    textBounds,
                    CanvasStyle.TextShadow,
                    context.Alpha,
                    LeftFormat,
                    null
                );

                // The value area starts after the label and its 3-unit gap. The value is
                // right-aligned against the field's edge.
                textBounds = RectangleF.FromLTRB(
                    textBounds.X + CanvasStyle.MeasureTextWidth(label) + 3,
                    textBounds.Y,
                    textBounds.Right,
                    textBounds.Bottom
                );
            }

            CanvasStyle.DrawLabel(
                context.Graphics,
                Text,
                textBounds,
                context.IsEmpty || readOnly ? CanvasStyle.TextShadow : CanvasStyle.TextColor,
                context.Alpha,
                label is null ? CenterFormat : RightFormat,
                null
            );
        }

        /// <summary>
        /// A read-only field refuses to reset and returns false. Otherwise the binding's default is
        /// written as one change.
        /// </summary>
        public override bool ResetToDefault() => !readOnly && ApplyDefault(binding);

        public override bool HandleMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Right or middle presses, and any press on a read-only field, are not consumed, so
            // the canvas handles them.
            if (e.Button != MouseButtons.Left || readOnly)
            {
                return false;
            }

            armed = true;

            canvas.Invalidate();

            return true;
        }

        public override void HandleMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // A release without a preceding accepted press is ignored.
            if (!armed)
            {
                return;
            }

            armed = false;

            // The editor opens with the current value. Assign runs only if the text is accepted.
            ShowTextEditor(canvas, Bounds, binding.Getter(), Assign);

            canvas.Invalidate();
        }

        private void Assign(string value)
        {
            binding.Owner.BeginChange();
            binding.Setter(value);
            binding.Owner.EndChange();
        }
    }

    /// <summary>
    /// Række af tekstvalg, hvor det valgte indeks læses og skrives gennem en binding.
    /// </summary>
    internal sealed class SegmentedSelector : Element
    {
        private const float SegmentWidth = 11f;

        private const float RowHeight = 10f;

        private const float SegmentGap = 1f;

        private readonly Binding<int> binding;

        private readonly string[] labels;

        public SegmentedSelector(Binding<int> binding, params string[] labels)
        {
            this.binding = binding;
            this.labels = labels;
        }

        /// <summary>
        /// Preferred size only. For example, three labels give 3·11 + 2·1 = 35 by 10.
        /// </summary>
        public override SizeF MeasureSize() =>
            new SizeF(SegmentWidth * labels.Length + SegmentGap * (labels.Length - 1), RowHeight);

        private RectangleF SegmentBounds(int index)
        {
            // Segments are recomputed from the arranged Bounds, so they stretch with the layout.
            // For example, width 35 and three labels give 11-wide segments at X, X+12 and X+24.
            float width = (Bounds.Width - SegmentGap * (labels.Length - 1)) / labels.Length;

            return new RectangleF(Bounds.X + index * (width + SegmentGap), Bounds.Y, width, Bounds.Height);
        }

        private int SegmentAt(PointF point)
        {
            for (int index = 0; index < labels.Length; index++)
            {
                if (SegmentBounds(index).Contains(point))
                {
                    return index;
                }
            }

            // Returns -1 for points in a gap or outside every segment.
            return -1;
        }

        public override void Draw(PaintArgs context)
        {
            // If the bound index lies outside 0..labels.Length−1, no segment is highlighted.
            int selected = binding.Getter();

            for (int index = 0; index < labels.Length; index++)
            {
                CanvasStyle.CornerFlags corners = CanvasStyle.CornerFlags.None;

                // Only the top corners of the outer segments are rounded.
                if (index == 0)
                {
                    corners |= CanvasStyle.CornerFlags.TopLeft;
                }

                if (index == labels.Length - 1)
                {
                    corners |= CanvasStyle.CornerFlags.TopRight;
                }

                RectangleF segmentBounds = SegmentBounds(index);

                CanvasStyle.FillRoundedRect(
                    context.Graphics,
                    segmentBounds,
                    index == selected ? CanvasStyle.BackgroundColor : CanvasStyle.AccentColor,
                    context.Alpha,
                    corners
                );

                CanvasStyle.DrawLabel(
                    context.Graphics,
                    labels[index],
                    segmentBounds,
                    index == selected ? Color.White : CanvasStyle.TextShadow,
                    context.Alpha,
                    CenterFormat,
                    CanvasStyle.BoldFont
                );
            }
        }

        /// <summary>
        /// Owner.Read on the getter is taken as the default, as in ApplyDefault. If the current
        /// value already matches it, the method reports success without writing anything.
        /// </summary>
        public override bool ResetToDefault() => binding.Owner.Read(binding.Getter) == binding.Getter() || ApplyDefault(binding);

        /// <summary>
        /// Consumes only left presses that land on a segment. The value changes on release, not on
        /// press.
        /// </summary>
        public override bool HandleMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e) =>
            e.Button == MouseButtons.Left && SegmentAt(e.CanvasLocation) >= 0;

        public override void HandleMouseUp(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            int index = SegmentAt(e.CanvasLocation);

            // Releasing in a gap, outside every segment, or on the segment already selected writes
            // nothing and skips the repaint.
            if (index < 0 || index == binding.Getter())
            {
                return;
            }

            binding.Owner.BeginChange();
            binding.Setter(index);
            binding.Owner.EndChange();

            canvas.Invalidate();
        }
    }
}
