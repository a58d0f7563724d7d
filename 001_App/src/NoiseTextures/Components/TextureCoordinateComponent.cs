/*
 * Turns input points into texture coordinates measured in a plane's local frame, scaled so that a
 * chosen extent becomes one unit. SolveInstance reads the input trees directly, and ApplyValues
 * throws. With mode option 0, the bounding box of the geometry input sets the origin and size;
 * when no geometry is given, the box of the points themselves is used. With option 1, the plane
 * origin and a single range number set them instead. Each point is remapped to plane space, offset
 * by the reference point and multiplied by the reciprocal size, and the input tree's paths are
 * kept.
 */
using System;
using System.Collections.Generic;
using App.Dialogs;
using App.Localization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using NoiseTextures.Framework;
using Rhino.Geometry;

namespace NoiseTextures.Components;

public sealed class TextureCoordinateComponent : NoiseComponent
{
    /// <summary>
    /// Mode option 0 is the bounds mode tested by UsesBounds. It also decides whether the geometry
    /// input, the range input and the box output exist.
    /// </summary>
    private readonly ParamDescriptor _modeParameter = new(StringTable.GetString395(), StringTable.GetString395(), [StringTable.GetString396(), StringTable.GetString397()], [0, 1], 0, [StringTable.GetString398(), StringTable.GetString399()], null);
    /// <summary>
    /// Only used in bounds mode. Option 0 builds a cube from the largest box side, and option 1
    /// keeps each side's own length.
    /// </summary>
    private readonly ParamDescriptor _boundsTypeParameter = new(StringTable.GetString400(), StringTable.GetString400(), [StringTable.GetString401(), StringTable.GetString402()], [0, 1], 0, [StringTable.GetString403(), StringTable.GetString404()], null);

    public TextureCoordinateComponent()
        : base(StringTable.GetString405(), StringTable.GetString406(), StringTable.GetString407())
    {
        // Greys out the bounds type outside bounds mode, where it has no effect.
        _boundsTypeParameter.EnabledCheck = () => _modeParameter.Selected == 0;
        UpdateMessage();
    }

    public override Guid ComponentGuid => ComponentIds.TextureCoordinate;
    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override System.Drawing.Bitmap Icon => TextureBitmaps.FlatBitmap;

    protected override bool UsesTextureSpace => false;

    private bool UsesBounds => _modeParameter.Selected == 0;

    internal override IEnumerable<ParamDescriptor> EnumerateSettings()
    {
        return [_modeParameter, _boundsTypeParameter];
    }

    internal override IEnumerable<ParamSpec> EnumerateInputSpecs()
    {
        return
        [
            ParamSpec.CreatePoint(StringTable.GetString408(), StringTable.GetString409(), StringTable.GetString410()),
            ParamSpec.CreateGeometry(StringTable.GetString411(), StringTable.GetString231(), StringTable.GetString412()).WithCondition(() => UsesBounds),
            ParamSpec.CreatePlane(StringTable.GetString413(), StringTable.GetString414(), StringTable.GetString415(), Plane.WorldXY),
            ParamSpec.CreateNumber(StringTable.GetString416(), StringTable.GetString417(), StringTable.GetString418(), 1.0).WithCondition(() => !UsesBounds),
        ];
    }

    internal override IEnumerable<ParamSpec> EnumerateOutputSpecs()
    {
        return
        [
            ParamSpec.Create(Stage.Active, StringTable.GetString129(), StringTable.GetString179(), StringTable.GetString419()),
            ParamSpec.Create(Stage.Done, StringTable.GetString420(), StringTable.GetString372(), StringTable.GetString421()).WithCondition(() => UsesBounds),
            ParamSpec.Create(Stage.Pausing, StringTable.GetString416(), StringTable.GetString182(), StringTable.GetString422()),
        ];
    }

    /// <summary>
    /// Throws for any call. All solving for this component happens in the SolveInstance override
    /// below.
    /// </summary>
    internal override void ApplyValues(ComponentData data)
    {
        throw new NotSupportedException();
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        var pointData = Params.Input[FindInputIndex(StringTable.GetString408())].VolatileData;

        // Get plane from input
        var plane = Plane.WorldXY;
        var planeData = Params.Input[FindInputIndex(StringTable.GetString413())].VolatileData;
        // Only the first item that is a plane is used. If there is none, world XY stays in place.
        foreach (var o in planeData.AllData(true))
            if (o is GH_Plane p)
            {
                plane = p.Value;
                break;
            }

        // Extra plane items are ignored rather than giving one result per plane, so the user gets
        // a warning.
        if (planeData.DataCount > 1)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetString423());

