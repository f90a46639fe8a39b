// Stand-in for the renderer's API (Eltador.RendererApi): material and texture parameters.
namespace Eltador.RendererApi
{
    public enum MaterialType { Default, Grass, Fabric, Water, ClearCoat, Glass }

    public enum GrassTextureType { Grass, Carpet }

    public struct GrassParams
    {
        public GrassTextureType textureType;
    }

    public struct MaterialParameter
    {
        public MaterialType materialType;
        public GrassParams grassParams;
        public float roughness, specular, emissiveStrength;

        public static MaterialParameter Default => new() { roughness = 0.5f, specular = 0.5f };
    }

    /// <summary>The textures of a material; the module only passes it through.</summary>
    public struct TextureParams
    {
        public static TextureParams Default => default;
    }
}
