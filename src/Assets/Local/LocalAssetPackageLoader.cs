namespace Eltador.Assets.Local;

/// <summary>
/// Checks that the packages of its file provider's assets are on disk: an asset whose package file is found
/// counts as loaded, any other as failed.
/// </summary>
public class LocalAssetPackageLoader : IAssetPackageLoader
{
    private readonly LocalAssetFileProvider _fileProvider;

    public LocalAssetPackageLoader(LocalAssetFileProvider fileProvider)
    {
        _fileProvider = fileProvider;
    }

    public AssetLoadingResult LoadPackages(ICollection<Guid> assetIds, CancellationToken cancellationToken = default)
    {
        var loaded = new List<Guid>();
        var failed = new List<Guid>();
        foreach (var id in assetIds)
        {
            cancellationToken.ThrowIfCancellationRequested();
            (_fileProvider.TryGetFilePath(id, out var path) && path is not null ? loaded : failed).Add(id);
        }
        return new AssetLoadingResult(loaded, failed);
    }
}
