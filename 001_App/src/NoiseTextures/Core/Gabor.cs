/*
 * Evaluates sparse-convolution Gabor noise at a point, in 2D or 3D. Evaluate places the point with
 * Seeds.Place and splits it into an integer cell and a local offset. It then visits the 3×3
 * neighbouring cells (2D) or the 3×3×3 neighbouring cells (3D) through Cell2D or Cell3D. Those add
 * kernels into the shared re/im sums by reference through AddKernel. Each impulse's position, sign
 * and orientation jitter come from Hash keyed by the cell coordinates, so a cell always yields the
 * same impulses. The complex sum is finally normalised into a value, a phase and an intensity.
 */
using static System.Math;
using static NoiseTextures.Core.NoiseTexture;

namespace NoiseTextures.Core;

public struct GaborSettings
{
	public GaborType Type;
	public double Scale;
	public double Frequency;
	public double Anisotropy;
	public double Angle;
	public Vec4 Orientation;
	public int Seed;

	public static GaborSettings Default => new()
	{
		Type = GaborType.D2,
		Scale = 5.0,
		Frequency = 2.0,
		Anisotropy = 1.0,
		Angle = PI / 4.0,
		Orientation = new Vec4(Sqrt(0.5), Sqrt(0.5), 0, 0),
	};
}

public static class Gabor
{
	/// <summary>
	/// Impulses per cell; it also feeds the deviation below, so changing it rescales every output.
	/// </summary>
	private const int Impulses = 8;

	public static GaborResult Evaluate(in GaborSettings s, Vec4 vector)
	{
		bool is3D = s.Type == GaborType.D3;
		Vec4 p = Seeds.Place(is3D ? Dimensions.D3 : Dimensions.D2, vector, 0.0, s.Scale, s.Seed);
		// Anisotropy is clamped to [0,1]; isotropy 0 keeps every impulse on the base orientation,
		// and 1 gives the widest spread.
		double isotropy = 1.0 - Clamp(s.Anisotropy, 0.0, 1.0);
		double frequency = Max(0.001, s.Frequency);
		Vec4 cell = Vec4.Floor(p);
		// The local offset lies in [0,1) per axis; each neighbour is reached by shifting the cell
		// and subtracting the same offset from the local position.
		Vec4 local = p - cell;
		double re = 0.0, im = 0.0, deviation;

		if (is3D)
		{
			Vec4 o = new(s.Orientation.X, s.Orientation.Y, s.Orientation.Z, 0);
			double length = o.Length;
			// A zero orientation becomes the zero vector instead of dividing by zero; that gives
			// inclination acos(0) = π/2 and azimuth 0.
			o = length > 0.0 ? o / length : default;
			double xy = Sqrt(o.X * o.X + o.Y * o.Y);
			double inclination = Acos(Clamp(o.Z, -1.0, 1.0));
			// Y supplies the azimuth sign; e.g. o = (0,-1,0) gives xy = 1, acos(0) = π/2, azimuth
			// -π/2.
			double azimuth = xy > 0.0 ? (o.Y < 0.0 ? -1.0 : 1.0) * Acos(Clamp(o.X / xy, -1.0, 1.0)) : 0.0;
			for (int k = -1; k <= 1; k++)
				for (int j = -1; j <= 1; j++)
					for (int i = -1; i <= 1; i++)
					{
						Vec4 offset = new(i, j, k, 0);
						Cell3D(cell + offset, local - offset, frequency, isotropy, o, inclination, azimuth, ref re, ref im);
					}
			// Worked: sqrt(8·0.5/(4·√2)) ≈ 0.841, so the 3D normalisation is about 5.05.
			deviation = Sqrt(Impulses * 0.5 / (4.0 * Sqrt(2.0)));
		}
		else
		{
			for (int j = -1; j <= 1; j++)
				for (int i = -1; i <= 1; i++)
				{
					Vec4 offset = new(i, j, 0, 0);
					Cell2D(cell + offset, local - offset, frequency, isotropy, s.Angle, ref re, ref im);
				}
			// Worked: sqrt(8·0.5·0.25) = 1, so the 2D normalisation is exactly 6.
			deviation = Sqrt(Impulses * 0.5 * 0.25);
		}

		double normalization = 6.0 * deviation;
		// Value maps im/normalisation from about [-1,1] into [0,1]; Phase maps Atan2's [-π,π] into
		// [0,1].
		return new GaborResult
		{
			Value = im / normalization * 0.5 + 0.5,
			Phase = (Atan2(im, re) + PI) / (2.0 * PI),
			Intensity = Sqrt(re * re + im * im) / normalization,
		};
	}

