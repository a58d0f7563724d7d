using System;
using System.Collections.Generic;
using App.Dialogs;
using App.Localization;
using Grasshopper.Kernel;
using NoiseTextures.Core;
using NoiseTextures.Framework;
using Rhino.Geometry;

namespace NoiseTextures.Components;

public sealed class VoronoiTextureComponent : NoiseComponent
{
    private readonly ParamDescriptor _dimensionsParameter = ParamDescriptor.CreateFromDims([1, 2, 3, 4]);
    private readonly ParamDescriptor _featureParameter = new(StringTable.GetString427(), StringTable.GetString427(), [StringTable.GetString428(), StringTable.GetString429(), StringTable.GetString430(), StringTable.GetString431(), StringTable.GetString432()], [0, 1, 2, 3, 4], 0, [StringTable.GetString433(), StringTable.GetString434(), StringTable.GetString435(), StringTable.GetString436(), StringTable.GetString437()], [StringTable.GetString428(), StringTable.GetString429(), StringTable.GetString430(), StringTable.GetString438(), StringTable.GetString439()]);
    private readonly ParamDescriptor _metricParameter = new(StringTable.GetString440(), StringTable.GetString441(), [StringTable.GetString442(), StringTable.GetString443(), StringTable.GetString444(), StringTable.GetString445()], [0, 1, 2, 3], 0, [StringTable.GetString446(), StringTable.GetString447(), StringTable.GetString448(), StringTable.GetString449()], null);
    private readonly ParamDescriptor _normalizeParameter = ParamDescriptor.CreateLabeled(StringTable.GetString220(), StringTable.GetString220(), false, StringTable.GetString450());

    public VoronoiTextureComponent()
        : base(StringTable.GetString451(), StringTable.GetString452(), StringTable.GetString453())
    {
        _metricParameter.EnabledCheck = () => Dimensions != Dimensions.D1 && !RemoveFeature;
        _normalizeParameter.EnabledCheck = () => VorFeature != VoronoiFeature.NSphereRadius;
        UpdateMessage();
    }

    public override Guid ComponentGuid => ComponentIds.VoronoiTexture;
    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => TextureBitmaps.VoronoiBitmap;

    private Dimensions Dimensions => (Dimensions)_dimensionsParameter.Selected;
    private VoronoiFeature VorFeature => (VoronoiFeature)_featureParameter.Selected;

    private bool RemoveFeature => VorFeature == VoronoiFeature.DistanceToEdge || VorFeature == VoronoiFeature.NSphereRadius;

    private bool NotDistanceToEdge => !RemoveFeature;

    private bool BlendS => VorFeature != VoronoiFeature.NSphereRadius;

    internal override IEnumerable<ParamDescriptor> EnumerateSettings()
    {
        return [_dimensionsParameter, _featureParameter, _metricParameter, _normalizeParameter];
    }

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs()
    {
        return
        [
            ParamSpec.CreateToggle(StringTable.GetString128(), StringTable.GetString179(), StringTable.GetString224())
                .WithCondition(() => Dimensions != Dimensions.D1),
            ParamSpec.CreateNumber(StringTable.GetString225(), StringTable.GetString225(), StringTable.GetString226(), 0.0)
                .WithCondition(() => Dimensions == Dimensions.D1 || Dimensions == Dimensions.D4),
            ParamSpec.CreateNumber(StringTable.GetString181(), StringTable.GetString182(), StringTable.GetString454(), 5.0),
            ParamSpec.CreateNumber(StringTable.GetString228(), StringTable.GetString166(), StringTable.GetString455(), 0.0)
                .WithCondition(() => BlendS),
            ParamSpec.CreateNumber(StringTable.GetString230(), StringTable.GetString231(), StringTable.GetString456(), 0.5)
                .WithCondition(() => BlendS),
            ParamSpec.CreateNumber(StringTable.GetString233(), StringTable.GetString234(), StringTable.GetString235(), 2.0)
                .WithCondition(() => BlendS),
            ParamSpec.CreateNumber(StringTable.GetString457(), StringTable.GetString458(), StringTable.GetString459(), 1.0)
                .WithCondition(() => VorFeature == VoronoiFeature.SmoothF1),
            ParamSpec.CreateNumber(StringTable.GetString460(), StringTable.GetString461(), StringTable.GetString462(), 0.5)
                .WithCondition(() => _metricParameter.EnabledCheck() && _metricParameter.Selected == 3),
            ParamSpec.CreateNumber(StringTable.GetString463(), StringTable.GetString464(), StringTable.GetString465(), 1.0),
            ParamSpec.CreateInteger(StringTable.GetString196(), StringTable.GetString197(), StringTable.GetString244(), 0)
        ];
    }

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs()
    {
        return
        [
            ParamSpec.Create(Stage.Ready, StringTable.GetString466(), StringTable.GetString166(), StringTable.GetString467())
                .WithCondition(() => BlendS),
            ParamSpec.Create(Stage.Pausing, StringTable.GetString247(), StringTable.GetString248(), StringTable.GetString468())
                .WithCondition(() => NotDistanceToEdge),
            ParamSpec.Create(Stage.Active, StringTable.GetString469(), StringTable.GetString409(), StringTable.GetString470())
                .WithCondition(() => NotDistanceToEdge && Dimensions != Dimensions.D1),
            ParamSpec.Create(Stage.Ready, StringTable.GetString225(), StringTable.GetString225(), StringTable.GetString471())
                .WithCondition(() => NotDistanceToEdge && (Dimensions == Dimensions.D1 || Dimensions == Dimensions.D4)),
            ParamSpec.Create(Stage.Ready, StringTable.GetString439(), StringTable.GetString231(), StringTable.GetString472())
                .WithCondition(() => VorFeature == VoronoiFeature.NSphereRadius),
            ParamSpec.Create(Stage.Loading, StringTable.GetString473(), StringTable.GetString393(), StringTable.GetString474())
                .WithCondition(() => NotDistanceToEdge)
        ];
    }

