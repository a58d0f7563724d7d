// Stand-in for the Grasshopper host: the Rhino geometry values (domains, lines, circles, arcs, rectangles, rotations) and display materials that the plug-in calls.
using System;
using System.Drawing;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>Two domains: U and V.</summary>
    public struct UVInterval
    {
        public UVInterval(Interval u, Interval v) { U = u; V = v; }

        public Interval U { get; set; }
        public Interval V { get; set; }
        public double U0 => U.T0;
        public double U1 => U.T1;
        public double V0 => V.T0;
        public double V1 => V.T1;

        public override string ToString() => "U{" + U + "} V{" + V + "}";
    }

    /// <summary>A line segment from <see cref="From"/> to <see cref="To"/>.</summary>
    public struct Line
    {
        public Point3d From, To;

        public Line(Point3d from, Point3d to) { From = from; To = to; }

        /// <summary>A line from <paramref name="start"/> along <paramref name="direction"/>, <paramref name="length"/> long.</summary>
        public Line(Point3d start, Vector3d direction, double length)
        {
            From = start;
            direction.Unitize();
            To = start + PlaneSpace.Scale(direction, length);
        }

        public Vector3d Direction => To - From;
        public double Length => Direction.Length;

        public override string ToString() => "A" + From + " B" + To;
    }

    /// <summary>A circle in a plane, centred on the plane's origin.</summary>
    public struct Circle
    {
        private Plane plane;

        public Circle(Plane plane, double radius) { this.plane = plane; Radius = radius; }

        public Plane Plane { get => plane; set => plane = value; }
        public double Radius { get; set; }

        public Point3d Center { get => plane.Origin; set => plane.Origin = value; }
        public Vector3d Normal => plane.ZAxis;

        public bool IsValid => Radius > 0 && plane.IsValid;

        public override string ToString() => plane + " R" + Geometry.Number(Radius);
    }

    /// <summary>
    /// A circular arc: the part of a circle (<see cref="Plane"/>, <see cref="Radius"/>) between two angles in radians,
    /// measured from the plane's x axis towards its y axis.
    /// </summary>
    public struct Arc
    {
        private Plane plane;

        public Arc(Plane plane, double radius, double angleRadians) : this(new Circle(plane, radius), new Interval(0, angleRadians)) { }

        public Arc(Circle circle, Interval angleIntervalRadians)
        {
            plane = circle.Plane;
            Radius = circle.Radius;
            AngleDomain = angleIntervalRadians;
        }

        /// <summary>The arc that starts at <paramref name="pointA"/> heading along <paramref name="tangentA"/> and ends at <paramref name="pointB"/>; invalid when the three are in line.</summary>
        public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
        {
            plane = default;
            Radius = 0;
            AngleDomain = new Interval(0, 0);
            Vector3d chord = pointB - pointA;
            Vector3d normal = Vector3d.CrossProduct(tangentA, chord);
            if (!tangentA.Unitize() || !normal.Unitize()) return;
            Vector3d inward = Vector3d.CrossProduct(normal, tangentA);
            double reach = inward * chord;
            if (reach <= 1e-12) return;
            Radius = (chord * chord) / (2 * reach);
            Point3d center = pointA + PlaneSpace.Scale(inward, Radius);
            plane = new Plane(center, pointA - center, tangentA);
            Vector3d end = pointB - center;
            double angle = Math.Atan2(end * plane.YAxis, end * plane.XAxis);
            if (angle <= 0) angle += 2 * Math.PI;
            AngleDomain = new Interval(0, angle);
        }

        public Plane Plane { get => plane; set => plane = value; }
        public double Radius { get; set; }
        public Interval AngleDomain { get; set; }

        public Point3d StartPoint => PointAt(AngleDomain.T0);
        public Point3d EndPoint => PointAt(AngleDomain.T1);

        /// <summary>A radius above zero in a valid plane, and an angle domain that increases by at most a full turn.</summary>
        public bool IsValid
        {
            get
            {
                double sweep = AngleDomain.T1 - AngleDomain.T0;
                return Radius > 0 && plane.IsValid && sweep > 0 && sweep <= 2 * Math.PI + 1e-12;
            }
        }

        /// <summary>The point at angle <paramref name="t"/> (radians).</summary>
        public Point3d PointAt(double t) => PlaneSpace.PointAt(plane, Radius * Math.Cos(t), Radius * Math.Sin(t));

        /// <summary>The unit tangent at angle <paramref name="t"/> (radians), in the direction of increasing angle.</summary>
        public Vector3d TangentAt(double t) => PlaneSpace.Combine(plane.XAxis, -Math.Sin(t), plane.YAxis, Math.Cos(t));

        public override string ToString() => plane + " R" + Geometry.Number(Radius) + " A{" + AngleDomain + "}";
    }

    /// <summary>A rectangle in a plane: the plane-space domains <see cref="X"/> and <see cref="Y"/>.</summary>
    public struct Rectangle3d
    {
        private Plane plane;

        public Rectangle3d(Plane plane, Interval x, Interval y) { this.plane = plane; X = x; Y = y; }

        /// <summary>A rectangle with a corner on the plane's origin.</summary>
        public Rectangle3d(Plane plane, double width, double height) : this(plane, new Interval(0, width), new Interval(0, height)) { }

        public Plane Plane { get => plane; set => plane = value; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public double Width => Math.Abs(X.T1 - X.T0);
        public double Height => Math.Abs(Y.T1 - Y.T0);
        public Point3d Center => PlaneSpace.PointAt(plane, (X.T0 + X.T1) / 2, (Y.T0 + Y.T1) / 2);

        public bool IsValid => plane.IsValid;

        public override string ToString() => plane + " X{" + X + "} Y{" + Y + "}";
    }

    /// <summary>A rigid motion: a rotation about a centre (a 3×3 matrix and a translation).</summary>
    public struct Transform
    {
        private readonly double[,] rotation;
        private readonly Vector3d translation;

        private Transform(double[,] rotation, Vector3d translation) { this.rotation = rotation; this.translation = translation; }

        /// <summary>The rotation about <paramref name="rotationCenter"/> that turns <paramref name="startDirection"/> onto <paramref name="endDirection"/> (the shortest way).</summary>
        public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
        {
            var identity = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            if (!startDirection.Unitize() || !endDirection.Unitize()) return new Transform(identity, Vector3d.Zero);
            Vector3d axis = Vector3d.CrossProduct(startDirection, endDirection);
            double sin = axis.Length, cos = startDirection * endDirection;
            if (sin < 1e-12)
            {
                if (cos > 0) return new Transform(identity, Vector3d.Zero);
                // Opposite directions: half a turn about any axis square to the start direction.
                axis = Vector3d.CrossProduct(startDirection, Math.Abs(startDirection.X) < 0.9 ? new Vector3d(1, 0, 0) : new Vector3d(0, 1, 0));
                sin = 0;
                cos = -1;
            }
            axis.Unitize();
            double x = axis.X, y = axis.Y, z = axis.Z, c = 1 - cos;
            var m = new double[,]
            {
                { cos + x * x * c, x * y * c - z * sin, x * z * c + y * sin },
                { y * x * c + z * sin, cos + y * y * c, y * z * c - x * sin },
                { z * x * c - y * sin, z * y * c + x * sin, cos + z * z * c },
            };
            var center = new Vector3d(rotationCenter);
            Vector3d turned = Multiply(m, center);
            return new Transform(m, new Vector3d(center.X - turned.X, center.Y - turned.Y, center.Z - turned.Z));
        }

        private static Vector3d Multiply(double[,] m, Vector3d v) =>
            new Vector3d(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z, m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z, m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);

        private double[,] Matrix => rotation ?? new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };

        internal Vector3d Apply(Vector3d vector) => Multiply(Matrix, vector);

        internal Point3d Apply(Point3d point) => new Point3d(Multiply(Matrix, new Vector3d(point))) + translation;

        /// <summary>The plane moved and turned; what <c>Plane.Transform</c> makes of it.</summary>
        internal Plane Apply(Plane plane) =>
            new Plane { Origin = Apply(plane.Origin), XAxis = Apply(plane.XAxis), YAxis = Apply(plane.YAxis), ZAxis = Apply(plane.ZAxis) };
    }

    /// <summary>Point and vector arithmetic for the geometry above.</summary>
    internal static class PlaneSpace
    {
        internal static Vector3d Scale(Vector3d vector, double factor) => new Vector3d(vector.X * factor, vector.Y * factor, vector.Z * factor);

        internal static Vector3d Combine(Vector3d a, double s, Vector3d b, double t) => new Vector3d(a.X * s + b.X * t, a.Y * s + b.Y * t, a.Z * s + b.Z * t);

        /// <summary>The point at plane coordinates (<paramref name="u"/>, <paramref name="v"/>).</summary>
        internal static Point3d PointAt(Plane plane, double u, double v) => plane.Origin + Combine(plane.XAxis, u, plane.YAxis, v);

        /// <summary>The point at plane coordinates (<paramref name="u"/>, <paramref name="v"/>, <paramref name="w"/>).</summary>
        internal static Point3d PointAt(Plane plane, double u, double v, double w) => PointAt(plane, u, v) + Scale(plane.ZAxis, w);

        /// <summary>
        /// A plane through <paramref name="origin"/> square to <paramref name="normal"/>: its x axis is horizontal, or, for a
        /// normal close to the world z axis, the world x axis made square to the normal (a world-z normal gives world XY).
        /// </summary>
        internal static Plane FromNormal(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            Vector3d x = Math.Abs(normal.Z) < 0.9 ? Vector3d.CrossProduct(new Vector3d(0, 0, 1), normal) : Combine(new Vector3d(1, 0, 0), 1, normal, -normal.X);
            return new Plane(origin, x, Vector3d.CrossProduct(normal, x));
        }
    }
}

namespace Rhino.Display
{
    /// <summary>The material Rhino shades a preview with; only its diffuse colour is kept.</summary>
    public class DisplayMaterial
    {
        public DisplayMaterial() { }

        public DisplayMaterial(DisplayMaterial other) { Diffuse = other.Diffuse; }

        public Color Diffuse { get; set; } = Color.White;

        public override string ToString() => (Diffuse.A == 255 ? "" : Diffuse.A.ToString(CultureInfo.InvariantCulture) + ",") + Diffuse.R + "," + Diffuse.G + "," + Diffuse.B;
    }
}
