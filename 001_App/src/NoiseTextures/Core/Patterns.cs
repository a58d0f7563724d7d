/*
 * Procedural patterns: wave bands and rings, a trigonometric "magic" pattern, gradients, a 3D
 * checker and bricks. Wave and Checker scale the input and nudge it by a tiny bias before
 * sampling, and Wave can perturb its phase with 3D NoiseTexture.Fbm. Brick lays rows along Y,
 * offsets and squashes some rows by frequency, and takes a tint from BrickNoise and an id from
 * Hash.HashUint2. The methods keep no state, so the result depends only on the arguments.
 */
using static System.Math;
using static NoiseTextures.Core.NoiseTexture;

namespace NoiseTextures.Core;

public struct WaveSettings
{
	public WaveType Type;
	public WaveBandsDirection BandsDirection;
	public WaveRingsDirection RingsDirection;
	public WaveProfile Profile;
	public double Scale;
	public double Distortion;
	public double Detail;
	public double DetailScale;
	public double DetailRoughness;
	public double PhaseOffset;

	public static WaveSettings Default => new()
	{
		Type = WaveType.Bands,
		BandsDirection = WaveBandsDirection.X,
		RingsDirection = WaveRingsDirection.X,
		Profile = WaveProfile.Sine,
		Scale = 5.0,
		Distortion = 0.0,
		Detail = 2.0,
		DetailScale = 1.0,
		DetailRoughness = 0.5,
		PhaseOffset = 0.0,
	};
}

public struct BrickSettings
{
	public double Scale;
	public double MortarSize;
	public double MortarSmooth;
	public double Bias;
	public double BrickWidth;
	public double RowHeight;
	public double OffsetAmount;
	public int OffsetFrequency;
	public double SquashAmount;
	public int SquashFrequency;

	public static BrickSettings Default => new()
	{
		Scale = 5.0,
		MortarSize = 0.02,
		MortarSmooth = 0.1,
		Bias = 0.0,
		BrickWidth = 0.5,
		RowHeight = 0.25,
		OffsetAmount = 0.5,
		OffsetFrequency = 2,
		SquashAmount = 1.0,
		SquashFrequency = 2,
	};
}

public static class Patterns
{
	private static double Saturate(double x) => Clamp(x, 0.0, 1.0);

	public static double Wave(in WaveSettings s, Vec4 vector)
	{
		// Each coordinate is scaled, shifted by 1e-6 and shrunk by 0.999999, and W is forced to 0.
		Vec4 p = new Vec4(vector.X * s.Scale + 0.000001, vector.Y * s.Scale + 0.000001, vector.Z * s.Scale + 0.000001, 0) * 0.999999;

		double n;
		if (s.Type == WaveType.Bands)
		{
			// The diagonal default sums all three axes at half the per-axis factor.
			n = s.BandsDirection switch
			{
				WaveBandsDirection.X => p.X * 20.0,
				WaveBandsDirection.Y => p.Y * 20.0,
				WaveBandsDirection.Z => p.Z * 20.0,
				_ => (p.X + p.Y + p.Z) * 10.0,
			};
		}
		else
		{
			Vec4 r = p;
			// The chosen axis is zeroed so the distance is measured from that axis; any other
			// direction keeps all three and measures from the origin.
			if (s.RingsDirection == WaveRingsDirection.X) r.X = 0.0;
			else if (s.RingsDirection == WaveRingsDirection.Y) r.Y = 0.0;
			else if (s.RingsDirection == WaveRingsDirection.Z) r.Z = 0.0;
			n = r.Length * 20.0;
		}

		n += s.PhaseOffset;
		if (s.Distortion != 0.0)
		{
			// Uses 3D Fbm with lacunarity 2 and normalisation; ×2 - 1 recentres its 0.5-centred
			// output on 0 before scaling by Distortion.
			n += s.Distortion * (NoiseTexture.Fbm(p * s.DetailScale, 3, Clamp(s.Detail, 0.0, 15.0), s.DetailRoughness, 2.0, true) * 2.0 - 1.0);
		}

		switch (s.Profile)
		{
			case WaveProfile.Saw:
				// Fraction of one period; e.g. n = 7π gives 3.5, so 0.5.
				n /= 2.0 * PI;
				return n - Floor(n);
			case WaveProfile.Triangle:
				n /= 2.0 * PI;
				// Twice the distance to the nearest integer: 3.5 gives 1, and 3.0 gives 0.
				return Abs(n - Floor(n + 0.5)) * 2.0;
			default:
				// sin(n - π/2) equals -cos n, so n = 0 gives 0 and n = π gives 1.
				return 0.5 + 0.5 * Sin(n - PI / 2.0);
		}
	}

