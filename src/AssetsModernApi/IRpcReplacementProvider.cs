namespace Eltador.AssetsModernApi;

/// <summary>
/// Provides downloading functions for resimulated rpc assets.
/// </summary>
public interface IRpcReplacementProvider
{
    /// <summary>
    /// Downloads all resimulated assets of a given <see cref="IEnumerable{Guid}"/>
    /// </summary>
    /// <param name="assets">All Asset Ids that should be downloaded.</param>
    /// <returns>A <see cref="Tuple{T1, T2}"/> of all successfully downloaded ands all Ids that could not be downloaded.</returns>
    Task<(Guid[] successfulGuids, Guid[] failedGuids)> DownloadRpcReplacementsToCacheAsync(IEnumerable<Guid> assets, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the backend caches path to resimulated asset.
    /// This path should only be used after <see cref="DownloadRpcReplacementsToCacheAsync"/>.
    /// </summary>
    /// <returns>Path to the resimulated asset model inside the local cache.</returns>
    string GetPathToCachedAssetModel(Guid asset);
}
