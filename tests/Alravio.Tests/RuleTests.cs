/*
 * Runs the NoiseTextures components inside real GH_Document instances. Most tests wire panels and
 * sliders into a component's inputs through the Gh helpers, solve the document, and read back
 * output data, runtime messages or parameter names. Settings are changed through ChangeSetting or
 * menu clicks. Several tests check that these changes keep existing wires and that undo and
 * save/load bring back the same state. Every test except the last builds its own document; the
 * last calls Voronoi.Evaluate directly, with no component involved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using NoiseTextures;
using NoiseTextures.Components;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using Rhino.Geometry;
using Xunit;
using static Alravio.Tests.Gh;
using static App.Localization.StringTable;

namespace Alravio.Tests
{
    // The rules the components rest on: branch matching, invalid items, settings, undo, files, errors and the Voronoi core.
    public class RuleTests
    {
        /// <summary>
        /// Finds the setting by Name with Single, so it throws unless exactly one setting has that
        /// name, then passes value to ChangeSetting as the new selection.
        /// </summary>
        private static void SetOption(NoiseComponent c, string setting, int value) => c.ChangeSetting(c.Settings.Single(s => s.Name == setting), value);

        [Fact]
        public void Driver_InputWithMostBranchesDrivesShorterInputsRepeatTheirLastBranchAndItemEmptyBranchYieldsNothing()
        {
            var doc = new GH_Document();
            var c = Add<CheckerTextureComponent>(doc, ComponentIds.CheckerTexture);
            var points = new Param_Point(); // One branch of three points in cells where Fac is 1.
            // All three points are identical, so each output item depends only on the colour
            // paired with it.
            for (int i = 0; i < 3; i++) points.PersistentData.Append(new GH_Point(new Point3d(0.25, 0.05, 0.05)), new GH_Path(0));
            var colors = new Param_Colour(); // {0}: red; {1}: green, blue; {2}: empty.
            colors.PersistentData.Append(new GH_Colour(Color.Red), new GH_Path(0));
            colors.PersistentData.Append(new GH_Colour(Color.Lime), new GH_Path(1));
            colors.PersistentData.Append(new GH_Colour(Color.Blue), new GH_Path(1));
            // EnsurePath creates branch {2} with no items, so the colour input has three branches
            // against the points' one.
            colors.PersistentData.EnsurePath(new GH_Path(2));
            doc.AddObject(points, false); doc.AddObject(colors, false);
            In(c, GetString128()).AddSource(points);
            In(c, GetString347()).AddSource(colors);
            doc.NewSolution(false);
            var output = Out(c, GetString247()).VolatileData;
            // The colour input has the most branches, so its paths become the output's paths.
            Assert.Equal(new[] { new GH_Path(0), new GH_Path(1), new GH_Path(2) }, output.Paths);
            int[] Branch(int b) => output.get_Branch(b).Cast<GH_Colour>().Select(g => g.Value.ToArgb()).ToArray();
            // Branch {0} pairs three points with one red, and the shorter list repeats its last
            // item, giving three reds.
            Assert.Equal(new[] { Color.Red, Color.Red, Color.Red }.Select(x => x.ToArgb()), Branch(0));
            // Branch {1} reuses the only points branch, and green, blue is padded with its last
            // item to green, blue, blue.
            Assert.Equal(new[] { Color.Lime, Color.Blue, Color.Blue }.Select(x => x.ToArgb()), Branch(1));
            // The empty colour branch {2} yields an empty output branch even though the points
            // branch still has three items.
            Assert.Empty(Branch(2));
        }

        [Fact]
        public void Driver_InvalidItemInAnyInputGivesNullInEveryOutputAtThatIndex()
        {
            var doc = new GH_Document();
            var c = Add<CheckerTextureComponent>(doc, ComponentIds.CheckerTexture);
            // The second line cannot be read as a point, which leaves an invalid item at index 1.
            Panel(doc, "{0.25, 0.05, 0.05}\nnot a point\n{0.05, 0.05, 0.05}\n{0.25, 0.05, 0.05}", In(c, GetString128()));
            // The fourth line cannot be read as a colour, which leaves an invalid item at index 3.
            Panel(doc, "255,0,0\n255,0,0\n255,0,0\nnot a colour", In(c, GetString347()));
            doc.NewSolution(false);
            // Indices 0 and 3 use the point that gives 1 and index 2 the one that gives 0. Index 1
            // has a bad point and index 3 a bad colour, so both become null here, whatever the
            // valid input holds.
            Assert.Equal(new double?[] { 1, null, 0, null }, Nums(Out(c, GetString245())));
            var colors = Out(c, GetString247()).VolatileData.AllData(false).ToList();
            // Colours are null at exactly the same indices as the numbers, since one invalid item
            // nulls every output at that index.
            Assert.Equal(new[] { false, true, false, true }, colors.Select(g => g == null));
            Assert.Equal(Color.Red.ToArgb(), ((GH_Colour)colors[0]).Value.ToArgb());
        }

        [Fact]
        public void NoiseMenu_1DSwapsVectorForWAndHybridAddsOffsetAndGainKeepingWires()
        {
            var doc = new GH_Document();
            var c = Add<NoiseTextureComponent>(doc, ComponentIds.NoiseTexture);
            Panel(doc, Pts((0.1, 0.2, 0.3)), In(c, GetString128()));
            var scale = Slider(doc, 3, In(c, GetString181()));
            doc.NewSolution(false);
            // The first argument is the setting's label with ": " appended, followed by the option
            // to pick.
            Click(c, GetString135() + ": ", "1D");
            Assert.Contains(Menu(c), i => i.Text == GetString220());
            Click(c, GetString171() + ": ", GetString209());
            // After both menu changes there are nine inputs in this order, and the GetString128
            // input that the panel fed is gone.
            string[] expected = { GetString225(), GetString181(), GetString228(), GetString230(), GetString233(), GetString236(), GetString238(), GetString241(), GetString196() };
            Assert.Equal(expected, Names(c.Params.Input));
            // The slider wired before both menu changes is still this input's only source.
            Assert.Same(scale, In(c, GetString181()).Sources.Single());
            Assert.DoesNotContain(Menu(c), i => i.Text == GetString220()); // Normalize applies to fBM only.
            // Wires a value into the new first input and re-solves, so the component runs with its
            // new input set and reports no error.
            Slider(doc, 0.4m, In(c, GetString225()));
            c.ExpireSolution(true);
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // One value in gives a single output item.
            Assert.Single(Nums(Out(c, GetString245())));
        }

        [Fact]
        public void VoronoiEdge_HidesColorPositionAndCellOutputsAndMetricInputsAndGivesEdgeDistance()
        {
            var doc = new GH_Document();
            var c = Add<VoronoiTextureComponent>(doc, ComponentIds.VoronoiTexture);
            Panel(doc, Pts((0.125, 0.125, 0.125)), In(c, GetString128()));
            Slider(doc, 2, In(c, GetString181()));
            Slider(doc, 0, In(c, GetString463()));
            // Option 3 of GetString440 must be selected first so that the check below shows
            // GetString460 appearing and then being hidden.
            SetOption(c, GetString440(), 3);
            Assert.Contains(GetString460(), Names(c.Params.Input)); // Minkowski shows Exponent...
            SetOption(c, GetString427(), 3); // Solves the document.
            Assert.DoesNotContain(GetString460(), Names(c.Params.Input)); // ...which Distance to Edge hides with the metric.
            // GetString466 is left as the only output.
            Assert.Equal(new[] { GetString466() }, Names(c.Params.Output));
            Assert.Equal(0.25, Nums(Out(c, GetString466())).Single().Value, 12); // Scaled (.25, .25, .25): a quarter from the cell's face.
        }

        [Fact]
        public void Undo_OfASettingChangeRestoresParamsWiresAndValues()
        {
            var doc = new GH_Document();
            var c = Add<NoiseTextureComponent>(doc, ComponentIds.NoiseTexture);
            var panel = Panel(doc, Pts((0.1, 0.2, 0.3), (0.6, 0.5, 0.4)), In(c, GetString128()));
            var scale = Slider(doc, 3, In(c, GetString181()));
            doc.NewSolution(false);
            // Captures the input names and outputs before the change so that Undo can be compared
            // against them.
            var names = Names(c.Params.Input);
            var fac = Nums(Out(c, GetString245()));
            SetOption(c, GetString135(), 1);
            Assert.DoesNotContain(GetString128(), Names(c.Params.Input));
            // A single Undo step reverses the whole setting change, including the parameter
            // rebuild and the rewiring.
            doc.UndoServer.Undo();
            // Nothing set this option before the change, so 3 is its initial selection.
            Assert.Equal(3, c.Settings.Single(s => s.Name == GetString135()).Selected);
            Assert.Equal(names, Names(c.Params.Input));
            // The same panel instance is reconnected, checked by reference with Assert.Same.
            Assert.Same(panel, In(c, GetString128()).Sources.Single());
            Assert.Same(scale, In(c, GetString181()).Sources.Single());
            Assert.Equal(fac, Nums(Out(c, GetString245())));
        }

        [Fact]
        public void SaveAndLoad_KeepsSettingsParamsWiresAndValues()
        {
            var doc = new GH_Document();
            var c = Add<NoiseTextureComponent>(doc, ComponentIds.NoiseTexture);
            SetOption(c, GetString135(), 1);
            SetOption(c, GetString171(), 2);
            Panel(doc, "0.1\n0.35\n0.8", In(c, GetString225()));
            Slider(doc, 1.5m, In(c, GetString238()));
            // An empty panel that watches the output. After loading, it is found again as the only
            // panel with one source, because the input panel above has none.
            var watch = Panel(doc, "");
            watch.AddSource(Out(c, GetString245()));
            doc.NewSolution(true); // The setting changes above solved the component before the wires were made.
            // A unique temporary file name, so tests never collide; the finally block deletes it
            // even if an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ghx");
            try
            {
                Assert.True(GH_DocumentIO.Save(doc, path));
                var io = new GH_DocumentIO();
                Assert.True(io.Open(path));
                // The loaded document has not been solved yet, so it is solved before its outputs
                // are compared with the original component's.
                io.Document.NewSolution(false);
                var loaded = io.Document.Objects.OfType<NoiseTextureComponent>().Single();
                Assert.Equal(c.Settings.Select(s => s.Selected), loaded.Settings.Select(s => s.Selected));
                Assert.Equal(Names(c.Params.Input), Names(loaded.Params.Input));
                Assert.Equal(Names(c.Params.Output), Names(loaded.Params.Output));
                Assert.Equal(1.5m, Assert.IsType<GH_NumberSlider>(In(loaded, GetString238()).Sources.Single()).Slider.Value);
                Assert.Equal(Nums(Out(c, GetString245())), Nums(Out(loaded, GetString245())));
                var shown = io.Document.Objects.OfType<GH_Panel>().Single(p => p.SourceCount == 1);
                // Compared as strings because the panel contents are separate goo instances in the
                // two documents.
                Assert.Equal(watch.VolatileData.AllData(false).Select(g => g.ToString()), shown.VolatileData.AllData(false).Select(g => g.ToString()));
            }
            finally { File.Delete(path); }
        }

        [Theory]
        [InlineData(1)]    // evaluated in a loop
        [InlineData(1100)] // evaluated in parallel ranges
        public void Brick_ZeroWidthIsAnErrorNamingTheRule(int count)
        {
            var doc = new GH_Document();
            var c = Add<BrickTextureComponent>(doc, ComponentIds.BrickTexture);
            // Builds count points spaced 0.001 apart along x, which selects the loop or the
            // parallel path noted above.
            Panel(doc, Pts(Enumerable.Range(0, count).Select(i => (i * 0.001, 0.0, 0.0)).ToArray()), In(c, GetString128()));
            Slider(doc, 0, In(c, GetString374()));
            doc.NewSolution(false);
            // Uses an ordinal EndsWith because the message may carry a prefix; what matters is
            // that it ends with the rule text, on both evaluation paths.
            Assert.Contains(c.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.EndsWith(GetString510(), StringComparison.Ordinal));
        }

        [Fact]
        public void TextureCoordinate_RangeModeDividesPlaneCoordinatesBySizeAndRejectsSizeZero()
        {
            var doc = new GH_Document();
            var c = Add<TextureCoordinateComponent>(doc, ComponentIds.TextureCoordinate);
            // Option 1 of GetString395 changes the component to three inputs and two outputs.
            SetOption(c, GetString395(), 1);
            Assert.Equal(new[] { GetString408(), GetString413(), GetString416() }, Names(c.Params.Input));
            Assert.Equal(new[] { GetString129(), GetString416() }, Names(c.Params.Output));
            Panel(doc, Pts((3, 4, 0), (1, 2, 2)), In(c, GetString408()));
            // Grasshopper reads this point as a plane at that origin with world axes.
            Panel(doc, "{1, 2, 0}", In(c, GetString413()));
            var size = Slider(doc, 2, In(c, GetString416()));
            doc.NewSolution(true);
            var uv = Points(Out(c, GetString129()));
            // (3,4,0) minus the origin (1,2,0) is (2,2,0), and divided by size 2 that gives
            // (1,1,0).
            Point(1, 1, 0, uv[0]);
            // (1,2,2) minus (1,2,0) is (0,0,2), and divided by 2 that gives (0,0,1).
            Point(0, 0, 1, uv[1]);
            // Changing the slider and expiring it re-solves with size 0, which must raise the
            // error and leave the output empty instead of filling it with divided-by-zero values.
            size.Slider.Value = 0;
            size.ExpireSolution(true);
            Assert.Contains(GetString426(), c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.True(Out(c, GetString129()).VolatileData.IsEmpty);
        }

        [Fact]
        public void TextureSpace_PointsFarOutsideGiveARemarkUntilTheMenuTurnsTextureSpaceOff()
        {
            var doc = new GH_Document();
            var c = Add<CheckerTextureComponent>(doc, ComponentIds.CheckerTexture);
            // Two of the three points lie far outside the unit cube, yet only one remark is
            // expected.
            Panel(doc, Pts((10, 10, 10), (0.5, 0.5, 0.5), (-5, 0, 0)), In(c, GetString128()));
            doc.NewSolution(false);
            Assert.Equal(new[] { GetString142() }, c.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            Click(c, GetString136());
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            // The remark is not an error, so all three points still give a value.
            Assert.Equal(3, Nums(Out(c, GetString245())).Count);
        }

        /// <summary>
        /// Evaluates in 2D at (x, y, 0, 0) with scale 1. With randomness 0, the expected distances
        /// below fit a feature point at (0.5, 0.5).
        /// </summary>
        private static VoronoiResult Voronoi2D(VoronoiFeature feature, double x, double y, DistanceMetric metric = DistanceMetric.Euclidean, double exponent = 0.5, double randomness = 0)
        {
            var s = VoronoiSettings.Default;
            s.Dimensions = Dimensions.D2; s.Feature = feature; s.Metric = metric; s.Exponent = exponent; s.Scale = 1; s.Randomness = randomness;
            return Voronoi.Evaluate(in s, new Vec4(x, y, 0, 0), 0);
        }

        [Fact]
        public void Voronoi_MetricsOrderAndMinkowskiMatchesManhattanAndEuclidean()
        {
            double F1(DistanceMetric m, double e = 0.5, double r = 0, double x = 0.25, double y = 0.25) => Voronoi2D(VoronoiFeature.F1, x, y, m, e, r).Distance;
            // From (0.25, 0.25) to (0.5, 0.5): Chebychev takes max(0.25, 0.25) = 0.25, Euclidean
            // gives sqrt(0.0625 + 0.0625), and Manhattan sums to 0.5.
            Assert.Equal(0.25, F1(DistanceMetric.Chebychev), 12);
            Assert.Equal(Math.Sqrt(0.125), F1(DistanceMetric.Euclidean), 12);
            Assert.Equal(0.5, F1(DistanceMetric.Manhattan), 12);
            // Uses randomness 1 and a point off the lattice, so Minkowski with exponent 1 must
            // match Manhattan and with exponent 2 must match Euclidean on jittered feature points
            // too.
            Assert.Equal(F1(DistanceMetric.Manhattan, r: 1, x: 3.3, y: -1.7), F1(DistanceMetric.Minkowski, 1, 1, 3.3, -1.7), 12);
            Assert.Equal(F1(DistanceMetric.Euclidean, r: 1, x: 3.3, y: -1.7), F1(DistanceMetric.Minkowski, 2, 1, 3.3, -1.7), 12);
        }
    }
}
