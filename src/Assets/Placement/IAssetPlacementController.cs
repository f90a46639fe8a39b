using Eltador.Assets;

namespace Eltador.Assets.Placement;

/// <summary>
/// Provides logic that controls an asset placement process.
/// </summary>
public interface IAssetPlacementController
{
    /// <summary>
    /// Event that is raised when a placement has started.
    /// </summary>
    event EventHandler<AssetPlacementEventArgs> AssetPlacementStarted;

    /// <summary>
    /// Event that is raised when a placement has ended.
    /// </summary>
    event EventHandler<AssetPlacementCompletionEventArgs> AssetPlacementEnded;

    /// <summary>
    /// Information about the placement is passed.
    /// </summary>
    /// <param name="e">Arguments about the current placement process.</param>
    void BeginAssetPlacement(AssetPlacementEventArgs e);

    /// <summary>
    /// Gets called when there has been an attempt to place an asset.
    /// </summary>
    /// <param name="assetId">The identifier of the asset.</param>
    /// <param name="assetSource">The source of ther asset. i.e. local or remote</param>
    /// <param name="placementMode">Advanced placement mode. i.e. by clicking or by coordinates</param>
    void OnAssetPlaced(Guid assetId, AssetSourceType assetSource, string placementMode);

    /// <summary>
    /// Overload that reports a placement using the full placement arguments instead of separate id,
    /// source and mode values.
    /// </summary>
    void OnAssetPlaced(AssetPlacementEventArgs e);

    /// <summary>
    /// Informs the controller that the current placement process has ended.
    /// </summary>
    void EndAssetPlacement(bool returnToAssetSelection, bool hasLeftPlacementMode);
}
