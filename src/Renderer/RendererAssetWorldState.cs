/*
 * Keeps a client-side record of the asset models, RPC replacement models, model instances and
 * placeholders sent to the renderer, and mirrors selectable instances into one renderer entity
 * group. Asset and RPC models are registered first, and instances can only be added for registered
 * models; each instance is stored with its transform and read-only flag and then added to the
 * entity group through WithEntityGroupApi, which throws when the API is unavailable or fails.
 * Placeholder models are stored by asset key with reverse maps from model id to key and from
 * instance id to model id, while placeholder transforms are read back from the renderer. Removals
 * collect instance ids into a shared set and raise ModelInstancesRemoved once, either at once or
 * when the last scope from BeginEditingScope is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using Eltador.Assets;
using Eltador.ExtensionMethods;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.Renderer;

/// <summary>
/// The implementation of the <see cref="IRendererAssetWorldState"/> relies on the methods and classes which are provided by the client.
/// The state can change over time and user input and is synchronized with the renderer so rendering can take place.
/// </summary>
public class RendererAssetWorldState : IRendererAssetWorldState
{
    /// <summary>
    /// The single entity group that receives all selectable instances; it is created when the
    /// instance starts and is recreated by ClearAllAssetInstances.
    /// </summary>
    public const int EntityGroupId = (int)EntityGroupIds.Assets;
    /// <summary>
    /// Set only while UpdatePlaceholderInstance removes and re-adds an instance, so that pair of
    /// calls does not report a removal.
    /// </summary>
    private bool _suppressInstanceRemovedNotifications;

    private readonly IEltadorInstance _instance;
    /// <summary>
    /// AddInstance uses the SentModelInstance itself as the key, and the value keeps it alongside
    /// its transform.
    /// </summary>
    private readonly ConcurrentDictionary<RendererInstanceId, (SentModelInstance data, dmat4 transformation)> _localAssetInstanceTransforms = new();
    /// <summary>
    /// AddModel uses the model itself as its key.
    /// </summary>
    private readonly ConcurrentDictionary<AssetModelKey, SentAssetModel> _sentAssets = new();
    /// <summary>
    /// Keyed by ModelId, so adding another replacement with the same id overwrites the first.
    /// </summary>
    private readonly ConcurrentDictionary<int, SentModel> _sentRpcReplacements = new();
    /// <summary>
    /// Keys are always built with SceneEntityType.ModelEntity; ClearAllAssetInstances also reads
    /// these keys to list the removed instances.
    /// </summary>
    private readonly ConcurrentDictionary<RendererInstanceId, bool> _readonlyStates = new();

    /// <summary>
    /// Looked up with AssetModelKey.UncustomizedEqualityComparer rather than the default key
    /// equality used by _sentAssets.
    /// </summary>
    private readonly ConcurrentDictionary<AssetModelKey, PlaceholderModel> _sentPlaceholders = new(AssetModelKey.UncustomizedEqualityComparer);
    /// <summary>
    /// Reverse of _sentPlaceholders, read by GetAssetKeyForPlaceholder.
    /// </summary>
    private readonly ConcurrentDictionary<uint, AssetModelKey> _placeholderModelIdToAssetKey = new();
    /// <summary>
    /// Keyed by instance id alone, so adding an existing instance id under another placeholder
    /// model replaces its model id.
    /// </summary>
    private readonly ConcurrentDictionary<uint, uint> _placeholderInstanceIdToModelId = new();

    /// <summary>
    /// Guards _editingScopes; UpdatePlaceholderInstance also holds it for its whole remove and
    /// re-add.
    /// </summary>
    private readonly object _editingScopesLock = new();
    /// <summary>
    /// While this list is non-empty, removal notifications are only collected.
    /// </summary>
    private readonly List<EditingScope> _editingScopes = new();
    /// <summary>
    /// A set, so an instance removed twice before the event fires is reported once.
    /// </summary>
    private readonly HashSet<RendererInstanceId> _removedModelInstances = new();
    public event EventHandler<IEnumerable<RendererInstanceId>>? ModelInstancesRemoved;

    public RendererAssetWorldState(IEltadorInstance instance)
    {
        _instance = instance;

        // The entity group can only be created once the instance has started, so creation waits
        // for that event.
        _instance.AddStartedWeakEventHandler(OnEltadorStarted, this);
    }

    /// <summary>
    /// Throws EltadorRendererException through WithEntityGroupApi if the group cannot be created.
    /// </summary>
    private void OnEltadorStarted(object? sender, EventArgs e) => WithEntityGroupApi(api => api.CreateEntityGroup(EntityGroupId));

    /// <summary>
    /// Scopes may nest; collected removals are raised only when the last open scope is disposed.
    /// </summary>
    public IDisposable BeginEditingScope() => new EditingScope(this);

    public IEnumerable<AssetModelKey> GetSentAssetsIdsForSourceType(AssetSourceType sourceType)
    {
        // ToArray returns a snapshot, so later changes to _sentAssets do not show in the result.
        return _sentAssets.Where(kvp => kvp.Value.Source == sourceType).Select(kvp => kvp.Key).ToArray();
    }

    public IEnumerable<uint> GetInstanceIds(uint modelId, SceneEntityType type)
    {
        // These queries are lazy and read the dictionaries when enumerated; model instances match
        // on the key's ModelId, placeholders on the stored model id, and any other type yields
        // nothing.
        return type switch
        {
            SceneEntityType.ModelEntity => _localAssetInstanceTransforms
                                           .Where(inst => inst.Key.ModelId == modelId)
                                           .Select(inst => inst.Key.InstanceId),
            SceneEntityType.PlaceholderEntity => _placeholderInstanceIdToModelId
                                                 .Where(entry => entry.Value == modelId)
                                                 .Select(entry => entry.Key),
            _ => Enumerable.Empty<uint>()
        };
    }

    public void AddModel(SentAssetModel model)
    {
        // An existing entry with the same key is overwritten.
        _sentAssets[model] = model;
    }

    public void AddRpcReplacementModel(SentModel model)
    {
        _sentRpcReplacements[model.ModelId] = model;
    }

    public bool TryGetModel(AssetModelKey key, out SentAssetModel model)
    {
        return _sentAssets.TryGetValue(key, out model);
    }

    public bool TryGetModels(Guid id, AssetSourceType source, out ICollection<SentAssetModel> models)
    {
        // Several keys can share a variant id and source, so this can return more than one model.
        models = _sentAssets.Where(kvp => kvp.Key.VariantId == id && kvp.Key.Source == source)
                            .Select(kvp => kvp.Value).ToArray();

        return models.Any();
    }

    public bool RemoveModel(AssetModelKey key)
    {
        // A model still used by instances cannot be removed; an unknown key skips the check and
        // TryRemove returns false.
        if (_sentAssets.TryGetValue(key, out var model))
        {
            if (model.UsageCount > 0)
            {
                throw new ArgumentException("Unable to remove model. Instances of that model are still in use.");
            }
        }

        return _sentAssets.TryRemove(key, out _);
    }

    public bool RemoveRpcReplacementModel(int id)
    {
        // Same rule as RemoveModel: an RPC model with UsageCount above zero cannot be removed.
        if (_sentRpcReplacements.TryGetValue(id, out var model) && model.UsageCount > 0)
        {
            throw new ArgumentException("Unable to remove model. Instances of that rpc model are still in use.");
        }

        return _sentRpcReplacements.TryRemove(id, out _);
    }

    /// <summary>
    /// The values are the ModelIds of asset models with UsageCount zero; RPC replacement models are
    /// not included.
    /// </summary>
    public IEnumerable<int> GetUnusedModelIds() => GetUnusedModelIdMap().Values;

    public void RemoveUnusedModels()
    {
        // The map is a snapshot; RemoveModel checks UsageCount again for each key.
        foreach (AssetModelKey key in GetUnusedModelIdMap().Keys)
        {
            RemoveModel(key);
        }
    }

    private IDictionary<AssetModelKey, int> GetUnusedModelIdMap()
    {
        return _sentAssets
               .Where(x => x.Value.UsageCount == 0)
               .ToDictionary(asset => asset.Key, asset => asset.Value.ModelId);
    }

    public void ClearAllModels()
    {
        // Clears both registries without any UsageCount check and leaves instances and the
        // renderer untouched.
        _sentAssets.Clear();
        _sentRpcReplacements.Clear();
    }

    /// <summary>
    /// Only placeholder models are unpinned.
    /// </summary>
    public void UnpinAllModels() => _sentPlaceholders.Values.ForEach(p => p.Unpin());

    public void AddAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
    {
        // The model must be one of the registered values, compared with ==, by scanning every
        // registered asset.
        bool foundModel = _sentAssets.Values.Any(s => s == instance.Model);
        if (!foundModel)
        {
            throw new ArgumentException("Unable to add model instance for unknown model.");
        }

        // Both asset and RPC paths share AddInstance once their model is known.
        AddInstance(instance, transformation, isReadonly);
    }

    public void AddRpcReplacementAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
    {
        var foundModel = _sentRpcReplacements.Values.Any(s => s == instance.Model);

        if (!foundModel)
        {
            throw new ArgumentException("Unable to add model instance for unknown rpc asset model.");
        }

        AddInstance(instance, transformation, isReadonly);
    }

    private void AddInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
    {
        // An all-zero default matrix is rejected; the identity matrix passes.
        if (transformation == default)
        {
            throw new ArgumentException("Invalid matrix", nameof(transformation));
        }

        // The local cache is written before the renderer call, so if WithEntityGroupApi throws,
        // the instance stays cached but no read-only flag is stored.
        _localAssetInstanceTransforms[instance] = (instance, transformation);
        // The renderer API takes unsigned ids, so the int ids are cast.
        uint modelId = (uint)instance.Model.ModelId;
        uint instanceId = (uint)instance.InstanceId;
        // Local function capturing modelId and instanceId for WithEntityGroupApi.
        EltadorResult TryAddInstanceToEntityGroup(IEltadorEntityGroupApi api) => api.AddModelInstanceToEntityGroup(EntityGroupId, modelId, instanceId);

        WithEntityGroupApi(TryAddInstanceToEntityGroup);
        // TryAdd keeps an existing flag: adding the same instance first with true and then with
        // false leaves it read-only.
        _readonlyStates.TryAdd(new RendererInstanceId(modelId, instanceId, SceneEntityType.ModelEntity), isReadonly);
    }

    public bool TryGetAssetInstance(RendererInstanceId instance, out (SentModelInstance data, dmat4 transformation) data)
    {
        return _localAssetInstanceTransforms.TryGetValue(instance, out data);
    }

    public bool TryGetPlaceholderTransform(RendererInstanceId instanceId, out dmat4 transformation)
    {
        // Identity is what the out value holds when both lookups fail.
        transformation = dmat4.Identity;

        // If the renderer cannot supply a placeholder transform, the code falls through to the
        // local cache.
        if (instanceId.Type is SceneEntityType.PlaceholderEntity)
        {
            // Placeholders have their transformation stored in the renderer (due to auto-scaling).
            using var scope = _instance.BeginApiScope();
            if (scope.TryGetPlaceholderApi(out var placeholderApi) &&
                placeholderApi.GetPlaceholderTransformation(instanceId.ModelId, instanceId.InstanceId, out var matrix) ==
                EltadorResult.Success)
            {
                // The renderer's matrix is converted to the double-precision dmat4 used here.
                transformation = matrix.ToDoubleMat4();
                return true;
            }
        }

        // For everything else, return the transformation from the local cache.
        var foundInstance = _localAssetInstanceTransforms.Keys.FirstOrDefault(i =>
                                                                 i.InstanceId == instanceId.InstanceId &&
                                                                 i.ModelId == instanceId.ModelId);
        // The key search compares only ModelId and InstanceId and ignores Type, so a placeholder
        // id with matching numbers can resolve to a model instance.
        if (foundInstance != default &&
            TryGetAssetInstance(foundInstance, out var data))
        {
            transformation = data.transformation;
            return true;
        }

        return false;
    }

    public bool RemoveAssetInstance(RendererInstanceId instance)
    {
        // Unknown instances return false without touching the renderer.
        if (_localAssetInstanceTransforms.TryRemove(instance, out var _))
        {
            WithEntityGroupApi(api => api.RemoveModelInstanceFromEntityGroup(EntityGroupId, instance.ModelId, instance.InstanceId));
            // Rebuilt with ModelEntity so it matches the key stored by AddInstance, whatever Type
            // the caller passed.
            _readonlyStates.TryRemove(new RendererInstanceId(instance.ModelId, instance.InstanceId, SceneEntityType.ModelEntity), out var _);
            InvokeOrQueueModelInstancesRemovedEvent(new RendererInstanceId(instance.ModelId, instance.InstanceId, SceneEntityType.ModelEntity));
            return true;
        }

        return false;
    }

    public bool IsAssetInstanceReadOnly(RendererInstanceId instanceId)
    {
        // Instances with no stored flag, including any non-ModelEntity id, report false.
        return _readonlyStates.TryGetValue(instanceId, out bool isReadonly) && isReadonly;
    }

    public void ClearAllAssetInstances()
    {
        // Lazy query; the IEnumerable overload calls ToArray before the Clear calls below, so the
        // ids are captured first.
        var removedInstances = _readonlyStates.Select(x => new RendererInstanceId(x.Key.ModelId, x.Key.InstanceId, SceneEntityType.ModelEntity));
        InvokeOrQueueModelInstancesRemovedEvent(removedInstances);

        // The models stay registered, as they stay loaded in the renderer, so they can be found
        // as unused and released.
        _localAssetInstanceTransforms.Clear();
        _readonlyStates.Clear();

        // Removing and recreating the group drops every member at once; only CreateEntityGroup's
        // result decides whether this throws.
        WithEntityGroupApi(api =>
        {
            api.RemoveEntityGroup(EntityGroupId);
            return api.CreateEntityGroup(EntityGroupId);
        });
    }

    public void AddPlaceholderModel(AssetModelKey assetModelKey, PlaceholderModel placeholderModel)
    {
        // Each call overwrites both maps and subscribes one more handler to the model.
        _sentPlaceholders[assetModelKey] = placeholderModel;
        _placeholderModelIdToAssetKey[placeholderModel.Id] = assetModelKey;

        placeholderModel.NoInstancesLeft += RemovePlaceholderModelWhenNoInstancesLeft;

        void RemovePlaceholderModelWhenNoInstancesLeft(object? sender, EventArgs e)
        {
            // The cleanup is posted to the UI thread, so it runs later and must check the instance
            // count again.
            Dispatcher.UIThread.Post(() =>
            {
                // An instance added between the event and this posted work keeps the model
                // registered.
                if (placeholderModel.InstanceCount > 0) return;

                // Unsubscribing makes the handler act only once for this registration.
                placeholderModel.NoInstancesLeft -= RemovePlaceholderModelWhenNoInstancesLeft;
                _sentPlaceholders.TryRemove(assetModelKey, out _);
                _placeholderModelIdToAssetKey.TryRemove(placeholderModel.Id, out _);
                using var scope = _instance.BeginApiScope();
                if (scope.TryGetPlaceholderApi(out var placeholderApi))
                {
                    // The renderer result is not checked; the local maps are already cleared.
                    placeholderApi.RemovePlaceholderModel(placeholderModel.Id);
                }
            });
        };
    }

    public void AddPlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId, PlaceholderTransformation placeholderTransformation,
                                       PlaceholderModelType type = PlaceholderModelType.Selectable)
    {
        // Matched by placeholder Id, not by asset key.
        var foundModel = _sentPlaceholders.Values.Any(placeholder => placeholder.Id == placeholderModel.Id);
        if (!foundModel)
        {
            throw new ArgumentException("Unable to add placeholder instance for unknown model.");
        }

        // Starting from Error makes a missing placeholder API end in the exception below.
        EltadorResult rendererResult = EltadorResult.Error;
        using var scope = _instance.BeginApiScope();
        if (scope.TryGetPlaceholderApi(out var placeholderApi))
        {
            rendererResult = placeholderApi.AddPlaceholderInstance(placeholderModel.Id, instanceId, placeholderTransformation);
        }

        if (rendererResult != EltadorResult.Success)
        {
            throw new EltadorRendererException(rendererResult, "Failed to add placeholder instance to the renderer");
        }

        // The count and the id mapping change only after the renderer accepted the instance.
        placeholderModel.IncrementInstanceCount();
        _placeholderInstanceIdToModelId[instanceId] = placeholderModel.Id;

        // Unselectable instances exist in the renderer but stay out of the entity group.
        if (type == PlaceholderModelType.Selectable)
        {
            // If this throws, the count and mapping above have already been updated.
            WithEntityGroupApi(api => api.AddPlaceholderInstanceToEntityGroup(EntityGroupId, placeholderModel.Id, instanceId));
        }
    }

    public void AddPlaceholderInstances((PlaceholderModel placeholderModel, uint instanceId, PlaceholderTransformation placeholderTransformation)[] instanceData, PlaceholderModelType type = PlaceholderModelType.Selectable)
    {
        // Every model is checked before any renderer call, so one unknown model rejects the whole
        // batch.
        bool foundModel = instanceData.All(instance => _sentPlaceholders.Values.Any(placeholder => placeholder.Id == instance.placeholderModel.Id));
        if (!foundModel)
        {
            throw new ArgumentException("Unable to add placeholder instance for unknown model.");
        }

        EltadorResult rendererResult = EltadorResult.Error;
        using var scope = _instance.BeginApiScope();
        if (scope.TryGetPlaceholderApi(out var placeholderApi))
        {
            var modelEntityTransforms =
                instanceData.Select(data => (new ModelEntityId(data.placeholderModel.Id, data.instanceId), data.placeholderTransformation));
            rendererResult = placeholderApi.AddPlaceholderInstances(modelEntityTransforms, out var results);
            var addedInstances =
                instanceData.Zip(results).Where(item => item.Second == EltadorResult.Success).Select(item => (item.First.placeholderModel, item.First.instanceId));

            foreach ((var placeholderModel, uint instanceId) in addedInstances)
            {
                placeholderModel.IncrementInstanceCount();
                _placeholderInstanceIdToModelId[instanceId] = placeholderModel.Id;
            }

            // Only instances the renderer accepted are added to the group.
            if (type == PlaceholderModelType.Selectable && addedInstances.Any())
            {
                WithEntityGroupApi(api => api.AddPlaceholderInstancesToEntityGroup(
                                       EntityGroupId,
                                       addedInstances.Select(x => new ModelEntityId(x.placeholderModel.Id, x.instanceId)),
                                       out _));
            }

            // On partial success the accepted instances stay counted and mapped, and the exception
            // carries the overall result code.
            if (results.Any(r => r != EltadorResult.Success))
            {
                throw new EltadorRendererException(rendererResult, "Failed to add placeholder instance to the renderer");
            }
        }

        // Reached with Error when the placeholder API was unavailable.
        if (rendererResult != EltadorResult.Success)
        {
            throw new EltadorRendererException(rendererResult, "Failed to add placeholder instance to the renderer");
        }
    }

    public bool RemovePlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId,
                                          PlaceholderModelType type = PlaceholderModelType.Selectable)
    {
        // An unknown instance id counts as already removed and returns true with no renderer call.
        if (!_placeholderInstanceIdToModelId.TryGetValue(instanceId, out _))
        {
            return true;
        }

        // Leaves the entity group first, using the model id stored for the instance rather than
        // placeholderModel.Id.
        if (type == PlaceholderModelType.Selectable)
        {
            WithEntityGroupApi(api => api.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId,
                                                                                   _placeholderInstanceIdToModelId[instanceId],
                                                                                   instanceId));
        }

        var rendererResult = EltadorResult.Error;
        using var scope = _instance.BeginApiScope();
        if (scope.TryGetPlaceholderApi(out var placeholderApi))
        {
            rendererResult = placeholderApi.RemovePlaceholderInstance(placeholderModel.Id, instanceId);
        }

        if (rendererResult != EltadorResult.Success)
        {
            throw new EltadorRendererException(rendererResult, "Failed to remove placeholder instance from the renderer");
        }

        // Decremented only after the renderer confirmed the removal.
        placeholderModel.DecrementInstanceCount();

        // Returns true only if this call removed the mapping.
        if (_placeholderInstanceIdToModelId.TryRemove(instanceId, out _))
        {
            InvokeOrQueueModelInstancesRemovedEvent(new RendererInstanceId(placeholderModel.Id, instanceId,
                                                                           SceneEntityType.PlaceholderEntity));

            return true;
        }

        return false;
    }

    public void SetPlaceholderModelType(RendererInstanceId placeholderInstanceId, PlaceholderModelType type)
    {
        // Only placeholder ids are accepted.
        if (placeholderInstanceId.Type != SceneEntityType.PlaceholderEntity)
            throw new ArgumentException($"Expected type {SceneEntityType.PlaceholderEntity} for model instance {placeholderInstanceId.InstanceId} " +
                                        $"but found {placeholderInstanceId.Type}.");

        // The stored model id is used for the entity group call, not the one in
        // placeholderInstanceId.
        if (!_placeholderInstanceIdToModelId.TryGetValue(placeholderInstanceId.InstanceId, out var modelId))
            throw new ArgumentException($"Placeholder instance with id {placeholderInstanceId.InstanceId} does not exist.");

        // Values other than these two leave the entity group unchanged.
        switch (type)
        {
            case PlaceholderModelType.Selectable:
                WithEntityGroupApi(api => api.AddPlaceholderInstanceToEntityGroup(EntityGroupId, modelId, placeholderInstanceId.InstanceId));
                break;
            case PlaceholderModelType.Unselectable:
                WithEntityGroupApi(api => api.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId, modelId, placeholderInstanceId.InstanceId));
                break;
        }
    }

    public void UpdatePlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId,
                                          PlaceholderTransformation placeholderTransformation,
                                          PlaceholderModelType type = PlaceholderModelType.Selectable)
    {
        // Holding this lock makes EditingScope construction and disposal on other threads wait
        // until the remove and re-add finish.
        lock (_editingScopesLock)
        {
            try
            {
                // We do not want to raise a ModelInstancesRemoved event in this case.
                _suppressInstanceRemovedNotifications = true;

                // The instance is removed and re-added with the type it was added with.
                RemovePlaceholderInstance(placeholderModel, instanceId, type);
                // If the removal throws, the add never runs and the finally block still clears the
                // flag.
                AddPlaceholderInstance(placeholderModel, instanceId, placeholderTransformation, type);
            }
            finally
            {
                _suppressInstanceRemovedNotifications = false;
            }
        }
    }

    public bool TryGetPlaceholderModel(AssetModelKey assetModelKey, out PlaceholderModel placeholderModel)
    {
        return _sentPlaceholders.TryGetValue(assetModelKey, out placeholderModel);
    }

    public bool TryGetPlaceholderModel(RendererInstanceId instanceId, out PlaceholderModel placeholderModel)
    {
        // Linear scan of the placeholder models, matched on ModelId; returns false when none
        // matches.
        placeholderModel = _sentPlaceholders.Values.FirstOrDefault(p => p.Id == instanceId.ModelId);
        return placeholderModel != null;
    }

    public Guid GetAssetVariantIdForModel(uint modelId)
    {
        // First throws InvalidOperationException when no asset model has that ModelId.
        var sentAssetModel = _sentAssets.First(e => e.Value.ModelId == modelId);
        return sentAssetModel.Key.VariantId;
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for an unregistered placeholder model id.
    /// </summary>
    public AssetModelKey GetAssetKeyForPlaceholder(uint placeholderModelId) => _placeholderModelIdToAssetKey[placeholderModelId];

    public void ClearAllPlaceholderModels()
    {
        // Lazy query; ToArray in the called overload captures the ids before the maps are cleared.
        var removedInstances = _placeholderInstanceIdToModelId
                               .Select(x => new RendererInstanceId(x.Value, x.Key, SceneEntityType.PlaceholderEntity));

        void RemovePlaceholderInstancesFromEntityGroup()
        {
            // Every instance is attempted and one exception is thrown after the loop if any
            // failed.
            bool errorOccurred = false;
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetEntityGroupApi(out var entityGroupApi))
                {
                    foreach ((uint instanceId, uint modelId) in _placeholderInstanceIdToModelId)
                    {
                        var result = entityGroupApi.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId, modelId, instanceId);
                        errorOccurred = errorOccurred || result != EltadorResult.Success;
                    }
                }

                // If this throws, _sentPlaceholders is already cleared but the two id maps below
                // still hold their entries.
                if (errorOccurred) throw new EltadorRendererException(EltadorResult.EntityGroupPartiallyUpdated,
                                                                     "Could not apply all changes to the asset entity group.");
            }
        }

        // The removal event is queued or raised before anything is cleared.
        InvokeOrQueueModelInstancesRemovedEvent(removedInstances);

        _sentPlaceholders.Clear();
        // Must run before _placeholderInstanceIdToModelId is cleared, because it iterates that
        // map.
        RemovePlaceholderInstancesFromEntityGroup();
        _placeholderModelIdToAssetKey.Clear();
        _placeholderInstanceIdToModelId.Clear();
    }

    private void WithEntityGroupApi(Func<IEltadorEntityGroupApi, EltadorResult> method)
    {
        // Starting from Error makes a missing entity group API count as a failure.
        EltadorResult result = EltadorResult.Error;
        using var scope = _instance.BeginApiScope();
        if (scope.TryGetEntityGroupApi(out var entityGroupApi))
        {
            result = method(entityGroupApi);
        }

        if (result != EltadorResult.Success)
        {
            throw new EltadorRendererException(result, "Could not apply changes to the asset entity group.");
        }
    }

    private void InvokeOrQueueModelInstancesRemovedEvent(IEnumerable<RendererInstanceId> removedInstances)
    {
        // Materialises lazy sequences so the ids are read before callers clear their sources.
        InvokeOrQueueModelInstancesRemovedEvent(removedInstances.ToArray());
    }

    private void InvokeOrQueueModelInstancesRemovedEvent(params RendererInstanceId[] removedInstances)
    {
        // Suppressed removals are not even collected.
        if (_suppressInstanceRemovedNotifications) return;

        _removedModelInstances.UnionWith(removedInstances);

        // With no open scope, this raises at once, together with anything collected earlier.
        if (!_editingScopes.Any())
        {
            RaiseModelInstancesRemoved();
        }
    }

    private void RaiseModelInstancesRemoved()
    {
        // Handlers get an array copy, so clearing the set afterwards does not affect them;
        // disposing a scope with no removals raises an empty array.
        ModelInstancesRemoved?.Invoke(this, _removedModelInstances.ToArray());
        ClearRemovedInstances();
    }

    private void ClearRemovedInstances()
    {
        _removedModelInstances.Clear();
    }

    /// <summary>
    /// Each scope adds itself on construction and removes itself on disposal; the last one to close
    /// raises the collected removals.
    /// </summary>
    private class EditingScope : Disposable
    {
        private readonly RendererAssetWorldState _rendererAssetWorldState;

        public EditingScope(RendererAssetWorldState rendererAssetWorldState)
        {
            _rendererAssetWorldState = rendererAssetWorldState;
            lock (_rendererAssetWorldState._editingScopesLock)
            {
                _rendererAssetWorldState._editingScopes.Add(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                bool raiseEvents;
                lock (_rendererAssetWorldState._editingScopesLock)
                {
                    _rendererAssetWorldState._editingScopes.Remove(this);
                    // Whether this was the last scope is decided under the lock, but the event is
                    // raised after releasing it.
                    raiseEvents = !_rendererAssetWorldState._editingScopes.Any();
                }

                if (raiseEvents)
                {
                    _rendererAssetWorldState.RaiseModelInstancesRemoved();
                }
            }
        }
    }
}
