/*
 * Computes cellular (Voronoi) noise in one to four dimensions. Evaluate copies the settings into a
 * clamped context, places the input point through Seeds, picks a normalization scale and
 * dispatches on the feature. F1, F2 and smooth F1 go through Fractal, which sums octaves from
 * EvaluateFeature, while edge distance goes through FractalDistanceToEdge and the n-sphere radius
 * is evaluated once. Each cell search floors the point, jitters one hashed feature point per
 * nearby cell by Randomness, and measures in coordinates relative to the floored cell.
 * One-dimensional cases use double-based overloads that read only the X component.
 */
using static System.Math;

namespace NoiseTextures.Core;

#region Settings

/// <summary>
/// Options read by Voronoi.Evaluate. Values may lie out of range here, because Evaluate clamps
/// Detail to 0–15 and Roughness and Randomness to 0–1, and halves Smoothness before clamping it to
/// 0–0.5.
/// </summary>
public struct VoronoiSettings
{
    public Dimensions Dimensions;
    public VoronoiFeature Feature;
    public DistanceMetric Metric;
    public bool Normalize;

    public double Scale;
    /// <summary>
    /// The integer part gives whole octaves and the fraction blends in one more, so 2.5 means three
    /// full octaves plus half of a fourth.
    /// </summary>
    public double Detail;
    public double Roughness;
    public double Lacunarity;
    public double Smoothness;
    /// <summary>
    /// Read only by the Minkowski metric, as the power p in (sum of |a−b|^p)^(1/p); p = 2 matches
    /// Euclidean.
    /// </summary>
    public double Exponent;
    public double Randomness;
    public int Seed;

    /// <summary>
    /// Seed is not set here, so it stays 0.
    /// </summary>
    public static VoronoiSettings Default => new()
    {
        Dimensions = Dimensions.D3,
        Feature = VoronoiFeature.F1,
        Metric = DistanceMetric.Euclidean,
        Normalize = false,

        Scale = 5.0,
        Detail = 0.0,
        Roughness = 0.5,
        Lacunarity = 2.0,
        Smoothness = 1.0,
        Exponent = 0.5,
        Randomness = 1.0,
    };
}

#endregion

public static class Voronoi
{
    #region Structures

    /// <summary>
    /// Per-call working copy of the settings after clamping, passed by readonly reference to every
    /// search. Evaluate fills in EdgeScale according to the feature, and it only affects output
    /// when Normalize is set.
    /// </summary>
    private struct VoronoiContext
    {
        public int DimensionCount;
        public VoronoiFeature Feature;
        public DistanceMetric Metric;
        public bool Normalize;
        public double Scale;
        public double Detail;
        public double Roughness;
        public double Lacunarity;
        public double Smoothness;
        public double Exponent;
        public double Randomness;
        public double EdgeScale;
    }

    /// <summary>
    /// Result of one cell search. Position is in grid coordinates, the floored cell plus the local
    /// offset, until Evaluate subtracts the seed offset and divides by Scale.
    /// </summary>
    private struct VoronoiHit
    {
        public double Distance;
        public Vec4 Color;
        public Vec4 Position;
        public int CellId;
    }

    #endregion

    #region Public API

