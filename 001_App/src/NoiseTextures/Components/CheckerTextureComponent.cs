/*
 * Colours each input point with a checker pattern. ApplyValues looks up its indices by name once,
 * then for each index reads the point and scale, asks Patterns.Checker for a factor, writes that
 * factor, and picks one of two colours from it.
 */
using System;
using System.Collections.Generic;
using App.Dialogs;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using Grasshopper.Kernel;
using System.Drawing;
using static App.Localization.StringTable;

namespace NoiseTextures.Components;

public sealed class CheckerTextureComponent : NoiseComponent
{
    public CheckerTextureComponent() : base(GetString344(), GetString345(), GetString346())
    {
    }

    public override Guid ComponentGuid => ComponentIds.CheckerTexture;
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override Bitmap Icon => TextureBitmaps.CheckerBitmap;
    /// <summary>
    /// No menu settings; all options arrive as inputs.
    /// </summary>
    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [];

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString284()),
        ParamSpec.CreateColour(GetString347(), GetString348(), GetString349(), Color.FromArgb(204, 204, 204)),
        ParamSpec.CreateColour(GetString350(), GetString351(), GetString352(), Color.FromArgb(51, 51, 51)),
        ParamSpec.CreateNumber(GetString181(), GetString182(), GetString353(), 5d)
    ];

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Paused, GetString247(), GetString248(), GetString354()),
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString355())
    ];

    protected override bool AlwaysComputed(string outputName) => true;

    internal override void ApplyValues(ComponentData data)
    {
        var pointIndex = FindInputIndex(GetString128());
        var c1Index = FindInputIndex(GetString347());
        var c2Index = FindInputIndex(GetString350());
        var scaleIndex = FindInputIndex(GetString181());

        var outputColorIndex = FindOutputIndex(GetString247());
        var outputFactorIndex = FindOutputIndex(GetString245());

        data.ForEachIndex(index =>
        {
            var point = ToVec4(data.GetPoint(pointIndex, index));
            // Falls back to 5 when scale is not connected, matching the default declared for this
            // input's spec.
            var scale = data.HasInput(scaleIndex)
                ? data.GetValue(scaleIndex, index)
                : 5d;

            var value = Patterns.Checker(point, scale);
            data.SetValue(outputFactorIndex, index, value);

            // Only a factor of exactly 1 selects the first colour; any other value selects the
            // second. Each fallback colour repeats its spec default, so the two must change
            // together.
            var color = value == 1
                ? data.HasInput(c1Index)
                    ? data.GetColor(c1Index, index)
                    : Color.FromArgb(204, 204, 204)
                : data.HasInput(c2Index)
                    ? data.GetColor(c2Index, index)
                    : Color.FromArgb(51, 51, 51);
            data.SetColor(outputColorIndex, index, color);
        });
    }
}
