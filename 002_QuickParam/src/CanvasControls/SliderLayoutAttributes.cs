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
        private const float RIGHT_PADDING = 3.0F;

        private static readonly FieldInfo layoutField = ReflectionHelper.FindField(typeof(GH_NumberSliderAttributes), StringTable.GetString359());
        private static readonly FieldInfo sliderBoundsField = ReflectionHelper.FindField(typeof(GH_NumberSliderAttributes), StringTable.GetString360());
        private static readonly GH_SliderAccuracy[] accuracies =
        {
            GH_SliderAccuracy.Float, GH_SliderAccuracy.Integer, GH_SliderAccuracy.Even, GH_SliderAccuracy.Odd
        };
        private static GH_NumberSlider dummySlider;

        private readonly Element gripS;
        private readonly SegmentedSelector gripD;
        private RectangleF gripSBounds;

        private float headerHeight;
        private float rightWidth;
        private Element mouseDown;
        private bool beingChanged;
        private bool beingIgnored;

        private static GH_SliderBase DummySlider => (dummySlider ?? (dummySlider = new GH_NumberSlider())).Slider;

        // While ignoring, reads go to a detached slider so the owner is left untouched.
        private GH_SliderBase CurrentSlider => beingIgnored ? DummySlider : Owner.Slider;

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
            gripS = new HorizontalStack(elements);

            var accuracy = new Binding<int>(GetAccuracyIndex, SetAccuracyIndex, this);
            gripD = new SegmentedSelector(accuracy, new[]
            {
                StringTable.GetString229(), StringTable.GetString71(), StringTable.GetString231(), StringTable.GetString222()
            });
        }

        private static void SetAccuracy(GH_SliderBase slider, GH_SliderAccuracy accuracy)
        {
            slider.Type = accuracy;
            if (accuracy != GH_SliderAccuracy.Float) { slider.DecimalPlaces = 0; }
        }

        /// <summary>
        /// Evaluates an action while the value getters read from a detached slider.
        /// </summary>
        T CanvasWidgetBase.Read<T>(Func<T> action)
        {
            beingIgnored = true;
            try { return action.Invoke(); }
            finally { beingIgnored = false; }
        }

        public bool ContainsPoint(PointF location)
        {
            if (gripSBounds.IsEmpty || Owner.Locked) { return false; }

            if (gripSBounds.Contains(location))
            {
                return gripS.HitTest(location)?.CanInteract() ?? false;
            }
            return gripD.HitTest(location)?.CanInteract() ?? false;
        }

        private bool ShouldRenderSliderValueControls =>
            layoutField != null && sliderBoundsField != null &&
            DataEditorSettings.ShowHints() && DataEditorSettings.ShowLabels() && DataEditorSettings.ShowFooter() &&
            (!DataEditorSettings.UseLegacyLayout() || Selected);

        private static void SetDecimalPlaces(GH_SliderBase slider, int decimals)
        {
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
            if (beingChanged)
            {
                Owner.RecordUndoEvent(StringTable.GetString358());
                beingChanged = false;
            }
            action.Invoke(Owner.Slider);
            Owner.Slider.FixDomain();
            Owner.Slider.FixValue();
            Owner.ExpireSolution(true);
        }

        bool CanvasWidgetBase.IsReadOnly => false;

        void CanvasWidgetBase.BeginChange()
        {
            beingChanged = true;
        }

        void CanvasWidgetBase.EndChange()
        {
            beingChanged = false;
            ExpireLayout();
            Instances.ActiveCanvas?.Invalidate();
        }

        protected override void Layout()
        {
            if (rightWidth > 0f)
            {
                Bounds = new RectangleF(Bounds.X, Bounds.Y, Bounds.Width - rightWidth, Bounds.Height);
            }
            rightWidth = 0f;
            headerHeight = 0f;
            base.Layout();
            if (gripS == null || !ShouldRenderSliderValueControls)
            {
                gripSBounds = RectangleF.Empty;
                return;
            }

            SizeF selectorSize = gripD.MeasureSize();
            SizeF stackSize = gripS.MeasureSize();
            float height = Math.Max(selectorSize.Height, stackSize.Height + 2f);
            float top = Bounds.Y - height;
            gripD.Arrange(new RectangleF(Bounds.X + 4f, Bounds.Y - selectorSize.Height, selectorSize.Width, selectorSize.Height));
            gripSBounds = new RectangleF(Bounds.X + 4f + selectorSize.Width + RIGHT_PADDING, top, stackSize.Width + 2 * RIGHT_PADDING, height);
            gripS.Arrange(new RectangleF(gripSBounds.X + RIGHT_PADDING, top + (height - stackSize.Height) / 2f, stackSize.Width, stackSize.Height));

            int overflow = (int)Math.Ceiling((double)Math.Max(0f, gripSBounds.Right + 2f - Bounds.Right));
            if (overflow > 0)
            {
                rightWidth = overflow;
                var sliderBounds = (Rectangle)sliderBoundsField.GetValue(this);
                sliderBounds = new Rectangle(sliderBounds.X, sliderBounds.Y, sliderBounds.Width + overflow, sliderBounds.Height);
                sliderBoundsField.SetValue(this, sliderBounds);
                ((GH_TextBoxInputBase)Owner.Slider).Bounds = sliderBounds;
            }
            headerHeight = height;
            Bounds = RectangleF.FromLTRB(Bounds.Left, top, Bounds.Right + rightWidth, Bounds.Bottom);
        }

        public override PointF OutputGrip
        {
            get
            {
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

            if (ShouldRenderSliderValueControls == gripSBounds.IsEmpty && mouseDown == null)
            {
                ExpireLayout();
                App.Dialogs.IdleDispatcher.EnqueueOnIdle(() => Instances.ActiveCanvas?.Invalidate());
                return;
            }
            if (gripSBounds.IsEmpty) { return; }

            GH_Palette palette = Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error
                ? GH_Palette.Error
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
            using (GH_Capsule capsule = GH_Capsule.CreateCapsule(gripSBounds, palette, 0, 0))
            {
                capsule.Render(graphics, Selected, Owner.Locked, false);
            }

            var args = new PaintArgs
            {
                Graphics = graphics,
                Alpha = CanvasStyle.FadedZoomLevel(Owner.Locked),
                TextColor = GH_CapsuleRenderEngine.GetImpliedStyle(palette, Selected, Owner.Locked, false).Text
            };
            gripS.Draw(args);
            if (canvas.Viewport.Zoom >= 0.5f)
            {
                gripD.Draw(new PaintArgs
                {
                    Graphics = graphics,
                    Alpha = CanvasStyle.FadedZoomLevel(Owner.Locked)
                });
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            RectangleF bounds = Bounds;
            Bounds = new RectangleF(bounds.X, bounds.Y + headerHeight, bounds.Width - rightWidth, bounds.Height - headerHeight);
            try { return base.Write(writer); }
            finally { Bounds = bounds; }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!gripSBounds.IsEmpty && gripSBounds.Contains(e.CanvasLocation) && !Owner.Locked && sender.Viewport.Zoom >= 0.5f)
            {
                var grip = gripS.HitTest(e.CanvasLocation);
                if (grip != null && grip.HandleMouseDown(sender, e))
                {
                    mouseDown = grip;
                    return GH_ObjectResponse.Capture;
                }
            }
            if (headerHeight > 0f && !Owner.Locked && sender.Viewport.Zoom >= 0.5f &&
                gripD.HitTest(e.CanvasLocation) != null && gripD.HandleMouseDown(sender, e))
            {
                mouseDown = gripD;
                return GH_ObjectResponse.Capture;
            }
            if (headerHeight > 0f && e.CanvasLocation.Y < Bounds.Top + headerHeight)
            {
                return GH_ObjectResponse.Ignore;
            }
            return base.RespondToMouseDown(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (mouseDown == null) { return base.RespondToMouseMove(sender, e); }
            mouseDown.HandleMouseMove(sender, e);
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (mouseDown == null) { return base.RespondToMouseUp(sender, e); }
            var grip = mouseDown;
            mouseDown = null;
            grip.HandleMouseUp(sender, e);
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!gripSBounds.IsEmpty && gripSBounds.Contains(e.CanvasLocation))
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
            ApplyRecordingUndo(s => s.Minimum = (decimal)Math.Min(value, (double)s.Maximum));
        }

        private double GetMaximum()
        {
            return (double)CurrentSlider.Maximum;
        }

        private void SetMaximum(double value)
        {
            ApplyRecordingUndo(s => s.Maximum = (decimal)Math.Max(value, (double)s.Minimum));
        }

        private double GetDecimals()
        {
            return CurrentSlider.Type == GH_SliderAccuracy.Float ? CurrentSlider.DecimalPlaces : 0;
        }

        private void SetDecimals(double value)
        {
            ApplyRecordingUndo(s => SetDecimalPlaces(s, (int)Math.Round(value)));
        }

        private int GetAccuracyIndex()
        {
            return Array.IndexOf(accuracies, CurrentSlider.Type);
        }

        private void SetAccuracyIndex(int index)
        {
            ApplyRecordingUndo(s => SetAccuracy(s, accuracies[index]));
        }
    }
}
