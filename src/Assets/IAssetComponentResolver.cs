namespace Eltador.Assets;

/// <summary>
/// Resolves the asset components matching a source type, so that remote and local sources each get
/// their own query provider, definition loader, package loader and file provider.
/// </summary>
public interface IAssetComponentResolver
{
    /// <summary>
    ///    Resolves the asset definition query provider.
    /// </summary>
    /// <param name="sourceType"> The type of the asset source.</param>
    /// <returns> The resolved asset definition query provider.</returns>
    public IAssetDefinitionQueryProvider ResolveAssetDefinitionQueryProvider(AssetSourceType sourceType);

    /// <summary>
    ///   Resolves the asset definition loader.
    /// </summary>
    /// <param name="sourceType"> The type of the asset source.</param>
    /// <returns> The resolved asset definition loader.</returns>
    public IAssetDefinitionLoader ResolveAssetDefinitionLoader(AssetSourceType sourceType);

    /// <summary>
    ///   Resolves the asset package loader.
    /// </summary>
    /// <param name="sourceType"> The type of the asset source.</param>
    /// <returns> The resolved asset package loader.</returns>
    public IAssetPackageLoader ResolveAssetPackageLoader(AssetSourceType sourceType);

    /// <summary>
    ///     Resolves the asset file provider.
    /// </summary>
    /// <param name="sourceType"> The type of the asset source.</param>
    /// <returns> The resolved asset file provider.</returns>
    public IAssetFileProvider ResolveAssetFileProvider(AssetSourceType sourceType);
}
