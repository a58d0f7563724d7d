/*
 * Tests the WireFlow right-button wire gestures on a simulated canvas. Sheet places three sliders
 * on a fresh document and makes it the canvas document, and Watch adds panels on the right that
 * are wired to given sources. Solve solves the document and lays out every object, so bounds and
 * grips are current before a stroke is hit-tested. Down builds the stroke points while Held keeps
 * modifier keys pressed. Tests check the objects and wires a gesture leaves behind, and several
 * also check undo and redo. The last test calls HitTest's geometry directly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using App.Data;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using WireFlow;
using Xunit;
using static Alravio.Tests.Gh;

namespace Alravio.Tests
{
    // Right-button gestures on wires: merge (Ctrl+Shift), relay (Shift), knife (Alt), as the plug-in's start hooks
    // them on the canvas; the modifier keys are held as the keyboard driver records them.
    public class WireFlowTests
    {
        // Three sliders down the left (1, 2, 3), panels on the right; laid out as the canvas paints them.
        private static (GH_Document Doc, GH_NumberSlider[] S) Sheet()
        {
            var doc = new GH_Document();
            // Sliders sit at x 0 and y 0, 60 and 120. Passing null leaves them unwired.
            var sliders = new[] { 1m, 2m, 3m }.Select((v, i) => { var s = Slider(doc, v, null); s.Attributes.Pivot = new PointF(0, 60 * i); return s; }).ToArray();
            // Later Canvas calls act on this document, replacing whatever an earlier test set.
            Canvas.Document = doc;
            return (doc, sliders);
        }

        private static GH_Panel Watch(GH_Document doc, float y, params IGH_Param[] sources)
        {
            var panel = Panel(doc, "");
            // Panels sit at x 400, so wires from the sliders pass the strokes drawn at x 100 and x
            // 300.
            panel.Attributes.Pivot = new PointF(400, y);
            foreach (var source in sources) panel.AddSource(source);
            return panel;
        }

        private static void Solve(GH_Document doc)
        {
            doc.NewSolution(false);
            // Lays out every object so that Bounds and grips, read by the gestures and the
            // asserts, match the solved document.
            foreach (var obj in doc.Objects) obj.Attributes.PerformLayout();
        }

        /// <summary>
        /// Nine evenly spaced points on the vertical line at x. For example, Down(100, 75, -5)
        /// gives y values 75, 65, … -5 in steps of 10.
        /// </summary>
        private static PointF[] Down(float x, float from, float to) =>
            Enumerable.Range(0, 9).Select(i => new PointF(x, from + (to - from) * i / 8)).ToArray();

        [Fact]
        public void Merge_CtrlShiftStrokeAcrossTwoObjectsWiresThemTopDownIntoANewMergeOnTheirRight()
        {
            var (doc, s) = Sheet();
            Watch(doc, 0, s.Select(x => (IGH_Param)x).ToArray());
            Solve(doc);
            using (new Held(Keys.Control, Keys.Shift)) Canvas.Stroke(MouseButtons.Right, Down(100, 75, -5)); // Upwards across 2, then 1.
            Canvas.Move(new PointF(100, -5));
            var merge = doc.Objects.OfType<GH_MergeComponent>().Single();
            // Inputs follow the objects top-down, slider 1 then slider 2, even though the stroke
            // ran upwards.
            Assert.Equal(new[] { s[0], s[1] }, merge.Params.Input.Select(p => p.Sources.Single()));
            Assert.Equal(new double?[] { 1, 2 }, Nums(merge.Params.Output[0]));
            RectangleF box = merge.Attributes.Bounds, hit = s[1].Attributes.Bounds;
            // The merge's left edge sits 40 past the rightmost right edge of the hit objects,
            // rounded.
            Assert.Equal(Math.Round(Math.Max(s[0].Attributes.Bounds.Right, hit.Right) + 40), box.Left);
            // Vertically, the merge is centred on the mean of the two output grips, to whole
            // units.
            Assert.Equal((s[0].Attributes.OutputGrip.Y + s[1].Attributes.OutputGrip.Y) / 2, box.Top + box.Height / 2, 0);
            var target = Watch(doc, 200);
            Solve(doc);
            Canvas.Drag(merge.Params.Output[0].Attributes.OutputGrip, target.Attributes.InputGrip); // The new Merge wires from its grip as drawn.
            Assert.Same(merge.Params.Output[0], target.Sources.Single());
            // Two undos: the first removes the dragged wire, the second removes the merge the
            // stroke created.
            doc.UndoServer.Undo();
            doc.UndoServer.Undo();
            Assert.Empty(doc.Objects.OfType<GH_MergeComponent>());
            Assert.Null(Canvas.ActiveInteraction);
            // One redo brings back the merge with both input wires and its data.
            doc.UndoServer.Redo();
            merge = doc.Objects.OfType<GH_MergeComponent>().Single();
            Assert.Equal(new[] { s[0], s[1] }, merge.Params.Input.Select(p => p.Sources.Single()));
            Assert.Equal(new double?[] { 1, 2 }, Nums(merge.Params.Output[0]));
        }

        [Fact]
        public void Relay_ShiftStrokeGivesOneRelayPerSourceThatItsTargetsReadThroughAndSpreadsCloseRelays()
        {
            var (doc, s) = Sheet();
            // p1 (y -40) and p2 (y 100) read slider 1, and p3 (y -5) reads slider 2.
            var (p1, p2, p3) = (Watch(doc, -40, s[0]), Watch(doc, 100, s[0]), Watch(doc, -5, s[1]));
            Solve(doc);
            // The vertical stroke at x 300 from y -60 to 200 crosses all three wires.
            using (new Held(Keys.Shift)) Canvas.Stroke(MouseButtons.Right, Down(300, -60, 200));
            Canvas.Move(new PointF(300, 200));
            var relays = doc.Objects.OfType<GH_Relay>().ToList();
            // Two relays for three crossed wires, because relays are made per source, not per
            // wire.
            Assert.Equal(2, relays.Count);
            var (a, b) = (relays.Single(r => r.Sources.Single() == s[0]), relays.Single(r => r.Sources.Single() == s[1]));
            Assert.Same(a, p1.Sources.Single());
            Assert.Same(a, p2.Sources.Single());
            Assert.Same(b, p3.Sources.Single());
            // Data still reaches p2 through the relay.
            Assert.Equal("1", p2.VolatileData.AllData(true).Single().ToString());
            Assert.Equal(a.Attributes.Pivot.Y + 20, b.Attributes.Pivot.Y); // B's crossing lay within reach of A's relay: pushed below it.
            doc.UndoServer.Undo();
            Assert.Empty(doc.Objects.OfType<GH_Relay>());
            // Undo rewires every panel straight back to its slider.
            Assert.Equal(new[] { s[0], s[0], s[1] }, new[] { p1, p2, p3 }.Select(p => p.Sources.Single()));
            doc.UndoServer.Redo(); // Back as the stroke left it.
            relays = doc.Objects.OfType<GH_Relay>().ToList();
            (a, b) = (relays.Single(r => r.Sources.Single() == s[0]), relays.Single(r => r.Sources.Single() == s[1]));
            Assert.Equal(new[] { a, a, b }, new[] { p1, p2, p3 }.Select(p => p.Sources.Single()));
            Assert.Equal("1", p2.VolatileData.AllData(true).Single().ToString());
        }

        [Fact]
        public void Knife_AltStrokeCutsTheWiresItCrossesAsOneUndoStep()
        {
            var (doc, s) = Sheet();
            var (p1, p3) = (Watch(doc, -40, s[0]), Watch(doc, 100, s[2]));
            Solve(doc);
            // The stroke from y -60 to 40 crosses p1's wire but not the wire from slider 3 down at
            // y 120 to p3 at y 100.
            using (new Held(Keys.Alt)) Canvas.Stroke(MouseButtons.Right, Down(300, -60, 40));
            Canvas.Move(new PointF(300, 40));
            Assert.Empty(p1.Sources);
            Assert.Same(s[2], p3.Sources.Single());
            // Cutting the wire also clears p1's data.
            Assert.Empty(p1.VolatileData.AllData(true));
            // A single Undo restores the cut, so the knife records one undo step.
            doc.UndoServer.Undo();
            Assert.Same(s[0], p1.Sources.Single());
        }

        [Fact]
        public void Escape_DuringAStrokeEndsItWithNothingChanged()
        {
            var (doc, s) = Sheet();
            var p1 = Watch(doc, -40, s[0]);
            Solve(doc);
            // The undo count is recorded so the test can show the cancelled stroke adds no record.
            int records = doc.UndoServer.UndoCount;
            using (new Held(Keys.Shift))
            {
                var stroke = Down(300, -60, 200);
                // A right-button press with Shift held starts a relay interaction.
                Canvas.Down(stroke[0], MouseButtons.Right);
                Assert.IsType<RelayInteraction>(Canvas.ActiveInteraction);
                foreach (var p in stroke) Canvas.Move(p);
                // Escape comes mid-stroke, before the button is released.
                Canvas.Key(Keys.Escape);
                Canvas.Up(stroke.Last(), MouseButtons.Right);
            }
            Assert.Null(Canvas.ActiveInteraction);
            Assert.Empty(doc.Objects.OfType<GH_Relay>());
            Assert.Same(s[0], p1.Sources.Single());
            // No undo record was added.
            Assert.Equal(records, doc.UndoServer.UndoCount);
        }

        [Fact]
        public void MenuToggles_EachTurnsItsGestureOffLeavingTheRightButtonToTheNextGestureOrThePan()
        {
            Sheet();
            var editor = new GH_DocumentEditor();
            WireFlow.Plugin.Settings.AddMenuItems(editor);
            // Searches the dropdowns of every main menu for the single "Wire gestures" item and
            // takes its sub-items.
            var toggles = editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                .Single(i => i.Text == "Wire gestures").DropDownItems.OfType<ToolStripMenuItem>().ToList();
            var at = new PointF(300, -60);
            // Toggle indices 0, 1 and 2 are paired with the merge, knife and relay gestures and
            // the keys that start each.
            foreach (var (toggle, keys, gesture) in new[] { (0, new[] { Keys.Control, Keys.Shift }, typeof(MergeInteraction)), (1, new[] { Keys.Alt }, typeof(KnifeInteraction)), (2, new[] { Keys.Shift }, typeof(RelayInteraction)) })
            {
                using (new Held(keys))
                {
                    Canvas.Down(at, MouseButtons.Right);
                    Assert.IsType(gesture, Canvas.ActiveInteraction);
                    // Escape ends the gesture that just started, before its toggle is switched.
                    Canvas.Key(Keys.Escape);
                    // The first click turns the gesture off; the click in finally turns it back
                    // on, even if an assert fails, so later iterations and tests find it enabled.
                    toggles[toggle].PerformClick();
                    try
                    {
                        Assert.False(toggles[toggle].Checked);
                        Canvas.Down(at, MouseButtons.Right);
                        // With the gesture off, the press may start another gesture or the pan;
                        // the test only checks that it is not this one.
                        Assert.False(gesture.IsInstanceOfType(Canvas.ActiveInteraction));
                        Canvas.Up(at, MouseButtons.Right);
                    }
                    finally { toggles[toggle].PerformClick(); }
                }
            }
            // All three gestures are enabled again after the loop.
            Assert.True(WireFlow.Plugin.Settings.IsMergeEnabled() && WireFlow.Plugin.Settings.IsKnifeEnabled() && WireFlow.Plugin.Settings.IsRelayEnabled());
        }

        [Fact]
        public void HitTest_SegmentsCrossRectanglesAndWiresWithinTheTolerance()
        {
            var box = new RectangleF(0, 0, 10, 10);
            Assert.True(HitTest.SegmentCrossesRect(new PointF(-5, 5), new PointF(15, 5), box)); // Through.
            Assert.True(HitTest.SegmentCrossesRect(new PointF(-5, 5), new PointF(5, 5), box));  // Ends inside.
            // A horizontal line at y 12 passes 2 below the box and misses it.
            Assert.False(HitTest.SegmentCrossesRect(new PointF(-5, 12), new PointF(15, 12), box));

            // A straight flattened wire from (0,0) to (100,0), made of a start point and one line
            // point.
            var wire = new HitTest.FlattenedPath(new[] { new PointF(0, 0), new PointF(100, 0) }, new[] { (byte)PathPointType.Start, (byte)PathPointType.Line }, new RectangleF(0, 0, 100, 0));
            // A vertical segment at x 50 crosses the wire and reports the crossing at (50, 0).
            Assert.True(HitTest.PathHitsSegment(wire, new HitTest.Segment(new PointF(50, -20), new PointF(50, 20), 5), 5, out PointF at));
            Assert.Equal(new PointF(50, 0), at);
            Assert.True(HitTest.PathHitsSegment(wire, new HitTest.Segment(new PointF(50, 4), new PointF(50, 20), 5), 5, out _));  // 4 away: within 5.
            Assert.False(HitTest.PathHitsSegment(wire, new HitTest.Segment(new PointF(50, 6), new PointF(50, 20), 5), 5, out _)); // 6 away.

            // The repeated start point is dropped. (20,-30)→(30,-10) stays 10 away from the wire,
            // while (30,-10)→(40,10) crosses y 0 at x 35.
            var stroke = HitTest.BuildSegments(new[] { new PointF(20, -30), new PointF(20, -30), new PointF(30, -10), new PointF(40, 10) }, 5);
            Assert.Equal(2, stroke.Count); // The repeated point makes no segment.
            Assert.True(HitTest.PathHitsSegments(wire, stroke, 5));
            // The first segment alone stays 10 from the wire, beyond the tolerance of 5, so it
            // misses.
            Assert.False(HitTest.PathHitsSegments(wire, stroke.Take(1).ToList(), 5));
        }
    }
}
