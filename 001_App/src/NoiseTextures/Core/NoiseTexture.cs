/*
 * Evaluates Perlin-based fractal noise in one to four dimensions. Evaluate places the point with
 * Seeds.Place and can displace it by per-axis noise (Distortion). Select then dispatches to one of
 * five fractal sums, and each layers SNoise octaves at rising frequency. When a colour is
 * requested, two more Select calls at hashed offsets fill the second and third channels. SNoise
 * wraps the coordinates and picks a PerlinN routine by axis count. The Perlin routines hash the
 * integer lattice corners with Hash and blend gradient dot products using Fade weights.
 */
using static System.Math;

namespace NoiseTextures.Core;

public struct NoiseSettings
{
	public Dimensions Dimensions;
	public NoiseType Type;
	public bool Normalize;
	public double Scale;
	public double Detail;
	public double Roughness;
	public double Lacunarity;
	public double Offset;
	public double Gain;
	public double Distortion;
	public int Seed;

	public static NoiseSettings Default => new()
	{
		Dimensions = Dimensions.D3,
		Type = NoiseType.Fbm,
		Normalize = true,
		Scale = 5.0,
		Detail = 2.0,
		Roughness = 0.5,
		Lacunarity = 2.0,
		Offset = 0.0,
		Gain = 1.0,
		Distortion = 0.0,
	};
}

public static class NoiseTexture
{
	/// <summary>
	/// Also used by Gabor and Patterns through using static; a NaN x fails both comparisons and is
	/// returned unchanged.
	/// </summary>
	internal static double Clamp(double x, double min, double max) => x < min ? min : x > max ? max : x;

	public static double Evaluate(in NoiseSettings s, Vec4 p, double w, bool wantColor, out Vec4 color)
	{
		// n serves as the axis count; the d[i] loop below throws IndexOutOfRangeException for n
		// above 4.
		int n = (int)s.Dimensions;
		Vec4 q = Seeds.Place(s.Dimensions, p, w, s.Scale, s.Seed);
		// Detail is clamped to [0,15]; e.g. 2.5 gives whole octaves 0 to 2 plus half of a fourth.
		double detail = Clamp(s.Detail, 0.0, 15.0);
		double roughness = Max(s.Roughness, 0.0);

		if (s.Distortion != 0.0)
		{
			Vec4 d = default;
			// Each axis is displaced by noise sampled at its own offset of 100 to 200, so the axes
			// move independently.
			for (int i = 0; i < n; i++) d[i] = SNoise(q + RandomOffset(n, i), n) * s.Distortion;
			q += d;
		}

		double value = Select(in s, q, n, detail, roughness);
		// X repeats value; Y and Z use offset seeds n and n+1, which differ from the distortion
		// seeds 0..n-1.
		color = wantColor
			? new Vec4(value, Select(in s, q + RandomOffset(n, n), n, detail, roughness), Select(in s, q + RandomOffset(n, n + 1), n, detail, roughness), 0)
			: default;
		return value;
	}

	/// <summary>
	/// Any type not listed, Fbm included, goes to Fbm.
	/// </summary>
	private static double Select(in NoiseSettings s, Vec4 p, int n, double detail, double roughness) => s.Type switch
	{
		NoiseType.MultiFractal => MultiFractal(p, n, detail, roughness, s.Lacunarity),
		NoiseType.HybridMultiFractal => HybridMultiFractal(p, n, detail, roughness, s.Lacunarity, s.Offset, s.Gain),
		NoiseType.RidgedMultiFractal => RidgedMultiFractal(p, n, detail, roughness, s.Lacunarity, s.Offset, s.Gain),
		NoiseType.HeteroTerrain => HeteroTerrain(p, n, detail, roughness, s.Lacunarity, s.Offset),
		_ => Fbm(p, n, detail, roughness, s.Lacunarity, s.Normalize),
	};

