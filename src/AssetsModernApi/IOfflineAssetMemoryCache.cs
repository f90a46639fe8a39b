namespace Eltador.AssetsModernApi;

/// <summary>
/// In-memory cache of offline asset data.
/// </summary>
public interface IOfflineAssetMemoryCache
{
    /// <summary>
    /// Clears the in-memory cache of the offline assets. Therefore, forcing a recalculation of the offline assets.
    /// </summary>
    void Invalidate();
}
