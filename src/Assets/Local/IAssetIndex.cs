using Eltador.Assets;

namespace Eltador.Assets.Local;

/// <summary>
/// An index of local assets that are backed by a folder structure on the local hard drive.
/// </summary>
public interface IAssetIndex
{

    /// <summary>
    /// Gets a value indicating whether the file system watcher requires a refresh. A refresh is required when there are accumulated errors.
    /// </summary>
    public bool NeedsRefresh { get; }

    /// <summary>
    /// Gets the source directory of the asset index.
    /// </summary>
    string SourceDirectory { get; }

    /// <summary>
    /// Gets a value indicating whether the file system watcher is actively tracking changes or not.
    /// </summary>
    bool IsActive { get; }

    /// <summary>
    /// Event raised when any changes were recognized by the <see cref="Watcher"/>.
    /// This causes the index to be rebuilt.
    /// </summary>
    event EventHandler<EventArgs> AssetsChanged;

    /// <summary>
    /// Event raised when an asset changed. This may be a newly added asset or some changed metadata on an asset.
    /// </summary>
    event EventHandler<AssetChangedEventArgs> AssetChanged;

    /// <summary>
    /// Gets a queryable collection of definition heads for the local asset library.
    /// </summary>
    /// <returns>An <see cref="IQueryable"/> containing the asset identifiers and definition heads.</returns>
    Task<IQueryable<KeyValuePair<Guid, AssetDefinitionHead>>> GetQueryableDefinitionHeadsAsync();

    /// <summary>
    /// Gets the path to the definition for the specified asset.
    /// </summary>
    /// <param name="identifier">The identifier of the asset.</param>
    /// <returns>The path to the .asset file.</returns>
    Task<string> GetAssetDefinitionPathAsync(Guid identifier);

    /// <summary>
    /// Gets the path to the asset data for the specified asset.
    /// </summary>
    /// <param name="identifier">The identifier of the asset.</param>
    /// <returns>The path to the asset data folder.</returns>
    Task<string> GetAssetDataPathAsync(Guid identifier);

    /// <summary>
    /// Recalculates the index using the latest changes for affected assets, such as their metadata, tags, etc.
    /// </summary>
    void ForceRefresh();

    /// <summary>
    /// Starts tracking changes in the associated source directory.
    /// </summary>
    void StartTrackingChanges();

    /// <summary>
    /// Stops tracking changes in the associated source directory.
    /// </summary>
    void StopTrackingChanges();
}
