// Stand-in for the loading program's asset interaction in the renderer: places placeholders in the asset world and keeps the pending operations.
using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.Assets.Modification;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;

namespace Eltador.Stubs.Host;

public class StandInRendererAssetInteractionController(IEltadorInstance instance, IRendererAssetWorldState worldState, EltadorViewIdManager ids) : ObservableObject, IRendererAssetInteractionController
{
    private readonly Dictionary<RendererInstanceId, IAssetOperation> _pending = new();
    private AssetInteractionTool _activeTool;
    private bool _isPlacingSingleAsset, _isCustomizing, _isTransformationToolActive;
    private AssetDistributionState _distributionState;
    private uint _lastInstanceId;

    public AssetInteractionTool ActiveTool { get => _activeTool; set => SetProperty(ref _activeTool, value); }
    public bool IsPlacingSingleAsset { get => _isPlacingSingleAsset; set => SetProperty(ref _isPlacingSingleAsset, value); }
    public bool IsCustomizing { get => _isCustomizing; set => SetProperty(ref _isCustomizing, value); }
    public bool IsTransformationToolActive { get => _isTransformationToolActive; set => SetProperty(ref _isTransformationToolActive, value); }
    public AssetDistributionState AssetDistributionState { get => _distributionState; set => SetProperty(ref _distributionState, value); }
    public bool HasPendingChanges => _pending.Count > 0;

    public IAssetOperation? GetPendingOperation(RendererInstanceId instanceId) => _pending.GetValueOrDefault(instanceId);

    public IEnumerable<EntityPath> GetAssetsInPendingChanges(ExportedModelInstance geometry) => _pending.Values.OfType<IEntityPathOperation>().Select(o => o.EntityPath).ToList();

    public RendererInstanceId PlaceAsset(AssetPlacementDefinition definition, PlaceholderTransformation placeholderTransformation)
    {
        var key = (AssetModelKey)definition;
        if (!worldState.TryGetPlaceholderModel(key, out var model))
        {
            worldState.AddPlaceholderModel(key, model = new PlaceholderModel(ids.PlaceholderIds.GetId(), definition.ToPlaceholderData()));
            using var scope = instance.BeginApiScope();
            if (scope.TryGetPlaceholderApi(out var api)) api.AddPlaceholderModel(model.Id, model.Data);
        }
        var instanceId = ++_lastInstanceId;
        worldState.AddPlaceholderInstance(model!, instanceId, placeholderTransformation);
        var id = new RendererInstanceId(model!.Id, instanceId, SceneEntityType.Placeholder);
        SetPending(id, new CreateOperation
        {
            Definition = new AssetDefinition { Id = definition.VariantId, Name = definition.Name, Outline = definition.Outline },
            Source = definition.Source, ParametricOptionsData = definition.Customizations!
        });
        return id;
    }

    public void CustomizeAssets(IEnumerable<RendererInstanceId> instances, PlacedAssetCustomizations? customizations)
    {
        foreach (var id in instances)
            SetPending(id, _pending.GetValueOrDefault(id) is CreateOperation create
                ? create with { ParametricOptionsData = customizations?.ParametricOptions! }
                : new TransformOperation { ParametricOptionsData = customizations?.ParametricOptions! });
    }

    public void CustomizeAssets(IEnumerable<(IEnumerable<RendererInstanceId>, PlacedAssetCustomizations?)> values)
    {
        foreach (var (instances, customizations) in values) CustomizeAssets(instances, customizations);
    }

    public void DeleteEntities(IEnumerable<RendererInstanceId> entities)
    {
        foreach (var id in entities) SetPending(id, new DeleteOperation());
    }

    public IEnumerable<RendererInstanceId> ReplaceEntities(IEnumerable<RendererInstanceId> entities, AssetPlacementDefinition definition)
    {
        var replaced = entities.ToList();
        DeleteEntities(replaced);
        return replaced.Select(_ => PlaceAsset(definition, new PlaceholderTransformation { RotationScale = [1, 0, 0, 0, 1, 0, 0, 0, 1], Translation = [0, 0, 0] })).ToList();
    }

    public void ApplyCadChanges(ExportedModelInstance geometry)
    {
        _pending.Clear();
        RaisePropertyChanged(nameof(HasPendingChanges));
    }

    private void SetPending(RendererInstanceId id, IAssetOperation operation)
    {
        _pending[id] = operation;
        RaisePropertyChanged(nameof(HasPendingChanges));
    }
}
