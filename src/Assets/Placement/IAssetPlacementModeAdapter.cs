namespace Eltador.Assets.Placement;

/// <summary>
/// Describes desktop-side logic for adapting a placement mode text.
/// </summary>
public interface IAssetPlacementModeAdapter
{
    /// <summary>
    /// Gets the string to be displayed for the given placement mode.
    /// </summary>
    /// <param name="placementMode">The current asset placement mode</param>
    /// <returns>The string to be displayed for the given placement mode</returns>
    string GetDisplayText(AssetPlacementMode placementMode);
}
