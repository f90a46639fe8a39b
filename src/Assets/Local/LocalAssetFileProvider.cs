using Eltador.FileSystem;

namespace Eltador.Assets.Local;

/// <summary>
/// Finds the package file ("{id}.avm" in the asset's data folder) of assets in the local asset index,
/// or in the index it is built over. Nothing is downloaded: a path is known at once or not at all.
/// </summary>
public class LocalAssetFileProvider : IAssetFileProvider
{
    private readonly IAssetIndex _assetIndex;
    private readonly IFileSystemProvider _fileSystemProvider;

    public LocalAssetFileProvider(LocalAssetIndex assetIndex, IFileSystemProvider fileSystemProvider) : this((IAssetIndex)assetIndex, fileSystemProvider)
    {
    }

    internal LocalAssetFileProvider(IAssetIndex assetIndex, IFileSystemProvider fileSystemProvider)
    {
        _assetIndex = assetIndex;
        _fileSystemProvider = fileSystemProvider;
    }

    public async Task<string> GetFilePathAsync(Guid identifier)
    {
        try
        {
            var path = Path.Combine(await _assetIndex.GetAssetDataPathAsync(identifier).ConfigureAwait(false), $"{identifier}.avm");
            return _fileSystemProvider.Exists(path) ? path : null!;
        }
        catch (KeyNotFoundException)
        {
            return null!;
        }
    }

    public bool TryGetFilePath(Guid identifier, out string assetFilePath)
    {
        assetFilePath = GetFilePathAsync(identifier).GetAwaiter().GetResult();
        return true;
    }
}