	private static void AddKernel(double distanceSquared, double angle, double weight, ref double re, ref double im)
	{
		// A Gaussian is multiplied by a raised cosine that reaches 0 at d2 = 1 (cos π = -1),
		// matching the callers' d2 > 1 cutoff, so kernels fade out at radius 1.
		double envelope = weight * Exp(-PI * distanceSquared) * (0.5 + 0.5 * Cos(PI * distanceSquared));
		re += envelope * Cos(angle);
		im += envelope * Sin(angle);
	}

	private static void Cell2D(Vec4 cell, Vec4 position, double frequency, double isotropy, double baseOrientation, ref double re, ref double im)
	{
		float cx = (float)cell.X, cy = (float)cell.Y;
		for (int i = 0; i < Impulses; i++)
		{
			// Hash channels i*3, i*3+1 and i*3+2 keep orientation, position and sign independent
			// for each impulse; the jitter spans ±π/2·isotropy.
			double orientation = baseOrientation + (Hash.Float3ToFloat(cx, cy, i * 3) - 0.5) * PI * isotropy;
			double x = position.X - Hash.Float3ToFloat(cx, cy, i * 3 + 1);
			double y = position.Y - Hash.Float4ToFloat(cx, cy, i * 3 + 1, 1f);
			double d2 = x * x + y * y;
			if (d2 > 1.0) continue;
			double weight = Hash.Float3ToFloat(cx, cy, i * 3 + 2) < 0.5 ? -1.0 : 1.0;
			AddKernel(d2, 2.0 * PI * frequency * (x * Cos(orientation) + y * Sin(orientation)), weight, ref re, ref im);
		}
	}

	private static void Cell3D(Vec4 cell, Vec4 position, double frequency, double isotropy, Vec4 baseOrientation, double inclination, double azimuth, ref double re, ref double im)
	{
		float cx = (float)cell.X, cy = (float)cell.Y, cz = (float)cell.Z;
		for (int i = 0; i < Impulses; i++)
		{
			Vec4 orientation = baseOrientation;
			// When isotropy is exactly 0, the base orientation is used and no hashing is done;
			// otherwise both angles are pushed only upward, by up to π·isotropy.
			if (isotropy != 0.0)
			{
				double a = inclination + Hash.Float4ToFloat(cx, cy, cz, i * 3) * PI * isotropy;
				double b = azimuth + Hash.Float4ToFloat(cz, cx, i * 3, cy) * PI * isotropy;
				orientation = new Vec4(Sin(a) * Cos(b), Sin(a) * Sin(b), Cos(a), 0);
			}
			// The impulse position is three hashes in [0,1], and its W is 0.
			Vec4 d = position - Hash.Float4ToFloat3(cx, cy, cz, i * 3 + 1);
			double d2 = Vec4.Dot(d, d);
			if (d2 > 1.0) continue;
			double weight = Hash.Float4ToFloat(cx, cy, cz, i * 3 + 2) < 0.5 ? -1.0 : 1.0;
			AddKernel(d2, 2.0 * PI * frequency * Vec4.Dot(d, orientation), weight, ref re, ref im);
		}
	}
}
