/*
 * Each texture component is checked end to end through the Gh helpers. The component server emits
 * the component, and sliders and panels feed inputs looked up by their localized names. The
 * document is solved, and outputs are read back as nullable numbers, points or ARGB integers.
 * Expected values come either from arithmetic worked in the comments or from calling the core
 * routines Hash and Gabor directly, so a component must reproduce those routines exactly. Gh
 * disables parallel test runs for the assembly.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using NoiseTextures;
using NoiseTextures.Components;
using NoiseTextures.Core;
using Xunit;
using static Alravio.Tests.Gh;
using static App.Localization.StringTable;

namespace Alravio.Tests
{
    // One test per component: a document fed from sliders and panels, solved, checked against values worked from the inputs.
    public class ComponentTests
    {
        [Fact]
        public void Noise_FacIsHalfOnLatticePointsInRangeElsewhereAndDeterministicPerSeed()
        {
            // A fresh document is built on each call, so the repeated seed-0 call below compares
            // two independent solutions. With Scale 1, the points (0,0,0) and (1,2,3) sit on
            // integer lattice points.
            double?[] Solve(decimal seed)
            {
                var doc = new GH_Document();
                var c = Add<NoiseTextureComponent>(doc, ComponentIds.NoiseTexture);
                Panel(doc, Pts((0, 0, 0), (1, 2, 3), (0.5, 0.25, 0.125), (0.3, 0.7, 0.1)), In(c, GetString128()));
                Slider(doc, 1, In(c, GetString181()));
                Slider(doc, seed, In(c, GetString196()));
                doc.NewSolution(false);
                return Nums(Out(c, GetString245())).ToArray();
            }
            var fac = Solve(0);
            Assert.Equal(new double?[] { 0.5, 0.5 }, fac.Take(2)); // Perlin noise is 0 on integer lattice points, normalized to 0.5.
            Assert.All(fac, f => Assert.InRange(f.Value, 0, 1));
            // The third point (0.5, 0.25, 0.125) is off the lattice, so it must not give the
            // lattice value 0.5.
            Assert.NotEqual(0.5, fac[2]);
            Assert.Equal(fac, Solve(0));
            // This passes as long as seed 1 changes at least one of the four values.
            Assert.NotEqual(fac, Solve(1));
        }

        [Fact]
        public void Voronoi_F1GivesDistanceToAndPositionOfTheNearestLatticePointWithoutRandomness()
        {
            var doc = new GH_Document();
            var c = Add<VoronoiTextureComponent>(doc, ComponentIds.VoronoiTexture);
            // Scale 2 turns the points into (0.25,0.25,0.25) and (1.75,0.25,0.25). Their nearest
            // lattice points are (0,0,0) and (2,0,0), each at a distance of sqrt(3 × 0.0625) =
            // sqrt(0.1875), measured in scaled space.
            Panel(doc, Pts((0.125, 0.125, 0.125), (0.875, 0.125, 0.125)), In(c, GetString128()));
            Slider(doc, 2, In(c, GetString181()));
            Slider(doc, 0, In(c, GetString463()));
            var position = Out(c, GetString469());
            Panel(doc, "").AddSource(position); // Position is computed only when something reads it.
            doc.NewSolution(false);
            Assert.Equal(new double?[] { Math.Sqrt(0.1875), Math.Sqrt(0.1875) }, Nums(Out(c, GetString466())));
            var pos = Points(position);
            Point(0, 0, 0, pos[0]);
            Point(1, 0, 0, pos[1]); // Scaled (1.75, .25, .25) is nearest the lattice point (2, 0, 0), divided back by Scale 2.
        }

        [Fact]
        public void WhiteNoise_ValueIsTheSeededHashOfThePointAndColorStartsWithIt()
        {
            var doc = new GH_Document();
            var c = Add<WhiteNoiseComponent>(doc, ComponentIds.WhiteNoise);
            var pts = new[] { (0.1, 0.2, 0.3), (0.4, 0.5, 0.6) };
            // The seed slider is 7, the same seed passed to HashUint2 below.
            Panel(doc, Pts(pts), In(c, GetString128()));
            Slider(doc, 7, In(c, GetString196()));
            doc.NewSolution(false);
            var value = Nums(Out(c, GetString199()));
            var color = Points(Out(c, GetString247()));
            for (int i = 0; i < pts.Length; i++)
            {
                // The expected value is rebuilt step by step. The three coordinates are hashed as
                // floats into a float, its bit pattern is hashed with seed 7, and the result is
                // mapped into [0, 1] inclusive. The comparison is exact, so the component must use
                // the same float casts.
                double raw = Hash.Float3ToFloat((float)pts[i].Item1, (float)pts[i].Item2, (float)pts[i].Item3);
                Assert.Equal(Hash.UintToFloatIncl(Hash.HashUint2(Hash.Bits((float)raw), 7)), value[i]);
                // Color is read through Points, which accepts a vector, and its X component must
                // equal Value.
                Assert.Equal(value[i], color[i].X);
            }
            // The two distinct points must give different values, which rules out a constant
            // output.
            Assert.NotEqual(value[0], value[1]);
        }

        [Fact]
        public void Gabor_OutputsFollowTheSlidersAndAgreeWithEachOther()
        {
            var doc = new GH_Document();
            var c = Add<GaborTextureComponent>(doc, ComponentIds.GaborTexture);
            // Both points lie in the z = 0 plane. The two sliders set the frequency to 3 and the
            // anisotropy to 0.5, matching the settings changed at the expected-value step below.
            Panel(doc, Pts((0.1, 0.2, 0), (0.7, 0.3, 0)), In(c, GetString128()));
            Slider(doc, 3, In(c, GetString184()));
            Slider(doc, 0.5m, In(c, GetString187()));
            doc.NewSolution(false);
            var value = Nums(Out(c, GetString199()));
            var phase = Nums(Out(c, GetString201()));
            var intensity = Nums(Out(c, GetString204()));
            // Only Frequency and Anisotropy differ from GaborSettings.Default, so every other
            // component default must equal those defaults for the exact comparisons to hold. Only
            // the second point is compared exactly; the loop checks both points to 9 decimals.
            var settings = GaborSettings.Default;
            settings.Frequency = 3; settings.Anisotropy = 0.5;
            var expected = Gabor.Evaluate(in settings, new Vec4(0.7, 0.3, 0, 0));
            Assert.Equal(expected.Value, value[1]);
            Assert.Equal(expected.Phase, phase[1]);
            Assert.Equal(expected.Intensity, intensity[1]);
            for (int i = 0; i < 2; i++) // Value is the imaginary part: (Value - 0.5) * 2 = Intensity * sin(angle of Phase).
                Assert.Equal((value[i].Value - 0.5) * 2, intensity[i].Value * Math.Sin(phase[i].Value * 2 * Math.PI - Math.PI), 9);
        }

        [Fact]
        public void TextureCoordinate_BoundsUniformMapsBoxMinToZeroAndLongestSideToOne()
        {
            var doc = new GH_Document();
            var c = Add<TextureCoordinateComponent>(doc, ComponentIds.TextureCoordinate);
            // The box runs from (1,2) to (3,6), so its longest side is y, of length 4. Each UV is
            // (p − min) / 4: for example, (3,3) gives (2/4, 1/4) = (0.5, 0.25), and (2,6) gives
            // (0.25, 1).
            Panel(doc, Pts((1, 2, 0), (3, 3, 0), (2, 6, 0)), In(c, GetString408()));
            doc.NewSolution(false);
            var uv = Points(Out(c, GetString129()));
            Point(0, 0, 0, uv[0]);
            Point(0.5, 0.25, 0, uv[1]);
            Point(0.25, 1, 0, uv[2]);
            // The second output is a single point that carries the longest side, 4, on every axis.
            Point(4, 4, 4, Points(Out(c, GetString416())).Single());
        }

        [Fact]
        public void Wave_SineBandsAlongXFollowTheScale()
        {
            var doc = new GH_Document();
            var c = Add<WaveTextureComponent>(doc, ComponentIds.WaveTexture);
            // Only x drives the bands; y and z vary here to show they are ignored. With Scale 2.5
            // the argument is 50x, giving cos 0, cos(π/2) and cos π, that is 1, 0 and −1.
            Panel(doc, Pts((0, 0.3, 0.3), (Math.PI / 100, 0, 0), (Math.PI / 50, 0.5, 0)), In(c, GetString128()));
            Slider(doc, 2.5m, In(c, GetString181()));
            doc.NewSolution(false);
            var fac = Nums(Out(c, GetString245())); // 0.5 - 0.5 cos(20 x Scale): 0, 0.5, 1.
            // The comparisons are rounded to 4 decimals, which absorbs floating-point error in the
            // cosine.
            Assert.Equal(0, fac[0].Value, 4);
            Assert.Equal(0.5, fac[1].Value, 4);
            Assert.Equal(1, fac[2].Value, 4);
        }

        [Fact]
        public void Magic_ColorAtOriginIsWorkedOutAndFacIsTheMeanOfColor()
        {
            var doc = new GH_Document();
            var c = Add<MagicTextureComponent>(doc, ComponentIds.MagicTexture);
            Panel(doc, Pts((0, 0, 0), (0.3, 0.1, 0.7)), In(c, GetString128()));
            Slider(doc, 2, In(c, GetString241()));
            doc.NewSolution(false);
            var color = Points(Out(c, GetString247()));
            var fac = Nums(Out(c, GetString245()));
            // Depth 2 at the origin, distortion d = 2: (x, y, z) = d (0, 1, -1); y = -d cos(x - y + z); x = d cos(x - y - z); all / 2d.
            Point(0.5 - Math.Cos(2 + 2 * Math.Cos(4)) / 2, 0.5 + Math.Cos(4) / 2, 1, color[0], 12);
            // Fac is checked as the mean of R, G and B for both points, including the second one,
            // which has no worked colour.
            for (int i = 0; i < 2; i++)
                Assert.Equal((color[i].X + color[i].Y + color[i].Z) / 3, fac[i].Value, 12);
        }

        [Fact]
        public void Gradient_LinearIsXClampedToUnitRangeForEveryPointOfALargeList()
        {
            var doc = new GH_Document();
            var c = Add<GradientTextureComponent>(doc, ComponentIds.GradientTexture);
            // The x values run from −0.5 to 1.5 in steps of 2/1099. The first 275 points (i ≤ 274)
            // clamp to 0, and the last 275 (i ≥ 825) clamp to 1.
            var xs = Enumerable.Range(0, 1100).Select(i => -0.5 + i * 2.0 / 1099).ToArray(); // 1024 and more: evaluated in parallel ranges.
            Panel(doc, Pts(xs.Select(x => (x, 0.5, 0.0)).ToArray()), In(c, GetString128()));
            doc.NewSolution(false);
            // Comparing the whole sequence also checks that the parallel evaluation keeps the
            // output order.
            Assert.Equal(xs.Select(x => (double?)Math.Max(0, Math.Min(1, x))), Nums(Out(c, GetString245())));
        }

        [Fact]
        public void Checker_FacIsZeroOrOneAndColorIsColor1WhereFacIsOne()
        {
            var doc = new GH_Document();
            var c = Add<CheckerTextureComponent>(doc, ComponentIds.CheckerTexture);
            Panel(doc, Pts((0.15, 0.15, 0.15), (0.25, 0.05, 0.05), (0.35, 0.05, 0.05)), In(c, GetString128()));
            // Color1 is set to red. Color2 is left at its default, whose ARGB value is assumed to
            // be (51, 51, 51) below.
            Panel(doc, "255,0,0", In(c, GetString347()));
            Slider(doc, 10, In(c, GetString181()));
            doc.NewSolution(false);
            // Scale 10: cells (1,1,1): x, y alike and z odd -> 1; (2,0,0) -> 0; (3,0,0) -> 1.
            Assert.Equal(new double?[] { 1, 0, 1 }, Nums(Out(c, GetString245())));
            // Wherever Fac is 1 the colour must be Color1, and wherever it is 0 it must be the
            // default Color2.
            var red = Color.FromArgb(255, 0, 0).ToArgb(); var color2 = Color.FromArgb(51, 51, 51).ToArgb();
            Assert.Equal(new[] { red, color2, red }, Argb(Out(c, GetString247())));
        }

        [Fact]
        public void Brick_MortarAtBrickCornersAndBiasedTintInsideWithOneIdPerBrick()
        {
            var doc = new GH_Document();
            var c = Add<BrickTextureComponent>(doc, ComponentIds.BrickTexture);
            // Scale 5, width 0.5, row 0.25, row 0 offset by 0.25: the first two points lie in one brick, the third on a corner.
            Panel(doc, Pts((0, 0.025, 0), (0.02, 0.025, 0), (0, 0, 0), (0.1, 0.025, 0)), In(c, GetString128()));
            Slider(doc, 1, In(c, GetString371())); // Bias 1 saturates the tint: bricks take Color2.
            Panel(doc, "0,0,255", In(c, GetString362()));
            doc.NewSolution(false);
            // Only the third point, on a brick corner, reads as mortar (Fac 1). The other three
            // points lie inside bricks.
            Assert.Equal(new double?[] { 0, 0, 1, 0 }, Nums(Out(c, GetString245())));
            var color2 = Color.FromArgb(51, 51, 51).ToArgb(); var mortar = Color.FromArgb(0, 0, 255).ToArgb();
            Assert.Equal(new[] { color2, color2, mortar, color2 }, Argb(Out(c, GetString247())));
            var id = Nums(Out(c, GetString392()));
            // The brick holding the first point hashes from (0, 0), and masking with int.MaxValue
            // keeps the Id non-negative.
            Assert.Equal((double)(Hash.HashUint2(0, 0) & int.MaxValue), id[0]);
            Assert.Equal(id[0], id[1]);
            // The fourth point, at x 0.1, must fall in a different brick from the first two and so
            // carry a different Id.
            Assert.NotEqual(id[0], id[3]);
        }
    }
}
