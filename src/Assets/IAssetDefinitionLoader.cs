namespace Eltador.Assets;

/// <summary>
///   Loads asset definitions from the provided asset source.
/// </summary>
public interface IAssetDefinitionLoader
{
    /// <summary>
    ///    Gets the asset definition for the provided asset ID.
    /// </summary>
    /// <param name="assetId"> The ID of the asset to load.</param>
    /// <param name="targetRevision"> If specified, this revision will be loaded. If set to <c>-1</c> (default), the most recent revision is loaded.</param>
    /// <param name="cancellationToken"> The cancellation token to use.</param>
    /// <returns> The <see cref="AssetDefinition" /> for the provided asset ID.</returns>
    Task<AssetDefinition> GetDefinitionAsync(Guid assetId, int targetRevision = -1, CancellationToken cancellationToken = default);
}
