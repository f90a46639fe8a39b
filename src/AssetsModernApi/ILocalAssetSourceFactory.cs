using System.Diagnostics.CodeAnalysis;
using Eltador.AssetDeployment2.Dto.Assets;
using AssetQueryResult = Eltador.IPagedQueryResult<Eltador.AssetDeployment2.Dto.Assets.AssetResponse>;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Creates local asset sources usable with local-assets (or an any other caller).
/// </summary>
public interface ILocalAssetSourceFactory
{
    /// <summary>
    /// Creates an empty asset source.
    /// </summary>
    /// <returns>An empty asset source.</returns>
    LocalAssetSource FromEmptyResult();

    /// <summary>
    /// Creates a asset source from an offline asset query
    /// </summary>
    /// <returns>The local asset source.</returns>
    LocalAssetSource FromOfflineAssets();

    /// <summary>
    /// Awaits the online query to download and resolve localization before creating a local asset source.
    /// </summary>
    /// <param name="queryTask">The asset query returning a task that may not be completed yet.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The local asset source containing the resolved localization.</returns>
    [SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly",
        Justification =
            "As the definition of this interface comes from a third-party nuget we cannot change it. Solution: Awaiting the task as we always did.")]
    Task<LocalAssetSource> FromQueryAsync(Task<AssetQueryResult> queryTask, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a value indiciating whether a path cointains assets in a legacy format
    /// that shouldn't be read by the user (i.e. updated files).
    /// </summary>
    /// <returns>True if the legacy data was found.</returns>
    bool IsLegacyAssetDirectory(string directory);

    /// <summary>
    /// Tries to load the asset metadata from the specified gzipped json file, including different versions of the
    /// metadata format.
    /// </summary>
    /// <param name="path">The path to the gzip metadata file.</param>
    /// <returns>The asset metadata from the file.</returns>
    AssetResponse[] LoadMetadata(string path);
}
