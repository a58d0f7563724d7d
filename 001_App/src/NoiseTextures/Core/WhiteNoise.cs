/*
 * Turns a coordinate into a repeatable pseudo-random value, and optionally a color, by hashing the
 * components the dimension count uses: D1 hashes only w, D2 hashes x and y, D4 hashes all four,
 * and anything else hashes x, y and z. Inputs are narrowed to float first.
 */
namespace NoiseTextures.Core;

public static class WhiteNoise
{
    public static double Evaluate(
        Dimensions dims,
        Vec4 vector,
        double w,
        int seed,
        bool wantColor,
        out Vec4 color)
    {
        float x = (float)vector.X;
        float y = (float)vector.Y;
        float z = (float)vector.Z;
        float ww = (float)w;

        double val;
        switch (dims)
        {
            case Dimensions.D1:
                val = Hash.FloatToFloat(ww);
                color = wantColor ? Hash.FloatToFloat3(ww) : default;
                break;

            case Dimensions.D2:
                val = Hash.Float2ToFloat(x, y);
                color = wantColor ? Hash.Float2ToFloat3(x, y) : default;
                break;

            case Dimensions.D4:
                val = Hash.Float4ToFloat(x, y, z, ww);
                color = wantColor ? Hash.Float4ToFloat3(x, y, z, ww) : default;
                break;

            default: // 3D
                val = Hash.Float3ToFloat(x, y, z);
                color = wantColor ? Hash.Float3ToFloat3(x, y, z) : default;
                break;
        }

        // A zero seed keeps the plain hash. Any other seed rehashes the value's bits with the
        // seed; red then takes that value, while green and blue are rehashed with tags 1 and 2.
        if (seed == 0) return val;

        uint seedU = (uint)seed;

        uint valBits = Hash.Bits((float)val);
        val = Hash.UintToFloatIncl(Hash.HashUint2(valBits, seedU));

        if (wantColor)
        {
            uint cY = Hash.Bits((float)color.Y);
            uint cZ = Hash.Bits((float)color.Z);
            color = new Vec4(
                val,
                Hash.UintToFloatIncl(Hash.HashUint3(cY, seedU, 1)),
                Hash.UintToFloatIncl(Hash.HashUint3(cZ, seedU, 2)),
                0);
        }

        return val;
    }
}
