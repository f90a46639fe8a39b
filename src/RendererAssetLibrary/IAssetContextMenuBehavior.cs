using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Context menu actions check their Can methods before running the matching action.
/// </summary>
public interface IAssetContextMenuBehavior
{
    /// <summary>
    /// Returns important data of last hovered asset.
    /// </summary>
    ContextMenuAssetData GetLastHoveredAssetData();
        
    /// <summary>
    /// Determines whether any asset or placeholder can be selected
    /// </summary>
    bool CanExecuteSelectionCommands(RendererInstanceId instanceId);

    /// <summary>
    /// Determines whether matching instances can be selected
    /// </summary>
    bool CanSelectMatchingInstances(ContextMenuAssetData assetData);

    /// <summary>
    /// Selects matching instances of an asset
    /// </summary>
    /// <param name="asset">Asset definition</param>
    void SelectMatchingInstances(AssetPlacementDefinition asset);
        
    /// <summary>
    /// Determines whether an asset selection is not empty
    /// </summary>
    bool CanDeleteSelectedAssets(RendererInstanceId instanceId);

    /// <summary>
    /// Deletes the selected assets
    /// </summary>
    void DeleteSelectedAssets();
}
