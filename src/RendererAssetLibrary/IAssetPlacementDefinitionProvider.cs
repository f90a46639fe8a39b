using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary
{
    /// <summary>
    /// Represents a provider to request asset data for the given instance id.
    /// </summary>
    public interface IAssetPlacementDefinitionProvider
    {
        /// <summary>
        /// Raised when a definition becomes available after an earlier request returned null, so
        /// callers can update.
        /// </summary>
        event EventHandler<AssetPlacementDefinitionEventArgs> AssetDefinitionLateLoaded;

        /// <summary>
        /// Requests the asset information of the given instance id.
        /// </summary>
        /// <returns>The asset information if found; null otherwise.</returns>
        Task<AssetPlacementDefinition?> GetAssetDefinitionAsync(RendererInstanceId instanceId, CancellationToken cancellationToken = default);
    }
}
