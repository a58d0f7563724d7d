/*
 * Exposes a Voronoi texture. Four settings (dimensions, feature, distance metric and normalize)
 * decide which inputs and outputs exist, and ApplyValues calls Voronoi.Evaluate once per item
 * index through ComponentData. Settings are read once before the loop. Each absent input falls
 * back to the same default its spec declares. Outputs that are not present get index -1 and are
 * skipped. Enabled checks tie the settings together: the metric is unused in one dimension and for
 * the edge-distance and n-sphere radius features, and normalize is unused for the radius feature.
 */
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
    /// <summary>
    /// The values 0 to 4 are cast to VoronoiFeature by VorFeature, so their order has to follow
    /// that enum.
    /// </summary>
    private readonly ParamDescriptor _featureParameter = new(StringTable.GetString427(), StringTable.GetString427(), [StringTable.GetString428(), StringTable.GetString429(), StringTable.GetString430(), StringTable.GetString431(), StringTable.GetString432()], [0, 1, 2, 3, 4], 0, [StringTable.GetString433(), StringTable.GetString434(), StringTable.GetString435(), StringTable.GetString436(), StringTable.GetString437()], [StringTable.GetString428(), StringTable.GetString429(), StringTable.GetString430(), StringTable.GetString438(), StringTable.GetString439()]);
    /// <summary>
    /// The values 0 to 3 are cast to DistanceMetric. The choice is only read while its enabled
    /// check passes; otherwise ApplyValues uses Euclidean.
    /// </summary>
    private readonly ParamDescriptor _metricParameter = new(StringTable.GetString440(), StringTable.GetString441(), [StringTable.GetString442(), StringTable.GetString443(), StringTable.GetString444(), StringTable.GetString445()], [0, 1, 2, 3], 0, [StringTable.GetString446(), StringTable.GetString447(), StringTable.GetString448(), StringTable.GetString449()], null);
    private readonly ParamDescriptor _normalizeParameter = ParamDescriptor.CreateToggle(StringTable.GetString220(), StringTable.GetString220(), false, StringTable.GetString450());

    public VoronoiTextureComponent()
        : base(StringTable.GetString451(), StringTable.GetString452(), StringTable.GetString453())
    {
        // The metric has no effect in one dimension or for edge distance and n-sphere radius, so
        // it is greyed out there.
        _metricParameter.EnabledCheck = () => Dimensions != Dimensions.D1 && !IsEdgeOrRadius;
        // Normalize is greyed out only for the n-sphere radius feature.
        _normalizeParameter.EnabledCheck = () => VorFeature != VoronoiFeature.NSphereRadius;
        UpdateMessage();
    }

    public override Guid ComponentGuid => ComponentIds.VoronoiTexture;
    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => TextureBitmaps.VoronoiBitmap;

    private Dimensions Dimensions => (Dimensions)_dimensionsParameter.Selected;
    private VoronoiFeature VorFeature => (VoronoiFeature)_featureParameter.Selected;

    /// <summary>
    /// Both features share the same rule: they drop the color, position, W and cell id outputs and
    /// disable the metric.
    /// </summary>
    private bool IsEdgeOrRadius => VorFeature == VoronoiFeature.DistanceToEdge || VorFeature == VoronoiFeature.NSphereRadius;

    private bool NotEdgeOrRadius => !IsEdgeOrRadius;

    private bool NotNSphereRadius => VorFeature != VoronoiFeature.NSphereRadius;

    internal override IEnumerable<ParamDescriptor> EnumerateSettings()
    {
        return [_dimensionsParameter, _featureParameter, _metricParameter, _normalizeParameter];
    }

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs()
    {
        // Position is hidden in 1D, and W shows only in 1D and 4D. Detail, roughness and
        // lacunarity are hidden for the radius feature. Smoothness shows only for SmoothF1.
        // Exponent shows only while the metric is enabled and set to Minkowski. The defaults here
        // must match the fallbacks in ApplyValues.
        return
        [
            ParamSpec.CreatePoint(StringTable.GetString128(), StringTable.GetString179(), StringTable.GetString224())
                .WithCondition(() => Dimensions != Dimensions.D1),
            ParamSpec.CreateNumber(StringTable.GetString225(), StringTable.GetString225(), StringTable.GetString226(), 0.0)
                .WithCondition(() => Dimensions == Dimensions.D1 || Dimensions == Dimensions.D4),
            ParamSpec.CreateNumber(StringTable.GetString181(), StringTable.GetString182(), StringTable.GetString454(), 5.0),
            ParamSpec.CreateNumber(StringTable.GetString228(), StringTable.GetString166(), StringTable.GetString455(), 0.0)
                .WithCondition(() => NotNSphereRadius),
            ParamSpec.CreateNumber(StringTable.GetString230(), StringTable.GetString231(), StringTable.GetString456(), 0.5)
                .WithCondition(() => NotNSphereRadius),
            ParamSpec.CreateNumber(StringTable.GetString233(), StringTable.GetString234(), StringTable.GetString235(), 2.0)
                .WithCondition(() => NotNSphereRadius),
            ParamSpec.CreateNumber(StringTable.GetString457(), StringTable.GetString458(), StringTable.GetString459(), 1.0)
                .WithCondition(() => VorFeature == VoronoiFeature.SmoothF1),
            ParamSpec.CreateNumber(StringTable.GetString460(), StringTable.GetString461(), StringTable.GetString462(), 0.5)
                .WithCondition(() => _metricParameter.EnabledCheck() && (DistanceMetric)_metricParameter.Selected == DistanceMetric.Minkowski),
            ParamSpec.CreateNumber(StringTable.GetString463(), StringTable.GetString464(), StringTable.GetString465(), 1.0),
            ParamSpec.CreateInteger(StringTable.GetString196(), StringTable.GetString197(), StringTable.GetString244(), 0)
        ];
    }

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs()
    {
        // Distance is hidden for the radius feature, and the radius output exists only for it.
        // Position is also hidden in 1D, and W shows only in 1D and 4D.
        return
        [
            ParamSpec.Create(Stage.Ready, StringTable.GetString466(), StringTable.GetString166(), StringTable.GetString467())
                .WithCondition(() => NotNSphereRadius),
            ParamSpec.Create(Stage.Pausing, StringTable.GetString247(), StringTable.GetString248(), StringTable.GetString468())
                .WithCondition(() => NotEdgeOrRadius),
            ParamSpec.Create(Stage.Active, StringTable.GetString469(), StringTable.GetString409(), StringTable.GetString470())
                .WithCondition(() => NotEdgeOrRadius && Dimensions != Dimensions.D1),
            ParamSpec.Create(Stage.Ready, StringTable.GetString225(), StringTable.GetString225(), StringTable.GetString471())
                .WithCondition(() => NotEdgeOrRadius && (Dimensions == Dimensions.D1 || Dimensions == Dimensions.D4)),
            ParamSpec.Create(Stage.Ready, StringTable.GetString439(), StringTable.GetString231(), StringTable.GetString472())
                .WithCondition(() => VorFeature == VoronoiFeature.NSphereRadius),
            ParamSpec.Create(Stage.Loading, StringTable.GetString473(), StringTable.GetString393(), StringTable.GetString474())
                .WithCondition(() => NotEdgeOrRadius)
        ];
    }

    internal override void ApplyValues(ComponentData data)
    {
        // Indices are looked up by name on each call because which parameters exist depends on the
        // current settings.
        var positionIndex = FindInputIndex(StringTable.GetString128());
        var wIndex = FindInputIndex(StringTable.GetString225());
        var scaleIndex = FindInputIndex(StringTable.GetString181());
        var detailIndex = FindInputIndex(StringTable.GetString228());
        var roughnessIndex = FindInputIndex(StringTable.GetString230());
        var lacunarityIndex = FindInputIndex(StringTable.GetString233());
        var smoothnessIndex = FindInputIndex(StringTable.GetString457());
        var exponentIndex = FindInputIndex(StringTable.GetString460());
        var randomnessIndex = FindInputIndex(StringTable.GetString463());
        var seedIndex = FindInputIndex(StringTable.GetString196());

        // The distance output is written whenever its index is non-negative. The other five
        // outputs are also filtered through HasOutput below.
        var outputDistanceIndex = FindOutputIndex(StringTable.GetString466());
        var outputColorIndex = FindOutputIndex(StringTable.GetString247());
        var outputPositionIndex = FindOutputIndex(StringTable.GetString469());
        var outputWIndex = FindOutputIndex(StringTable.GetString225());
        var outputRadiusIndex = FindOutputIndex(StringTable.GetString439());
        var outputCellIdIndex = FindOutputIndex(StringTable.GetString473());

        // Only compute the outputs that are present
        if (!data.HasOutput(outputColorIndex))
            outputColorIndex = -1;
        // Each -1 set here makes the matching write inside the loop skip that output.
        if (!data.HasOutput(outputPositionIndex))
            outputPositionIndex = -1;
        if (!data.HasOutput(outputWIndex))
            outputWIndex = -1;
        if (!data.HasOutput(outputRadiusIndex))
            outputRadiusIndex = -1;
        if (!data.HasOutput(outputCellIdIndex))
            outputCellIdIndex = -1;

        // Setup input variables
        var dimensions = Dimensions;
        var feature = VorFeature;

        // The metric is forced to Euclidean whenever its enabled check fails, so a Minkowski
        // choice left from another setup has no effect in 1D or for the edge and radius features.
        var metric = (DistanceMetric)_metricParameter.Selected;
        if (!_metricParameter.EnabledCheck())
            metric = DistanceMetric.Euclidean;
        // The settings are copied into locals before ForEachIndex, so every index sees the same
        // values.
        var normalize = _normalizeParameter.IsOn;
        // Fresh settings are built for each index because scale, detail and the other numbers can
        // differ per item.
        data.ForEachIndex(i =>
        {
            // Get input values
            var settings = new VoronoiSettings
            {
                Dimensions = dimensions,
                Feature = feature,
                Metric = metric,
                Normalize = normalize,
                Scale = data.HasInput(scaleIndex) ? data.GetValue(scaleIndex, i) : 5.0,
                Detail = data.HasInput(detailIndex) ? data.GetValue(detailIndex, i) : 0.0,
                Roughness = data.HasInput(roughnessIndex) ? data.GetValue(roughnessIndex, i) : 0.5,
                Lacunarity = data.HasInput(lacunarityIndex) ? data.GetValue(lacunarityIndex, i) : 2.0,
                Smoothness = data.HasInput(smoothnessIndex) ? data.GetValue(smoothnessIndex, i) : 1.0,
                Exponent = data.HasInput(exponentIndex) ? data.GetValue(exponentIndex, i) : 0.5,
                Randomness = data.HasInput(randomnessIndex) ? data.GetValue(randomnessIndex, i) : 1.0,
                Seed = data.HasInput(seedIndex) ? data.GetRounded(seedIndex, i) : 0
            };

            // A missing position gives a zero vector; in 1D only W carries the coordinate.
            var position = data.HasInput(positionIndex)
                ? ToVec4(data.GetPoint(positionIndex, i))
                : default;
            var w = data.HasInput(wIndex) ? data.GetValue(wIndex, i) : 0.0;

            // One evaluation fills every result field. Only fields whose output index survived the
            // checks above are written.
            var result = Voronoi.Evaluate(settings, position, w);
            if (outputDistanceIndex >= 0)
                data.SetValue(outputDistanceIndex, i, result.Distance);

            // Only the first three color components reach the output point.
            if (outputColorIndex >= 0)
                data.SetPoint(outputColorIndex, i, new Point3d(result.Color.X, result.Color.Y, result.Color.Z));

            if (outputPositionIndex >= 0)
                data.SetPoint(outputPositionIndex, i, new Point3d(result.Position.X, result.Position.Y, result.Position.Z));

            if (outputWIndex >= 0)
                data.SetValue(outputWIndex, i, result.W);

            if (outputRadiusIndex >= 0)
                data.SetValue(outputRadiusIndex, i, result.Radius);

            // The cell id is written as an integer rather than a number.
            if (outputCellIdIndex >= 0)
                data.SetInt(outputCellIdIndex, i, result.CellId);
        });
    }
}
