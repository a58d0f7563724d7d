/*
 * Adds a header strip above a number slider on the canvas, holding an accuracy selector and a row
 * of minimum, maximum and decimals widgets. Each widget reads and writes the owning slider through
 * getter and setter pairs, and every write goes through ApplyRecordingUndo. Layout grows the
 * bounds upward by the header height. When the row is wider than the object, Layout also widens
 * the object and the private slider rectangle, reached by reflection. A mouse down in the header
 * captures the element it hits until mouse up, and Write strips the header so the saved bounds
 * match the base layout.
 */
using System;
using System.Drawing;
using System.Reflection;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using GH_IO.Serialization;
using App.Geometry.Params;
using App.Strings;

namespace CanvasControls
{
    // Customized GH_NumberSlider attributes
    // Layout of the attributes:
    // ##########################
    // ## [accuracy selector] (minimum - maximum) (decimals)
    // ## [slider]
    // ##########################
    internal sealed class SliderLayoutAttributes : GH_NumberSliderAttributes, CanvasWidgetBase, IQuickParamAttributes
    {
        /// <summary>
        /// Space inside the limits capsule on each side of the row, so the capsule is the row width
        /// plus twice this value.
        /// </summary>
        private const float HorizontalPadding = 3.0F;

        /// <summary>
        /// Private base fields found by name; if either lookup gives null,
        /// ShouldRenderSliderValueControls stays false and no header is ever laid out.
        /// </summary>
        private static readonly FieldInfo layoutField = ReflectionHelper.FindField(typeof(GH_NumberSliderAttributes), StringTable.GetString359());
        private static readonly FieldInfo sliderBoundsField = ReflectionHelper.FindField(typeof(GH_NumberSliderAttributes), StringTable.GetString360());
        /// <summary>
        /// The order must match the selector labels built in the constructor, because the
        /// selector's index maps straight into this array.
        /// </summary>
        private static readonly GH_SliderAccuracy[] accuracies =
        {
            GH_SliderAccuracy.Float, GH_SliderAccuracy.Integer, GH_SliderAccuracy.Even, GH_SliderAccuracy.Odd
        };
        /// <summary>
        /// One instance shared by all attributes, created on first use by DefaultSlider.
        /// </summary>
        private static GH_NumberSlider defaultSlider;

        private readonly Element limitsRow;
        private readonly SegmentedSelector accuracySelector;
        /// <summary>
        /// Stays empty whenever the header is hidden; ResetAt, Render and the mouse handlers use
        /// that as their "no header" test.
        /// </summary>
        private RectangleF limitsRowBounds;

        /// <summary>
        /// Height added above the base bounds by Layout, or 0 with no header; Write and the mouse
        /// handlers depend on it.
        /// </summary>
        private float headerHeight;
        /// <summary>
        /// Width added on the right to fit the row; Layout takes it off again before rebuilding.
        /// </summary>
        private float rightWidth;
        /// <summary>
        /// Element that accepted the last mouse down; it gets move and up events until release, and
        /// the layout rebuild in Render waits while it is set.
        /// </summary>
        private Element capturedElement;
        /// <summary>
        /// Set by BeginChange and consumed by the first setter call, so one edit records at most
        /// one undo event.
        /// </summary>
        private bool undoPending;
        private bool readingDefaults;

        private static GH_SliderBase DefaultSlider => (defaultSlider ?? (defaultSlider = new GH_NumberSlider())).Slider;

        // While reading defaults, reads go to a fresh slider, which holds the default values.
        private GH_SliderBase CurrentSlider => readingDefaults ? DefaultSlider : Owner.Slider;

