/*
 * Deterministic hashing of one to four 32-bit keys, with conversion of the result to doubles in
 * [0,1]. Each arity starts from a constant that depends on the key count. Four keys go through Mix
 * before Final, and fewer keys go straight to Final. Float keys are hashed by their raw bit
 * pattern through the FloatBits overlay, so 0.0 and -0.0 are different keys. The vector helpers
 * get extra components by adding a constant key or by permuting the inputs.
 */
using System.Runtime.InteropServices;

namespace NoiseTextures.Core;

public static class Hash
{
	/// <summary>
	/// F and U share the same four bytes, so writing F and reading U reinterprets the float bits
	/// without unsafe code.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct FloatBits
	{
		[FieldOffset(0)] public float F;
		[FieldOffset(0)] public uint U;
	}

	/// <summary>
	/// Adding (count &lt;&lt; 2) at each arity makes HashUint(k) and HashUint2(k, 0) start from
	/// different states.
	/// </summary>
	private const uint Init = 0xdeadbeef + 13;

	/// <summary>
	/// k must be in 1..31; with k = 0 the shift by 32 is masked to 0 and the result is just x. The
	/// calls here use 4 to 25.
	/// </summary>
	private static uint Rot(uint x, int k) => (x << k) | (x >> (32 - k));

	private static void Mix(ref uint a, ref uint b, ref uint c)
	{
		unchecked
		{
			a -= c; a ^= Rot(c, 4); c += b;
			b -= a; b ^= Rot(a, 6); a += c;
			c -= b; c ^= Rot(b, 8); b += a;
			a -= c; a ^= Rot(c, 16); c += b;
			b -= a; b ^= Rot(a, 19); a += c;
			c -= b; c ^= Rot(b, 4); b += a;
		}
	}

	/// <summary>
	/// Only c is returned; a and b are intermediate state.
	/// </summary>
	private static uint Final(uint a, uint b, uint c)
	{
		unchecked
		{
			c ^= b; c -= Rot(b, 14);
			a ^= c; a -= Rot(c, 11);
			b ^= a; b -= Rot(a, 25);
			c ^= b; c -= Rot(b, 16);
			a ^= c; a -= Rot(c, 4);
			b ^= a; b -= Rot(a, 14);
			c ^= b; c -= Rot(b, 24);
			return c;
		}
	}

	public static uint HashUint(uint kx)
	{
		unchecked
		{
			uint a = Init + (1u << 2), b = a, c = a;
			a += kx;
			return Final(a, b, c);
		}
	}

	public static uint HashUint2(uint kx, uint ky)
	{
		unchecked
		{
			uint a = Init + (2u << 2), b = a, c = a;
			b += ky;
			a += kx;
			return Final(a, b, c);
		}
	}

	public static uint HashUint3(uint kx, uint ky, uint kz)
	{
		unchecked
		{
			uint a = Init + (3u << 2), b = a, c = a;
			c += kz;
			b += ky;
			a += kx;
			return Final(a, b, c);
		}
	}

	public static uint HashUint4(uint kx, uint ky, uint kz, uint kw)
	{
		unchecked
		{
			uint a = Init + (4u << 2), b = a, c = a;
			a += kx;
			b += ky;
			c += kz;
			// Three state words cannot take four keys at once, so the first three are mixed before
			// the fourth is added to a.
			Mix(ref a, ref b, ref c);
			a += kw;
			return Final(a, b, c);
		}
	}

	public static uint Bits(float f) => new FloatBits { F = f }.U;

	/// <summary>
	/// Dividing by the maximum uint maps 0 to 0.0 and 0xFFFFFFFF to exactly 1.0, inclusive at both
	/// ends.
	/// </summary>
	public static double UintToFloatIncl(uint n) => n / (double)0xFFFFFFFFu;

	public static double FloatToFloat(float k) => UintToFloatIncl(HashUint(Bits(k)));

	public static double Float2ToFloat(float x, float y) => UintToFloatIncl(HashUint2(Bits(x), Bits(y)));

	public static double Float3ToFloat(float x, float y, float z) => UintToFloatIncl(HashUint3(Bits(x), Bits(y), Bits(z)));

	public static double Float4ToFloat(float x, float y, float z, float w) => UintToFloatIncl(HashUint4(Bits(x), Bits(y), Bits(z), Bits(w)));

	public static Vec4 FloatToFloat3(float k) => new(FloatToFloat(k), Float2ToFloat(k, 1f), Float2ToFloat(k, 2f), 0);

	public static Vec4 Float2ToFloat3(float x, float y) => new(Float2ToFloat(x, y), Float3ToFloat(x, y, 1f), Float3ToFloat(x, y, 2f), 0);

	public static Vec4 Float3ToFloat3(float x, float y, float z) => new(Float3ToFloat(x, y, z), Float4ToFloat(x, y, z, 1f), Float4ToFloat(x, y, z, 2f), 0);

	/// <summary>
	/// The components come from rotated key orders instead of extra constants; W is always 0.
	/// </summary>
	public static Vec4 Float4ToFloat3(float x, float y, float z, float w) => new(Float4ToFloat(x, y, z, w), Float4ToFloat(z, x, w, y), Float4ToFloat(w, z, y, x), 0);

	/// <summary>
	/// The cast to uint keeps the bit pattern, so -1 hashes as 0xFFFFFFFF.
	/// </summary>
	private static double U2(int x, int y) => UintToFloatIncl(HashUint2((uint)x, (uint)y));

	private static double U3(int x, int y, int z) => UintToFloatIncl(HashUint3((uint)x, (uint)y, (uint)z));

	private static double U4(int x, int y, int z, int w) => UintToFloatIncl(HashUint4((uint)x, (uint)y, (uint)z, (uint)w));

	public static Vec4 Int2ToFloat2(int x, int y) => new(U2(x, y), U3(x, y, 1), 0, 0);

	public static Vec4 Int2ToFloat3(int x, int y) => new(U2(x, y), U3(x, y, 1), U3(x, y, 2), 0);

	public static Vec4 Int3ToFloat3(int x, int y, int z) => new(U3(x, y, z), U4(x, y, z, 1), U4(x, y, z, 2), 0);

	public static Vec4 Int4ToFloat3(int x, int y, int z, int w) => new(U4(x, y, z, w), U4(z, x, w, y), U4(w, z, y, x), 0);

	/// <summary>
	/// Each component hashes a different rotation of (x, y, z, w).
	/// </summary>
	public static Vec4 Int4ToFloat4(int x, int y, int z, int w) => new(U4(x, y, z, w), U4(w, x, y, z), U4(z, w, x, y), U4(y, z, w, x));
}
