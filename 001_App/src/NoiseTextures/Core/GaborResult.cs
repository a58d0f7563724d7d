/*
 * Mutable value struct of three doubles; its default instance has every field zero.
 */
namespace NoiseTextures.Core;

public struct GaborResult
{
	public double Value;
	public double Phase;
	public double Intensity;
}
