using System.Threading.Tasks;
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Contains data necessary for the handling of the context menu actions regarding an single placed asset.
/// </summary>
public readonly struct ContextMenuAssetData
{
    /// <summary>
    /// Obtains the renderer instance id of the associated model node.
    /// </summary>
    public RendererInstanceId InstanceId { get; init; }

    /// <summary>
    /// Obtains the asset placement definition.
    /// </summary>
    public Task<AssetPlacementDefinition> AssetPlacementTask { get; init; }
}