	private static Vec4 RandomOffset(int n, float seed)
	{
		Vec4 o = default;
		// One axis hashes the seed alone; more axes hash (seed, axis).
		if (n == 1) o.X = 100.0 + 100.0 * Hash.FloatToFloat(seed);
		else for (int i = 0; i < n; i++) o[i] = 100.0 + 100.0 * Hash.Float2ToFloat(seed, i);
		return o;
	}

	#region Fractals

	internal static double Fbm(Vec4 p, int n, double detail, double roughness, double lacunarity, bool normalize)
	{
		double fscale = 1.0, amp = 1.0, maxamp = 0.0, sum = 0.0;
		// Runs floor(detail)+1 octaves. Worked: detail 2.5, roughness 0.5, lacunarity 2 gives
		// scales 1, 2, 4 with amplitudes 1, 0.5, 0.25, so maxamp = 1.75; the fraction then adds
		// scale 8 at 0.125.
		for (int i = 0; i <= (int)detail; i++)
		{
			sum += SNoise(p * fscale, n) * amp;
			maxamp += amp;
			amp *= roughness;
			fscale *= lacunarity;
		}
		double rmd = detail - Floor(detail);
		if (rmd != 0.0)
		{
			double sum2 = sum + SNoise(p * fscale, n) * amp;
			// When normalising, both sums are mapped to 0.5·sum/max + 0.5 before blending; maxamp
			// is at least 1 because the first amplitude is 1, so there is no division by zero.
			return normalize
				? Lerp(0.5 * sum / maxamp + 0.5, 0.5 * sum2 / (maxamp + amp) + 0.5, rmd)
				: Lerp(sum, sum2, rmd);
		}
		return normalize ? 0.5 * sum / maxamp + 0.5 : sum;
	}

	private static double MultiFractal(Vec4 p, int n, double detail, double roughness, double lacunarity)
	{
		double value = 1.0, pwr = 1.0;
		for (int i = 0; i <= (int)detail; i++)
		{
			// The octaves are combined by product rather than sum, each factor being pwr·noise +
			// 1.
			value *= pwr * SNoise(p, n) + 1.0;
			pwr *= roughness;
			p *= lacunarity;
		}
		double rmd = detail - Floor(detail);
		if (rmd != 0.0) value *= rmd * pwr * SNoise(p, n) + 1.0;
		return value;
	}

	private static double HeteroTerrain(Vec4 p, int n, double detail, double roughness, double lacunarity, double offset)
	{
		// The first octave is unweighted; later octaves are scaled by the running value, so detail
		// is damped where value is near zero.
		double pwr = roughness;
		double value = offset + SNoise(p, n);
		p *= lacunarity;
		for (int i = 1; i <= (int)detail; i++)
		{
			value += (SNoise(p, n) + offset) * pwr * value;
			pwr *= roughness;
			p *= lacunarity;
		}
		double rmd = detail - Floor(detail);
		if (rmd != 0.0) value += rmd * (SNoise(p, n) + offset) * pwr * value;
		return value;
	}

	private static double HybridMultiFractal(Vec4 p, int n, double detail, double roughness, double lacunarity, double offset, double gain)
	{
		double pwr = 1.0, value = 0.0, weight = 1.0;
		// Stops early once weight falls to 0.001 or below, which includes a negative signal;
		// weight is capped at 1 before each use.
		for (int i = 0; weight > 0.001 && i <= (int)detail; i++)
		{
			if (weight > 1.0) weight = 1.0;
			double signal = (SNoise(p, n) + offset) * pwr;
			pwr *= roughness;
			value += weight * signal;
			weight *= gain * signal;
			p *= lacunarity;
		}
		double rmd = detail - Floor(detail);
		if (rmd != 0.0 && weight > 0.001)
		{
			if (weight > 1.0) weight = 1.0;
			value += rmd * weight * (SNoise(p, n) + offset) * pwr;
		}
		return value;
	}