    /// <summary>
    /// Only the fields of the chosen feature are set: Distance for edge distance, Radius for the
    /// n-sphere radius, and Distance, Color, CellId, Position and W for the others.
    /// </summary>
    public static VoronoiResult Evaluate(in VoronoiSettings s, Vec4 vector, double w)
    {
        var p = new VoronoiContext
        {
            DimensionCount = (int)s.Dimensions,
            Feature = s.Feature,
            Metric = s.Metric,
            Normalize = s.Normalize,
            Scale = s.Scale,
            Detail = Clamp((float)s.Detail, 0.0, 15.0),
            Roughness = Clamp(s.Roughness, 0.0, 1.0),
            Lacunarity = s.Lacunarity,
            Smoothness = Clamp(s.Smoothness / 2.0, 0.0, 0.5),
            Exponent = s.Exponent,
            Randomness = Clamp(s.Randomness, 0.0, 1.0),
        };
        // Below, this offset is subtracted from the winning feature point before the point is
        // divided by Scale to give Position and W.
        var offset = Seeds.Offset(s.Dimensions, s.Seed);
        var scaledVec = Seeds.Place(s.Dimensions, vector, w, s.Scale, s.Seed);

        // Randomness 1 gives v = 1.0 and Randomness 0 gives 0.5; v sets EdgeScale, the
        // normalization divisor.
        double v = 0.5 + 0.5 * p.Randomness;
        VoronoiResult r = default;

        switch (s.Feature)
        {
            case VoronoiFeature.DistanceToEdge:
                p.EdgeScale = v;
                r.Distance = FractalDistanceToEdge(in p, scaledVec);
                return r;
            case VoronoiFeature.NSphereRadius:
                // This path skips octaves, so Detail, Roughness and Normalize have no effect on
                // the radius.
                r.Radius = p.DimensionCount == 1 ? NSphereRadius(in p, scaledVec.X) : NSphereRadius(in p, scaledVec);
                return r;
            default:
                double featureScale = s.Feature == VoronoiFeature.F2 ? 2.0 : 1.0;
                if (p.DimensionCount == 1)
                {
                    p.EdgeScale = v * featureScale;
                }
                else
                {
                    // EdgeScale becomes the metric distance from the origin to (v, …, v) over the
                    // active axes. With Euclidean, three dimensions and v = 1 this is √3 ≈ 1.732,
                    // or 3.464 for F2; Manhattan gives 3 and Chebychev gives 1.
                    Vec4 max = default;
                    for (int i = 0; i < p.DimensionCount; i++)
                    {
                        max[i] = v;
                    }
                    p.EdgeScale = Distance(p, default, max) * featureScale;
                }

                VoronoiHit res = Fractal(in p, scaledVec);
                r.Distance = res.Distance;
                r.Color = res.Color;
                r.CellId = res.CellId;

                Vec4 pos = res.Position - offset;
                // A zero Scale yields a zero position instead of a division by zero.
                var invScale = s.Scale == 0.0 ? default : pos / s.Scale;
                // 1-D hits store their coordinate in X, so it is reported as W and Position stays
                // zero.
                if (p.DimensionCount == 1)
                {
                    r.W = invScale.X;
                    r.Position = default;
                }
                else
                {
                    r.W = invScale.W;
                    r.Position = new Vec4(invScale.X, invScale.Y, invScale.Z, 0);
                }

                return r;
        }
    }

    #endregion

    #region Math Helpers

    private static double Clamp(double x, double min, double max)
    {
        if (x < min) return min;
        if (x > max) return max;
        return x;
    }

    private static double Lerp(double a, double b, double t)
    {
        return a + t * (b - a);
    }

    /// <summary>
    /// Returns the cubic 3t² − 2t³ of the normalized input, held at 0 below edge0 and at 1 from
    /// edge1 up. For example, x = 0.25 on 0..1 gives 0.15625.
    /// </summary>
    private static double Smoothstep(double edge0, double edge1, double x)
    {
        if (x < edge0) return 0.0;
        if (x >= edge1) return 1.0;

        double t = (x - edge0) / (edge1 - edge0);
        return (3.0 - 2.0 * t) * (t * t);
    }

    #endregion

    #region Distance and Vector Helpers

    /// <summary>
    /// Measures over the first DimensionCount components only. Any unrecognized metric falls
    /// through to Euclidean.
    /// </summary>
    private static double Distance(in VoronoiContext p, Vec4 a, Vec4 b)
    {
        int dims = p.DimensionCount;
        DistanceMetric metric = p.Metric;
        switch (metric)
        {
            case DistanceMetric.Manhattan:
                {
                    double dist = 0;
                    for (int i = 0; i < dims; i++) dist += Abs(a[i] - b[i]);
                    return dist;
                }
            case DistanceMetric.Chebychev:
                {
                    double dist = 0;
                    for (int i = 0; i < dims; i++) dist = Max(dist, Abs(a[i] - b[i]));
                    return dist;
                }
            case DistanceMetric.Minkowski:
                {
                    double sum = 0;
                    for (int i = 0; i < dims; i++) sum += Pow(Abs(a[i] - b[i]), p.Exponent);
                    return Pow(sum, 1.0 / p.Exponent);
                }
            case DistanceMetric.Euclidean:
            default:
                {
                    double sumSq = 0;
                    for (int i = 0; i < dims; i++)
                    {
                        double diff = a[i] - b[i];
                        sumSq += diff * diff;
                    }
                    return Sqrt(sumSq);
                }
        }
    }
    /// <summary>
    /// Used only to pick the nearest point. Euclidean skips the square root and Minkowski skips its
    /// 1/Exponent root; both roots are increasing for a positive Exponent, so the winner is
    /// unchanged. Other metrics use the full Distance.
    /// </summary>
    private static double ReducedDistance(in VoronoiContext p, Vec4 a, Vec4 b)
    {
        DistanceMetric metric = p.Metric;
        switch (metric)
        {
            case DistanceMetric.Euclidean:
                {
                    double sumSq = 0;
                    for (int i = 0; i < p.DimensionCount; i++)
                    {
                        double diff = a[i] - b[i];
                        sumSq += diff * diff;
                    }
                    return sumSq;
                }
            case DistanceMetric.Minkowski:
                {
                    double sum = 0;
                    for (int i = 0; i < p.DimensionCount; i++) sum += Pow(Abs(a[i] - b[i]), p.Exponent);
                    return sum;
                }
            default:
                {
                    return Distance(in p, a, b);
                }
        }
    }

