/*
 * Evaluates the magic pattern at each input point and returns both a colour-like triple and a
 * scalar factor. Depth comes from a menu setting read once per solve. Scale and distortion are
 * read per index and fall back to 5 and 1, the same defaults the input specs declare.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Dialogs;
using Grasshopper.Kernel;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using static App.Localization.StringTable;

namespace NoiseTextures.Components;

public sealed class MagicTextureComponent : NoiseComponent
{
    /// <summary>
    /// Depth menu offering eleven choices mapped to values 0 through 10; ApplyValues passes the
    /// selected value to Patterns.Magic unchanged.
    /// </summary>
    readonly ParamDescriptor _depth = new(GetString297(), GetString297(), [GetString298(), GetString299(), GetString300(), GetString301(), GetString302(), GetString303(), GetString304(), GetString305(), GetString306(), GetString307(), GetString308()], [0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10], 2, null, [GetString309(), GetString310(), GetString311(), GetString312(), GetString313(), GetString314(), GetString315(), GetString316(), GetString317(), GetString318(), GetString319()]);
    public MagicTextureComponent() : base(GetString320(), GetString321(), GetString322())
    {
    }

    public override Guid ComponentGuid => ComponentIds.MagicTexture;
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override Bitmap Icon => TextureBitmaps.MagicBitmap;
    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [_depth];

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString284()),
        ParamSpec.CreateNumber(GetString181(), GetString182(), GetString323(), 5d),
        ParamSpec.CreateNumber(GetString241(), GetString242(), GetString324(), 1d)
    ];

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Pausing, GetString247(), GetString248(), GetString325()),
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString326())
    ];

    protected override bool AlwaysComputed(string outputName) => true;

    internal override void ApplyValues(ComponentData data)
    {
        var pointIndex = FindInputIndex(GetString128());
        var scaleIndex = FindInputIndex(GetString181());
        var distIndex = FindInputIndex(GetString241());
        
        var outputColorIndex = FindOutputIndex(GetString247());
        var outputFactorIndex = FindOutputIndex(GetString245());
        // Read before the loop, so every index uses the same depth.
        var depth = _depth.Selected;

        data.ForEachIndex(index =>
        {
            var point = ToVec4(data.GetPoint(pointIndex, index));
            var scale = data.HasInput(scaleIndex) ? data.GetValue(scaleIndex, index) : 5d;
            var distortion = data.HasInput(distIndex) ? data.GetValue(distIndex, index) : 1d;
            
            var value = Patterns.Magic(point, scale, depth, distortion);
            // The colour output is written as a point whose X, Y and Z are the three channels of
            // the pattern result.
            data.SetPoint(outputColorIndex, index, new Rhino.Geometry.Point3d(value.X, value.Y, value.Z));
            // The factor is the plain mean of the three channels; for example, (0.2, 0.4, 0.9)
            // gives 1.5 / 3 = 0.5.
            data.SetValue(outputFactorIndex, index, (value.X + value.Y + value.Z) / 3d);
        });
    }
}
