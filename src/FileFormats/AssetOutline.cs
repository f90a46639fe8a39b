using GlmSharp;

namespace Eltador.FileFormats;

/// <summary>
/// The footprint of an asset as a triangle mesh: its points and the indices of their triangles.
/// </summary>
public class AssetOutline
{
    public List<vec3> Points { get; set; } = new();

    public int[] TriangleIndices { get; set; } = [];
}
