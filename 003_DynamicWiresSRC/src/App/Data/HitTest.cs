using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using WireFlow;

namespace App.Data
{
    /// <summary>Canvas-space hit testing between flattened wires and drag segments.</summary>
    internal static class HitTest
    {
        public static List<Segment> BuildSegments(IList<PointF> r, float s)
        {
            var result = new List<Segment>(Math.Max(0, r.Count - 1));
            for (var i = 0; i < r.Count - 1; i++)
            {
                var a = r[i];
                var b = r[i + 1];
                if (SquaredDistance(a, b) > 0.0001f) result.Add(new Segment(a, b, s));
            }
            return result;
        }

        public static FlattenedPath FlattenWire(RGH_Wire r)
        {
            using (var path = r.GetPath())
            {
                var bounds = path.GetBounds();
                // Flatten once with a fixed tolerance so hit tests run on straight line segments.
                path.Flatten(null, 0.5f);
                return new FlattenedPath(path.PathPoints, path.PathTypes, bounds);
            }
        }

        public static bool PathHitsSegments(FlattenedPath r, List<Segment> s, float t)
        {
            if (!BoundsHitSegments(r.Bounds(), s)) return false;
            return FindPathHit(r, s, t, out _, out _);
        }

        public static bool PathHitsSegment(FlattenedPath r, Segment s, float t, out PointF u)
        {
            u = PointF.Empty;
            if (!r.Bounds().IntersectsWith(s.Bounds())) return false;
            var segments = new List<Segment>(1) { s };
            return FindPathHit(r, segments, t, out u, out _);
        }

        private static bool FindPathHit(FlattenedPath r, List<Segment> s, float t, out PointF u, out double v)
        {
            u = PointF.Empty;
            v = double.MaxValue;
            var points = r.Points();
            var types = r.PointTypes();
            int subpathStart = 0;
            for (int i = 1; i < points.Length; i++)
            {
                if ((types[i] & 7) == (int)PathPointType.Start)
                {
                    subpathStart = i;
                    continue;
                }
                if (EdgeHitsSegments(points[i - 1], points[i], s, t, out u, out v)) return true;
                if ((types[i] & 0x80) != 0 && EdgeHitsSegments(points[i], points[subpathStart], s, t, out u, out v)) return true;
            }
            return false;
        }

        private static bool BoundsHitSegments(RectangleF r, List<Segment> s)
        {
            foreach (var segment in s)
                if (r.IntersectsWith(segment.Bounds())) return true;
            return false;
        }

        private static bool EdgeHitsSegments(PointF r, PointF s, List<Segment> t, float u, out PointF v, out double w)
        {
            v = PointF.Empty;
            w = double.MaxValue;
            var bounds = RectangleF.FromLTRB(Math.Min(r.X, s.X), Math.Min(r.Y, s.Y), Math.Max(r.X, s.X), Math.Max(r.Y, s.Y));
            var maxDistSq = (double)u * u;
            foreach (var target in t)
            {
                if (!bounds.IntersectsWith(target.Bounds())) continue;
                double distSq = SegmentDistanceSquared(r, s, target.StartPoint(), target.EndPoint(), out PointF p);
                if (distSq > maxDistSq) continue;
                v = p;
                w = distSq;
                return true;
            }
            return false;
        }

        private static double SegmentDistanceSquared(PointF r, PointF s, PointF t, PointF u, out PointF v)
        {
            if (SegmentsIntersect(r, s, t, u) && LineIntersection(r, s, t, u, out v)) return 0.0;
            v = r;
            var best = PointSegmentDistanceSquared(r, t, u, out _);
            var dist = PointSegmentDistanceSquared(s, t, u, out _);
            if (dist < best)
            {
                best = dist;
                v = s;
            }
            dist = PointSegmentDistanceSquared(t, r, s, out PointF nearT);
            if (dist < best)
            {
                best = dist;
                v = nearT;
            }
            dist = PointSegmentDistanceSquared(u, r, s, out PointF nearU);
            if (dist < best)
            {
                best = dist;
                v = nearU;
            }
            return best;
        }

        private static bool LineIntersection(PointF r, PointF s, PointF t, PointF u, out PointF v)
        {
            v = r;
            double d1 = s.X - r.X;
            double d2 = s.Y - r.Y;
            double d3 = u.X - t.X;
            double d4 = u.Y - t.Y;
            double d = d1 * d4 - d2 * d3;
            if (Math.Abs(d) < 1e-9) return false;
            double a = ((t.X - r.X) * d4 - (t.Y - r.Y) * d3) / d;
            a = Math.Max(0.0, Math.Min(1.0, a));
            v = new PointF((float)(r.X + a * d1), (float)(r.Y + a * d2));
            return true;
        }

