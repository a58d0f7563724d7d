/*
 * Exercises the QuickParam editors through the shared canvas from the Gh helpers. Canvas tests
 * start with Sheet, add parameters or components at fixed pivots, and force layout so the editor
 * widgets have bounds. They then drive the canvas with strokes, clicks and keys, or with handlers
 * invoked by reflection, at points computed from those bounds. Results are read back through
 * panels wired downstream, through persistent data or through slider properties. Most actions are
 * checked to add exactly one undo record, which Undo must fully reverse.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Geometry.Params;
using CanvasControls;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Loop.Components;
using Loop.Zone;
using NoiseTextures.Components;
using Rhino;
using Rhino.Geometry;
using Xunit;
using static Alravio.Tests.Gh;
using Loc = App.Localization.StringTable;
using Res = App.Resources.StringTable;

namespace Alravio.Tests
{
    // QuickParam on the editor's canvas: editors beside floating parameters and over the slider's head, driven with the
    // mouse and keys at the positions the part lays them out; sources placed beside them; delete with or without rewiring.
    public class QuickParamTests
    {
        /// <summary>
        /// Makes a new empty document and shows it on the shared canvas. The canvas's mouse and key
        /// handling then acts on this document, not on one left by an earlier test.
        /// </summary>
        private static GH_Document Sheet()
        {
            var doc = new GH_Document();
            Canvas.Document = doc;
            return doc;
        }

        // A floating parameter holding the value (if any); the hooks give it its editor when it is added.
        private static P Floating<P, G>(GH_Document doc, float x, float y, G value = null) where P : GH_PersistentParam<G>, new() where G : class, IGH_Goo
        {
            // Persistent data is filled before the object joins the document. A null value leaves
            // the parameter empty, which the checkbox test needs so the panel starts out showing
            // nothing.
            var p = new P();
            p.Attributes.Pivot = new PointF(x, y);
            if (value != null) p.PersistentData.Append(value);
            doc.AddObject(p, false);
            return p;
        }

        /// <summary>
        /// Adds an empty panel 200 px right of the source at the same height and wires it in, so
        /// the source's value can be read through Shown after a solution.
        /// </summary>
        private static GH_Panel Watch(GH_Document doc, IGH_Param source)
        {
            var panel = Panel(doc, "");
            panel.Attributes.Pivot = new PointF(source.Attributes.Pivot.X + 200, source.Attributes.Pivot.Y);
            panel.AddSource(source);
            return panel;
        }

        /// <summary>
        /// Joins every volatile item across all branches with commas and no spaces. Two integers
        /// read as "3,5"; an empty parameter reads as the empty string.
        /// </summary>
        private static string Shown(IGH_Param p) => string.Join(",", p.VolatileData.AllData(true).Select(g => g.ToString()));

        /// <summary>
        /// Expires and reruns layout first, so the widget reflects current data and settings. The
        /// cast throws for a parameter whose attributes are not the floating QuickParam kind.
        /// </summary>
        private static ParamWidget Editor(IGH_Param p)
        {
            p.Attributes.ExpireLayout();
            p.Attributes.PerformLayout();
            return ((QuickParamFloatingAttributes)p.Attributes).Binding.ShownWidget;
        }

        private static PointF Mid(RectangleF r) => new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
        /// <summary>
        /// Moves a point horizontally only, so strokes built from it stay on the editor's row.
        /// </summary>
        private static PointF Right(PointF p, float dx) => new PointF(p.X + dx, p.Y);

        // The elements an editor holds from left to right, as the mouse finds them along its first 14 px line.
        private static Element[] Cells(Element row) =>
            Enumerable.Range(0, (int)row.Bounds.Width).Select(x => row.HitTest(new PointF(row.Bounds.X + x + 0.5f, row.Bounds.Y + 7))).Where(e => e != null).Distinct().ToArray();

        // Types into the text box that a click on a number editor opened, and presses Enter.
        private static void Enter(string text)
        {
            // Single throws unless exactly one text box is on the canvas. Each call therefore
            // relies on the previous box having closed after its Enter.
            var box = Canvas.Controls.OfType<TextBox>().Single();
            box.Text = text;
            // OnKeyDown is protected on Control, so it is invoked by reflection to hand Enter
            // straight to the box's handler without real keyboard focus.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        private static void RightClick(PointF at)
        {
            // Press and release at the same point with no movement between them, so the canvas
            // sees a click rather than a drag.
            Canvas.Down(at, MouseButtons.Right);
            Canvas.Up(at, MouseButtons.Right);
        }

        [Fact]
        public void Editors_EachFloatingParamGetsTheEditorOfItsKindLeftOfItsCapsuleANamedIntegerAValueListAndAnOutputNone()
        {
            var doc = Sheet();
            var named = new Param_Integer();
            named.AddNamedValue("Off", 0);
            named.AddNamedValue("On", 1);
            // Cells counts the distinct elements along one row, so composite editors report their
            // parts: a point three, an interval two, a single editor one.
            var cases = new (IGH_Param Param, Type Editor, int Cells)[]
            {
                (new Param_Number(), typeof(NumericSliderWidget), 1), (new Param_Boolean(), typeof(CheckboxWidget), 1), (new Param_Integer(), typeof(NumericSliderWidget), 1),
                (new Param_Colour(), typeof(ColourWidget), 1), (new Param_Time(), typeof(DateTimeWidget), 1), (new Param_String(), typeof(EditableText), 1),
                (new Param_Point(), typeof(RowLayout), 3), (new Param_Interval(), typeof(RowLayout), 2), (new Param_Plane(), typeof(LabelledList), 3), (named, typeof(ValueListWidget), 1),
            };
            for (int i = 0; i < cases.Length; i++)
            {
                var (p, editor, cells) = cases[i];
                p.Attributes.Pivot = new PointF(400, 40 * i);
                doc.AddObject(p, false);
                var widget = Editor(p);
                Assert.IsType(editor, widget.Element);
                Assert.Equal(cells, Cells(widget.Element).Length);
                // 400 - 25 = 375 is the capsule's left edge. The attributes' bounds must also have
                // grown to contain the editor.
                Assert.True(widget.Bounds.Right <= 400 - 25 && p.Attributes.Bounds.Contains(widget.Bounds)); // Left of the 50 px capsule centred on the pivot.
            }
            // The output of the component added by its string-table id is handed to the factory,
            // which must return no widget for an output.
            var point = Add<IGH_Component>(doc, new Guid(App.Strings.StringTable.GetString278()));
            Assert.Null(ParamControlFactory.CreateParamWidget(point.Params.Output[0]));
        }

        [Fact]
        public void Editing_ADragOnANumberAndAClickOnACheckboxChangeTheValueDownstreamAndOneUndoEachRestoresIt()
        {
            var doc = Sheet();
            var number = Floating<Param_Number, GH_Number>(doc, 400, 0, new GH_Number(1));
            var flag = Floating<Param_Boolean, GH_Boolean>(doc, 400, 60);
            var (n, f) = (Watch(doc, number), Watch(doc, flag));
            doc.NewSolution(false);
            // The count is taken after the first solution, so only records made by the edits below
            // are counted.
            int records = doc.UndoServer.UndoCount;

            var at = Mid(Editor(number).Bounds);
            Canvas.Stroke(MouseButtons.Left, at, Right(at, 10), Right(at, 25), Right(at, 40)); // Past the 3 px threshold, then 30 px: ten steps of 0.1.
            // The panel shows 2 only if the drag changed the value and a new solution carried it
            // downstream.
            Assert.Equal("2", Shown(n));
            Assert.Equal(records + 1, doc.UndoServer.UndoCount);
            // After Undo the panel shows 1 again, so undoing the edit also reaches the downstream
            // result.
            doc.UndoServer.Undo();
            Assert.Equal("1", Shown(n));

            var box = Editor(flag).Bounds;
            // The click lands 6 px in from the editor's left edge at its middle height. The flag
            // starts with no data and the click must make it true.
            Canvas.Click(new PointF(box.X + 6, Mid(box).Y));
            Assert.Equal("True", Shown(f));
            Assert.Equal(records + 1, doc.UndoServer.UndoCount);
            doc.UndoServer.Undo();
            // After Undo the flag holds no data again, so the panel shows the empty string rather
            // than False.
            Assert.Equal("", Shown(f));
        }

        private static void Backspace(PointF at)
        {
            // Gives the canvas a window handle before its points are mapped to screen coordinates.
            Canvas.CreateControl();
            Cursor.Position = Canvas.PointToScreen(System.Drawing.Point.Round(at)); // Where the hooks look for the editor under the pointer.
            Canvas.Key(Keys.Back);
        }

        [Fact]
        public void Backspace_OverAnEditorResetsItToTheDefaultOnlyWhereThePointerIsInOneUndoStep()
        {
            var doc = Sheet();
            var number = Floating<Param_Number, GH_Number>(doc, 400, 40, new GH_Number(5));
            var point = Floating<Param_Point, GH_Point>(doc, 400, 100, new GH_Point(new Point3d(1, 2, 3)));
            // Backspace over the number editor resets 5 to the default, 0.
            Backspace(Mid(Editor(number).Bounds));
            Assert.Equal(0, number.PersistentData.get_FirstItem(false).Value);
            Backspace(Mid(Cells(Editor(point).Element)[1].Bounds)); // Y
            // Only Y, the cell under the pointer, goes to 0; X and Z keep 1 and 3.
            Point(1, 0, 3, point.PersistentData.get_FirstItem(false).Value);
            // The undos run in reverse order, first the point's reset and then the number's, one
            // record each.
            doc.UndoServer.Undo();
            Point(1, 2, 3, point.PersistentData.get_FirstItem(false).Value);
            doc.UndoServer.Undo();
            Assert.Equal(5, number.PersistentData.get_FirstItem(false).Value);
        }

        [Fact]
        public void RightClick_OnAnEditorPlacesItsSourceFortyPixelsLeftWiredInAndOneUndoRemovesIt()
        {
            var doc = Sheet();
            var number = Floating<Param_Number, GH_Number>(doc, 400, 0, new GH_Number(7));
            var flag = Floating<Param_Boolean, GH_Boolean>(doc, 400, 200, new GH_Boolean(true));

            // The editor and the whole parameter bounds are read before the click; the new
            // slider's placement is checked against them.
            var bounds = Editor(number).Bounds;
            var whole = number.Attributes.Bounds;
            RightClick(Mid(bounds));
            var slider = doc.Objects.OfType<GH_NumberSlider>().Single();
            Assert.Same(slider, number.Sources.Single());
            // The slider spans 0 to 10 and takes the parameter's value 7. The expected values are
            // decimals because the slider's limits and value are decimals.
            Assert.Equal((0m, 10m, 7m), (slider.Slider.Minimum, slider.Slider.Maximum, slider.Slider.Value));
            // Precision 0 rounds both sides to whole pixels. The right edge must be 40 px left of
            // the parameter and the centre at its height.
            Assert.Equal(whole.Left - 40, slider.Attributes.Bounds.Right, 0);
            Assert.Equal(Mid(whole).Y, Mid(slider.Attributes.Bounds).Y, 0);
            // One undo removes both the slider and its wire.
            doc.UndoServer.Undo();
            Assert.Empty(doc.Objects.OfType<GH_NumberSlider>());
            Assert.Empty(number.Sources);

            // A boolean editor gets a toggle instead, carrying over the value true.
            RightClick(Mid(Editor(flag).Bounds));
            var toggle = doc.Objects.OfType<GH_BooleanToggle>().Single();
            Assert.Same(toggle, flag.Sources.Single());
            Assert.True(toggle.Value);
        }

        [Fact]
        public void CtrlRightClick_OnAnIndexInputPlacesAPanelOfItsValuesWiredInAndOneUndoRemovesIt()
        {
            var doc = Sheet();
            var start = Add<LoopInputComponent>(doc, Licensing.ComponentIds.LoopComponentGuid);
            // Raises Rhino's idle event so handlers waiting on it run before the component's menu
            // is used.
            RhinoApp.RaiseIdle();
            // Picks a menu path ending in the Integer item kind. This gives the component the
            // second input that is cast to Param_Integer below.
            Pick(start, Res.LoadString186(), "Input (", nameof(ItemKind.Integer));
            Type(NameBox(start.Params.Input[1]), "Index");
            var index = (Param_Integer)start.Params.Input[1];
            index.PersistentData.Append(new GH_Integer(3));
            index.PersistentData.Append(new GH_Integer(5));
            // Layout runs again after the data is added, so the input row's bounds are current
            // before the click.
            start.Attributes.PerformLayout();
            var row = index.Attributes.Bounds;
            // With Control held, the right click must place a panel of the input's values.
            using (new Held(Keys.Control)) RightClick(Mid(row));
            var panel = doc.Objects.OfType<GH_Panel>().Single();
            Assert.Same(panel, index.Sources.Single());
            Assert.Equal("3,5", Shown(panel));
            // The panel is placed 40 px from the component's left edge, not the input's, at the
            // height of the index row.
            Assert.Equal(start.Attributes.Bounds.Left - 40, panel.Attributes.Bounds.Right, 0);
            Assert.Equal(Mid(row).Y, Mid(panel.Attributes.Bounds).Y, 0);
            doc.UndoServer.Undo();
            Assert.Empty(doc.Objects.OfType<GH_Panel>());
            Assert.Empty(index.Sources);
        }

        // The slider head: the accuracy selector R/N/E/O, then [minimum] to [maximum] [decimals].
        private static (GH_NumberSlider Slider, Element Selector, Element[] Limits) Head(GH_Document doc)
        {
            // A slider with value 5 and no target, pivoted at (100, 100) and laid out so its head
            // elements have bounds.
            var slider = Slider(doc, 5, null);
            slider.Attributes.Pivot = new PointF(100, 100);
            var head = (SliderLayoutAttributes)slider.Attributes;
            head.PerformLayout();
            // The selector and limits row are private fields of the slider attributes, read by
            // reflection.
            Element Field(string name) => (Element)typeof(SliderLayoutAttributes).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(head);
            // Cells splits the limits row into minimum, maximum and decimals, left to right.
            return (slider, Field("accuracySelector"), Cells(Field("limitsRow")));
        }

        private static PointF Segment(Element selector, int index)
        {
            var b = selector.Bounds;
            // Four equal segments share the selector with three 1 px gaps. For a 63 px selector
            // each segment is (63 - 3) / 4 = 15 px, and segment 2 is centred at X + 2 × 16 + 7.5 =
            // X + 39.5.
            float width = (b.Width - 3) / 4;
            return new PointF(b.X + index * (width + 1) + width / 2, Mid(b).Y);
        }

        [Fact]
        public void SliderHead_TheSelectorAndTheMinimumMaximumAndDecimalsEditorsChangeTheSliderOneUndoEach()
        {
            var doc = Sheet();
            var (slider, selector, limits) = Head(doc);
            var s = slider.Slider;
            Assert.Equal(3, limits.Length);
            // Runs one action, then checks that it changed the value, added exactly one undo
            // record, and that undoing returns the value read before.
            void Step(Action act, Func<object> read, object changed)
            {
                var before = read();
                int records = doc.UndoServer.UndoCount;
                act();
                Assert.Equal(changed, read());
                Assert.Equal(records + 1, doc.UndoServer.UndoCount);
                doc.UndoServer.Undo();
                Assert.Equal(before, read());
            }
            // Segment 1 must set integer accuracy with zero decimals.
            Step(() => Canvas.Click(Segment(selector, 1)), () => (s.Type, s.DecimalPlaces), (Grasshopper.GUI.Base.GH_SliderAccuracy.Integer, 0)); // N
            int records = doc.UndoServer.UndoCount;
            Backspace(Segment(selector, 0)); // Already R, the default: no change to undo.
            Assert.Equal(records, doc.UndoServer.UndoCount);
            var min = Mid(limits[0].Bounds);
            // Dragging the minimum field left with the same 40 px stroke used on number editors
            // must lower the minimum to -101.
            Step(() => Canvas.Stroke(MouseButtons.Left, min, Right(min, -10), Right(min, -25), Right(min, -40)), () => s.Minimum, -101m);
            // A click on the maximum opens the text box that Enter fills and commits. Opening and
            // committing together count as one undo step.
            Step(() => { Canvas.Click(Mid(limits[1].Bounds)); Enter("50"); }, () => s.Maximum, 50m);
            // The click falls 4 px in from the right edge of the decimals field.
            Step(() => Canvas.Click(new PointF(limits[2].Bounds.Right - 4, Mid(limits[2].Bounds).Y)), () => s.DecimalPlaces, 4); // The right arrow.
        }

        [Fact]
        public void WireSafeDelete_XDeletesTheSelectionCtrlXAlsoFeedsTheDownstreamInputFromUpstreamOneUndoEach()
        {
            var doc = Sheet();
            var a = Floating<Param_Number, GH_Number>(doc, 0, 0, new GH_Number(1));
            var b = Floating<Param_Number, GH_Number>(doc, 200, 0);
            b.AddSource(a);
            var c = Watch(doc, b);
            doc.NewSolution(false);

            // Plain X removes b with both of its wires and leaves the panel unfed.
            Cut(doc, new[] { b });
            Assert.DoesNotContain(b, doc.Objects);
            Assert.Empty(c.Sources);
            doc.UndoServer.Undo();
            // The restored object is found by b's instance id, not compared by reference to b.
            // Both its wires, from a and to the panel, must be back.
            var back = (IGH_Param)doc.Objects.Single(o => o.InstanceGuid == b.InstanceGuid);
            Assert.Same(back, c.Sources.Single());
            Assert.Same(a, back.Sources.Single());

            // With Control held, the cut also wires the panel straight to a, so the value 1 still
            // reaches it.
            Cut(doc, new[] { back }, Keys.Control);
            Assert.Same(a, c.Sources.Single());
            Assert.Equal("1", Shown(c));
            doc.UndoServer.Undo();
            // The object is fetched again by id after the second undo, not reused from the first
            // restore.
            back = (IGH_Param)doc.Objects.Single(o => o.InstanceGuid == b.InstanceGuid);
            Assert.Same(back, c.Sources.Single());
            Assert.Same(a, back.Sources.Single());
        }

        // The X key on the canvas, as WireSafeDelete's hook on the canvas window gets it (Mono finds no Edit > Cut item
        // for Install to take the shortcut from, so the hook gets the key message directly).
        private static void Cut(GH_Document doc, IEnumerable<IGH_DocumentObject> selection, params Keys[] held)
        {
            // Every object's selection is set, so only the given objects are selected; the hook is
            // given nothing but the selection.
            foreach (var obj in doc.Objects) obj.Attributes.Selected = selection.Contains(obj);
            // keyHook is a private static field. Install runs only while it is null, so later
            // calls reuse one hook on the shared canvas.
            var hook = typeof(WireSafeDelete).GetField("keyHook", BindingFlags.NonPublic | BindingFlags.Static);
            if (hook.GetValue(null) == null) WireSafeDelete.Install(new GH_DocumentEditor(), Canvas);
            var message = Message.Create(Canvas.Handle, 0x0100, (IntPtr)Keys.X, IntPtr.Zero); // WM_KEYDOWN
            // The given modifier keys stay held while the hook's non-public WndProc, invoked by
            // reflection, handles the message.
            using (new Held(held))
                hook.FieldType.GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hook.GetValue(null), new object[] { message });
        }

        [Fact]
        public void Reconnect_PrefersTheInputOfTheOutputsTypeAndHasNothingToDoWhenTheRecipientGoesToo()
        {
            var doc = Sheet();
            var noise = Add<NoiseTextureComponent>(doc, NoiseTextures.ComponentIds.NoiseTexture);
            Panel(doc, Pts((0.1, 0.2, 0.3)), In(noise, Loc.GetString128())); // The first input: points, not numbers.
            // The scale input is fed by a slider, a number source.
            var scale = Slider(doc, 2, In(noise, Loc.GetString181()));
            var watch = Panel(doc, "");
            watch.AddSource(Out(noise, Loc.GetString245())); // Fac: a number.
            // With Control held, cutting the noise component must feed the panel from the slider,
            // whose type matches the number output. The points panel on the first input must not
            // be used.
            Cut(doc, new[] { noise }, Keys.Control);
            Assert.Same(scale, watch.Sources.Single());

            var doc2 = Sheet();
            var a = Floating<Param_Number, GH_Number>(doc2, 0, 0, new GH_Number(1));
            var b = Floating<Param_Number, GH_Number>(doc2, 200, 0);
            b.AddSource(a);
            var c = Watch(doc2, b);
            // Here the recipient panel is cut along with b, so nothing needs rewiring.
            Cut(doc2, new IGH_DocumentObject[] { b, c }, Keys.Control);
            // Comparing the whole object list also checks that a is the only object left, with no
            // recipients.
            Assert.Equal(new IGH_DocumentObject[] { a }, doc2.Objects);
            Assert.Empty(a.Recipients);
        }

        [Fact]
        public void Assign_NullClearsTheSameGooIsKeptOtherGooIsCastAndAFailedCastKeepsTheData()
        {
            var p = new Param_Number();
            // Wrap adapts a persistent number parameter; goo of the same type is stored as given.
            var adapter = ParamAdapter.Wrap(p);
            Assert.True(adapter.Assign(new GH_Number(2)));
            Assert.Equal(2, ((GH_Number)adapter.FirstItem).Value);
            // An integer goo is cast to a number: 3 is stored as 3.0, and it replaces the 2 as the
            // only item.
            Assert.True(adapter.Assign(new GH_Integer(3)));
            Assert.Equal(new[] { 3d }, p.PersistentData.AllData(true).Select(g => ((GH_Number)g).Value));
            // Text that cannot be cast returns false and leaves 3 in place.
            Assert.False(adapter.Assign(new GH_String("three")));
            Assert.Equal(3, ((GH_Number)adapter.FirstItem).Value);
            // Null counts as success and empties the data.
            Assert.True(adapter.Assign(null));
            Assert.Equal(0, p.PersistentData.DataCount);
            Assert.Null(ParamAdapter.Wrap(new GH_NumberSlider())); // Not a persistent parameter.
        }

        [Fact]
        public void TryParseNumber_ReadsNumbersAndExpressionsAndRejectsTextAndNonFiniteValues()
        {
            // NaN marks a failed parse, so a rejected input can never equal the expected numbers.
            double Parsed(string text) => NumericSliderWidget.TryParseNumber(text, out double v) ? v : double.NaN;
            Assert.Equal(1.5, Parsed("1.5"));
            // Expressions are evaluated: 2*(3+1) gives 8.
            Assert.Equal(8, Parsed("2*(3+1)"));
            // Empty text, a word and a division by zero, whose result is not finite, must all be
            // rejected.
            Assert.Empty(new[] { "", "three", "1/0" }.Where(text => NumericSliderWidget.TryParseNumber(text, out _)));
        }

        [Fact]
        public void RowLayout_GivesEqualWidthsOnePixelApartTheLastTheRestAndRoundsTheOuterCorners()
        {
            var cells = new Element[] { new TextLabel("a"), new TextLabel("b"), new TextLabel("c") };
            var row = new RowLayout(cells);
            // A 33 px row with two 1 px gaps leaves 31 px, so each cell is 31/3 ≈ 10.33 px. The
            // cells start at 10, 21.33 and 32.67.
            row.Arrange(new RectangleF(10, 5, 33, 14));
            float w = 31f / 3;
            Assert.Equal(new[] { 10f, 11 + w, 12 + 2 * w }, cells.Select(c => c.Bounds.X));
            // The last cell takes whatever remains up to the row's right edge at 43, so the row
            // ends exactly there.
            Assert.Equal(new[] { w, w, 43 - (12 + 2 * w) }, cells.Select(c => c.Bounds.Width));
            // Only the outer cells get rounded corners: the first on its left and the last on its
            // right.
            Assert.Equal(new[] { "Left", "None", "Right" }, cells.Select(c => c.Corners.ToString()));
        }

        [Fact]
        public void SliderHead_DecimalsStayWithinTwelveAndForceFloatAndTheMinimumStaysBelowTheMaximum()
        {
            var doc = Sheet();
            var (slider, selector, limits) = Head(doc);
            var s = slider.Slider;
            void Typed(Element field, string text) { Canvas.Click(Mid(field.Bounds)); Enter(text); }
            // Typing 20 decimals must be clamped to 12.
            Typed(limits[2], "20");
            Assert.Equal(12, s.DecimalPlaces);
            Canvas.Click(Segment(selector, 2)); // E: even integers.
            // Setting decimals on an even-integer slider must switch it to float accuracy with
            // those 2 decimals.
            Typed(limits[2], "2");
            Assert.Equal((Grasshopper.GUI.Base.GH_SliderAccuracy.Float, 2), (s.Type, s.DecimalPlaces));
            // A maximum of -500, below the minimum, must leave both limits equal at -100, so the
            // minimum is not above the maximum.
            Typed(limits[1], "-500");
            Assert.Equal((-100m, -100m), (s.Minimum, s.Maximum));
            // Undo restores the limits so the minimum can be tested alone. Typing 500 must then
            // lift both limits to 100.
            doc.UndoServer.Undo();
            Typed(limits[0], "500");
            Assert.Equal((100m, 100m), (s.Minimum, s.Maximum));
        }

        private static ParamWidget InputEditor(IGH_Component c, int input)
        {
            // Lays out the whole component, then reads one input's editor through its linked
            // attributes. Null means that input shows no editor.
            c.Attributes.PerformLayout();
            return ((QuickParamLinkedAttributes)c.Params.Input[input].Attributes).Binding.ShownWidget;
        }

        [Fact]
        public void ComponentInputs_UnwiredInputsGetEditorsLeftOfTheComponentThatChangeItsResultAndTheSettingTakesThemAway()
        {
            var doc = Sheet();
            var pt = Add<IGH_Component>(doc, new Guid(App.Strings.StringTable.GetString278()));
            pt.Attributes.Pivot = new PointF(400, 100);
            // Input 1 is fed by a slider with value 5, so only input 0 stays unwired and can get
            // an editor.
            Slider(doc, 5, pt.Params.Input[1]);
            var panel = Watch(doc, pt.Params.Output[0]);
            doc.NewSolution(false);

            var x = InputEditor(pt, 0);
            Assert.Null(InputEditor(pt, 1)); // Wired.
            RectangleF input = pt.Params.Input[0].Attributes.Bounds;
            // The editor's right edge lies DataEditorSettings.Columns() px left of the input, to
            // three decimals, and the editor is centred on the input's row.
            Assert.Equal(input.Left - DataEditorSettings.Columns(), x.Bounds.Right, 3);
            Assert.Equal(Mid(input).Y, Mid(x.Bounds).Y, 3);
            var at = Mid(x.Bounds);
            // The stroke used on floating numbers must move input 0 from 0 to 1, making the point
            // (1, 5, 0).
            Canvas.Stroke(MouseButtons.Left, at, Right(at, 10), Right(at, 25), Right(at, 40));
            Assert.Equal(Pts((1, 5, 0)), Shown(panel));
            doc.UndoServer.Undo();
            Assert.Equal(Pts((0, 5, 0)), Shown(panel));

            // The setting is switched off inside try, so finally restores it even when an
            // assertion fails. Later tests then see the default.
            try
            {
                DataEditorSettings.SnapToGrid(false);
                Assert.Null(InputEditor(pt, 0));
                // With the editor gone, nothing in the document must be found where it stood.
                Assert.Null(doc.FindAttribute(at, false));
            }
            finally
            {
                DataEditorSettings.SnapToGrid(true);
            }
            Assert.NotNull(InputEditor(pt, 0));
        }

        [Fact]
        public void Simplify_TheMenuItemAndADoubleClickToggleItItIsSavedWithTheDocumentAndItsPartsAndGripsNoLongerAnswer()
        {
            var doc = Sheet();
            var pt = Add<IGH_Component>(doc, new Guid(App.Strings.StringTable.GetString278()));
            pt.Attributes.Pivot = new PointF(400, 100);
            pt.Attributes.PerformLayout();
            var output = pt.Params.Output[0].Attributes;
            // Before the toggle, the output answers hit tests as an output, and its grip can be
            // found for wiring.
            Assert.Equal(GH_ObjectSpecies.Output, doc.RelevantObjectAtPoint(Mid(output.Bounds), GH_RelevantObjectFilter.Any).ObjectType);
            Assert.Same(output, doc.FindAttributeByGrip(output.OutputGrip, true, false, true, 5));

            // Picks the component's menu item named by its string-table text, which must turn the
            // toggle on.
            Pick(pt, App.Strings.StringTable.GetString310());
            Assert.True(ComponentToggle.IsToggled(pt));
            Assert.Null(InputEditor(pt, 0));
            // Once toggled, the output area hits as a label and its grip is not found, while the
            // inputs still answer as inputs.
            Assert.Equal(GH_ObjectSpecies.Label, doc.RelevantObjectAtPoint(Mid(output.Bounds), GH_RelevantObjectFilter.Any).ObjectType);
            Assert.Null(doc.FindAttributeByGrip(output.OutputGrip, true, false, true, 5));
            Assert.Equal(GH_ObjectSpecies.Input, doc.RelevantObjectAtPoint(Mid(pt.Params.Input[0].Attributes.Bounds), GH_RelevantObjectFilter.Any).ObjectType);

            // Saves to a temp file and opens it into a new document; the reopened component must
            // still be toggled.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "simplified.ghx");
            Assert.True(GH_DocumentIO.Save(doc, path));
            var io = new GH_DocumentIO();
            Assert.True(io.Open(path));
            Assert.True(ComponentToggle.IsToggled(io.Document.Objects.OfType<IGH_Component>().Single()));

            // m_innerBounds is the component's private body rectangle. A double click at its
            // middle must turn the toggle off and bring the editor back.
            var inner = (RectangleF)typeof(Grasshopper.Kernel.Attributes.GH_ComponentAttributes).GetField("m_innerBounds", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pt.Attributes);
            Canvas.DoubleClick(Mid(inner));
            Assert.False(ComponentToggle.IsToggled(pt));
            Assert.NotNull(InputEditor(pt, 0));
        }

        [Fact]
        public void Skin_TheToolbarButtonThemesTheRibbonThroughThePatchedHostMethodsAndTurnsItOffAgain()
        {
            // Each listed host method must carry a Harmony patch owned by alravio.quickparam.
            var patched = new[] { (typeof(GH_RibbonPanel), "RenderPanel"), (typeof(GH_Ribbon), "RenderFocusItem"), (typeof(GH_RibbonDropdown), "BuildItems"), (typeof(GH_RibbonDropdown), "ItemButton_MouseEnter"),
                (typeof(GH_Component), "AppendMenuItems"), (typeof(GH_Canvas), "DoubleClick_InactiveObject"), (typeof(GH_Document), "RelevantObjectAtPoint"), (typeof(GH_Document), "FindAttributeByGrip"),
                (typeof(GH_Document), "FindAttribute"), (typeof(Grasshopper.Kernel.Attributes.GH_ComponentAttributes), "Layout"), (typeof(Grasshopper.Kernel.Attributes.GH_ComponentAttributes), "Render") };
            foreach (var (type, name) in patched)
                Assert.Contains("alravio.quickparam", HarmonyLib.Harmony.GetPatchInfo(HarmonyLib.AccessTools.Method(type, name)).Owners);
            Assert.True(ComponentLayout.Enabled);

            const BindingFlags inside = BindingFlags.NonPublic | BindingFlags.Instance;
            // The ribbon, panel and dropdown constructors are non-public, so Activator builds them
            // with instance binding flags.
            var ribbon = (GH_Ribbon)Activator.CreateInstance(typeof(GH_Ribbon), inside, null, new object[] { Canvas }, null);
            var panel = (GH_RibbonPanel)Activator.CreateInstance(typeof(GH_RibbonPanel), inside, null, new object[] { "Input" }, null);
            // A new dropdown is built on each call, so its colour shows the skin state at the time
            // it is made.
            Color Dropdown() => ((Form)Activator.CreateInstance(typeof(GH_RibbonDropdown), inside, null, new object[] { ribbon, panel }, null)).BackColor;
            var plain = Dropdown();
            try
            {
                // The skin is switched on in try and off in finally, so a failed check cannot
                // leave the ribbon themed for later tests.
                SkinManager.ToggleSkin();
                Assert.Equal(DataEditorSettings.BackgroundColor().ToArgb(), Dropdown().ToArgb());
            }
            finally
            {
                SkinManager.ToggleSkin();
            }
            // With the skin off again, a new dropdown must get the same colour as before.
            Assert.Equal(plain, Dropdown());
        }
    }
}
