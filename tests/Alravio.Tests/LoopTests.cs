/*
 * Exercises the Loop zone in a Grasshopper document. It covers the graph analysis that finds
 * members, border sources, nesting and zone errors, and placing a start so that its end appears on
 * the next idle tick with the same items. It also covers the start's count box, the licence gate's
 * error output, the item menus and new-item placeholder that keep both halves in step, paired
 * deletion with undo, and a save and load round trip. Further tests cover the Browse component,
 * the tree helpers the iterations rely on, and ComputeGuard's Esc and timeout rules. The component
 * tests start from Placed and drive menus, clicks, drags and idle ticks through helpers imported
 * from Gh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Licensing;
using Loop.Components;
using Loop.Core.Graph;
using Loop.Zone;
using Rhino;
using Xunit;
using static Alravio.Tests.Gh;
using static App.Resources.StringTable;

namespace Alravio.Tests
{
    // The Loop: a start and an end tied by a hidden link enclose a zone. The iterations themselves are licence-gated
    // (no lease on this machine), so the tests take the gate itself and the pieces the loop rests on.
    public class LoopTests
    {
        // A Loop start placed in a document; the end is made when the host is idle.
        private static (GH_Document Doc, LoopInputComponent Start, LoopOutputComponent End) Placed()
        {
            var doc = new GH_Document();
            var start = Add<LoopInputComponent>(doc, ComponentIds.LoopComponentGuid);
            // The end is created only on an idle tick, so without raising Idle here there is no
            // LoopOutputComponent yet and the Single call below would throw.
            RhinoApp.RaiseIdle();
            return (doc, start, doc.Objects.OfType<LoopOutputComponent>().Single());
        }

        /// <summary>
        /// Flattens each item to "Name:Kind", for example "Input:Generic", so that a start and an
        /// end can be compared with a single Equal.
        /// </summary>
        private static string[] Items(IZoneComponent c) => c.Items.Select(i => i.Name + ":" + i.Kind).ToArray();

        [Fact]
        public void ZoneAnalyzer_ChainGivesMembersAndBorderAndANestedZoneItsParentDepthAndChildren()
        {
            // src 0 -> in 1 -> body 2 -> out 3 -> after 4, and the link in -> out.
            var chain = ZoneAnalyzer.Analyze(5, new[] { new Edge(0, 1), new Edge(1, 2), new Edge(2, 3), new Edge(3, 4), new Edge(1, 3) }, new[] { new ZonePair(1, 3) });
            // One pair (1, 3) over five nodes: start node 1 and body 2 are the members, only 2 is
            // a direct member because 1 is a boundary, and node 0 feeds the zone from outside, so
            // it is the one border source.
            var zone = chain.Zones.Single();
            Assert.True(zone.IsValid);
            Assert.Equal(new[] { 1, 2 }, zone.Members);
            Assert.Equal(new[] { 2 }, zone.DirectMembers);
            Assert.Equal(new[] { 0 }, zone.BorderSources);
            // NodeZone gives each node's zone index, or -1 for none: nodes 1, 2 and the end 3 map
            // to zone 0, while the source 0 and the node 4 after the end lie outside.
            Assert.Equal(new[] { -1, 0, 0, 0, -1 }, chain.NodeZone);

            // outer in 0 -> 1 -> inner in 2 -> 3 -> inner out 4 -> outer out 5.
            var nested = ZoneAnalyzer.Analyze(6, Enumerable.Range(0, 5).Select(i => new Edge(i, i + 1)).ToList(), new[] { new ZonePair(0, 5), new ZonePair(2, 4) });
            // The test reads the zones in the order of the pairs given, so index 0 is the pair (0,
            // 5) and index 1 is the pair (2, 4).
            ZoneInfo outer = nested.Zones[0], inner = nested.Zones[1];
            Assert.True(outer.IsValid && inner.IsValid);
            // The outer zone has no parent (-1) and depth 0, and the inner zone names zone 0 as
            // its parent at depth 1.
            Assert.Equal((-1, 0), (outer.Parent, outer.Depth));
            Assert.Equal((0, 1), (inner.Parent, inner.Depth));
            Assert.Equal(new[] { 1 }, outer.Children);
            // The outer members run from its start 0 up to the inner end 4 but leave out its own
            // end 5, the same rule that gave {1, 2} in the chain above.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, outer.Members);
            Assert.Equal(new[] { 1 }, outer.DirectMembers); // The inner boundary and body belong to the inner zone.
            Assert.Equal(new[] { 3 }, inner.DirectMembers);
        }

        [Fact]
        public void ZoneAnalyzer_ReportsBadSharedCrossingAndCyclicZonesAsErrors()
        {
            var edges = new[] { new Edge(0, 1), new Edge(1, 2), new Edge(2, 3), new Edge(3, 4) };
            // Local helper that reduces a zone's errors to their message texts.
            string[] Errors(ZoneInfo z) => z.Errors.Select(e => e.Message).ToArray();

            // Each of the three pairs gives only the boundary error: one has the same start and
            // end, one has an end past the five nodes, and one has a negative start.
            var bad = ZoneAnalyzer.Analyze(5, edges, new[] { new ZonePair(1, 1), new ZonePair(1, 9), new ZonePair(-1, 3) });
            Assert.All(bad.Zones, z => Assert.Equal(new[] { "Zone boundary が不正です" }, Errors(z)));

            // The pairs (1, 3) and (1, 4) share start node 1; the first zone stays valid and only
            // the second one reports the sharing error.
            var shared = ZoneAnalyzer.Analyze(5, edges, new[] { new ZonePair(1, 3), new ZonePair(1, 4) });
            Assert.True(shared.Zones[0].IsValid);
            Assert.Equal(new[] { "Zone boundary をほかの Zone と共有しています" }, Errors(shared.Zones[1]));

            // With the extra edge 2 -> 4, a path from inside the zone reaches node 4 without
            // passing the end 3, and the single error names node 4.
            var crossing = ZoneAnalyzer.Analyze(5, edges.Append(new Edge(2, 4)).ToList(), new[] { new ZonePair(1, 3) });
            var error = crossing.Zones[0].Errors.Single();
            Assert.Equal(("Zone の入力から出力へ至る経路が交差しています", 4), (error.Message, error.Node));

            // The edge 4 -> 0 closes a cycle through the zone. It is reported once as a global
            // error with HasCycle set, and it also makes the zone invalid.
            var cycle = ZoneAnalyzer.Analyze(5, edges.Append(new Edge(4, 0)).ToList(), new[] { new ZonePair(1, 3) });
            Assert.True(cycle.HasCycle);
            Assert.Equal("有向グラフに非 Zone cycle が含まれています", cycle.GlobalErrors.Single().Message);
            Assert.False(cycle.Zones[0].IsValid);
        }

        [Fact]
        public void PlaceStart_MakesTheLinkedEndWithTheSameItemsAndTheZoneHoldsWhatIsWiredBetween()
        {
            var (doc, start, end) = Placed();
            Assert.Same(start, end.GetLinkedInputComponent());
            Assert.Same(end, start.FindOutputComponent());
            // The link between the halves is the end's input 0, and its wire is drawn hidden.
            Assert.Equal(GH_ParamWireDisplay.hidden, end.Params.Input[0].WireDisplay);
            Assert.Equal(Items(start), Items(end));
            // A generic parameter wired from start output 2 into end input 2 sits between the
            // halves and should become the zone's body.
            var body = new Param_GenericObject();
            doc.AddObject(body, false);
            body.AddSource(start.Params.Output[2]);
            end.Params.Input[2].AddSource(body);
            doc.NewSolution(false);
            var zone = ZoneCache.GetZones(doc).Zones.Single();
            Assert.True(zone.IsValid, string.Join("; ", zone.Errors));
            // ActiveObjects includes the start as well as the body, while DocumentObjects holds
            // only the body; neither list contains the end.
            Assert.Equal(new IGH_DocumentObject[] { start, body }, zone.ActiveObjects);
            Assert.Equal(new IGH_DocumentObject[] { body }, zone.DocumentObjects);
            // A further idle tick must not make a second end for a start that already has one, so
            // the count stays at start, end and body.
            RhinoApp.RaiseIdle();
            Assert.Equal(3, doc.ObjectCount); // No second end.
        }

        [Fact]
        public void CountBox_DragSetsTheIterationsInOneUndoStepAndTheArrowsStepByOne()
        {
            var (doc, start, _) = Placed();
            var canvas = new UserCanvas(doc);
            start.Attributes.PerformLayout();
            // The count box is the row of the start's input 0. The y value is that row's vertical
            // middle, and middle is the horizontal centre of the whole component.
            RectangleF row = start.Params.Input[0].Attributes.Bounds, box = start.Attributes.Bounds;
            float y = row.Y + row.Height / 2, middle = box.X + box.Width / 2;
            // A 30 px drag at 6 px a step gives 6 from the initial value.
            canvas.Drag(new PointF(middle, y), new PointF(middle + 30, y)); // 6 px a step.
            Assert.Equal(6, start.ReadIterationInput());
            // The whole drag is recorded as one undo step, so a single Undo returns the count to
            // its initial 1.
            doc.UndoServer.Undo();
            Assert.Equal(1, start.ReadIterationInput());
            // The arrow 12 px inside the right edge adds one (1 to 2); the arrow 12 px inside the
            // left edge takes one away, and three clicks from 2 end at 0.
            canvas.Click(new PointF(box.Right - 12, y));
            Assert.Equal(2, start.ReadIterationInput());
            canvas.Click(new PointF(box.X + 12, y));
            canvas.Click(new PointF(box.X + 12, y)); // Not below 0.
            canvas.Click(new PointF(box.X + 12, y));
            Assert.Equal(0, start.ReadIterationInput());
        }

        [Fact]
        public void LicenceGate_WithNoLeaseStartAndEndShowTheLicenceErrorAndOutputNothing()
        {
            var (doc, start, end) = Placed();
            // A panel holding "5" feeds the start's input 1, and a second, empty panel watches the
            // end's first output.
            Panel(doc, "5", start.Params.Input[1]);
            var watch = Panel(doc, "");
            watch.AddSource(end.Params.Output[0]);
            // A full solution runs both halves. Each half must report exactly one error whose text
            // opens with LoadString108 and ends with LoadString109, and every output must stay
            // empty.
            doc.NewSolution(true);
            foreach (var half in new GH_Component[] { start, end })
            {
                var error = half.RuntimeMessages(GH_RuntimeMessageLevel.Error).Single();
                Assert.StartsWith(LoadString108(), error);
                Assert.EndsWith(LoadString109(), error);
                Assert.All(half.Params.Output, p => Assert.True(p.VolatileData.IsEmpty));
            }
            Assert.True(watch.VolatileData.IsEmpty);
        }

        [Fact]
        public void ItemMenus_AddRekindRenameAndRemoveKeepStartAndEndInStepAndUndoRestoresBoth()
        {
            var (doc, start, end) = Placed();
            // The menu path LoadString186 then LoadString189 on the start adds an item called
            // Input1, and the end receives the same item.
            Pick(start, LoadString186(), LoadString189());
            Assert.Equal(new[] { "Input:Generic", "Input1:Generic" }, Items(start));
            Assert.Equal(Items(start), Items(end));
            Assert.Equal(5, end.Params.Input.Count); // Link, Stop, two items, New output.
            // One Undo takes the added item off both halves together and leaves the link from the
            // end to the start in place.
            doc.UndoServer.Undo();
            Assert.Equal(new[] { "Input:Generic" }, Items(start));
            Assert.Equal(Items(start), Items(end));
            Assert.Same(start, end.GetLinkedInputComponent());

            Pick(start, LoadString186(), LoadString189());
            // A panel is wired into the new item's input, so the change of kind made next through
            // the end's menu must keep that wire.
            var panel = Panel(doc, "2", start.Params.Input[2]);
            Pick(end, LoadString186(), "Input1 (", nameof(ItemKind.Number)); // From the end's menu: the start follows.
            // After the change of kind, all four parameters of the Input1 item become number
            // parameters: start input 2 and output 3, end input 3 and output 1.
            Assert.IsType<Param_Number>(start.Params.Input[2]);
            Assert.IsType<Param_Number>(start.Params.Output[3]);
            Assert.IsType<Param_Number>(end.Params.Input[3]);
            Assert.IsType<Param_Number>(end.Params.Output[1]);
            Assert.Same(panel, start.Params.Input[2].Sources.Single());

            // Typing into the name box of end input 3 renames the item on both halves, down to the
            // nickname of the start's output.
            Type(NameBox(end.Params.Input[3]), "Total");
            Assert.Equal(new[] { "Input:Generic", "Total:Number" }, Items(start));
            Assert.Equal(Items(start), Items(end));
            Assert.Equal("Total", start.Params.Output[3].NickName);

            // Removing the first item through its own menu entry leaves only Total, and the
            // panel's wire moves with Total from input 2 to input 1.
            Pick(start, LoadString186(), "Input (", LoadString188());
            Assert.Equal(new[] { "Total:Number" }, Items(start));
            Assert.Equal(Items(start), Items(end));
            Assert.Equal(new[] { LoadString240(), "Total", LoadString177() }, Names(start.Params.Input));
            Assert.Equal(new[] { "Total" }, Names(end.Params.Output));
            Assert.Same(panel, start.Params.Input[1].Sources.Single());
        }

        [Fact]
        public void NewItemPlaceholder_AWireIntoItAddsAnItemToBothHalvesAndKeepsTheWire()
        {
            var (doc, start, end) = Placed();
            // The panel is wired into the start's last input, the new-item placeholder, and the
            // idle tick that follows turns that input into a real item.
            var panel = Panel(doc, "1", start.Params.Input.Last());
            RhinoApp.RaiseIdle();
            Assert.Equal(new[] { "Input:Generic", "Input1:Generic" }, Items(start));
            Assert.Equal(Items(start), Items(end));
            // The wire now sits on input 2 as item Input1, and a fresh placeholder with no sources
            // appears as input 3.
            Assert.Same(panel, start.Params.Input[2].Sources.Single());
            Assert.Equal(new[] { LoadString240(), "Input", "Input1", LoadString177() }, Names(start.Params.Input));
            Assert.Empty(start.Params.Input[3].Sources);
            Assert.Equal(new[] { "Input", "Input1" }, Names(end.Params.Output));
        }

        [Fact]
        public void Delete_OfEitherHalfDeletesBothAndOneUndoBringsThemBackLinked()
        {
            var (doc, start, end) = Placed();
            var canvas = new UserCanvas(doc);
            // Each half is tried in turn, the end first. After each Undo the pair must come back
            // with the same instance ids and with the link restored.
            foreach (var half in new[] { typeof(LoopOutputComponent), typeof(LoopInputComponent) })
            {
                doc.Objects.Single(o => o.GetType() == half).Attributes.Selected = true; // The partner is taken along by ZoneCache.
                canvas.Key(Keys.Delete);
                Assert.Equal(0, doc.ObjectCount);
                doc.UndoServer.Undo();
                // An idle tick after Undo must not add an extra end, which the count of 2 checks.
                RhinoApp.RaiseIdle();
                var back = doc.Objects.OfType<LoopOutputComponent>().Single();
                Assert.Equal(2, doc.ObjectCount);
                Assert.Equal(start.InstanceGuid, back.GetLinkedInputComponent()?.InstanceGuid);
                Assert.Equal(end.InstanceGuid, back.InstanceGuid);
                // Clears the selection that came back with the objects, so the next round deletes
                // only the half it selects.
                foreach (var obj in doc.Objects) obj.Attributes.Selected = false;
            }
        }

        [Fact]
        public void SaveAndLoad_KeepsItemsKindsOptionsAndLinkAndMakesNoNewPartner()
        {
            var (doc, start, end) = Placed();
            Pick(start, LoadString186(), LoadString189());
            Pick(start, LoadString186(), "Input1 (", nameof(ItemKind.Integer));
            Pick(end, LoadString259()); // Keep history on.
            Pick(end, LoadString257()); // Stop input hidden.
            // The max-iterations entry is found by its leading text, and its text box is set to 3.
            var max = Menu(end).Single(i => i.Text.StartsWith(LoadString267(), StringComparison.Ordinal));
            Type(max.DropDownItems.OfType<GH_MenuTextBox>().Single(), "3");
            Assert.Equal(3, end.GetMaxIterations());
            // A unique temporary .ghx path; the finally block deletes the file whether or not the
            // asserts pass.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ghx");
            try
            {
                Assert.True(GH_DocumentIO.Save(doc, path));
                var io = new GH_DocumentIO();
                Assert.True(io.Open(path));
                // After loading, an idle tick must not create a new partner: the loaded document
                // holds exactly two objects, and its end links to the loaded start.
                RhinoApp.RaiseIdle();
                Assert.Equal(2, io.Document.ObjectCount);
                var loadedStart = io.Document.Objects.OfType<LoopInputComponent>().Single();
                var loadedEnd = io.Document.Objects.OfType<LoopOutputComponent>().Single();
                Assert.Same(loadedStart, loadedEnd.GetLinkedInputComponent());
                Assert.Equal(new[] { "Input:Generic", "Input1:Integer" }, Items(loadedStart));
                Assert.Equal(Items(loadedStart), Items(loadedEnd));
                // Keep history on, the stop input hidden and a maximum of 3 all survive the round
                // trip, and the end's input 2 comes back as an integer item.
                Assert.Equal((true, false, 3), (loadedEnd.GetKeepHistory(), loadedEnd.HasStopInput(), loadedEnd.GetMaxIterations()));
                Assert.Equal(Names(end.Params.Input), Names(loadedEnd.Params.Input));
                Assert.IsType<Param_Integer>(loadedEnd.Params.Input[2]);
                Assert.Equal(Names(start.Params.Output), Names(loadedStart.Params.Output));
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void Browse_PicksTheLastOrTheNthIterationAndWarnsOnAnIndexOutOfReach()
        {
            var doc = new GH_Document();
            var browse = Add<BrowseIterationsComponent>(doc, ComponentIds.BrowseIterationsComponentGuid);
            var history = new Param_GenericObject(); // A Loop end's history of 1..5: {k;0} holds k + 1.
            for (int k = 0; k < 5; k++) history.PersistentData.Append(new GH_Integer(k + 1), new GH_Path(k, 0));
            doc.AddObject(history, false);
            browse.Params.Input[0].AddSource(history);
            // A slider on the index input, starting at -1.
            var i = Slider(doc, -1, browse.Params.Input[1]);
            // Sets the index and re-solves. It checks that output 1 reports the count 5 whatever
            // the index, then flattens output 0 to "path:items" for each branch.
            string At(int index)
            {
                i.Slider.Value = index;
                i.ExpireSolution(true);
                var data = browse.Params.Output[0].VolatileData;
                Assert.Equal(new double?[] { 5 }, Nums(browse.Params.Output[1]));
                return string.Join(",", data.Paths.Select((p, b) => p + ":" + string.Join(" ", data.get_Branch(b).Cast<object>())));
            }
            // Index -1 gives the last iteration (5), 2 gives the third (3) and -2 gives the fourth
            // (4). Both -6 and 7 are out of reach of five iterations, give no data and raise one
            // warning built around the count 5 or the index 7.
            Assert.Equal("{0}:5", At(-1));
            Assert.Equal("{0}:3", At(2));
            Assert.Equal("{0}:4", At(-2));
            Assert.Equal("", At(-6));
            Assert.Equal(LoadString212() + 5 + LoadString213(), browse.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
            Assert.Equal("", At(7));
            Assert.Equal(LoadString159() + 7 + LoadString214(), browse.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void StructureHelpers_GraftPrependsTheIterationExtractTakesItOffAndHasTrueValueFindsAnyTrue()
        {
            var source = new GH_Structure<IGH_Goo>();
            source.Append(new GH_Integer(1), new GH_Path(0));
            source.Append(new GH_Integer(2), new GH_Path(1));
            var history = new GH_Structure<IGH_Goo>();
            // GraftStructure puts iteration 3 in front of each path, so {0} and {1} become {3;0}
            // and {3;1}. The later append at {4} keeps its own path.
            StructureHelpers.GraftStructure(history, source, 3);
            history.Append(new GH_Integer(9), new GH_Path(4));
            Assert.Equal(new[] { new GH_Path(3, 0), new GH_Path(3, 1), new GH_Path(4) }, history.Paths);

            // ExtractBranches for 3 strips the leading 3 from each path and keeps the items 1 and
            // 2 on {0} and {1}.
            var third = StructureHelpers.ExtractBranches(history, 3, out bool found);
            Assert.True(found);
            Assert.Equal(new[] { new GH_Path(0), new GH_Path(1) }, third.Paths);
            Assert.Equal(new[] { 1, 2 }, third.AllData(true).Cast<GH_Integer>().Select(g => g.Value));
            var single = StructureHelpers.ExtractBranches(history, 4, out found); // A one-element path comes out as {0}.
            Assert.True(found);
            Assert.Equal(new[] { new GH_Path(0) }, single.Paths);
            // No path starts with 5, so the result is empty and found is false.
            Assert.True(StructureHelpers.ExtractBranches(history, 5, out found).IsEmpty);
            Assert.False(found);

            GH_Structure<IGH_Goo> Tree(params IGH_Goo[] items) { var t = new GH_Structure<IGH_Goo>(); t.AppendRange(items, new GH_Path(0)); return t; }
            // False, a null item and a wrapped false all count as not true, so the whole tree
            // gives false.
            Assert.False(StructureHelpers.HasTrueValue(Tree(new GH_Boolean(false), null, new GH_ObjectWrapper(false))));
            Assert.True(StructureHelpers.HasTrueValue(Tree(new GH_Boolean(false), new GH_Boolean(true))));
            Assert.True(StructureHelpers.HasTrueValue(Tree(new GH_ObjectWrapper(true)))); // Cast to bool.
            // An empty tree and a null tree both give false rather than throwing.
            Assert.False(StructureHelpers.HasTrueValue(Tree()));
            Assert.False(StructureHelpers.HasTrueValue(null));
        }

        [Fact]
        public void ComputeGuard_EscStopsNestedLoopsUntilANewOuterSessionAndTimeoutStops()
        {
            using (var outer = new ComputeGuard(null, 0))
            {
                Assert.True(outer.CanContinue());
                // Calls the Esc handler directly, with a null sender, while the outer guard is
                // open.
                ComputeGuard.HandleCancel(null, EventArgs.Empty);
                using (var nested = new ComputeGuard(null, 0)) // A nested loop keeps the request...
                {
                    Assert.False(nested.CanContinue());
                    Assert.StartsWith("ESC", nested.StopReason);
                }
                // The stop request outlives the nested guard's Dispose, so the outer guard also
                // reports that it cannot continue.
                Assert.False(outer.CanContinue()); // ...and so stops the outer one too.
            }
            using (var next = new ComputeGuard(null, 0)) Assert.True(next.CanContinue()); // A new outer session starts afresh.
            // With a 1 ms limit, a 20 ms sleep is enough for CanContinue to turn false and for the
            // reason to name the limit.
            using (var timed = new ComputeGuard(null, 1))
            {
                Thread.Sleep(20);
                Assert.False(timed.CanContinue());
                Assert.StartsWith("Timeout (1 ms)", timed.StopReason);
            }
        }
    }
}
