using Eltador.Assets.Modification;
using Eltador.Renderer;
using GlmSharp;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Represents a modification to a placed asset instance.
/// </summary>
public interface ISpatialOperation : IAssetOperation
{
    /// <summary>
    /// Identifies the instance and its target transformation.
    /// </summary>
    RendererInstanceId RendererInstanceId { get; }
    dmat4 Transformation { get; }
}
