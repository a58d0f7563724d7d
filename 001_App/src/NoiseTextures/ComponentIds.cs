/*
 * Defines ten read-only Guid values, one per Noise Textures component. Each is built once, when
 * the class is first used, and is shared by every reader.
 */
using System;

namespace NoiseTextures;

// Fixed ids of the Noise Textures components.
internal static class ComponentIds
{
    /// <summary>
    /// Each string must stay unchanged, because a component's id has to match from one load of the
    /// plug-in to the next.
    /// </summary>
    public static readonly Guid NoiseTexture = new("2cef260f-f16c-428d-81b7-1dd647094f40");
    public static readonly Guid VoronoiTexture = new("e00ba738-00ee-40e8-8e28-f1135f2f4ff0");
    public static readonly Guid WhiteNoise = new("c71c5d83-e10d-4a68-bc0d-fde60a0f3793");
    public static readonly Guid GaborTexture = new("ffd1899a-9fe6-49ec-b09d-8b23c6ac3276");
    public static readonly Guid TextureCoordinate = new("5e83ce5e-e692-4af9-9cf8-66b49d8156d0");
    public static readonly Guid WaveTexture = new("d9c1b8ed-ba85-45b6-8b18-3c8a91b172f4");
    public static readonly Guid MagicTexture = new("13136b13-384f-4ca5-b1ce-8c9f9ae99ba5");
    public static readonly Guid GradientTexture = new("69321000-ac0f-4ad9-bb7b-93a8aacbb941");
    public static readonly Guid CheckerTexture = new("3bb5cab4-e694-43f3-b813-7d9f82194bb5");
    public static readonly Guid BrickTexture = new("ba659174-d02e-4b4a-aeb5-d12757b16589");
}