        var size = Vector3d.Zero;
        var refPoint = Point3d.Origin;
        if (UsesBounds)
        {
            // Get total bounding box from geometry or points from input
            var total = BoundingBox.Empty;

            var geometryIndex = FindInputIndex(StringTable.GetString411());
            // The geometry input exists only in bounds mode, so a negative index is checked before
            // use.
            var geometryData = geometryIndex >= 0 ? Params.Input[geometryIndex].VolatileData : null;
            if (geometryData is { IsEmpty: false })
            {
                foreach (var item in geometryData.AllData(true))
                {
                    // Geometry contributes its box measured in the plane's coordinates, which
                    // matches the plane-space points used below.
                    var geometry = GH_Convert.ToGeometryBase(item);
                    if (geometry is not null)
                    {
                        total.Union(geometry.GetBoundingBox(plane));
                        continue;
                    }

                    // Items that are not geometry but are points are remapped into plane space
                    // before they join the box.
                    if (item is GH_Point gp)
                        total.Union(RemapToPlaneSpace(plane, gp.Value));
                }
            }
            else
            {
                // With no geometry supplied, the points being mapped set their own bounds.
                foreach (var p in pointData.AllData(true))
                    if (p is GH_Point gp)
                        total.Union(RemapToPlaneSpace(plane, gp.Value));
            }

            // An empty box, for example when there is neither geometry nor points, stops the solve
            // with a warning and no outputs.
            if (!total.IsValid)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetString424());
                return;
            }

            var length = total.Diagonal;
            // The largest side. Zero means every contributing item sits at one plane-space point,
            // which leaves nothing to scale by.
            var max = Math.Max(length.X, Math.Max(length.Y, length.Z));
            if (max <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetString425());
                return;
            }

            // Example: a plane-space box with diagonal (4, 2, 0) gives size (4, 4, 4) for option 0
            // and (4, 2, 0) for option 1.
            size = _boundsTypeParameter.Selected == 0
                ? new Vector3d(max, max, max)
                : length;

            // The box minimum becomes coordinate zero, so points inside the box land between 0 and
            // 1 on each scaled axis.
            refPoint = total.Min;

            // Rebuilds the plane-space box as an oriented world box for the optional box output.
            DA.SetData(FindOutputIndex(StringTable.GetString420()), new Box(plane, total));
        }
        else
        {
            // Get uniform range from parameter
            var rangeIndex = FindInputIndex(StringTable.GetString416());
            // The first number in the range input wins. 1.0 is used when no number is present.
            var range = 1.0;
            foreach (var r in Params.Input[rangeIndex].VolatileData.AllData(true))
                if (r is GH_Number gn)
                {
                    range = gn.Value;
                    break;
                }

            // Zero would leave no reciprocal to scale by. A negative range is accepted and mirrors
            // the coordinates.
            if (range == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, StringTable.GetString426());
                return;
            }

            // The reference point stays at the plane-space origin, which is the plane's origin.
            size = new Vector3d(range, range, range);
        }

        // A zero side maps that axis to 0 instead of dividing by zero. Example with diagonal (4,
        // 2, 0) and minimum (0, 0, 0): option 1 gives rangeZ 0, and the point (2, 1, 0) becomes
        // (0.5, 0.5, 0). Option 0 gives (0.5, 0.25, 0).
        var rangeX = size.X != 0 ? 1.0 / size.X : 0;
        var rangeY = size.Y != 0 ? 1.0 / size.Y : 0;
        var rangeZ = size.Z != 0 ? 1.0 / size.Z : 0;

        var points = new GH_Structure<GH_Point>();
        // Walks the point tree branch by branch, so the output keeps the same paths and item
        // positions.
        for (var i = 0; i < pointData.PathCount; i++)
        {
            var path = pointData.get_Path(i);
            var dst = points.EnsurePath(path);
            foreach (var t in pointData.get_Branch(i))
                if (t is not GH_Point pt)
                    dst.Add(null);
                else
                {
                    var p = RemapToPlaneSpace(plane, pt.Value);
                    dst.Add(
                        new GH_Point(
                            new Point3d(
                                (p.X - refPoint.X) * rangeX,
                                (p.Y - refPoint.Y) * rangeY,
                                (p.Z - refPoint.Z) * rangeZ
                            )
                        )
                    );
                }
        }

        DA.SetDataTree(FindOutputIndex(StringTable.GetString129()), points);
        // Size is output in both modes: the computed box extents or the uniform range vector.
        DA.SetData(FindOutputIndex(StringTable.GetString416()), size);
    }

    /// <summary>
    /// Wraps Plane.RemapToPlaneSpace so it returns the local coordinates directly instead of
    /// through an out parameter.
    /// </summary>
    private static Point3d RemapToPlaneSpace(Plane p, Point3d pt)
    {
        p.RemapToPlaneSpace(pt, out var wp);
        return wp;
    }
}
