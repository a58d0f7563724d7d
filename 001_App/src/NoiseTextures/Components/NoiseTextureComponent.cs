/*
 * Evaluates fractal noise at each input point, with the dimension count, noise type and
 * normalization chosen from menu settings. Those choices decide which inputs apply: the point
 * unless the dimension is D1, W only for D1 and D4, offset for three noise types, gain for two,
 * and normalization only for Fbm. ApplyValues builds a NoiseSettings per index and calls
 * NoiseTexture.Evaluate. It computes the colour and gradient outputs only when those outputs are
 * present.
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

public sealed class NoiseTextureComponent : NoiseComponent
{
    readonly ParamDescriptor _dimensions = ParamDescriptor.CreateFromDims([1, 2, 3, 4]);
    readonly ParamDescriptor _type = new(GetString171(), GetString171(), [GetString207(), GetString208(), GetString209(), GetString210(), GetString211()], [0, 1, 2, 3, 4], 0, [GetString212(), GetString213(), GetString214(), GetString215(), GetString216()], [GetString207(), GetString208(), GetString217(), GetString218(), GetString219()]);
    readonly ParamDescriptor _normalize = ParamDescriptor.CreateToggle(GetString220(), GetString220(), true, GetString221());

    public NoiseTextureComponent() : base(GetString222(), GetString13(), GetString223())
    {
        // Wired in the constructor so the normalize toggle follows the noise type from the start;
        // it is enabled only while the type is Fbm.
        _normalize.EnabledCheck = EvalNormalize;

        UpdateMessage();
    }

    public override Guid ComponentGuid => ComponentIds.NoiseTexture;
    public override GH_Exposure Exposure => GH_Exposure.primary;
    protected override Bitmap Icon => TextureBitmaps.NoiseBitmap;

    private Dimensions SelectedDimensions => (Dimensions)_dimensions.Selected;

    private NoiseType SelectedNoiseType => (NoiseType)_type.Selected;

    /// <summary>
    /// True for every dimension except D1, where the point input is not used.
    /// </summary>
    private bool UsesPosition => SelectedDimensions != Dimensions.D1;

    /// <summary>
    /// True for D1 and D4: one-dimensional noise uses W without the point, and four-dimensional
    /// noise uses W alongside it.
    /// </summary>
    private bool UsesW => SelectedDimensions == Dimensions.D1 || SelectedDimensions == Dimensions.D4;

    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [_dimensions, _type, _normalize];

    /// <summary>
    /// Point, W, offset and gain depend on the current menu choices through WithCondition, while
    /// the rest always apply. Each numeric default here is repeated as a fallback in ApplyValues,
    /// so the two must change together.
    /// </summary>
    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString224()).WithCondition(EvalPoint),
        ParamSpec.CreateNumber(GetString225(), GetString225(), GetString226(), 0d).WithCondition(EvalW),
        ParamSpec.CreateNumber(GetString181(), GetString182(), GetString227(), 5d),
        ParamSpec.CreateNumber(GetString228(), GetString166(), GetString229(), 2d),
        ParamSpec.CreateNumber(GetString230(), GetString231(), GetString232(), 0.5),
        ParamSpec.CreateNumber(GetString233(), GetString234(), GetString235(), 2d),
        ParamSpec.CreateNumber(GetString236(), GetString194(), GetString237(), 0d).WithCondition(UsesOffset),
        ParamSpec.CreateNumber(GetString238(), GetString239(), GetString240(), 1d).WithCondition(UsesGain),
        ParamSpec.CreateNumber(GetString241(), GetString242(), GetString243(), 0d),
        ParamSpec.CreateInteger(GetString196(), GetString197(), GetString244(), 0)
    ];
    
    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString246()),
        ParamSpec.Create(Stage.Pausing, GetString247(), GetString248(), GetString249()),
        ParamSpec.Create(Stage.Pausing, GetString250(), GetString239(), GetString251())
    ];
    
    private bool EvalNormalize() => SelectedNoiseType == NoiseType.Fbm;

    private bool EvalPoint() => UsesPosition;

    private bool EvalW() => UsesW;

    /// <summary>
    /// Offset applies to the hybrid multifractal, ridged multifractal and hetero terrain types;
    /// gain, below, applies only to the first two.
    /// </summary>
    private bool UsesOffset() => SelectedNoiseType == NoiseType.HybridMultiFractal || SelectedNoiseType == NoiseType.RidgedMultiFractal || SelectedNoiseType == NoiseType.HeteroTerrain;

    private bool UsesGain() => SelectedNoiseType == NoiseType.HybridMultiFractal || SelectedNoiseType == NoiseType.RidgedMultiFractal;

    internal override void ApplyValues(ComponentData data)
    {
        var pointIndex = FindInputIndex(GetString128());
        var wIndex = FindInputIndex(GetString225());
        var scaleIndex = FindInputIndex(GetString181());
        var detailIndex = FindInputIndex(GetString228());
        var roughIndex = FindInputIndex(GetString230());
        var lacunarityIndex = FindInputIndex(GetString233());
        var offsetIndex = FindInputIndex(GetString236());
        var gainIndex = FindInputIndex(GetString238());
        var distIndex = FindInputIndex(GetString241());
        var seedIndex = FindInputIndex(GetString196());

        var outputFactorIndex = FindOutputIndex(GetString245());
        var outputColorIndex = FindOutputIndex(GetString247());
        var outputGradientIndex = FindOutputIndex(GetString250());
        // Checked once per solve: colour is requested from Evaluate only when its output is
        // present, and the gradient is computed only when its own output is present.
        var hasOutputColor = data.HasOutput(outputColorIndex);
        var hasOutputGradient = data.HasOutput(outputGradientIndex);

        var dimensions = SelectedDimensions;
        var type = SelectedNoiseType;
        var normalize = _normalize.IsOn;

        data.ForEachIndex(index =>
        {
            var settings = new NoiseSettings
            {
                Dimensions = dimensions,
                Type = type,

                Normalize = normalize,
                Scale = data.HasInput(scaleIndex) ? data.GetValue(scaleIndex, index) : 5d,
                Detail = data.HasInput(detailIndex) ? data.GetValue(detailIndex, index) : 2d,
                Roughness = data.HasInput(roughIndex) ? data.GetValue(roughIndex, index) : 0.5,
                Lacunarity = data.HasInput(lacunarityIndex) ? data.GetValue(lacunarityIndex, index) : 2d,
                Offset = data.HasInput(offsetIndex) ? data.GetValue(offsetIndex, index) : 0d,
                Gain = data.HasInput(gainIndex) ? data.GetValue(gainIndex, index) : 1d,
                Distortion = data.HasInput(distIndex) ? data.GetValue(distIndex, index) : 0d,
                Seed = data.HasInput(seedIndex) ? data.GetRounded(seedIndex, index) : 0
            };
            // When the point input is absent, as with D1 where it does not apply, a default Vec4
            // is used; W likewise falls back to 0.
            var point = data.HasInput(pointIndex) ? ToVec4(data.GetPoint(pointIndex, index)) : new Vec4();
            var w = data.HasInput(wIndex) ? data.GetValue(wIndex, index) : 0d;

            // The hasOutputColor flag tells Evaluate whether to fill color, and color is read only
            // when that flag is true.
            var result = NoiseTexture.Evaluate(in settings, point, w, hasOutputColor, out var color);
            
            data.SetValue(outputFactorIndex, index, result);
            if (hasOutputColor)
            {
                data.SetPoint(outputColorIndex, index, new Rhino.Geometry.Point3d(color.X, color.Y, color.Z));
            }

            if (hasOutputGradient)
            {
                // The gradient reuses the same settings through a lambda that re-evaluates noise
                // at a given position and W with colour turned off. ComputeGradient also receives
                // the dimensions, the sample point, W and the scale.
                data.SetPoint(outputGradientIndex, index, (Rhino.Geometry.Point3d)ComputeGradient((position, offset) => NoiseTexture.Evaluate(in settings, position, offset, false, out _), dimensions, point, w, settings.Scale));
            }
        });
    }
}