        public SliderLayoutAttributes(GH_NumberSlider owner)
            : base(owner)
        {
            // Init controls
            var minimum = new Binding<double>(GetMinimum, SetMinimum, this);
            var maximum = new Binding<double>(GetMaximum, SetMaximum, this);
            var decimals = new Binding<double>(GetDecimals, SetDecimals, this);

            var elements = new Element[4];
            Element minimumSlider = new NumericSliderWidget(minimum, false, null, double.NegativeInfinity);
            minimumSlider.IsGrouped = true;
            elements[0] = minimumSlider;
            elements[1] = new TextLabel(StringTable.GetString357());
            Element maximumSlider = new NumericSliderWidget(maximum, false, null, double.NegativeInfinity);
            maximumSlider.IsGrouped = true;
            elements[2] = maximumSlider;
            elements[3] = new NumericSliderWidget(decimals, true, null, 0d);
            limitsRow = new HorizontalStack(elements);

            var accuracy = new Binding<int>(GetAccuracyIndex, SetAccuracyIndex, this);
            accuracySelector = new SegmentedSelector(accuracy, new[]
            {
                StringTable.GetString229(), StringTable.GetString71(), StringTable.GetString231(), StringTable.GetString222()
            });
        }

        /// <summary>
        /// A non-float type forces zero decimal places, which keeps the slider consistent with
        /// GetDecimals, since that returns 0 for such types.
        /// </summary>
        private static void SetAccuracy(GH_SliderBase slider, GH_SliderAccuracy accuracy)
        {
            slider.Type = accuracy;
            if (accuracy != GH_SliderAccuracy.Float) { slider.DecimalPlaces = 0; }
        }

        /// <summary>
        /// Evaluates a getter while the value getters read from a fresh slider.
        /// </summary>
        T CanvasWidgetBase.Read<T>(Func<T> getter)
        {
            // The finally block restores reads to the owner slider even if the getter throws.
            readingDefaults = true;
            try { return getter(); }
            finally { readingDefaults = false; }
        }

        public bool ResetAt(PointF location)
        {
            // Resetting does nothing while the header is hidden or the object is locked; inside
            // the row the hit widget resets, and anywhere else the selector is tried.
            if (limitsRowBounds.IsEmpty || Owner.Locked) { return false; }

            if (limitsRowBounds.Contains(location))
            {
                return limitsRow.HitTest(location)?.ResetToDefault() ?? false;
            }
            return accuracySelector.HitTest(location)?.ResetToDefault() ?? false;
        }

        /// <summary>
        /// Needs both reflected fields and all three display settings; in legacy layout the header
        /// shows only while the object is selected.
        /// </summary>
        private bool ShouldRenderSliderValueControls =>
            layoutField != null && sliderBoundsField != null &&
            DataEditorSettings.ShowHints() && DataEditorSettings.ShowLabels() && DataEditorSettings.ShowFooter() &&
            (!DataEditorSettings.UseLegacyLayout() || Selected);

        private static void SetDecimalPlaces(GH_SliderBase slider, int decimals)
        {
            // Clamps to 0..12, so 15 becomes 12 and -2 becomes 0; any positive count turns an
            // Integer, Even or Odd slider into Float.
            decimals = Math.Max(0, Math.Min(12, decimals));
            if (decimals > 0 && slider.Type != GH_SliderAccuracy.Float)
            {
                slider.Type = GH_SliderAccuracy.Float;
            }
            slider.DecimalPlaces = decimals;
        }

        /// <summary>
        /// Applies an action to the owner slider, records undo once per edit,
        /// and expires the solution.
        /// </summary>
        private void ApplyRecordingUndo(Action<GH_SliderBase> action)
        {
            // A drag that calls a setter many times after one BeginChange records a single undo
            // entry; a setter called without BeginChange records none.
            if (undoPending)
            {
                Owner.RecordUndoEvent(StringTable.GetString358());
                undoPending = false;
            }
            action.Invoke(Owner.Slider);
            // After each change the slider's own FixDomain and FixValue run before the solution is
            // expired.
            Owner.Slider.FixDomain();
            Owner.Slider.FixValue();
            Owner.ExpireSolution(true);
        }

        bool CanvasWidgetBase.IsReadOnly => false;

        void CanvasWidgetBase.BeginChange()
        {
            undoPending = true;
        }

        void CanvasWidgetBase.EndChange()
        {
            undoPending = false;
            // The layout is rebuilt because new limits or decimals can change the width of the
            // row.
            ExpireLayout();
            Instances.ActiveCanvas?.Invalidate();
        }