        private static bool SegmentsIntersect(PointF r, PointF s, PointF t, PointF u)
        {
            double d1 = Cross(r, s, t);
            double d2 = Cross(r, s, u);
            double d3 = Cross(t, u, r);
            double d4 = Cross(t, u, s);
            if (d1 > 0 && d2 < 0 || d1 < 0 && d2 > 0)
                if (d3 > 0 && d4 < 0 || d3 < 0 && d4 > 0) return true;
            return Math.Abs(d1) <= 1e-6 && WithinBox(t, r, s)
                || Math.Abs(d2) <= 1e-6 && WithinBox(u, r, s)
                || Math.Abs(d3) <= 1e-6 && WithinBox(r, t, u)
                || Math.Abs(d4) <= 1e-6 && WithinBox(s, t, u);
        }

        private static double Cross(PointF r, PointF s, PointF t) => (s.X - r.X) * (t.Y - r.Y) - (s.Y - r.Y) * (t.X - r.X);
        private static bool WithinBox(PointF r, PointF s, PointF t) =>
            r.X >= Math.Min(s.X, t.X) - 0.0001f && r.X <= Math.Max(s.X, t.X) + 0.0001f &&
            r.Y >= Math.Min(s.Y, t.Y) - 0.0001f && r.Y <= Math.Max(s.Y, t.Y) + 0.0001f;

        private static double PointSegmentDistanceSquared(PointF r, PointF s, PointF t, out PointF u)
        {
            double dx = t.X - s.X;
            double dy = t.Y - s.Y;
            double lengthSq = dx * dx + dy * dy;
            if (lengthSq <= double.Epsilon)
            {
                u = s;
                return SquaredDistance(r, s);
            }
            double f = ((r.X - s.X) * dx + (r.Y - s.Y) * dy) / lengthSq;
            f = Math.Max(0.0, Math.Min(1.0, f));
            u = new PointF((float)(s.X + f * dx), (float)(s.Y + f * dy));
            double px = r.X - u.X;
            double py = r.Y - u.Y;
            return px * px + py * py;
        }

        public static bool SegmentCrossesRect(PointF r, PointF s, RectangleF t)
        {
            // Liang-Barsky clipping: true when part of the segment lies inside the rectangle.
            double t0 = 0.0;
            double t1 = 1.0;
            double dx = s.X - r.X;
            double dy = s.Y - r.Y;
            return ClipTest(-dx, r.X - t.Left, ref t0, ref t1)
                && ClipTest(dx, t.Right - r.X, ref t0, ref t1)
                && ClipTest(-dy, r.Y - t.Top, ref t0, ref t1)
                && ClipTest(dy, t.Bottom - r.Y, ref t0, ref t1);
        }

        private static bool ClipTest(double r, double s, ref double t, ref double u)
        {
            if (Math.Abs(r) < 1e-12) return s >= 0.0;
            var value = s / r;
            if (r < 0.0)
            {
                if (value > u) return false;
                if (value > t) t = value;
            }
            else
            {
                if (value < t) return false;
                if (value < u) u = value;
            }
            return true;
        }

        public static float SquaredDistance(PointF r, PointF s)
        {
            var dx = r.X - s.X;
            var dy = r.Y - s.Y;
            return dx * dx + dy * dy;
        }

        internal sealed class Segment
        {
            private readonly PointF start;
            private readonly PointF end;
            private readonly RectangleF bounds;
            public PointF StartPoint() { return start; }
            public PointF EndPoint() { return end; }
            public RectangleF Bounds() { return bounds; }
            public Segment(PointF r, PointF s, float t)
            {
                start = r;
                end = s;
                bounds = RectangleF.FromLTRB(Math.Min(r.X, s.X) - t, Math.Min(r.Y, s.Y) - t,
                    Math.Max(r.X, s.X) + t, Math.Max(r.Y, s.Y) + t);
            }
        }

        internal sealed class FlattenedPath
        {
            private readonly PointF[] points;
            private readonly byte[] pointTypes;
            private readonly RectangleF bounds;
            public PointF[] Points() { return points; }
            public byte[] PointTypes() { return pointTypes; }
            public RectangleF Bounds() { return bounds; }
            public FlattenedPath(PointF[] r, byte[] s, RectangleF t)
            {
                points = r;
                pointTypes = s;
                bounds = t;
            }
        }
    }
}
