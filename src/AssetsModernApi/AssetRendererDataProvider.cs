/*
 * Puts the renderer packages of server asset variants on disk and maps each variant to its asset.
 * DownloadAssetsToCacheAsync asks the query executor which asset each variant belongs to, fetches
 * each asset's package once and records the variant-to-asset pairs. The path methods use that map
 * later, falling back to the variant id for a variant never downloaded.
 */
using System.Collections.Concurrent;
using Eltador.Assets;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.Network;
using Eltador.Renderer;
using Asset = Eltador.FileFormats.AssetFormat.Asset;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Downloads the renderer data (package) of server assets into the package cache, "{asset id}.gzip" in
/// <see cref="AssetEnvironment.PackageDataDirectory"/>, and remembers which asset each variant belongs to.
/// </summary>
public class AssetRendererDataProvider : IAssetRendererDefinitionProvider
{
    private readonly IAssetQueryExecutor _assetQueryExecutor;
    private readonly IHttpProvider _httpProvider;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly AssetEnvironment _assetEnvironment;
    private readonly AssetLoader _assetLoader;
    private readonly ILogger _logger;
    /// <summary>
    /// Filled only by successful downloads and never cleared, so variants from earlier calls still
    /// resolve.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Guid> _assetIdsByVariant = new();

    public AssetRendererDataProvider(IAssetQueryExecutor assetQueryExecutor, IHttpProvider httpProvider, IFileSystemProvider fileSystemProvider,
        AssetEnvironment assetEnvironment, AssetLoader assetLoader, ILogger logger)
    {
        _assetQueryExecutor = assetQueryExecutor;
        _httpProvider = httpProvider;
        _fileSystemProvider = fileSystemProvider;
        _assetEnvironment = assetEnvironment;
        _assetLoader = assetLoader;
        _logger = logger;
    }

    public Guid? FindAssetId(AssetModelKey modelKey) => _assetIdsByVariant.TryGetValue(modelKey.VariantId, out var assetId) ? assetId : null;

    public async Task<IAssetRendererDataProvider.AssetDownloadResult> DownloadAssetsToCacheAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
    {
        var ids = variantIds.ToArray();
        var succeeded = new Dictionary<Guid, Guid>();
        _fileSystemProvider.CreateDirectory(_assetEnvironment.PackageDataDirectory);
        // Grouping by asset means variants that share an asset cause one download, from the first
        // entry's package address.
        foreach (var asset in (await _assetQueryExecutor.QueryRendererDataAsync(ids, cancellationToken).ConfigureAwait(false)).GroupBy(r => r.AssetGuid))
        {
            var path = PackagePath(asset.Key);
            try
            {
                // An existing file counts as the cached package and is not fetched again.
                if (!_fileSystemProvider.Exists(path))
                {
                    using var response = await _httpProvider.GetAsync(new Uri(asset.First().PackageUrl!), cancellationToken).ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                    _fileSystemProvider.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
                }
                foreach (var variant in asset)
                {
                    _assetIdsByVariant[variant.VariantGuid] = asset.Key;
                    succeeded[variant.VariantGuid] = asset.Key;
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // The asset's variants stay out of the succeeded list and so end up failed.
                // Cancellation is not caught and ends the whole call.
                _logger.LogException(e, $"Could not download the renderer data of asset {asset.Key}");
            }
        }
        // Failed holds every requested id without a success, including variants for which the
        // query returned nothing.
        return new IAssetRendererDataProvider.AssetDownloadResult(succeeded, ids.Where(id => !succeeded.ContainsKey(id)).ToArray());
    }

    /// <summary>
    /// For an unmapped variant the file name is the variant id, e.g. "{variant id}.gzip".
    /// </summary>
    public string GetPathToCachedAssetRendererData(AssetModelKey modelKey) => PackagePath(FindAssetId(modelKey) ?? modelKey.VariantId);

    public string GetPathToCachedAssetGltfModel(AssetModelKey modelKey)
        => Path.Combine(_assetEnvironment.PackageDataDirectory, $"{FindAssetId(modelKey) ?? modelKey.VariantId}.glb");

    /// <summary>
    /// Reads the asset's cached package and keeps only its materials, in a new Asset with the same
    /// id.
    /// </summary>
    public Asset GetAssetRendererDefinition(Guid assetId, AssetSourceType source)
        => new() { Id = assetId, Materials = _assetLoader.LoadAssetPackage(PackagePath(assetId), assetId, assetId).Materials };

    /// <summary>
    /// Definitions sit in one folder per source, named by the enum value's text.
    /// </summary>
    public string GetPathToCachedAssetRendererDefinition(Guid assetId, AssetSourceType source)
        => Path.Combine(_assetEnvironment.MetaDataDirectory, source.ToString(), $"{assetId}.asset.rb");

    private string PackagePath(Guid assetId) => Path.Combine(_assetEnvironment.PackageDataDirectory, $"{assetId}.gzip");
}
