namespace Eltador.Assets.Placement;

/// <summary>
/// Provides information on available and default placement modes.
/// </summary>
public interface IAssetPlacementModeProvider
{
    /// <summary>
    /// Gets the available variants for asset placement.
    /// </summary>
    IReadOnlyCollection<AssetPlacementMode> PlacementModes { get; }

    /// <summary>
    /// Gets the default variant for asset placement.
    /// </summary>
    AssetPlacementMode DefaultPlacementMode { get; }
}
