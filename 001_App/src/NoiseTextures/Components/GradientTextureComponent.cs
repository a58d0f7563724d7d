/*
 * Maps each input point to a single gradient value; the gradient type comes from a menu setting,
 * and Patterns.Gradient evaluates every index with that one type.
 */
using App.Dialogs;
using Grasshopper.Kernel;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using System;
using System.Collections.Generic;
using System.Drawing;
using static App.Localization.StringTable;

namespace NoiseTextures.Components;

public sealed class GradientTextureComponent : NoiseComponent
{
    /// <summary>
    /// Menu setting with seven labelled choices mapped to values 0 through 6. ApplyValues casts the
    /// selected value straight to GradientType, so this order must line up with that enum's values.
    /// </summary>
    readonly ParamDescriptor _type = new(GetString171(), GetString327(), 
        [GetString328(), GetString329(), GetString330(), GetString261(), 
        GetString268(), GetString331(), GetString332()],
        [0, 1, 2, 3, 4, 5, 6], 0,
        [GetString333(), GetString334(), GetString335(), GetString336(), 
        GetString337(), GetString338(), GetString339()], null);

    public GradientTextureComponent() : base(GetString340(), GetString250(), GetString341())
    {
    }

    public override Guid ComponentGuid => ComponentIds.GradientTexture;
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override Bitmap Icon => TextureBitmaps.GradientBitmap;
    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [_type];

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString342())
    ];

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString343())
    ];
    
    internal override void ApplyValues(ComponentData data)
    {
        var pointIndex = FindInputIndex(GetString128());

        var outputIndex = FindOutputIndex(GetString245());
        // Read once per solve, so all indices in one run share the same gradient type.
        var type = (GradientType)_type.Selected;

        data.ForEachIndex(index =>
        {
            var point = ToVec4(data.GetPoint(pointIndex, index));

            var value = Patterns.Gradient(point, type);
            data.SetValue(outputIndex, index, value);
        });
    }
}
