/*
 * Value struct bundling a distance, two Vec4 fields, W, a radius and a cell id.
 */
namespace NoiseTextures.Core;

public struct VoronoiResult
{
	public double Distance;
	public Vec4 Color;
	public Vec4 Position;
	public double W;
	public double Radius;
	public int CellId;
}