        protected override void Layout()
        {
            // Removes the width added on the previous pass so repeated layouts don't keep widening
            // the object.
            if (rightWidth > 0f)
            {
                Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width - rightWidth, Bounds.Height);
            }
            rightWidth = 0f;
            headerHeight = 0f;
            base.Layout();
            if (limitsRow == null || !ShouldRenderSliderValueControls)
            {
                limitsRowBounds = RectangleF.Empty;
                return;
            }

            SizeF selectorSize = accuracySelector.MeasureSize();
            SizeF stackSize = limitsRow.MeasureSize();
            // The header is as tall as the taller of the selector and the row plus 2; the selector
            // sits on the base top edge and the row is centred vertically.
            float height = Math.Max(selectorSize.Height, stackSize.Height + 2f);
            float top = Bounds.Y - height;
            accuracySelector.Arrange(new RectangleF(Bounds.X + 4f, Bounds.Y - selectorSize.Height, selectorSize.Width, selectorSize.Height));
            limitsRowBounds = new RectangleF(Bounds.X + 4f + selectorSize.Width + HorizontalPadding, top, stackSize.Width + 2 * HorizontalPadding, height);
            limitsRow.Arrange(new RectangleF(limitsRowBounds.X + HorizontalPadding, top + (height - stackSize.Height) / 2f, stackSize.Width, stackSize.Height));

            // For example, a row ending at x=210 on an object whose right edge is 200 gives
            // ceil(210 + 2 - 200) = 12 extra pixels.
            int overflow = (int)Math.Ceiling(Math.Max(0f, limitsRowBounds.Right + 2f - Bounds.Right));
            if (overflow > 0)
            {
                rightWidth = overflow;
                // The reflected slider rectangle is widened by the same amount and assigned to the
                // slider's Bounds, so the track spans the new width.
                var sliderBounds = (Rectangle)sliderBoundsField.GetValue(this);
                sliderBounds = new Rectangle(sliderBounds.X, sliderBounds.Y, sliderBounds.Width + overflow, sliderBounds.Height);
                sliderBoundsField.SetValue(this, sliderBounds);
                ((GH_TextBoxInputBase)Owner.Slider).Bounds = sliderBounds;
            }
            headerHeight = height;
            // Final bounds reach up to the header top and out by rightWidth.
            Bounds = RectangleF.FromLTRB(Bounds.Left, top, Bounds.Right + rightWidth, Bounds.Bottom);
        }

        public override PointF OutputGrip
        {
            get
            {
                // With a header, the grip is centred on the slider rectangle instead of on the
                // taller bounds.
                if (headerHeight <= 0f || sliderBoundsField == null)
                {
                    return base.OutputGrip;
                }
                var sliderBounds = (Rectangle)sliderBoundsField.GetValue(this);
                return new PointF(Bounds.Right, sliderBounds.Y + sliderBounds.Height / 2f);
            }
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Wires) { return; }

            // The header visibility and the laid-out state disagree, so the layout is expired and
            // a repaint is queued on idle; this is skipped during a capture so a drag isn't
            // rebuilt under the pointer.
            if (ShouldRenderSliderValueControls == limitsRowBounds.IsEmpty && capturedElement == null)
            {
                ExpireLayout();
                App.Dialogs.IdleDispatcher.EnqueueOnIdle(() => Instances.ActiveCanvas?.Invalidate());
                return;
            }
            if (limitsRowBounds.IsEmpty) { return; }

            // The capsule colour follows the owner's runtime message level: error, then warning,
            // otherwise normal.
            GH_Palette palette = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error
                ? GH_Palette.Error
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
            using (GH_Capsule capsule = GH_Capsule.CreateCapsule(limitsRowBounds, palette, 0, 0))
            {
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }

