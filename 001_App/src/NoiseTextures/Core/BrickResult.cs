/*
 * Mutable value struct holding two doubles and an integer id, copied on assignment.
 */
namespace NoiseTextures.Core;

public struct BrickResult
{
	public double Tint;
	public double Mortar;
	public int BrickId;
}
