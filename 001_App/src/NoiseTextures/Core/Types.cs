/*
 * Declares public enums that select noise, wave, distance, Voronoi, Gabor and gradient variants,
 * plus an interface that returns one double for a Vec4 point.
 */
namespace NoiseTextures.Core;

public enum NoiseType
{
	Fbm = 0,
	MultiFractal = 1,
	HybridMultiFractal = 2,
	RidgedMultiFractal = 3,
	HeteroTerrain = 4
}

/// <summary>
/// Each value equals its dimension count, so a cast to int gives 1 to 4, and the default 0 has no
/// name.
/// </summary>
public enum Dimensions
{
	D1 = 1,
	D2 = 2,
	D3 = 3,
	D4 = 4,
}

public enum WaveProfile
{
	Sine = 0,
	Saw = 1,
	Triangle = 2,
}

public enum WaveType
{
	Bands = 0,
	Rings = 1,
}

public enum WaveBandsDirection
{
	X = 0,
	Y = 1,
	Z = 2,
	Diagonal = 3,
}

public enum WaveRingsDirection
{
	X = 0,
	Y = 1,
	Z = 2,
	Spherical = 3,
}

public enum DistanceMetric
{
	Euclidean = 0,
	Manhattan = 1,
	Chebychev = 2,
	Minkowski = 3,
}

public enum VoronoiFeature
{
	F1 = 0,
	F2 = 1,
	SmoothF1 = 2,
	DistanceToEdge = 3,
	NSphereRadius = 4,
}

/// <summary>
/// Values 2 and 3 equal D2 and D3 of Dimensions as integers.
/// </summary>
public enum GaborType
{
	D2 = 2,
	D3 = 3,
}

public enum GradientType
{
	Linear = 0,
	Quadratic = 1,
	Easing = 2,
	Diagonal = 3,
	Spherical = 4,
	QuadraticSphere = 5,
	Radial = 6,
}

public interface IBasis
{
	/// <summary>
	/// Takes the point as a read-only reference through `in`.
	/// </summary>
	double SNoise(in Vec4 p);
}
