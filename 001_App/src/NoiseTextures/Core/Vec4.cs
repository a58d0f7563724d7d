/*
 * A four-component double vector with indexed access, length, dot product and component-wise
 * arithmetic, passed by value. Length and Dot include W, so a nonzero W changes both.
 */
using System;

namespace NoiseTextures.Core;

public struct Vec4
{
	public double X;
	public double Y;
	public double Z;
	public double W;

	public Vec4(double x, double y, double z, double w)
	{
		X = x;
		Y = y;
		Z = z;
		W = w;
	}

	public double this[int i]
	{
		// Any index outside 0 to 3 throws IndexOutOfRangeException, which bounds the loops that
		// index by axis count.
		get => i switch { 0 => X, 1 => Y, 2 => Z, 3 => W, _ => throw new IndexOutOfRangeException() };
		set
		{
			switch (i)
			{
				case 0: X = value; break;
				case 1: Y = value; break;
				case 2: Z = value; break;
				case 3: W = value; break;
				default: throw new IndexOutOfRangeException();
			}
		}
	}

	public double LengthSquared => X * X + Y * Y + Z * Z + W * W;

	public double Length => Math.Sqrt(LengthSquared);

	public static Vec4 operator +(Vec4 a, Vec4 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);

	public static Vec4 operator -(Vec4 a, Vec4 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);

	public static Vec4 operator *(Vec4 a, double s) => new(a.X * s, a.Y * s, a.Z * s, a.W * s);

	public static Vec4 operator /(Vec4 a, double s) => new(a.X / s, a.Y / s, a.Z / s, a.W / s);

	public static Vec4 Floor(Vec4 v) => new(Math.Floor(v.X), Math.Floor(v.Y), Math.Floor(v.Z), Math.Floor(v.W));

	/// <summary>
	/// t = 0 gives a and t = 1 gives b; t is not clamped, so values outside [0,1] extrapolate.
	/// </summary>
	public static Vec4 Mix(Vec4 a, Vec4 b, double t) => a + (b - a) * t;

	public static double Dot(Vec4 a, Vec4 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
}
