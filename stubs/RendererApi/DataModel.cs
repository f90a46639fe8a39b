// Stand-in for the renderer's API (Eltador.RendererApi.DataModel): geometry sent to the renderer.
using GlmSharp;

namespace Eltador.RendererApi.DataModel
{
    /// <summary>Outline mesh of a placeholder: vertices and triangle indices into them.</summary>
    public class PlaceholderData
    {
        public List<vec3> Vertices { get; } = new();
        public int NumIndices { get; set; }
        public List<IndexCollector> IndexCollectors { get; } = new();
    }

    /// <summary>One group of triangle indices; -1 leaves material and part unassigned.</summary>
    public class IndexCollector(int materialId, int partId)
    {
        public int MaterialId { get; } = materialId;
        public int PartId { get; } = partId;
        public List<int> Indices { get; } = new();
    }

    /// <summary>Triangle mesh of a model.</summary>
    public class ModelGeometry
    {
        public List<vec3> Vertices { get; } = new();
        public List<int> Indices { get; } = new();
    }
}