	private static double RidgedMultiFractal(Vec4 p, int n, double detail, double roughness, double lacunarity, double offset, double gain)
	{
		// Each signal is (offset - |noise|)², which peaks where the noise crosses zero; later
		// octaves are weighted by the previous signal·gain clamped to [0,1]. The fractional part
		// of detail is not used.
		double pwr = roughness;
		double signal = offset - Abs(SNoise(p, n));
		signal *= signal;
		double value = signal;
		for (int i = 1; i <= (int)detail; i++)
		{
			p *= lacunarity;
			double weight = Clamp(signal * gain, 0.0, 1.0);
			signal = offset - Abs(SNoise(p, n));
			signal *= signal * weight;
			value += signal * pwr;
			pwr *= roughness;
		}
		return value;
	}

	#endregion

	#region Perlin

	private static double Lerp(double a, double b, double t) => a + t * (b - a);

	/// <summary>
	/// This is 6t⁵ - 15t⁴ + 10t³: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with zero first and second
	/// derivatives at both ends.
	/// </summary>
	private static double Fade(double t) => t * t * t * (t * (t * 6.0 - 15.0) + 10.0);

	private static double NegateIf(double v, uint condition) => condition != 0 ? -v : v;

	/// <summary>
	/// The C# remainder keeps the sign of x; e.g. 250000.3 becomes 50000.3, and 2000000.0 becomes 0
	/// + 0.5 = 0.5.
	/// </summary>
	private static double Wrap(double x) => x % 100000.0 + (Abs(x) >= 1000000.0 ? 0.5 : 0.0);

	/// <summary>
	/// f lies in [0,1); a negative cell keeps its bit pattern, e.g. -1 becomes 0xFFFFFFFF.
	/// </summary>
	private static uint Cell(double x, out double f)
	{
		double i = Floor(x);
		f = x - i;
		return (uint)(int)i;
	}

	/// <summary>
	/// The scale factor depends on the axis count; any n other than 1 to 3 takes the 4D path.
	/// </summary>
	private static double SNoise(Vec4 p, int n) => n switch
	{
		1 => 0.2500 * Perlin1(Wrap(p.X)),
		2 => 0.6616 * Perlin2(Wrap(p.X), Wrap(p.Y)),
		3 => 0.9820 * Perlin3(Wrap(p.X), Wrap(p.Y), Wrap(p.Z)),
		_ => 0.8344 * Perlin4(Wrap(p.X), Wrap(p.Y), Wrap(p.Z), Wrap(p.W)),
	};

	private static double Grad1(uint hash, double x)
	{
		uint h = hash & 15;
		// Magnitude 1 to 8 from the low three bits, with the sign from bit 3; e.g. h = 10 gives 1
		// + 2 = 3, negated, so the result is -3x.
		return NegateIf(1.0 + (h & 7), h & 8) * x;
	}

	private static double Grad2(uint hash, double x, double y)
	{
		uint h = hash & 7;
		double u = h < 4 ? x : y;
		double v = 2.0 * (h < 4 ? y : x);
		// Worked: h = 5 gives u = y and v = 2x; bit 0 is set and bit 1 is clear, so the result is
		// 2x - y.
		return NegateIf(u, h & 1) + NegateIf(v, h & 2);
	}

	private static double Grad3(uint hash, double x, double y, double z)
	{
		uint h = hash & 15;
		double u = h < 8 ? x : y;
		// Cases 12 and 14 reuse x as the second term; the other cases take y or z.
		double vt = h == 12 || h == 14 ? x : z;
		double v = h < 4 ? y : vt;
		return NegateIf(u, h & 1) + NegateIf(v, h & 2);
	}

	private static double Grad4(uint hash, double x, double y, double z, double w)
	{
		uint h = hash & 31;
		double u = h < 24 ? x : y;
		double v = h < 16 ? y : z;
		double s = h < 8 ? z : w;
		// Each of the 32 cases adds signed copies of three of the four offsets.
		return NegateIf(u, h & 1) + NegateIf(v, h & 2) + NegateIf(s, h & 4);
	}

