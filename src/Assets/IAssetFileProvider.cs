namespace Eltador.Assets;

/// <summary>
///   Provides access to asset files.
/// </summary>
public interface IAssetFileProvider
{
    /// <summary>
    ///   Asynchronously gets the path to the asset file with the specified identifier.
    ///   In case of a remote asset source, the asset may be downloaded.
    /// </summary>
    /// <param name="identifier">The identifier of the asset to get.</param>
    /// <returns>The path to the asset or <c>null</c> if no file could be obtained.</returns>
    Task<string> GetFilePathAsync(Guid identifier);

    /// <summary>
    ///   Attempts synchronously to get a path to the asset file with the specified identifier.
    ///   Returns <c>false</c> if no file path is immediately available.
    /// </summary>
    /// <param name="identifier">The identifier of the asset to get.</param>
    /// <param name="assetFilePath">The asset file path or <c>null</c> if no file is available or currently downloading.</param>
    /// <returns><c>true</c> if the file path was available immediately or the attempt failed.<c>false</c> if the file needs to be downloaded.</returns>
    bool TryGetFilePath(Guid identifier, out string assetFilePath);
}
