/*
 * Turns each input point into a brick-pattern colour, a mortar factor and an integer brick id.
 * ApplyValues looks up every input and output index by name once. Then, for each data index, it
 * builds a BrickSettings from the connected inputs or from BrickSettings.Default and runs
 * Patterns.Brick. It blends the two brick colours by the returned tint, then blends that result
 * toward the mortar colour by the mortar factor. Unconnected colour inputs fall back to fixed
 * colours that repeat the defaults declared in EnumerateInputSpecs, so the two places must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Dialogs;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using Grasshopper.Kernel;
using static App.Localization.StringTable;

namespace NoiseTextures.Components;

public sealed class BrickTextureComponent : NoiseComponent
{
    public BrickTextureComponent() : base(GetString356(), GetString357(), GetString358())
    {
    }

    public override Guid ComponentGuid => ComponentIds.BrickTexture;
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override Bitmap Icon => TextureBitmaps.BrickBitmap;
    /// <summary>
    /// No menu settings; every option of this component arrives through an input parameter.
    /// </summary>
    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [];

    /// <summary>
    /// Each name here is the key ApplyValues later passes to FindInputIndex, so a spec and its
    /// lookup must use the same string; the two frequency inputs are integers, the rest are
    /// numbers.
    /// </summary>
    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString359()),
        ParamSpec.CreateColour(GetString347(), GetString348(), GetString360(), Color.FromArgb(204, 204, 204)),
        ParamSpec.CreateColour(GetString350(), GetString351(), GetString361(), Color.FromArgb(51, 51, 51)),
        ParamSpec.CreateColour(GetString362(), GetString363(), GetString364(), Color.Black),
        ParamSpec.CreateNumber(GetString181(), GetString182(), GetString285(), 5d),
        ParamSpec.CreateNumber(GetString365(), GetString366(), GetString367(), 0.02),
        ParamSpec.CreateNumber(GetString368(), GetString369(), GetString370(), 0.1),
        ParamSpec.CreateNumber(GetString371(), GetString372(), GetString373(), 0d),
        ParamSpec.CreateNumber(GetString374(), GetString375(), GetString376(), 0.5),
        ParamSpec.CreateNumber(GetString377(), GetString378(), GetString379(), 0.25),
        ParamSpec.CreateNumber(GetString236(), GetString194(), GetString380(), 0.5),
        ParamSpec.CreateInteger(GetString381(), GetString382(), GetString383(), 2),
        ParamSpec.CreateNumber(GetString384(), GetString385(), GetString386(), 1d),
        ParamSpec.CreateInteger(GetString387(), GetString388(), GetString389(), 2)
    ];

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Paused, GetString247(), GetString248(), GetString390()),
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString391()),
        ParamSpec.Create(Stage.Loading, GetString392(), GetString393(), GetString394())
    ];
    protected override bool AlwaysComputed(string outputName) => true;

    /// <summary>
    /// Linear blend per channel, alpha included: each channel is from + (to - from) * t, rounded
    /// with Math.Round's default to-even rule. For 204 to 51 at t = 0.5 the raw value is 127.5,
    /// which rounds to 128. At t = 0 the result is from, at t = 1 it is to, and for t between 0 and
    /// 1 each channel stays between the two inputs.
    /// </summary>
    static Color Lerp(Color from, Color to, double t) => Color.FromArgb((int)Math.Round(from.A + (to.A - from.A) * t), (int)Math.Round(from.R + (to.R - from.R) * t), (int)Math.Round(from.G + (to.G - from.G) * t), (int)Math.Round(from.B + (to.B - from.B) * t));

    internal override void ApplyValues(ComponentData data)
    {
        // Indices are looked up once per solve, outside the per-index loop, using the same strings
        // as the input and output specs.
        var pointIndex = FindInputIndex(GetString128());
        var color1Index = FindInputIndex(GetString347());
        var color2Index = FindInputIndex(GetString350());
        var mortarColorIndex = FindInputIndex(GetString362());
        var scaleIndex = FindInputIndex(GetString181());
        var mortarSizeIndex = FindInputIndex(GetString365());
        var mortarSmoothIndex = FindInputIndex(GetString368());
        var biasIndex = FindInputIndex(GetString371());
        var brickWidthIndex = FindInputIndex(GetString374());
        var rowHeightIndex = FindInputIndex(GetString377());
        var colOffsetIndex = FindInputIndex(GetString236());
        var colOffsetFreqIndex = FindInputIndex(GetString381());
        var rowSquashIndex = FindInputIndex(GetString384());
        var rowSquashFreqIndex = FindInputIndex(GetString387());

        var outputColorIndex = FindOutputIndex(GetString247());
        var outputMortarIndex = FindOutputIndex(GetString245());
        var outputBrickIdIndex = FindOutputIndex(GetString392());

        // Read once, so every index shares the same fallback values for unconnected inputs.
        var defaults = BrickSettings.Default;

        data.ForEachIndex(index =>
        {
            // Each setting comes from its input at this index when that input is connected,
            // otherwise from defaults; the two frequency settings use GetRounded because their
            // inputs are integers.
            var settings = new BrickSettings
            {
                Scale = data.HasInput(scaleIndex) ? data.GetValue(scaleIndex, index) : defaults.Scale,
                MortarSize = data.HasInput(mortarSizeIndex) ? data.GetValue(mortarSizeIndex, index) : defaults.MortarSize,
                MortarSmooth = data.HasInput(mortarSmoothIndex) ? data.GetValue(mortarSmoothIndex, index) : defaults.MortarSmooth,

                Bias = data.HasInput(biasIndex) ? data.GetValue(biasIndex, index) : defaults.Bias,
                BrickWidth = data.HasInput(brickWidthIndex) ? data.GetValue(brickWidthIndex, index) : defaults.BrickWidth,
                RowHeight = data.HasInput(rowHeightIndex) ? data.GetValue(rowHeightIndex, index) : defaults.RowHeight,
                OffsetAmount = data.HasInput(colOffsetIndex) ? data.GetValue(colOffsetIndex, index) : defaults.OffsetAmount,
                OffsetFrequency = data.HasInput(colOffsetFreqIndex) ? data.GetRounded(colOffsetFreqIndex, index) : defaults.OffsetFrequency,
                SquashAmount = data.HasInput(rowSquashIndex) ? data.GetValue(rowSquashIndex, index) : defaults.SquashAmount,
                SquashFrequency = data.HasInput(rowSquashFreqIndex) ? data.GetRounded(rowSquashFreqIndex, index) : defaults.SquashFrequency,
            };
            // Checked after the per-index values are resolved, since each index can carry its own
            // width and height; zero or negative values throw at the first such index instead of
            // reaching Patterns.Brick.
            if (settings.BrickWidth <= 0 || settings.RowHeight <= 0)
            {
                throw new ArgumentException(GetString510());
            }

            // The point is read without a HasInput check, unlike every other input here.
            var point = ToVec4(data.GetPoint(pointIndex, index));

            var result = Patterns.Brick(in settings, point);
            var color1 = data.HasInput(color1Index) ? data.GetColor(color1Index, index) : Color.FromArgb(204, 204, 204);
            var color2 = data.HasInput(color2Index) ? data.GetColor(color2Index, index) : Color.FromArgb(51, 51, 51);
            var mortarColor = data.HasInput(mortarColorIndex) ? data.GetColor(mortarColorIndex, index) : Color.Black;

            // When the mortar factor is exactly 1, the final blend returns the mortar colour
            // unchanged, so the tint blend is skipped; otherwise color1 and color2 mix by
            // result.Tint.
            var tintedColor = result.Mortar == 1 ? color1 : Lerp(color1, color2, result.Tint);
            // Example: a tinted grey of 204 blended toward black mortar at factor 0.25 gives 204 -
            // 204 * 0.25 = 153 per colour channel.
            data.SetColor(outputColorIndex, index, Lerp(tintedColor, mortarColor, result.Mortar));
            data.SetValue(outputMortarIndex, index, result.Mortar);
            data.SetInt(outputBrickIdIndex, index, result.BrickId);
        });
    }
}
