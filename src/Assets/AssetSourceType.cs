namespace Eltador.Assets;

/// <summary>
/// Describes sources of asset data.
/// </summary>
[Serializable]
public enum AssetSourceType
{
    /// <summary>
    ///     Describes an asset source from a remote server.
    /// </summary>
    REMOTE = 0,

    /// <summary>
    ///     Describes an asset source from local disk.
    /// </summary>
    LOCAL = 1
}
