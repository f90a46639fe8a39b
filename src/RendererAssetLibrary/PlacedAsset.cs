using Eltador.Assets.Modification;
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// A create operation that also records the renderer instance and the placeholder transformation
/// used for placement.
/// </summary>
public record PlacedAsset : CreateOperation
{
    /// <summary>
    /// Obtains the renderer instance id of the placed asset.
    /// </summary>
    public RendererInstanceId RendererInstanceId { get; init; }

    /// <summary>
    /// Obtains the placeholder transformation used for the asset placement.
    /// </summary>
    public PlaceholderTransformation PlaceholderTransformation { get; init; }
}
