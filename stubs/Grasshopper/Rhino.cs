// Stand-in for the Rhino host (RhinoCommon): the application object and the geometry that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>
        /// Settable in this stub, unlike RhinoCommon, where this property is read-only and reports
        /// how Rhino was started.
        /// </summary>
        public static bool IsRunningHeadless { get; set; }

        public static event EventHandler Idle;

        /// <summary>
        /// Writes to the process console, where RhinoCommon writes to the Rhino command-line
        /// window.
        /// </summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Raised by the host's message loop when it has nothing else to do.</summary>
        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        public static event EventHandler EscapeKeyPressed;

        /// <summary>Runs the method on the window's thread: at once when called there, else when the host is next idle.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            // When no form is open, the method runs at once on the calling thread, whatever thread
            // that is. RhinoCommon instead hands it to Rhino's main UI thread.
            var window = System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null;
            if (window != null && window.InvokeRequired) window.BeginInvoke(method, args);
            else method.DynamicInvoke(args);
        }

        /// <summary>There are no Rhino commands in this stand-in: the script is written to the command line and nothing runs.</summary>
        public static bool RunScript(string script, bool echo)
        {
            WriteLine(script);
            return false;
        }

        internal static void RaiseEscapeKeyPressed() => EscapeKeyPressed?.Invoke(null, EventArgs.Empty);
    }
}

namespace Rhino.UI.Controls
{
    internal static class ControlsNamespace { }
}

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Vector3d vector) : this(vector.X, vector.Y, vector.Z) { }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static explicit operator Point3d(Vector3d vector) => new Point3d(vector);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => Geometry.Format(X, Y, Z);
    }

    public struct Vector3d
    {
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public bool IsValid => !double.IsNaN(X) && !double.IsInfinity(X) && !double.IsNaN(Y) && !double.IsInfinity(Y) && !double.IsNaN(Z) && !double.IsInfinity(Z);
        public bool IsTiny() => Math.Abs(X) <= 1e-12 && Math.Abs(Y) <= 1e-12 && Math.Abs(Z) <= 1e-12;
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d point) : this(point.X, point.Y, point.Z) { }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public bool Unitize() { double length = Length; if (length <= 0) return false; X /= length; Y /= length; Z /= length; return true; }
        public override string ToString() => Geometry.Format(X, Y, Z);
    }

    public struct Interval
    {
        public double Length => T1 - T0;
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public override string ToString() => Geometry.Number(T0) + " To " + Geometry.Number(T1);
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal) { this = PlaneSpace.FromNormal(origin, normal); }
        public bool Transform(Transform xform) { this = xform.Apply(this); return IsValid; }
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;

        /// <summary>A plane through the origin whose x axis is <paramref name="xDirection"/> and whose y axis lies towards <paramref name="yDirection"/>.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection; XAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(XAxis, yDirection); ZAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, new Vector3d(1, 0, 0), new Vector3d(0, 1, 0));

        /// <summary>
        /// Only checks that each axis is longer than 0.5. RhinoCommon also requires the axes to be
        /// unit length and at right angles to each other.
        /// </summary>
        public bool IsValid => XAxis.Length > 0.5 && YAxis.Length > 0.5 && ZAxis.Length > 0.5;

        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            Vector3d d = ptSample - Origin;
            ptPlane = new Point3d(d * XAxis, d * YAxis, d * ZAxis);
            return IsValid;
        }

        public override string ToString() => "O" + Origin + " X" + XAxis + " Y" + YAxis;
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d point) => Union(new BoundingBox(point, point));

        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }
    }

    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
        public Point3d Center => PlaneSpace.PointAt(Plane, (X.T0 + X.T1) / 2, (Y.T0 + Y.T1) / 2, (Z.T0 + Z.T1) / 2);
        public Plane Plane;
        public Interval X, Y, Z;

        /// <summary>A box in plane space; <paramref name="box"/> is measured in the plane's coordinates.</summary>
        public Box(Plane basePlane, BoundingBox box)
        {
            Plane = basePlane;
            X = new Interval(box.Min.X, box.Max.X);
            Y = new Interval(box.Min.Y, box.Max.Y);
            Z = new Interval(box.Min.Z, box.Max.Z);
        }

        public override string ToString() => "Box " + Plane.Origin + " [" + X + "] [" + Y + "] [" + Z + "]";
    }

    public abstract class GeometryBase
    {
        /// <summary>The tight bounding box in the coordinates of <paramref name="plane"/>.</summary>
        public abstract BoundingBox GetBoundingBox(Plane plane);
    }

    public class Point : GeometryBase
    {
        public Point3d Location;
        public Point(Point3d location) { Location = location; }

        public override BoundingBox GetBoundingBox(Plane plane)
        {
            plane.RemapToPlaneSpace(Location, out Point3d local);
            return new BoundingBox(local, local);
        }
    }

    internal static class Geometry
    {
        internal static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);
        internal static string Format(double x, double y, double z) => "{" + Number(x) + ", " + Number(y) + ", " + Number(z) + "}";
    }

    /// <summary>A curve on which a point can be found by parameter and the parameter of the nearest point; it holds nothing to release.</summary>
    public abstract class Curve : IDisposable
    {
        public abstract Point3d PointAt(double t);
        public abstract bool ClosestPoint(Point3d testPoint, out double t);
        public void Dispose() { }
    }

    /// <summary>This stand-in makes only the Bézier form: as many control points as degree + 1, domain [0, 1].</summary>
    public class NurbsCurve : Curve
    {
        private readonly Point3d[] points;

        private NurbsCurve(Point3d[] points) { this.points = points; }

        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var controls = points.ToArray();
            if (periodic || controls.Length != degree + 1) throw new NotSupportedException("Only Bézier curves are made by this stand-in.");
            return new NurbsCurve(controls);
        }

        /// <summary>De Casteljau's construction.</summary>
        public override Point3d PointAt(double t)
        {
            var p = (Point3d[])points.Clone();
            for (int level = p.Length - 1; level > 0; level--)
                for (int i = 0; i < level; i++)
                    p[i] = new Point3d(p[i].X + (p[i + 1].X - p[i].X) * t, p[i].Y + (p[i + 1].Y - p[i].Y) * t, p[i].Z + (p[i + 1].Z - p[i].Z) * t);
            return p[0];
        }

        /// <summary>The nearest of 64 samples, then narrowed down around it.</summary>
        public override bool ClosestPoint(Point3d testPoint, out double t)
        {
            double Distance(double u) { var p = PointAt(u); return (p - testPoint).Length; }
            const int samples = 64;
            t = Enumerable.Range(0, samples + 1).Select(i => (double)i / samples).OrderBy(Distance).First();
            double low = Math.Max(0, t - 1.0 / samples), high = Math.Min(1, t + 1.0 / samples);
            for (int step = 0; step < 40; step++)
            {
                double a = low + (high - low) / 3, b = high - (high - low) / 3;
                if (Distance(a) < Distance(b)) high = b; else low = a;
            }
            t = (low + high) / 2;
            // Always reports success here, whereas RhinoCommon returns false when it cannot find a
            // closest point.
            return true;
        }
    }
}