    /// <summary>
    /// Hashes integer cell coordinates to the feature point's offset inside that cell. Counts 2 and
    /// 3 use matching hashes, and any other count uses the four-component hash.
    /// </summary>
    private static Vec4 CellOffset(int di, int x, int y, int z, int w)
    {
        switch (di)
        {
            case 2: return Hash.Int2ToFloat2(x, y);
            case 3: return Hash.Int3ToFloat3(x, y, z);
            default: return Hash.Int4ToFloat4(x, y, z, w);
        }
    }

    private static Vec4 CellColor(int di, int x, int y, int z, int w)
    {
        switch (di)
        {
            case 2: return Hash.Int2ToFloat3(x, y);
            case 3: return Hash.Int3ToFloat3(x, y, z);
            default: return Hash.Int4ToFloat3(x, y, z, w);
        }
    }

    private static int CellHash(int di, int x, int y, int z, int w)
    {
        uint hash;
        switch (di)
        {
            case 1: hash = Hash.HashUint((uint)x); break;
            case 2: hash = Hash.HashUint2((uint)x, (uint)y); break;
            case 3: hash = Hash.HashUint3((uint)x, (uint)y, (uint)z); break;
            default: hash = Hash.HashUint4((uint)x, (uint)y, (uint)z, (uint)w); break;
        }
        // Clearing the sign bit keeps CellId non-negative.
        return (int)hash & int.MaxValue;
    }

    /// <summary>
    /// Truncates toward zero. Callers pass floored values, so the result is that cell coordinate
    /// whenever it fits in an int.
    /// </summary>
    private static int ToInt(double d) => (int)(long)d;

    /// <summary>
    /// Sets the loop extent to x on active axes and to 0 on the rest, so unused axes run once.
    /// Radius 1 in 2-D visits 3×3 = 9 cells; radius 2 in 3-D visits 125.
    /// </summary>
    private static void SearchRadius(int di, int x, out int x0, out int y0, out int z0, out int w0)
    {
        x0 = x;
        y0 = di >= 2 ? x : 0;
        z0 = di >= 3 ? x : 0;
        w0 = di >= 4 ? x : 0;
    }

    /// <summary>
    /// Subtracts offset from only the first n components: 3 for color, DimensionCount for position.
    /// </summary>
    private static Vec4 SubtractComponents(Vec4 v, double offset, int n)
    {
        for (int i = 0; i < n; i++) v[i] -= offset;
        return v;
    }

    #endregion

    #region Voronoi Algorithms