            limitsRow.Draw(new PaintArgs
            {
                Graphics = graphics,
                Alpha = CanvasStyle.ZoomFadeAlpha(Owner.Locked),
                TextColor = GH_CapsuleRenderEngine.GetImpliedStyle(palette, Selected, Owner.Locked, false).Text
            });
            // The row is drawn at any zoom, but the selector only from 0.5, the same threshold the
            // mouse handlers use for interaction.
            if (canvas.Viewport.Zoom >= 0.5f)
            {
                accuracySelector.Draw(new PaintArgs
                {
                    Graphics = graphics,
                    Alpha = CanvasStyle.ZoomFadeAlpha(Owner.Locked)
                });
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            RectangleF bounds = Bounds;
            // Bounds are shrunk to the base layout for serialization and restored in finally even
            // if writing fails.
            Bounds = new RectangleF(bounds.X, bounds.Y + headerHeight, bounds.Width - rightWidth, bounds.Height - headerHeight);
            try { return base.Write(writer); }
            finally { Bounds = bounds; }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Hit order is the limits row, then the selector, then the empty header area, and only
            // then the base slider.
            if (!limitsRowBounds.IsEmpty && limitsRowBounds.Contains(e.CanvasLocation) && !Owner.Locked && sender.Viewport.Zoom >= 0.5f)
            {
                var grip = limitsRow.HitTest(e.CanvasLocation);
                if (grip != null && grip.HandleMouseDown(sender, e))
                {
                    capturedElement = grip;
                    return GH_ObjectResponse.Capture;
                }
            }
            if (headerHeight > 0f && !Owner.Locked && sender.Viewport.Zoom >= 0.5f &&
                accuracySelector.HitTest(e.CanvasLocation) != null && accuracySelector.HandleMouseDown(sender, e))
            {
                capturedElement = accuracySelector;
                return GH_ObjectResponse.Capture;
            }
            // Clicks in the header that hit no control are ignored so the base slider doesn't
            // react to them.
            if (headerHeight > 0f && e.CanvasLocation.Y < Bounds.Top + headerHeight)
            {
                return GH_ObjectResponse.Ignore;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (capturedElement == null) { return base.RespondToMouseMove(sender, e); }
            capturedElement.HandleMouseMove(sender, e);
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (capturedElement == null) { return base.RespondToMouseUp(sender, e); }
            // The capture is cleared before forwarding the event, so the attributes leave the
            // captured state whatever the element does.
            var grip = capturedElement;
            capturedElement = null;
            grip.HandleMouseUp(sender, e);
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Double clicks anywhere in the header are consumed so the base slider's double-click
            // behaviour doesn't trigger there.
            if (!limitsRowBounds.IsEmpty && limitsRowBounds.Contains(e.CanvasLocation))
            {
                return GH_ObjectResponse.Handled;
            }
            if (headerHeight > 0f && e.CanvasLocation.Y < Bounds.Top + headerHeight)
            {
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }

        private double GetMinimum()
        {
            return (double)CurrentSlider.Minimum;
        }

        private void SetMinimum(double value)
        {
            // The minimum can't pass the current maximum: with a maximum of 10, entering 15 sets
            // the minimum to 10.
            ApplyRecordingUndo(s => s.Minimum = (decimal)Math.Min(value, (double)s.Maximum));
        }

        private double GetMaximum()
        {
            return (double)CurrentSlider.Maximum;
        }

        private void SetMaximum(double value)
        {
            // Mirrors SetMinimum: with a minimum of 5, entering 2 sets the maximum to 5.
            ApplyRecordingUndo(s => s.Maximum = (decimal)Math.Max(value, (double)s.Minimum));
        }

        private double GetDecimals()
        {
            return CurrentSlider.Type == GH_SliderAccuracy.Float ? CurrentSlider.DecimalPlaces : 0;
        }

        private void SetDecimals(double value)
        {
            // The widget value is rounded, so 2.6 becomes 3 before clamping.
            ApplyRecordingUndo(s => SetDecimalPlaces(s, (int)Math.Round(value)));
        }

        private int GetAccuracyIndex()
        {
            // Returns -1 if the slider type isn't one of the four listed accuracies.
            return Array.IndexOf(accuracies, CurrentSlider.Type);
        }

        private void SetAccuracyIndex(int index)
        {
            // The index comes from the selector and is used directly as an array position.
            ApplyRecordingUndo(s => SetAccuracy(s, accuracies[index]));
        }
    }
}
