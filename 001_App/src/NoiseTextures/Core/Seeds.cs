/*
 * Places a sample point for the noise code. Place keeps the axes the dimension count uses (1D
 * takes only w) and scales them. It then adds a seed-derived offset of 100 to 200 per used axis;
 * seed 0 adds nothing.
 */
namespace NoiseTextures.Core;

public static class Seeds
{
	public static Vec4 Offset(Dimensions dims, int seed)
	{
		Vec4 offset = default;
		if (seed == 0) return offset;
		for (int i = 0; i < (int)dims; i++)
		{
			offset[i] = 100.0 + 100.0 * Hash.UintToFloatIncl(Hash.HashUint2((uint)seed, (uint)i));
		}
		return offset;
	}

	public static Vec4 Place(Dimensions dims, Vec4 vector, double w, double scale, int seed)
	{
		Vec4 p = dims switch
		{
			Dimensions.D1 => new Vec4(w, 0, 0, 0),
			Dimensions.D2 => new Vec4(vector.X, vector.Y, 0, 0),
			Dimensions.D3 => new Vec4(vector.X, vector.Y, vector.Z, 0),
			_ => new Vec4(vector.X, vector.Y, vector.Z, w),
		};
		return p * scale + Offset(dims, seed);
	}
}
