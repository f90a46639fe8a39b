using System.ComponentModel;

namespace Eltador.Assets;

/// <summary>
///     Provides state information about the source of the asset library.
/// </summary>
public interface IAssetLibrarySourceState : INotifyPropertyChanged
{
    /// <summary>
    /// Gets a value indicating whether the asset providers may be configured. If this value is <c>false</c>.
    /// Most likely the underlying provider's configuration has been deployed by an administrator.
    /// </summary>
    bool CanChangeAssetLibrarySourceConfiguration { get; }

    /// <summary>
    /// Gets a value indicating whether the legacy offline assets are used. If this is <c>false</c>, the local live assets will be used instead.
    /// </summary>
    bool UseLegacyOfflineAssets { get; }

    /// <summary>
    /// Event that is raised when the library source provider's configuration has changed.
    /// </summary>
    event EventHandler<AssetSourceEventArgs> LibrarySourceConfigurationChanged;
}
