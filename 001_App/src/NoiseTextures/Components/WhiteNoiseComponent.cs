/*
 * Evaluates white noise per item. The dimension setting decides whether the position input (2D to
 * 4D) and the W number (1D and 4D) exist. ApplyValues passes them, with the seed, to
 * WhiteNoise.Evaluate and writes a value and a color for each index. Both outputs are written on
 * every index without presence checks.
 */
using System;
using System.Collections.Generic;
using App.Dialogs;
using App.Localization;
using Grasshopper.Kernel;
using NoiseTextures.Core;
using NoiseTextures.Framework;

namespace NoiseTextures.Components;

public sealed class WhiteNoiseComponent : NoiseComponent
{
    /// <summary>
    /// The dimension choices are read through the Dimensions property and captured once before the
    /// loop.
    /// </summary>
    private readonly ParamDescriptor _dimensionsParameter = ParamDescriptor.CreateFromDims([1, 2, 3, 4]);

    public WhiteNoiseComponent()
        : base(StringTable.GetString475(), StringTable.GetString476(), StringTable.GetString477())
    {
    }

    public override Guid ComponentGuid => ComponentIds.WhiteNoise;
    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => TextureBitmaps.WhiteNoiseBitmap;

    protected override bool UsesTextureSpace => false;

    private Dimensions Dimensions => (Dimensions)_dimensionsParameter.Selected;

    internal override IEnumerable<ParamDescriptor> EnumerateSettings()
    {
        return [_dimensionsParameter];
    }

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs()
    {
        return
        [
            ParamSpec.CreatePoint(StringTable.GetString128(), StringTable.GetString179(), StringTable.GetString478()).WithCondition(() => Dimensions != Dimensions.D1),
            ParamSpec.CreateNumber(StringTable.GetString225(), StringTable.GetString225(), StringTable.GetString479(), 0.0).WithCondition(() => Dimensions is Dimensions.D1 or Dimensions.D4),
            ParamSpec.CreateInteger(StringTable.GetString196(), StringTable.GetString197(), StringTable.GetString480(), 0)
        ];
    }

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs()
    {
        return
        [
            ParamSpec.Create(Stage.Ready, StringTable.GetString199(), StringTable.GetString179(), StringTable.GetString481()),
            ParamSpec.Create(Stage.Pausing, StringTable.GetString247(), StringTable.GetString248(), StringTable.GetString482())
        ];
    }

    /// <summary>
    /// Answers true for any output name. This fits ApplyValues, which writes both outputs
    /// unconditionally.
    /// </summary>
    protected override bool AlwaysComputed(string outputName)
    {
        return true;
    }

    internal override void ApplyValues(ComponentData data)
    {
        var positionIndex = FindInputIndex(StringTable.GetString128());
        var wIndex = FindInputIndex(StringTable.GetString225());
        var seedIndex = FindInputIndex(StringTable.GetString196());
        var outputValueIndex = FindOutputIndex(StringTable.GetString199());
        var outputColorIndex = FindOutputIndex(StringTable.GetString247());

        var dimensions = Dimensions;
        data.ForEachIndex(i =>
        {
            // An absent position becomes the zero vector, so 1D results depend only on W and the
            // seed.
            var position = data.HasInput(positionIndex)
                ? ToVec4(data.GetPoint(positionIndex, i))
                : default;
            var w = data.HasInput(wIndex) ? data.GetValue(wIndex, i) : 0.0;
            // The seed falls back to 0, the same default its input spec declares.
            var seed = data.HasInput(seedIndex) ? data.GetRounded(seedIndex, i) : 0;

            // The color comes back through the out parameter; only its X, Y and Z reach the output
            // point.
            var result = WhiteNoise.Evaluate(dimensions, position, w, seed, true, out var color);

            data.SetValue(outputValueIndex, i, result);
            data.SetPoint(outputColorIndex, i, new Rhino.Geometry.Point3d(color.X, color.Y, color.Z));
        });
    }
}
