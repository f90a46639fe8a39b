/*
 * Controls interaction with placed assets in the renderer: it reports the active tool,
 * pending-change, placement, customization and transformation flags and the distribution state
 * with change notification, looks up pending operations per instance, and places, customizes,
 * deletes and replaces assets. ApplyCadChanges and GetAssetsInPendingChanges both work on an
 * exported model instance.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.Assets.Modification;
using Eltador.BasicTypes;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldExport;

namespace Eltador.RendererAssetLibrary;

public interface IRendererAssetInteractionController : INotifyPropertyChanged
{
    AssetInteractionTool ActiveTool { get; }
    bool HasPendingChanges { get; }
    bool IsPlacingSingleAsset { get; }
    bool IsCustomizing { get; }

    IAssetOperation? GetPendingOperation(RendererInstanceId instanceId);
    IEnumerable<EntityPath> GetAssetsInPendingChanges(ExportedModelInstance geometry);

    RendererInstanceId PlaceAsset(AssetPlacementDefinition definition, PlaceholderTransformation placeholderTransformation);

    void CustomizeAssets(IEnumerable<RendererInstanceId> instances, PlacedAssetCustomizations? customizations);
    /// <summary>
    /// This overload takes several groups, each pairing instances with an optional customization.
    /// </summary>
    void CustomizeAssets(IEnumerable<(IEnumerable<RendererInstanceId>, PlacedAssetCustomizations?)> values);

    void DeleteEntities(IEnumerable<RendererInstanceId> entities);

    IEnumerable<RendererInstanceId> ReplaceEntities(IEnumerable<RendererInstanceId> entities, AssetPlacementDefinition definition);

    bool IsTransformationToolActive { get; }

    AssetDistributionState AssetDistributionState { get; }

    void ApplyCadChanges(ExportedModelInstance geometry);
}
