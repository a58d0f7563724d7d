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
            ParamSpec.CreateToggle(StringTable.GetString128(), StringTable.GetString179(), StringTable.GetString478()).WithCondition(() => Dimensions != Dimensions.D1),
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

    protected override bool AlwaysComputed(string outputName)
    {
        return true;
    }

    internal override void ApplyValues(ComponentData data)
    {
        var vPos = FindInputIndex(StringTable.GetString128());
        var vW = FindInputIndex(StringTable.GetString225());
        var vSeed = FindInputIndex(StringTable.GetString196());
        var vRes = FindOutputIndex(StringTable.GetString199());
        var vCol = FindOutputIndex(StringTable.GetString247());

        var type = Dimensions;
        data.ForEachIndex(i =>
        {
            var pPos = data.HasInput(vPos)
                ? ToVec4(data.GetPoint(vPos, i))
                : default;
            var w = data.HasInput(vW) ? data.GetValue(vW, i) : 0.0;
            var seed = data.HasInput(vSeed) ? data.GetRounded(vSeed, i) : 0;

            var result = WhiteNoise.Evaluate(type, pPos, w, seed, true, out var hashed);

            data.SetValue(vRes, i, result);
            data.SetPoint(vCol, i, new Rhino.Geometry.Point3d(hashed.X, hashed.Y, hashed.Z));
        });
    }
}
