namespace Eltador.Assets;

/// <summary>
///   Provides functionality to load asset packages from disk.
/// </summary>
public interface IAssetPackageLoader
{
    /// <summary>
    ///   Loads the asset packages of the specified assets.
    /// </summary>
    /// <param name="assetIds">The assets to load.</param>
    /// <param name="cancellationToken">A token to cancel the loading process.</param>
    AssetLoadingResult LoadPackages(ICollection<Guid> assetIds, CancellationToken cancellationToken = default);
}