    internal override void ApplyValues(ComponentData data)
    {
        var vPos = FindInputIndex(StringTable.GetString128());
        var vW = FindInputIndex(StringTable.GetString225());
        var vScl = FindInputIndex(StringTable.GetString181());
        var vDet = FindInputIndex(StringTable.GetString228());
        var vRgh = FindInputIndex(StringTable.GetString230());
        var vLac = FindInputIndex(StringTable.GetString233());
        var vSmo = FindInputIndex(StringTable.GetString457());
        var vExp = FindInputIndex(StringTable.GetString460());
        var vRnd = FindInputIndex(StringTable.GetString463());
        var vSeed = FindInputIndex(StringTable.GetString196());

        var vRes = FindOutputIndex(StringTable.GetString466());
        var vCol = FindOutputIndex(StringTable.GetString247());
        var vVec = FindOutputIndex(StringTable.GetString469());
        var vWgt = FindOutputIndex(StringTable.GetString225());
        var vRad = FindOutputIndex(StringTable.GetString439());
        var vCll = FindOutputIndex(StringTable.GetString473());

        // Only compute the outputs that are present
        if (!data.HasOutput(vCol))
            vCol = -1;
        if (!data.HasOutput(vVec))
            vVec = -1;
        if (!data.HasOutput(vWgt))
            vWgt = -1;
        if (!data.HasOutput(vRad))
            vRad = -1;
        if (!data.HasOutput(vCll))
            vCll = -1;

        // Setup input variables
        var type = Dimensions;
        var feature = VorFeature;

        var metric = (DistanceMetric)_metricParameter.Selected;
        if (!_metricParameter.EnabledCheck())
            metric = DistanceMetric.Euclidean;
        var norm = _normalizeParameter.HasSelection;
        data.ForEachIndex(i =>
        {
            // Get input values
            var setts = new VoronoiSettings
            {
                Dimensions = type,
                Feature = feature,
                Metric = metric,
                Normalize = norm,
                Scale = data.HasInput(vScl) ? data.GetValue(vScl, i) : 5.0,
                Detail = data.HasInput(vDet) ? data.GetValue(vDet, i) : 0.0,
                Roughness = data.HasInput(vRgh) ? data.GetValue(vRgh, i) : 0.5,
                Lacunarity = data.HasInput(vLac) ? data.GetValue(vLac, i) : 2.0,
                Smoothness = data.HasInput(vSmo) ? data.GetValue(vSmo, i) : 1.0,
                Exponent = data.HasInput(vExp) ? data.GetValue(vExp, i) : 0.5,
                Randomness = data.HasInput(vRnd) ? data.GetValue(vRnd, i) : 1.0,
                Seed = data.HasInput(vSeed) ? data.GetRounded(vSeed, i) : 0
            };

            var pPos = data.HasInput(vPos)
                ? ToVec4(data.GetPoint(vPos, i))
                : default;
            var w = data.HasInput(vW) ? data.GetValue(vW, i) : 0.0;

            var result = Voronoi.Evaluate(setts, pPos, w);
            if (vRes >= 0)
                data.SetValue(vRes, i, result.Distance);

            if (vCol >= 0)
                data.SetPoint(vCol, i, new Point3d(result.Color.X, result.Color.Y, result.Color.Z));

            if (vVec >= 0)
                data.SetPoint(vVec, i, new Point3d(result.Position.X, result.Position.Y, result.Position.Z));

            if (vWgt >= 0)
                data.SetValue(vWgt, i, result.W);

            if (vRad >= 0)
                data.SetValue(vRad, i, result.Radius);

            if (vCll >= 0)
                data.SetInt(vCll, i, result.CellId);
        });
    }
}