    // --- F1 ---
    private static VoronoiHit F1(in VoronoiContext p, Vec4 position)
    {
        int di = p.DimensionCount;
        Vec4 floorPos = Vec4.Floor(position);
        // fp is the point's place inside its cell; for example, −0.3 floors to −1 with fp 0.7.
        Vec4 fp = position - floorPos;

        int qx = ToInt(floorPos.X);
        int qy = ToInt(floorPos.Y);
        int qz = ToInt(floorPos.Z);
        int qw = ToInt(floorPos.W);
        SearchRadius(di, 1, out int x0, out int y0, out int z0, out int w0);

        double minDist = double.MaxValue;
        int minDx = 0, minDy = 0, minDz = 0, minDw = 0;
        Vec4 minPointOff = default;

        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        // The candidate is the neighbour's integer offset plus its hashed offset
                        // scaled by Randomness. Randomness 0 puts every point at its cell's lower
                        // corner, giving a regular grid.
                        Vec4 cellPos = new Vec4(dx, dy, dz, dw) + CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        double d = ReducedDistance(in p, cellPos, fp);
                        // The strict comparison keeps the first cell scanned on ties. The true
                        // Distance is computed only once, for the winner.
                        if (d < minDist)
                        {
                            minDx = dx; minDy = dy; minDz = dz; minDw = dw;
                            minDist = d;
                            minPointOff = cellPos;
                        }
                    }
                }
            }
        }

        return new VoronoiHit
        {
            Distance = Distance(in p, minPointOff, fp),
            Color = CellColor(di, qx + minDx, qy + minDy, qz + minDz, qw + minDw),
            Position = minPointOff + floorPos,
            CellId = CellHash(di, qx + minDx, qy + minDy, qz + minDz, qw + minDw)
        };
    }

    // --- SmoothF1 ---
    private static VoronoiHit SmoothF1(in VoronoiContext p, Vec4 position)
    {
        int di = p.DimensionCount;
        Vec4 floorPos = Vec4.Floor(position);
        Vec4 fp = position - floorPos;

        int qx = ToInt(floorPos.X);
        int qy = ToInt(floorPos.Y);
        int qz = ToInt(floorPos.Z);
        int qw = ToInt(floorPos.W);
        // Radius 2 visits 5^DimensionCount cells, for example 25 in 2-D, because every cell in
        // range takes part in the blend.
        SearchRadius(di, 2, out int x0, out int y0, out int z0, out int w0);

        double distF1 = 0;
        Vec4 colorF1 = default;
        Vec4 pointF1 = default;
        // −1 marks the first cell, which gets weight 1 and so replaces the zero-initialized
        // distance, color and point.
        double weightSum = -1.0;

        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        Vec4 cellPos = new Vec4(dx, dy, dz, dw) + CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        double d = Distance(in p, cellPos, fp);

                        // Smoothness is never 0 here, because EvaluateFeature sends that case to
                        // F1. Example with Smoothness 0.5 (setting 1.0 halved): distF1 0.3 and d
                        // 0.3 give smoothstep input 0.5 and weight 0.5.
                        weightSum = weightSum == -1.0 ? 1.0 : Smoothstep(0, 1, 0.5 + 0.5 * (distF1 - d) / p.Smoothness);

                        // Continuing the example, h = 0.5·0.5·0.5 = 0.125, and distF1 becomes 0.3
                        // − 0.125 = 0.175, below both inputs.
                        double h = p.Smoothness * weightSum * (1.0 - weightSum);
                        distF1 = Lerp(distF1, d, weightSum) - h;
                        // The smaller correction, here 0.125 / 2.5 = 0.05, is subtracted from the
                        // blended color and point.
                        h /= 1.0 + 3.0 * p.Smoothness;

                        Vec4 c = CellColor(di, qx + dx, qy + dy, qz + dz, qw + dw);
                        colorF1 = SubtractComponents(Vec4.Mix(colorF1, c, weightSum), h, 3);
                        pointF1 = SubtractComponents(Vec4.Mix(pointF1, cellPos, weightSum), h, di);
                    }
                }
            }
        }

        // CellId needs one owning cell, so it comes from a separate hard F1 search.
        return new VoronoiHit
        {
            Distance = distF1,
            Color = colorF1,
            Position = floorPos + pointF1,
            CellId = F1(in p, position).CellId
        };
    }

    // --- F2 ---
    private static VoronoiHit F2(in VoronoiContext p, Vec4 position)
    {
        int di = p.DimensionCount;
        Vec4 floorPos = Vec4.Floor(position);
        Vec4 fp = position - floorPos;

        int qx = ToInt(floorPos.X);
        int qy = ToInt(floorPos.Y);
        int qz = ToInt(floorPos.Z);
        int qw = ToInt(floorPos.W);
        SearchRadius(di, 1, out int x0, out int y0, out int z0, out int w0);

        // dist holds the nearest distance and distF2 the second. The 1-suffixed indices and p1
        // belong to the nearest point; the 0-suffixed ones and p0 belong to the second.
        double dist = double.MaxValue;
        double distF2 = double.MaxValue;

        int xx0 = 0, xy0 = 0, xz0 = 0, xw0 = 0;
        int xx1 = 0, xy1 = 0, xz1 = 0, xw1 = 0;

        Vec4 p0 = default;
        Vec4 p1 = default;

        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        Vec4 cellPos = new Vec4(dx, dy, dz, dw) + CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        double d = Distance(in p, cellPos, fp);

                        // A new nearest point demotes the previous nearest to second. Otherwise, a
                        // point closer than the current second replaces only the second.
                        if (d < dist)
                        {
                            distF2 = dist;
                            dist = d;
                            xx0 = xx1; xy0 = xy1; xz0 = xz1; xw0 = xw1;
                            xx1 = dx; xy1 = dy; xz1 = dz; xw1 = dw;
                            p0 = p1;
                            p1 = cellPos;
                        }
                        else if (d < distF2)
                        {
                            distF2 = d;
                            xx0 = dx; xy0 = dy; xz0 = dz; xw0 = dw;
                            p0 = cellPos;
                        }
                    }
                }
            }
        }

        // Reports the second-nearest point's distance, color, absolute position and cell hash.
        return new VoronoiHit
        {
            Distance = distF2,
            Color = CellColor(di, qx + xx0, qy + xy0, qz + xz0, qw + xw0),
            Position = p0 + floorPos,
            CellId = CellHash(di, qx + xx0, qy + xy0, qz + xz0, qw + xw0)
        };
    }

    // --- DistanceToEdge ---
    private static double DistanceToEdge(in VoronoiContext p, Vec4 position)
    {
        int di = p.DimensionCount;
        Vec4 floorPos = Vec4.Floor(position);
        Vec4 fp = position - floorPos;

        int qx = ToInt(floorPos.X);
        int qy = ToInt(floorPos.Y);
        int qz = ToInt(floorPos.Z);
        int qw = ToInt(floorPos.W);
        SearchRadius(di, 1, out int x0, out int y0, out int z0, out int w0);

        // Edge distance uses squared Euclidean length and a perpendicular projection, whatever
        // Metric is set.
        Vec4 vector = default;
        double dist = double.MaxValue;

        // First pass: find closest feature point
        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        Vec4 hash = CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        Vec4 diff = new Vec4(dx, dy, dz, dw) + hash - fp;

                        // Zeroes the components past DimensionCount so that whatever they hold
                        // adds nothing to the dot products.
                        ClearUnusedAxes(ref diff, di);

                        double d = Vec4.Dot(diff, diff);
                        if (d < dist)
                        {
                            dist = d;
                            vector = diff;
                        }
                    }
                }
            }
        }

        // At this point, vector holds the offset from the input point to its nearest feature
        // point.
        dist = double.MaxValue;

        // Second pass: find distance to edge
        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        Vec4 hash = CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        Vec4 diff = new Vec4(dx, dy, dz, dw) + hash - fp;

                        ClearUnusedAxes(ref diff, di);

                        Vec4 dxv = diff - vector;
                        double lenSq = Vec4.Dot(dxv, dxv);

                        // Skips the nearest point itself, whose difference is zero, and any point
                        // within 0.01 of it, which avoids dividing by a near-zero length.
                        if (lenSq > 0.0001)
                        {
                            // Computes the distance from the input to the bisector of the nearest
                            // point and this one: the midpoint, measured from the input, projected
                            // onto the unit direction between them. The minimum over all
                            // neighbours is the edge distance.
                            double edge = Vec4.Dot((vector + diff) / 2.0, dxv / Sqrt(lenSq));
                            dist = Min(dist, edge);
                        }
                    }
                }
            }
        }

        return dist;
    }

    // --- NSphereRadius ---
    private static double NSphereRadius(in VoronoiContext p, Vec4 position)
    {
        int di = p.DimensionCount;
        Vec4 floorPos = Vec4.Floor(position);
        Vec4 fp = position - floorPos;

        int qx = ToInt(floorPos.X);
        int qy = ToInt(floorPos.Y);
        int qz = ToInt(floorPos.Z);
        int qw = ToInt(floorPos.W);
        SearchRadius(di, 1, out int x0, out int y0, out int z0, out int w0);

        Vec4 closestCell = default;
        int sX = 0, sY = 0, sZ = 0, sW = 0;
        double minDistSq = double.MaxValue;

        for (int dw = -w0; dw <= w0; dw++)
        {
            for (int dz = -z0; dz <= z0; dz++)
            {
                for (int dy = -y0; dy <= y0; dy++)
                {
                    for (int dx = -x0; dx <= x0; dx++)
                    {
                        Vec4 pointPos = new Vec4(dx, dy, dz, dw) + CellOffset(di, qx + dx, qy + dy, qz + dz, qw + dw) * p.Randomness;
                        Vec4 diff = pointPos - fp;

                        ClearUnusedAxes(ref diff, di);
                        double d = diff.LengthSquared;

                        if (d < minDistSq)
                        {
                            minDistSq = d;
                            closestCell = pointPos;
                            sX = dx;
                            sY = dy;
                            sZ = dz;
                            sW = dw;
                        }
                    }
                }
            }
        }

        // Second pass: find the point nearest to the closest one
        minDistSq = double.MaxValue;
        Vec4 secondClosest = default;

        for (int w = -w0; w <= w0; w++)
        {
            for (int z = -z0; z <= z0; z++)
            {
                for (int y = -y0; y <= y0; y++)
                {
                    for (int x = -x0; x <= x0; x++)
                    {
                        // Skips the closest point's own cell. The search is centred on that cell,
                        // so it reaches up to two cells from the input's cell.
                        if (x == 0 && y == 0 && z == 0 && w == 0) continue;

                        int nx = x + sX;
                        int ny = y + sY;
                        int nz = z + sZ;
                        int nw = w + sW;

                        Vec4 pointPos = new Vec4(nx, ny, nz, nw) + CellOffset(di, qx + nx, qy + ny, qz + nz, qw + nw) * p.Randomness;
                        Vec4 diff = closestCell - pointPos;

                        ClearUnusedAxes(ref diff, di);

                        double d = diff.LengthSquared;
                        if (d < minDistSq)
                        {
                            minDistSq = d;
                            secondClosest = pointPos;
                        }
                    }
                }
            }
        }

        Vec4 vec = secondClosest - closestCell;
        ClearUnusedAxes(ref vec, di);

        // Returns half the spacing between the closest feature point and its own nearest
        // neighbour.
        return vec.Length / 2.0;
    }

    /// <summary>
    /// Axes are cleared from W downward, so a count of 2 keeps X and Y, and a count of 1 keeps only
    /// X.
    /// </summary>
    private static void ClearUnusedAxes(ref Vec4 v, int di)
    {
        if (di < 4) v.W = 0.0;
        if (di < 3) v.Z = 0.0;
        if (di < 2) v.Y = 0.0;
    }

    /// <summary>
    /// The argument passes through float before hashing, so cell coordinates beyond float's integer
    /// precision can share a hash.
    /// </summary>
    private static double HashFloat(double v) => Hash.FloatToFloat((float)v);

    // --- F1 1D ---
    private static VoronoiHit F1(in VoronoiContext p, double position)
    {
        double x = Floor(position);
        double fp = position - x;

        double minDist = double.MaxValue;
        double dx = 0;
        double point = 0;

        for (int i = -1; i <= 1; i++)
        {
            // Three-cell 1-D search; the distance is the plain absolute difference, whatever
            // Metric is set.
            double cellP = i + HashFloat(x + i) * p.Randomness;
            double d = Abs(cellP - fp);
            if (d < minDist)
            {
                dx = i;
                minDist = d;
                point = cellP;
            }
        }

        return new VoronoiHit
        {
            Distance = minDist,
            Color = Hash.FloatToFloat3((float)(x + dx)),
            Position = new Vec4(point + x, 0, 0, 0),
            CellId = CellHash(1, ToInt(x + dx), 0, 0, 0)
        };
    }

    // --- SmoothF1 1D ---
    private static VoronoiHit SmoothF1(in VoronoiContext p, double position)
    {
        double x = Floor(position);
        double fp = position - x;

        double accDist = 0;
        // accColor accumulates the blended feature point position, not a color, and ends up in
        // Position.
        double accColor = 0;
        double w8Sum = -1.0;
        Vec4 colOut = default;

        for (int i = -2; i <= 2; i++)
        {
            double cellP = i + HashFloat(x + i) * p.Randomness;
            double d = Abs(cellP - fp);

            w8Sum = w8Sum == -1.0 ? 1.0 : Smoothstep(0, 1, 0.5 + 0.5 * (accDist - d) / p.Smoothness);

            double h = p.Smoothness * w8Sum * (1.0 - w8Sum);
            accDist = Lerp(accDist, d, w8Sum) - h;
            h /= 1.0 + 3.0 * p.Smoothness;

            Vec4 c = Hash.FloatToFloat3((float)(x + i));
            colOut = SubtractComponents(Vec4.Mix(colOut, c, w8Sum), h, 3);

            accColor = Lerp(accColor, cellP, w8Sum) - h;
        }

        return new VoronoiHit
        {
            Distance = accDist,
            Color = colOut,
            Position = new Vec4(x + accColor, 0, 0, 0),
            CellId = F1(in p, position).CellId
        };
    }

    // --- F2 1D ---
    private static VoronoiHit F2(in VoronoiContext p, double position)
    {
        double x = Floor(position);
        double fp = position - x;

        double dist = double.MaxValue;
        double distF2 = double.MaxValue;

        double xx0 = 0;
        double xx1 = 0;
        double xp0 = 0;
        double xp1 = 0;

        for (int i = -1; i <= 1; i++)
        {
            double cellP = i + HashFloat(x + i) * p.Randomness;
            double d = Abs(cellP - fp);

            // Here the 0-suffixed values hold the nearest point and the 1-suffixed ones the
            // second, the reverse of the multi-dimensional F2.
            if (d < dist)
            {
                distF2 = dist;
                dist = d;
                xx1 = xx0;
                xp1 = xp0;
                xx0 = i;
                xp0 = cellP;
            }
            else if (d < distF2)
            {
                distF2 = d;
                xx1 = i;
                xp1 = cellP;
            }
        }

        return new VoronoiHit
        {
            Distance = distF2,
            Color = Hash.FloatToFloat3((float)(x + xx1)),
            Position = new Vec4(xp1 + x, 0, 0, 0),
            CellId = CellHash(1, ToInt(x + xx1), 0, 0, 0)
        };
    }

    // --- DistanceToEdge 1D ---
    private static double DistanceToEdge(in VoronoiContext p, double position)
    {
        double x = Floor(position);
        double fp = position - x;

        // l is the input cell's feature point, r the left neighbour's and r1 the right
        // neighbour's, all relative to the floored cell.
        double l = HashFloat(x) * p.Randomness;
        double r = -1.0 + HashFloat(x - 1.0) * p.Randomness;
        double r1 = 1.0 + HashFloat(x + 1.0) * p.Randomness;

        // The midpoints between the own point and each neighbour's point are the two boundaries;
        // the result is the distance to the nearer one.
        double dist1 = Abs((l + r) / 2.0 - fp);
        double dist2 = Abs((l + r1) / 2.0 - fp);

        return Min(dist1, dist2);
    }

    // --- NSphereRadius 1D ---
    private static double NSphereRadius(in VoronoiContext p, double position)
    {
        double x = Floor(position);
        double fp = position - x;

        double dist = double.MaxValue;
        double p0 = 0;
        int xx0 = 0;

        for (int i = -1; i <= 1; i++)
        {
            double cellP = i + HashFloat(x + i) * p.Randomness;
            double d = Abs(cellP - fp);

            if (d < dist)
            {
                dist = d;
                p0 = cellP;
                xx0 = i;
            }
        }

        dist = double.MaxValue;
        double p1 = 0;

        for (int i = -1; i <= 1; i++)
        {
            if (i == 0) continue;

            // Checks the neighbours of the nearest point's cell, xx0 − 1 and xx0 + 1.
            double xxx = i + xx0;
            double cellP = xxx + HashFloat(x + xxx) * p.Randomness;
            double d = Abs(p0 - cellP);

            if (d < dist)
            {
                dist = d;
                p1 = cellP;
            }
        }

        return Abs(p1 - p0) / 2.0;
    }

    #endregion

    #region Generic Evaluators

    private static VoronoiHit EvaluateFeature(in VoronoiContext p, Vec4 position)
    {
        // SmoothF1 with zero Smoothness is evaluated as plain F1. Every feature other than F2 and
        // a smooth F1 also lands on F1.
        bool isSmooth = p.Feature == VoronoiFeature.SmoothF1 && p.Smoothness != 0.0;

        if (p.DimensionCount == 1)
        {
            if (p.Feature == VoronoiFeature.F2) return F2(in p, position.X);
            if (!isSmooth) return F1(in p, position.X);
            return SmoothF1(in p, position.X);
        }
        else
        {
            if (p.Feature == VoronoiFeature.F2) return F2(in p, position);
            if (!isSmooth) return F1(in p, position);
            return SmoothF1(in p, position);
        }
    }

    private static VoronoiHit Fractal(in VoronoiContext p, Vec4 position)
    {
        double scale = 1.0;
        double amplitude = 0.0;
        double max = 1.0;
        VoronoiHit r = default;

        // Zero Detail or zero Roughness means one octave, taken as is, with amplitude 1.
        bool noLoop = p.Detail == 0.0 || p.Roughness == 0.0;
        // Runs n + 1 evaluations: full octaves while i ≤ Detail, then a partial one. Detail 2.5,
        // Roughness 0.5 and Lacunarity 2 give frequencies 1, 2 and 4 with weights 1, 0.5 and 0.25,
        // then 8 with 0.125 blended at 0.5, so amplitude goes 1.75 → 1.8125.
        int n = (int)Ceiling(p.Detail);

        for (int i = 0; i <= n; i++)
        {
            VoronoiHit tempR = EvaluateFeature(in p, position * max);

            // CellId comes from the first, unscaled octave.
            if (i == 0) r.CellId = tempR.CellId;

            if (noLoop)
            {
                amplitude = 1.0;
                int cellId = r.CellId;
                r = tempR;
                r.CellId = cellId;
                break;
            }

            if (i <= p.Detail)
            {
                amplitude += scale;
                r.Distance += tempR.Distance * scale;
                r.Color += tempR.Color * scale;
                // Positions are divided by the octave's frequency to return to base coordinates,
                // then mixed in by weight. The first octave, with weight 1, replaces the zero
                // start.
                r.Position = Vec4.Mix(r.Position, tempR.Position / max, scale);

                max *= p.Lacunarity;
                scale *= p.Roughness;
            }
            else
            {
                double nScale = p.Detail - Floor(p.Detail);
                if (nScale != 0.0)
                {
                    amplitude = Lerp(amplitude, amplitude + scale, nScale);
                    r.Distance = Lerp(r.Distance, r.Distance + tempR.Distance * scale, nScale);
                    r.Color = Vec4.Mix(r.Color, r.Color + tempR.Color * scale, nScale);

                    r.Position = Vec4.Mix(r.Position, Vec4.Mix(r.Position, tempR.Position / max, scale), nScale);
                }
            }
        }

        // Only distance and color are normalized; Position stays as blended.
        if (p.Normalize)
        {
            r.Distance /= amplitude * p.EdgeScale;
            r.Color /= amplitude;
        }

        return r;
    }

    private static double FractalDistanceToEdge(in VoronoiContext p, Vec4 position)
    {
        double scale = 1.0;
        // amplitude starts at EdgeScale and moves toward EdgeScale / frequency by each octave's
        // weight.
        double amplitude = p.EdgeScale; ;
        double max = 1.0;
        // When the first octave's value is below 8, its weight of 1 makes that value replace this
        // start.
        double distance = 8.0;

        bool noLoop = p.Detail == 0.0 || p.Roughness == 0.0;
        int n = (int)Ceiling(p.Detail);

        for (int i = 0; i <= n; i++)
        {
            Vec4 temp = position * max;
            double val = p.DimensionCount == 1 ? DistanceToEdge(in p, temp.X) : DistanceToEdge(in p, temp);

            if (noLoop)
            {
                distance = val;
                break;
            }

            if (i <= p.Detail)
            {
                amplitude = Lerp(amplitude, p.EdgeScale / max, scale);
                // Each octave's edge distance is brought into base units by dividing by the
                // frequency. It can only lower the result, by an amount scaled by the octave's
                // weight.
                distance = Lerp(distance, Min(distance, val / max), scale);

                max *= p.Lacunarity;
                scale *= p.Roughness;
            }
            else
            {
                double nScale = p.Detail - Floor(p.Detail);
                if (nScale != 0.0)
                {
                    double amp3 = Lerp(amplitude, p.EdgeScale / max, scale);
                    amplitude = Lerp(amplitude, amp3, nScale);

                    double u1 = Lerp(distance, Min(distance, val / max), scale);
                    distance = Lerp(distance, Min(distance, u1), nScale);
                }
            }
        }

        if (p.Normalize) distance /= amplitude;

        return distance;
    }

    #endregion
}
