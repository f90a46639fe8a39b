// Stand-in for the loading program's CAD asset placement controller: raises the placement events it is told of.
using Eltador.Assets;
using Eltador.Assets.Placement;

namespace Eltador.Stubs.Host;

public class StandInAssetPlacementController : IAssetPlacementController
{
    public event EventHandler<AssetPlacementEventArgs>? AssetPlacementStarted;
    public event EventHandler<AssetPlacementCompletionEventArgs>? AssetPlacementEnded;

    /// <summary>The assets placed so far: id, source and placement mode.</summary>
    public List<(Guid AssetId, AssetSourceType Source, string Mode)> PlacedAssets { get; } = new();

    public void BeginAssetPlacement(AssetPlacementEventArgs e) => AssetPlacementStarted?.Invoke(this, e);

    public void OnAssetPlaced(Guid assetId, AssetSourceType assetSource, string placementMode) => PlacedAssets.Add((assetId, assetSource, placementMode));

    public void OnAssetPlaced(AssetPlacementEventArgs e) => OnAssetPlaced(e.Definition.Id, e.AssetSource, e.PlacementMode.GetType().Name);

    public void EndAssetPlacement(bool returnToAssetSelection, bool hasLeftPlacementMode)
        => AssetPlacementEnded?.Invoke(this, new AssetPlacementCompletionEventArgs(returnToAssetSelection, hasLeftPlacementMode));
}
