using Eltador.Assets.Modification;
using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// A transform operation tagged with its renderer instance. WasPlaceholder stays settable after
/// creation.
/// </summary>
public record RendererTransformOperation : TransformOperation
{
    /// <summary>
    /// Obtains the renderer instance id of the placed asset.
    /// </summary>
    public RendererInstanceId RendererInstanceId { get; init; }

    /// <summary>
    /// Obtains or sets a value indicating whether the transformed item was a placeholder.
    /// </summary>
    public bool WasPlaceholder { get; set; }
}