	private static double Perlin1(double x)
	{
		uint X = Cell(x, out double fx);
		// The right-hand corner is measured from X+1, hence fx - 1.
		return Lerp(Grad1(Hash.HashUint(X), fx), Grad1(Hash.HashUint(X + 1), fx - 1.0), Fade(fx));
	}

	private static double Perlin2(double x, double y)
	{
		uint X = Cell(x, out double fx), Y = Cell(y, out double fy);
		double u = Fade(fx), v = Fade(fy);
		return Lerp(
			Lerp(Grad2(Hash.HashUint2(X, Y), fx, fy), Grad2(Hash.HashUint2(X + 1, Y), fx - 1.0, fy), u),
			Lerp(Grad2(Hash.HashUint2(X, Y + 1), fx, fy - 1.0), Grad2(Hash.HashUint2(X + 1, Y + 1), fx - 1.0, fy - 1.0), u),
			v);
	}

	/// <summary>
	/// Bilinear blend of the four XY corners at a fixed Z (and W); Perlin3 blends two such slices
	/// along Z, and Perlin4 blends four along Z and W.
	/// </summary>
	private static double Perlin3Slice(uint X, uint Y, uint Z, double fx, double fy, double fz, double u, double v)
	{
		return Lerp(
			Lerp(Grad3(Hash.HashUint3(X, Y, Z), fx, fy, fz), Grad3(Hash.HashUint3(X + 1, Y, Z), fx - 1.0, fy, fz), u),
			Lerp(Grad3(Hash.HashUint3(X, Y + 1, Z), fx, fy - 1.0, fz), Grad3(Hash.HashUint3(X + 1, Y + 1, Z), fx - 1.0, fy - 1.0, fz), u),
			v);
	}

	private static double Perlin3(double x, double y, double z)
	{
		uint X = Cell(x, out double fx), Y = Cell(y, out double fy), Z = Cell(z, out double fz);
		double u = Fade(fx), v = Fade(fy), t = Fade(fz);
		return Lerp(
			Perlin3Slice(X, Y, Z, fx, fy, fz, u, v),
			Perlin3Slice(X, Y, Z + 1, fx, fy, fz - 1.0, u, v),
			t);
	}

	private static double Perlin4Slice(uint X, uint Y, uint Z, uint W, double fx, double fy, double fz, double fw, double u, double v)
	{
		return Lerp(
			Lerp(Grad4(Hash.HashUint4(X, Y, Z, W), fx, fy, fz, fw), Grad4(Hash.HashUint4(X + 1, Y, Z, W), fx - 1.0, fy, fz, fw), u),
			Lerp(Grad4(Hash.HashUint4(X, Y + 1, Z, W), fx, fy - 1.0, fz, fw), Grad4(Hash.HashUint4(X + 1, Y + 1, Z, W), fx - 1.0, fy - 1.0, fz, fw), u),
			v);
	}

	private static double Perlin4(double x, double y, double z, double w)
	{
		uint X = Cell(x, out double fx), Y = Cell(y, out double fy), Z = Cell(z, out double fz), W = Cell(w, out double fw);
		double u = Fade(fx), v = Fade(fy), t = Fade(fz), s = Fade(fw);
		return Lerp(
			Lerp(Perlin4Slice(X, Y, Z, W, fx, fy, fz, fw, u, v), Perlin4Slice(X, Y, Z + 1, W, fx, fy, fz - 1.0, fw, u, v), t),
			Lerp(Perlin4Slice(X, Y, Z, W + 1, fx, fy, fz, fw - 1.0, u, v), Perlin4Slice(X, Y, Z + 1, W + 1, fx, fy, fz - 1.0, fw - 1.0, u, v), t),
			s);
	}

	#endregion
}
