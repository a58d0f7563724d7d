using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace WireFlow
{
    /// <summary>
    /// One wire on the canvas, from a source's output grip to a target's input grip, shaped as the canvas draws it.
    /// </summary>
    internal sealed class RGH_Wire : IDisposable
    {
        private GraphicsPath path;
        private Curve bezier;

        private RGH_Wire(IGH_Param source, IGH_Param target)
        {
            Source = source;
            Target = target;
        }

        public IGH_Param Source { get; }
        public IGH_Param Target { get; }

        // Every wire into an input of a document object, but for hidden wires and wires outside the visible region.
        public static IEnumerable<RGH_Wire> FindAllVisibleWires(GH_Canvas canvas)
        {
            RectangleF region = canvas.Viewport.VisibleRegion;
            foreach (IGH_DocumentObject obj in canvas.Document.Objects)
            {
                IEnumerable<IGH_Param> inputs = obj is IGH_Component component ? component.Params.Input
                    : obj is IGH_Param param ? new[] { param } : Array.Empty<IGH_Param>();
                foreach (IGH_Param target in inputs)
                {
                    if (target.WireDisplay == GH_ParamWireDisplay.hidden) continue;
                    foreach (IGH_Param source in target.Sources)
                    {
                        var wire = new RGH_Wire(source, target);
                        // Wires outside the view are disposed here because the caller never sees
                        // them. Each yielded wire belongs to the caller to dispose.
                        if (wire.Path().GetBounds().IntersectsWith(region)) yield return wire;
                        else wire.Dispose();
                    }
                }
            }
        }

        // A new copy of the wire's path; the caller owns it.
        public GraphicsPath GetPath() => (GraphicsPath)Path().Clone();

        /// <summary>
        /// Built once and cached until Dispose, which also makes the cached Bezier consistent with
        /// it.
        /// </summary>
        private GraphicsPath Path() => path ?? (path = GH_Painter.ConnectionPath(
            Source.Attributes.OutputGrip, Target.Attributes.InputGrip, GH_WireDirection.right, GH_WireDirection.left));

        // The wire's cubic on the plane z = 0, over the domain [0, 1].
        public Curve Bezier => bezier ?? (bezier = NurbsCurve.Create(false, 3, Array.ConvertAll(Path().PathPoints, ToPoint3d)));

        public static Point3d ToPoint3d(PointF point) => new Point3d(point.X, point.Y, 0);

        public PointF PointAt(float t)
        {
            Point3d point = Bezier.PointAt(t);
            // The z coordinate is dropped; it is always 0 here.
            return new PointF((float)point.X, (float)point.Y);
        }

        public void Dispose()
        {
            // Fields are nulled, so a later Path or Bezier call rebuilds instead of using a
            // disposed object.
            path?.Dispose();
            path = null;
            bezier?.Dispose();
            bezier = null;
        }
    }
}
