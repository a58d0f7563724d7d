/*
 * Evaluates a wave texture at each input point. Four menu settings pick the wave type, the bands
 * direction, the rings direction and the profile, and each direction setting is enabled only for
 * the type that uses it. ApplyValues fills a WaveSettings with the menu choices once, then for
 * each index adds the numeric inputs and calls Patterns.Wave.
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

public sealed class WaveTextureComponent : NoiseComponent
{
    readonly ParamDescriptor _type = new(GetString171(), GetString171(), [GetString252(), GetString253()], [0, 1], 0, [GetString254(), GetString255()], null);
    readonly ParamDescriptor _bandsDirection = new(GetString256(), GetString257(), [GetString258(), GetString259(), GetString260(), GetString261()], [0, 1, 2, 3], 0, [GetString262(), GetString263(), GetString264(), GetString265()], null);
    /// <summary>
    /// The rings menu shares its first three labels with the bands menu and differs only in the
    /// fourth.
    /// </summary>
    readonly ParamDescriptor _ringsDirection = new(GetString266(), GetString267(), [GetString258(), GetString259(), GetString260(), GetString268()], [0, 1, 2, 3], 0, [GetString269(), GetString270(), GetString271(), GetString272()], null);
    readonly ParamDescriptor _profile = new(GetString273(), GetString274(), [GetString275(), GetString276(), GetString277()], [0, 1, 2], 0, [GetString278(), GetString279(), GetString280()], null);

    public WaveTextureComponent() : base(GetString281(), GetString282(), GetString283())
    {
        // Enable checks are wired before UpdateMessage, so each direction menu is active only
        // while its own wave type is selected.
        _bandsDirection.EnabledCheck = EvalBands;
        _ringsDirection.EnabledCheck = EvalRings;

        UpdateMessage();
    }

    public override Guid ComponentGuid => ComponentIds.WaveTexture;
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override Bitmap Icon => TextureBitmaps.WaveBitmap;
    internal override IEnumerable<ParamDescriptor> EnumerateSettings() => [_type, _bandsDirection, _ringsDirection, _profile];

    /// <summary>
    /// Every numeric default here is repeated as a fallback in ApplyValues, so the two must change
    /// together.
    /// </summary>
    internal override IEnumerable<ParamSpec> EnumerateInputSpecs() =>
    [
        ParamSpec.CreatePoint(GetString128(), GetString179(), GetString284()),
        ParamSpec.CreateNumber(GetString181(), GetString182(), GetString285(), 5d),
        ParamSpec.CreateNumber(GetString241(), GetString242(), GetString286(), 0d),
        ParamSpec.CreateNumber(GetString228(), GetString166(), GetString287(), 2d),
        ParamSpec.CreateNumber(GetString288(), GetString289(), GetString290(), 1d),
        ParamSpec.CreateNumber(GetString291(), GetString292(), GetString293(), 0.5),
        ParamSpec.CreateNumber(GetString294(), GetString202(), GetString295(), 0d)
    ];

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs() =>
    [
        ParamSpec.Create(Stage.Ready, GetString245(), GetString185(), GetString296())
    ];

    private bool EvalBands() => (WaveType)_type.Selected == WaveType.Bands;
    private bool EvalRings() => (WaveType)_type.Selected == WaveType.Rings;

    internal override void ApplyValues(ComponentData data)
    {
        var pointIndex = FindInputIndex(GetString128());
        var scaleIndex = FindInputIndex(GetString181());
        var distIndex = FindInputIndex(GetString241());
        var detailIndex = FindInputIndex(GetString228());
        var detailScaleIndex = FindInputIndex(GetString288());
        var detailRoughIndex = FindInputIndex(GetString291());
        var phaseIndex = FindInputIndex(GetString294());
        var outputIndex = FindOutputIndex(GetString245());

        // Menu choices are read once per solve, so all indices share them; both directions are
        // passed even though only one matches the selected type.
        var settings = new WaveSettings
        {
            Type = (WaveType)_type.Selected,
            BandsDirection = (WaveBandsDirection)_bandsDirection.Selected,
            RingsDirection = (WaveRingsDirection)_ringsDirection.Selected,
            Profile = (WaveProfile)_profile.Selected
        };

        data.ForEachIndex(index =>
        {
            // Per-index values are assigned on opts, which starts from the shared menu choices;
            // each falls back to its spec default when its input is not connected, for example
            // scale 5 and detail roughness 0.5.
            var opts = settings;
            opts.Scale = data.HasInput(scaleIndex) ? data.GetValue(scaleIndex, index) : 5d;
            opts.Distortion = data.HasInput(distIndex) ? data.GetValue(distIndex, index) : 0d;
            opts.Detail = data.HasInput(detailIndex) ? data.GetValue(detailIndex, index) : 2d;
            opts.DetailScale = data.HasInput(detailScaleIndex) ? data.GetValue(detailScaleIndex, index) : 1d;
            opts.DetailRoughness = data.HasInput(detailRoughIndex) ? data.GetValue(detailRoughIndex, index) : 0.5;
            opts.PhaseOffset = data.HasInput(phaseIndex) ? data.GetValue(phaseIndex, index) : 0d;

            // The point is read without a HasInput check, unlike the numeric inputs.
            var point = data.GetPoint(pointIndex, index);
            var result = Patterns.Wave(in opts, ToVec4(point));
            data.SetValue(outputIndex, index, result);
        });
    }
}
