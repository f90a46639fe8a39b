using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.Renderer;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Resolves and caches renderer data for assets by their model key or variant ids.
/// </summary>
public interface IAssetRendererDataProvider
{
    /// <summary>
    /// Attempts to find the asset id for some asset model key entirely from the local data.
    /// </summary>
    Guid? FindAssetId(AssetModelKey modelKey);

    /// <summary>
    /// For a collection of known variant Ids, checks for their availability in the cache,
    /// downloads them from the asset server and caches them in appdata to prepare for using the data in the file store.
    /// </summary>
    /// <param name="variantIds">Known variant ids.</param>
    /// <param name="cancellationToken">A cancellation token for aborting the async I/O.</param>
    /// <returns>The <see cref="AssetDownloadResult"/> mapping from variantId -> assetId and listing the failed variants.</returns>
    Task<AssetDownloadResult> DownloadAssetsToCacheAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Constructs the full path to the cached renderer data file (.gzip) of a specific asset.
    /// This doesn't perform any IO and won't verify that the file exists.
    /// </summary>
    /// <returns>The path to the file when it has already been cached.</returns>
    string GetPathToCachedAssetRendererData(AssetModelKey modelKey);

    /// <summary>
    /// Constructs the full path to the cached gltf model file (.glb) of a specific asset. The model data is a compressed json format.
    /// This doesn't perform any IO and won't verify that the model exists.
    /// </summary>
    /// <returns>The path to the file when it has already been cached.</returns>
    string GetPathToCachedAssetGltfModel(AssetModelKey modelKey);

    /// <summary>
    /// The <see cref="AssetDownloadResult"/> is a dto returned by <see cref="IAssetRendererDataProvider.DownloadAssetsToCacheAsync"/>
    /// </summary>
    /// <param name="Succeeded">
    /// A collection of asset ids and their variant id which must be present in the cache afer calling the method.
    /// This map always contains fully matched associations.
    /// </param>
    /// <param name="Failed">
    /// A list of variants for which no asset could be associated, due to some errors.
    /// The likely cause is a failed download.
    /// </param>
    public sealed record AssetDownloadResult(IDictionary<Guid, Guid> Succeeded, Guid[] Failed);
}
