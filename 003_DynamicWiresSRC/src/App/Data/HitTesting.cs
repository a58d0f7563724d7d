/*
 * Tests whether wire geometry passes within a tolerance of drag segments, all in canvas
 * coordinates. FlattenWire turns a wire's curved path into a polyline plus its bounds, and the
 * Segment constructor (directly or through BuildSegments) turns drag points into segments whose
 * bounds are inflated by the tolerance. PathHitsSegment and PathHitsSegments then walk the
 * polyline edge by edge against those segments. Each level first rejects by bounding rectangles
 * and only then computes an exact segment-to-segment squared distance, so most far-away wires cost
 * one rectangle test. SegmentCrossesRect is a separate clip test of one segment against a
 * rectangle.
 */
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
        /// <summary>
        /// Turns a polyline into consecutive segments. An empty or single-point list yields an
        /// empty result, and pairs whose squared length is at most 0.0001 (shorter than 0.01) are
        /// dropped so no degenerate segment reaches the distance math.
        /// </summary>
        public static List<Segment> BuildSegments(IList<PointF> points, float tolerance)
        {
            // Max guards the capacity against going negative (-1) when points is empty.
            var result = new List<Segment>(Math.Max(0, points.Count - 1));
            for (var i = 0; i < points.Count - 1; i++)
            {
                var a = points[i];
                var b = points[i + 1];
                if (SquaredDistance(a, b) > 0.0001f) result.Add(new Segment(a, b, tolerance));
            }
            return result;
        }

        public static FlattenedPath FlattenWire(RGH_Wire wire)
        {
            using (var path = wire.GetPath())
            {
                // Bounds are taken before Flatten runs, from the curved path; they serve only as a
                // coarse prefilter.
                var bounds = path.GetBounds();
                // Flatten once with a fixed tolerance so hit tests run on straight line segments.
                path.Flatten(null, 0.5f);
                return new FlattenedPath(path.PathPoints, path.PathTypes, bounds);
            }
        }

        /// <summary>
        /// Hit test against many segments at once. It answers only yes or no, discarding the hit
        /// point and distance.
        /// </summary>
        public static bool PathHitsSegments(FlattenedPath path, List<Segment> segments, float tolerance)
        {
            // The path bounds carry no tolerance, but each segment's bounds are already inflated
            // by it, so this cheap reject still keeps wires that pass within tolerance.
            if (!BoundsHitSegments(path.Bounds(), segments)) return false;
            return FindPathHit(path, segments, tolerance, out _, out _);
        }

        /// <summary>
        /// Single-segment variant that also reports where on the wire the hit happened. hitPoint
        /// stays PointF.Empty when false is returned.
        /// </summary>
        public static bool PathHitsSegment(FlattenedPath path, Segment segment, float tolerance, out PointF hitPoint)
        {
            hitPoint = PointF.Empty;
            if (!path.Bounds().IntersectsWith(segment.Bounds())) return false;
            var segments = new List<Segment>(1) { segment };
            return FindPathHit(path, segments, tolerance, out hitPoint, out _);
        }

        /// <summary>
        /// Walks every edge of the flattened path and stops at the first edge within tolerance of
        /// any segment, so the reported point is the first hit in path order, not necessarily the
        /// closest one. A path with fewer than two points has no edges and returns false.
        /// </summary>
        private static bool FindPathHit(FlattenedPath path, List<Segment> segments, float tolerance, out PointF hitPoint, out double distanceSquared)
        {
            hitPoint = PointF.Empty;
            distanceSquared = double.MaxValue;
            var points = path.Points();
            var types = path.PointTypes();
            int subpathStart = 0;
            for (int i = 1; i < points.Length; i++)
            {
                // A Start point begins a new figure: remember where it began and skip the edge
                // from the previous figure's last point, which is not part of the drawn wire.
                if ((types[i] & (int)PathPointType.PathTypeMask) == (int)PathPointType.Start)
                {
                    subpathStart = i;
                    continue;
                }
                if (EdgeHitsSegments(points[i - 1], points[i], segments, tolerance, out hitPoint, out distanceSquared)) return true;
                // A CloseSubpath flag means the figure also has an implicit closing edge back to
                // its start point, which is tested as well.
                if ((types[i] & (int)PathPointType.CloseSubpath) != 0 && EdgeHitsSegments(points[i], points[subpathStart], segments, tolerance, out hitPoint, out distanceSquared)) return true;
            }
            return false;
        }

        private static bool BoundsHitSegments(RectangleF bounds, List<Segment> segments)
        {
            foreach (var segment in segments)
                if (bounds.IntersectsWith(segment.Bounds())) return true;
            return false;
        }

        /// <summary>
        /// Checks one polyline edge against each segment in list order and returns on the first one
        /// within tolerance. Distances are compared squared, so the tolerance is squared in double
        /// to avoid float overflow for large values.
        /// </summary>
        private static bool EdgeHitsSegments(PointF edgeStart, PointF edgeEnd, List<Segment> segments, float tolerance, out PointF hitPoint, out double distanceSquared)
        {
            hitPoint = PointF.Empty;
            distanceSquared = double.MaxValue;
            // The edge box is exact, while the segment box carries the tolerance margin, so one
            // inflation is enough for the reject test.
            var bounds = RectangleF.FromLTRB(Math.Min(edgeStart.X, edgeEnd.X), Math.Min(edgeStart.Y, edgeEnd.Y), Math.Max(edgeStart.X, edgeEnd.X), Math.Max(edgeStart.Y, edgeEnd.Y));
            var maxDistSq = (double)tolerance * tolerance;
            foreach (var segment in segments)
            {
                if (!bounds.IntersectsWith(segment.Bounds())) continue;
                double distSq = SegmentDistanceSquared(edgeStart, edgeEnd, segment.StartPoint(), segment.EndPoint(), out PointF p);
                if (distSq > maxDistSq) continue;
                hitPoint = p;
                distanceSquared = distSq;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Squared distance between two segments, with nearest set to a point on the edge (the wire
        /// side). Crossing segments give 0 at the crossing point. Otherwise the minimum lies at an
        /// endpoint of one of them, so four endpoint-to-segment distances cover every case.
        /// </summary>
        private static double SegmentDistanceSquared(PointF edgeStart, PointF edgeEnd, PointF segmentStart, PointF segmentEnd, out PointF nearest)
        {
            // Collinear overlapping segments pass SegmentsIntersect but fail LineIntersection
            // (parallel), and fall through to the endpoint checks, which then find distance 0.
            if (SegmentsIntersect(edgeStart, edgeEnd, segmentStart, segmentEnd) && LineIntersection(edgeStart, edgeEnd, segmentStart, segmentEnd, out nearest)) return 0.0;
            nearest = edgeStart;
            var best = PointSegmentDistanceSquared(edgeStart, segmentStart, segmentEnd, out _);
            var dist = PointSegmentDistanceSquared(edgeEnd, segmentStart, segmentEnd, out _);
            if (dist < best)
            {
                best = dist;
                nearest = edgeEnd;
            }
            // For the segment's own endpoints, the nearest point is projected onto the edge rather
            // than taken as the endpoint, which keeps nearest on the wire.
            dist = PointSegmentDistanceSquared(segmentStart, edgeStart, edgeEnd, out PointF nearSegmentStart);
            if (dist < best)
            {
                best = dist;
                nearest = nearSegmentStart;
            }
            dist = PointSegmentDistanceSquared(segmentEnd, edgeStart, edgeEnd, out PointF nearSegmentEnd);
            if (dist < best)
            {
                best = dist;
                nearest = nearSegmentEnd;
            }
            return best;
        }

        /// <summary>
        /// Intersection of p1-p2 with the line through q1-q2, written as p1 + fraction·(p2-p1).
        /// Example: p from (0,0) to (10,0), q from (5,-5) to (5,5): d = 10·10 - 0·0 = 100, fraction
        /// = (5·10 - (-5)·0)/100 = 0.5, giving (5,0).
        /// </summary>
        private static bool LineIntersection(PointF p1, PointF p2, PointF q1, PointF q2, out PointF intersection)
        {
            intersection = p1;
            double d1 = p2.X - p1.X;
            double d2 = p2.Y - p1.Y;
            double d3 = q2.X - q1.X;
            double d4 = q2.Y - q1.Y;
            double d = d1 * d4 - d2 * d3;
            // A near-zero determinant means the lines are parallel or collinear, so no single
            // intersection exists.
            if (Math.Abs(d) < 1e-9) return false;
            double fraction = ((q1.X - p1.X) * d4 - (q1.Y - p1.Y) * d3) / d;
            // Clamping keeps the result on p1-p2 even when rounding pushes the fraction slightly
            // outside [0,1].
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            intersection = new PointF((float)(p1.X + fraction * d1), (float)(p1.Y + fraction * d2));
            return true;
        }

        /// <summary>
        /// Orientation test: d1 and d2 give the sides of p1-p2 on which q1 and q2 lie, and d3 and
        /// d4 do the same for q1-q2.
        /// </summary>
        private static bool SegmentsIntersect(PointF p1, PointF p2, PointF q1, PointF q2)
        {
            double d1 = Cross(p1, p2, q1);
            double d2 = Cross(p1, p2, q2);
            double d3 = Cross(q1, q2, p1);
            double d4 = Cross(q1, q2, p2);
            if (d1 > 0 && d2 < 0 || d1 < 0 && d2 > 0)
                if (d3 > 0 && d4 < 0 || d3 < 0 && d4 > 0) return true;
            // Near-zero orientations mean an endpoint lies on the other segment's line. It then
            // counts as touching only if it also falls inside that segment's box, widened by
            // 0.0001.
            return Math.Abs(d1) <= 1e-6 && WithinBox(q1, p1, p2)
                || Math.Abs(d2) <= 1e-6 && WithinBox(q2, p1, p2)
                || Math.Abs(d3) <= 1e-6 && WithinBox(p1, q1, q2)
                || Math.Abs(d4) <= 1e-6 && WithinBox(p2, q1, q2);
        }

        /// <summary>
        /// Z component of the cross product (a-origin)×(b-origin): positive when b is
        /// counter-clockwise from a around origin, negative when clockwise, zero when the three are
        /// collinear.
        /// </summary>
        private static double Cross(PointF origin, PointF a, PointF b) => (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
        private static bool WithinBox(PointF point, PointF corner1, PointF corner2) =>
            point.X >= Math.Min(corner1.X, corner2.X) - 0.0001f && point.X <= Math.Max(corner1.X, corner2.X) + 0.0001f &&
            point.Y >= Math.Min(corner1.Y, corner2.Y) - 0.0001f && point.Y <= Math.Max(corner1.Y, corner2.Y) + 0.0001f;

        /// <summary>
        /// Projects point onto start-end, clamping the projection fraction to [0,1]. Example: point
        /// (5,3) against (0,0)-(10,0) gives f = 50/100 = 0.5, nearest (5,0), squared distance 9.
        /// </summary>
        private static double PointSegmentDistanceSquared(PointF point, PointF start, PointF end, out PointF nearest)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            double lengthSq = dx * dx + dy * dy;
            // A zero-length segment has no direction to project onto, so the distance is measured
            // to start alone, which also avoids dividing by zero.
            if (lengthSq <= double.Epsilon)
            {
                nearest = start;
                return SquaredDistance(point, start);
            }
            double f = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / lengthSq;
            f = Math.Max(0.0, Math.Min(1.0, f));
            nearest = new PointF((float)(start.X + f * dx), (float)(start.Y + f * dy));
            double px = point.X - nearest.X;
            double py = point.Y - nearest.Y;
            return px * px + py * py;
        }

        public static bool SegmentCrossesRect(PointF start, PointF end, RectangleF rect)
        {
            // Liang-Barsky clipping: true when part of the segment lies inside the rectangle.
            double t0 = 0.0;
            double t1 = 1.0;
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            // Each ClipTest narrows [t0,t1] against one rectangle side, and && stops at the first
            // rejection. Example: (-5,5) to (5,5) in a rectangle spanning 0..10: the left side
            // raises t0 to 0.5, the right side gives 1.5 (no change), and dy = 0 passes both top
            // and bottom since 5 ≥ 0. The result is true with t in [0.5,1].
            return ClipTest(-dx, start.X - rect.Left, ref t0, ref t1)
                && ClipTest(dx, rect.Right - start.X, ref t0, ref t1)
                && ClipTest(-dy, start.Y - rect.Top, ref t0, ref t1)
                && ClipTest(dy, rect.Bottom - start.Y, ref t0, ref t1);
        }

        /// <summary>
        /// p is the signed movement toward the side's outward normal and q the distance still
        /// available before crossing that side.
        /// </summary>
        private static bool ClipTest(double p, double q, ref double t0, ref double t1)
        {
            // Movement parallel to this side: the segment stays entirely inside or entirely
            // outside it, and q tells which.
            if (Math.Abs(p) < 1e-12) return q >= 0.0;
            var value = q / p;
            // Negative p means the segment enters through this side, so the entry parameter t0 can
            // only rise. Positive p means it leaves, so t1 can only fall. The test fails once
            // entry comes after exit.
            if (p < 0.0)
            {
                if (value > t1) return false;
                if (value > t0) t0 = value;
            }
            else
            {
                if (value < t0) return false;
                if (value < t1) t1 = value;
            }
            return true;
        }

        public static float SquaredDistance(PointF a, PointF b)
        {
            var dx = a.X - b.X;
            var dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Immutable drag segment whose bounds are grown by the tolerance on every side. A bounds
        /// miss therefore proves that nothing lies within tolerance along either axis.
        /// </summary>
        internal sealed class Segment
        {
            private readonly PointF start;
            private readonly PointF end;
            private readonly RectangleF bounds;
            public PointF StartPoint() { return start; }
            public PointF EndPoint() { return end; }
            public RectangleF Bounds() { return bounds; }
            public Segment(PointF start, PointF end, float tolerance)
            {
                this.start = start;
                this.end = end;
                bounds = RectangleF.FromLTRB(Math.Min(start.X, end.X) - tolerance, Math.Min(start.Y, end.Y) - tolerance,
                    Math.Max(start.X, end.X) + tolerance, Math.Max(start.Y, end.Y) + tolerance);
            }
        }

        /// <summary>
        /// Stores the given point and type arrays as they are, keeping the two parallel by index.
        /// Bounds are the pre-flattening path bounds from FlattenWire.
        /// </summary>
        internal sealed class FlattenedPath
        {
            private readonly PointF[] points;
            private readonly byte[] pointTypes;
            private readonly RectangleF bounds;
            public PointF[] Points() { return points; }
            public byte[] PointTypes() { return pointTypes; }
            public RectangleF Bounds() { return bounds; }
            public FlattenedPath(PointF[] points, byte[] pointTypes, RectangleF bounds)
            {
                this.points = points;
                this.pointTypes = pointTypes;
                this.bounds = bounds;
            }
        }
    }
}