	public static Vec4 Magic(Vec4 vector, double scale, int depth, double distortion)
	{
		// The remainder keeps the sign of the product, so negative inputs stay negative.
		double px = vector.X * scale % (2.0 * PI), py = vector.Y * scale % (2.0 * PI), pz = vector.Z * scale % (2.0 * PI);
		double x = Sin((px + py + pz) * 5.0);
		double y = Cos((-px + py - pz) * 5.0);
		double z = -Cos((-px - py + pz) * 5.0);

		// Each deeper level rewrites one component from the current three; any depth above 10 acts
		// like 10.
		if (depth > 0)
		{
			x *= distortion;
			y *= distortion;
			z *= distortion;
			y = -Cos(x - y + z) * distortion;
			if (depth > 1) x = Cos(x - y - z) * distortion;
			if (depth > 2) z = Sin(-x - y - z) * distortion;
			if (depth > 3) x = -Cos(-x + y - z) * distortion;
			if (depth > 4) y = -Sin(-x + y + z) * distortion;
			if (depth > 5) y = -Cos(-x + y + z) * distortion;
			if (depth > 6) x = Cos(x + y + z) * distortion;
			if (depth > 7) z = Sin(x + y - z) * distortion;
			if (depth > 8) x = -Cos(-x - y + z) * distortion;
			if (depth > 9) y = -Sin(x - y + z) * distortion;
		}

		// Skipped at zero to avoid dividing by zero; with depth > 0 and distortion 0, every
		// component is 0 and the output is 0.5.
		if (distortion != 0.0)
		{
			double d = distortion * 2.0;
			x /= d;
			y /= d;
			z /= d;
		}

		return new Vec4(0.5 - x, 0.5 - y, 0.5 - z, 0);
	}

	public static double Gradient(Vec4 p, GradientType type)
	{
		double x = p.X, y = p.Y, z = p.Z;
		switch (type)
		{
			case GradientType.Linear:
				return Saturate(x);
			case GradientType.Quadratic:
				{
					double r = Max(x, 0.0);
					return Saturate(r * r);
				}
			case GradientType.Easing:
				{
					double r = Saturate(x);
					double t = r * r;
					// Smoothstep 3t² - 2t³ on x clamped to [0,1].
					return Saturate(3.0 * t - 2.0 * t * r);
				}
			case GradientType.Diagonal:
				return Saturate((x + y) * 0.5);
			case GradientType.Radial:
				// Atan2's [-π,π] is mapped into [0,1].
				return Saturate(Atan2(y, x) / (2.0 * PI) + 0.5);
			default:
				{
					// Covers the spherical types and any unlisted type; QuadraticSphere squares
					// the falloff.
					double r = Max(0.999999 - Sqrt(x * x + y * y + z * z), 0.0);
					return Saturate(type == GradientType.QuadraticSphere ? r * r : r);
				}
		}
	}

	public static double Checker(Vec4 vector, double scale)
	{
		// The nudge moves exact boundaries down: scale 5 and x = 0.2 give 1.000001·0.999999 ≈
		// 0.999999999999, so floor is 0. A negative floor ANDed with 1 still gives its parity.
		long xi = (long)Floor((vector.X * scale + 0.000001) * 0.999999) & 1;
		long yi = (long)Floor((vector.Y * scale + 0.000001) * 0.999999) & 1;
		long zi = (long)Floor((vector.Z * scale + 0.000001) * 0.999999) & 1;
		// Cells (0,0,1) and (1,0,0) give 1, and (0,0,0) gives 0.
		return (xi == yi) == (zi == 1) ? 1.0 : 0.0;
	}

	private static double BrickNoise(uint n)
	{
		unchecked
		{
			// The state stays within 31 bits, so the result nn/2³⁰·0.5 lies in [0,1).
			n = (n + 1013) & 0x7fffffff;
			n = (n >> 13) ^ n;
			uint nn = (n * (n * n * 60493 + 19990303) + 1376312589) & 0x7fffffff;
			return 0.5 * (nn / 1073741824.0);
		}
	}

	public static BrickResult Brick(in BrickSettings s, Vec4 vector)
	{
		double px = vector.X * s.Scale, py = vector.Y * s.Scale;
		double brickWidth = s.BrickWidth, offset = 0.0;
		int row = (int)Floor(py / s.RowHeight);

		// Both frequencies are integer divisors below, and a zero would throw
		// DivideByZeroException, so variation is skipped unless both are non-zero.
		if (s.OffsetFrequency != 0 && s.SquashFrequency != 0)
		{
			// Rows with row % frequency == 0 are squashed or offset; C# % keeps the sign, so -3 %
			// 2 = -1 and row -3 is untouched.
			brickWidth *= row % s.SquashFrequency != 0 ? 1.0 : s.SquashAmount;
			offset = row % s.OffsetFrequency != 0 ? 0.0 : brickWidth * s.OffsetAmount;
		}

		int brick = (int)Floor((px + offset) / brickWidth);
		// x lies in [0, brickWidth) and y in [0, RowHeight).
		double x = px + offset - brickWidth * brick;
		double y = py - s.RowHeight * row;

		// The row goes to the high bits and the low 16 bits of the brick index below it, with
		// overflow wrapping; Bias shifts the tint before clamping.
		double tint = Saturate(BrickNoise(unchecked((uint)((row << 16) + (brick & 0xFFFF)))) + s.Bias);
		double minDist = Min(Min(x, y), Min(brickWidth - x, s.RowHeight - y));

		double mortar;
		if (minDist >= s.MortarSize) mortar = 0.0;
		else if (s.MortarSmooth == 0.0) mortar = 1.0;
		else
		{
			// The distance is remapped to 1 at the edge and 0 at MortarSize. Worked: size 0.02,
			// smooth 0.1, distance 0.019 gives 0.05, then f = 0.5 and mortar = 0.25·2 = 0.5.
			minDist = 1.0 - minDist / s.MortarSize;
			double f = minDist / s.MortarSmooth;
			mortar = minDist < s.MortarSmooth ? f * f * (3.0 - 2.0 * f) : 1.0;
		}

		return new BrickResult
		{
			Tint = tint,
			Mortar = mortar,
			BrickId = (int)(Hash.HashUint2((uint)row, (uint)brick) & int.MaxValue),
		};
	}
}
