/*
 * Swaps asset and placeholder instances in the renderer world for preview instances of the same
 * variant with other parametric options, and later takes the previews out again.
 * ActivateAssetPreview turns each request into a model key and a transform, fetches package files
 * per source, and then sends any missing models through SendAsset and the new instances through
 * SendModelInstance in chunks. Each preview is queued with the data needed to restore what it
 * replaced. DeactivateAssetPreview drains that queue chunk by chunk.
 * ActivateAssetCustomisationPreviews builds on ActivateAssetPreview and also records previews that
 * DeactivateAssetCustomisationPreview restores one at a time. The methods that send to the
 * renderer need a world API from BeginApiScope.
 */
using Eltador.AssetDeployment2;
using Eltador.Assets;
using Eltador.Assets.Customization;
using Eltador.Assets.Local;
using Eltador.AssetsModernApi;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.ExtensionMethods;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using GlmSharp;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using AssetSourceType = Eltador.Assets.AssetSourceType;

namespace Eltador.RendererAssetLibrary;

public class AssetPreviewController
{
    /// <summary>
    /// Instances are handled in groups of this size. For example, 60 instances form groups of 25,
    /// 25 and 10, and the world can be updated after each group.
    /// </summary>
    private const int AssetPreviewChunkSize = 25;
    
    private readonly IEltadorInstance _instance;
    private readonly IAssetLibrarySourceState _assetLibrarySourceState;
    private readonly IAssetRendererDataProvider _assetRendererDataProvider;
    private readonly IAssetPackageLoader _localAssetLoader;
    private readonly IAssetFileProvider _localAssetFileProvider;
    /// <summary>
    /// Kept as the concrete type because it is built over the offline index rather than resolved.
    /// It serves non-local sources when legacy offline assets are enabled.
    /// </summary>
    private readonly LocalAssetFileProvider _offlineAssetFileProvider;
    private readonly IAssetPackageLoader _offlineAssetLoader;
    private readonly IRendererAssetWorldState _rendererAssetWorldState;
    private readonly EltadorViewIdManager _eltadorViewIdManager;
    private readonly AssetLoader _rendererAssetLoader;
    private readonly IEltadorMaterialCollection _materialCollection;
    private readonly ILogger _logger;
    /// <summary>
    /// Holds every preview instance, stored as its renderer id, together with the data it replaced,
    /// in creation order. Only DeactivateAssetPreview empties it, so IsPreviewActive stays true
    /// until then.
    /// </summary>
    private readonly ConcurrentQueue<(RendererInstanceId instanceId, object originalInstanceData)> _previewedAssets = new();
    /// <summary>
    /// Keyed by the same tuple that GetPreviewMaterial wraps in an ExportId. Written only when that
    /// method obtains a material id that did not exist before.
    /// </summary>
    private readonly Dictionary<object, int> _previewMaterials = new();
    /// <summary>
    /// Keyed by the preview instance. The value pairs the preview with either
    /// PlaceholderInstanceData or OriginalAssetModelInstance for the thing it replaced.
    /// </summary>
    private readonly Dictionary<RendererInstanceId, (SentModelInstance newInstance, object oldInstanceData)> _customisationPreviews = new();
    public bool IsPreviewActive => _previewedAssets.Any();

    public AssetPreviewController(IEltadorInstance instance,
        IAssetLibrarySourceState assetLibrarySourceState,
        IAssetRendererDataProvider assetRendererDataProvider,
        IAssetComponentResolver assetComponentResolver,
        OfflineAssetIndex offlineAssetIndex,
        IFileSystemProvider fileSystemProvider,
        IRendererAssetWorldState rendererAssetWorldState,
        EltadorViewIdManager eltadorViewIdManager,
        AssetLoader rendererAssetLoader,
        IEltadorMaterialCollection materialCollection,
        ILogger logger)
    {
        _instance = instance;
        _assetLibrarySourceState = assetLibrarySourceState;
        _assetRendererDataProvider = assetRendererDataProvider;
        // The local loader and file provider come from the resolver, while the offline pair is
        // built here over the offline index.
        _localAssetLoader = assetComponentResolver.ResolveAssetPackageLoader(AssetSourceType.LOCAL);
        _localAssetFileProvider = assetComponentResolver.ResolveAssetFileProvider(AssetSourceType.LOCAL);
        _offlineAssetFileProvider = new LocalAssetFileProvider(offlineAssetIndex, fileSystemProvider);
        _offlineAssetLoader = new LocalAssetPackageLoader(_offlineAssetFileProvider);
        _rendererAssetWorldState = rendererAssetWorldState;
        _eltadorViewIdManager = eltadorViewIdManager;
        _rendererAssetLoader = rendererAssetLoader;
        _materialCollection = materialCollection;
        _logger = logger;
    }

    public IEnumerable<SentModelInstance> ActivateAssetCustomisationPreviews(IEnumerable<RendererInstanceId> instances, IEnumerable<string> customisations, CancellationToken cancellationToken = default)
    {
        // Instances and customisations are paired by position, and Zip stops at the shorter
        // sequence. No download feedback is passed, and the world is not updated per chunk.
        var result = ActivateAssetPreview(instances.Zip(customisations), (null, null), false, cancellationToken).ToList();

        foreach (var (instance, customizedPreview) in instances.Zip(result))
        {
            var (previewInstance, instanceData) = customizedPreview;
            
            // A default entry means the asset already had the requested options, so nothing is
            // registered for it. Its slot in the returned array holds the default.
            if (previewInstance is not null || instanceData is not null)
            {
                dmat4 transform;


                if (instance.Type == SceneEntityType.Placeholder)
                {
                    // The placeholder instance is gone from the renderer now; its transform was kept.
                    transform = ((PlaceholderInstanceData)instanceData).Transform.ToMatrix();
                    // The preview was sent for the placeholder's model, so the model must outlive
                    // its removal from the scene.
                    if (_rendererAssetWorldState.TryGetPlaceholderModel(instance, out var placeholder))
                    {
                        //Placeholder model needs to be pinned, since it is not registered in the scene anymore after activating the customisation preview and could be released after customising, which would cause exceptions.
                        placeholder.Pin();
                    }
                }
                else
                {
                    // Activation removed the replaced asset only from the renderer, so its
                    // world-state entry still supplies the transform.
                    _rendererAssetWorldState.TryGetAssetInstance(instance, out var oldAsset);
                    transform = oldAsset.transformation;
                }

                // Registering the preview at the original transform lets later world-state lookups
                // find it like any other asset instance.
                _rendererAssetWorldState.AddAssetInstance(customizedPreview.previewInstance, transform, false);
                _customisationPreviews[customizedPreview.previewInstance] = customizedPreview;
            }
        }

        return result.Select(r => r.previewInstance).ToArray();
    }
    
    /// <summary>
    /// Returns the id of the restored original, or null when the asset is not a customisation
    /// preview. The preview is removed from the world state and from the renderer before the
    /// original is put back.
    /// </summary>
    public RendererInstanceId? DeactivateAssetCustomisationPreview(RendererInstanceId asset)
    {
        if (!_customisationPreviews.TryGetValue(asset, out var customizedPreview))
            return null;

        var (newInstance, oldInstanceData) = customizedPreview;
        
        using var scope = _instance.BeginApiScope();
        if (!scope.TryGetWorldApi(out var api))
            throw new EltadorNotStartedException();
        
        _rendererAssetWorldState.RemoveAssetInstance(asset);
        
        api.RemoveModelInstance((int)asset.ModelId, (int)asset.InstanceId);

        // Pairs with the increment in SendModelInstance. For example, two previews on one model
        // give a count of 2, so removing one keeps the model and removing both drops it.
        newInstance.Model.UsageCount--;

        if (newInstance.Model.UsageCount == 0)
            _rendererAssetWorldState.RemoveModel((SentAssetModel)newInstance.Model);

        RendererInstanceId? result;
        if (oldInstanceData is PlaceholderInstanceData placeholder)
        {
            // The placeholder comes back as selectable, whereas activation removed it as
            // unselectable.
            _rendererAssetWorldState.AddPlaceholderInstance(placeholder.Model, placeholder.InstanceId, placeholder.Transform, PlaceholderModelType.Selectable);

            // The placeholder model is unpinned only if no other remaining customisation preview
            // still refers to it; the current entry, still in the dictionary, is left out.
            if (!_customisationPreviews.Where(p => !p.Key.Equals(asset)).Select(p => p.Value.oldInstanceData).OfType<PlaceholderInstanceData>().Any(p => p.Model == placeholder.Model))
                placeholder.Model.Unpin();

            result = new RendererInstanceId(placeholder.Model.Id, placeholder.InstanceId, SceneEntityType.Placeholder);
        }
        else if (oldInstanceData is OriginalAssetModelInstance original)
        {
            // The original model instance is sent again under its previous instance id, so the
            // restored instance keeps its id.
            var oldInstance = SendModelInstance(original.Model, original.Transform, api, original.Instance.InstanceId);
            
            _rendererAssetWorldState.AddModel(original.Model);
            _rendererAssetWorldState.AddAssetInstance(oldInstance, original.Transform, false);
            result = oldInstance;
        }
        else
            throw new InvalidOperationException($"Unsupported preview instance data {oldInstanceData?.GetType()}");

        // The entry is removed only after the original is restored. That is why the pin check
        // above has to leave this entry out explicitly.
        _customisationPreviews.Remove(asset);
        return result;
    }
    
    public bool IsCustomizationPreview(RendererInstanceId instanceId) => _customisationPreviews.Keys.Contains(instanceId);

    /// <param name="instances">enumerable of tuples with instanceId and customisations</param>
    /// <param name="assetDataDownloadFeedbackHandling">
    /// Called before/after the asset data needed for the previews is downloaded.
    /// At least the second action should be provided to eventually restore the scene after the preview has been completed.</param>
    /// <param name="updateWorldForEachChunk">If set to true, the renderer world will be updated after each chunk of the asset preview instances gets sent.</param>
    public IEnumerable<(SentModelInstance previewInstance, object originalInstanceData)> ActivateAssetPreview(IEnumerable<(RendererInstanceId instanceId, string customisations)> instances,
        (Action? beginAssetDataDownloads, Action? endAssetDataDownloads) assetDataDownloadFeedbackHandling,
        bool updateWorldForEachChunk,
        CancellationToken cancellationToken = default)
    {
        // Checked before a world API scope is opened, so a cancelled call touches nothing.
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _instance.BeginApiScope();
        if (!scope.TryGetWorldApi(out var api))
            throw new EltadorNotStartedException();

        // Each request becomes a tuple of id, target model key and transform. An asset whose
        // current options already match yields the default tuple, with null and empty treated
        // alike: options of null and a customisation of "" count as equal. A placeholder always
        // yields a key. ToArray runs these lookups, and any of their exceptions, before downloads
        // start.
        var instanceModels = instances.Select(t =>
        {
            switch (t.instanceId.Type)
            {
                case SceneEntityType.Asset:
                {
                    if (!_rendererAssetWorldState.TryGetAssetInstance(t.instanceId, out var asset))
                        throw new KeyNotFoundException("Could not get asset instance from the given geometry ID.");

                    var originalAssetModelKey = (AssetModelKey) asset.data.Model;
                    if ((originalAssetModelKey.ParametricOptions ?? string.Empty) == (t.customisations ?? string.Empty))
                        return default;

                    return (t.instanceId, modelKey: new AssetModelKey(originalAssetModelKey.VariantId, originalAssetModelKey.Source, t.customisations), transformation: asset.transformation);
                }
                case SceneEntityType.Placeholder:
                {
                    // The returned flags are ignored, so these lookups are expected to succeed for
                    // any placeholder id passed in.
                    _rendererAssetWorldState.TryGetPlaceholderModel(t.instanceId, out var placeholderModel);
                    var modelKey = _rendererAssetWorldState.GetAssetKeyForPlaceholder(placeholderModel.Id);
                    _rendererAssetWorldState.TryGetPlaceholderTransform(t.instanceId, out var transform);

                    return (t.instanceId, modelKey: new AssetModelKey(modelKey.VariantId, modelKey.Source, t.customisations), transformation: transform);
                }
                default:
                    throw new InvalidOperationException($"Unsupported scene entity type {t.instanceId.Type}");
            }
        }).ToArray();

        // Default tuples are kept in the array, so it is empty only when no instances were
        // requested.
        if (!instanceModels.Any())
            return Enumerable.Empty<(SentModelInstance, object)>();

        var assetPackagePaths = new Dictionary<AssetModelKey, string>();
        try
        {
            // Invoked inside the try, so the end action in finally runs even when a download fails
            // or is cancelled.
            assetDataDownloadFeedbackHandling.beginAssetDataDownloads?.Invoke();

            // Unchanged assets are skipped. Grouping by source lets each source load its variants
            // in one batch call.
            foreach (var assetModels in instanceModels.Where(t => t.modelKey != default).GroupBy(t => t.modelKey.Source))
            {
                var assetIds = assetModels.Select(t => t.modelKey.VariantId).ToArray();

                // Local sources are loaded through the local package loader and, when legacy
                // offline assets are enabled, the other sources through the same loaders over the
                // offline index. Only paths that the file provider resolves are recorded here.
                if (assetModels.Key == AssetSourceType.LOCAL || _assetLibrarySourceState.UseLegacyOfflineAssets)
                {
                    var (loader, files) = assetModels.Key == AssetSourceType.LOCAL ? (_localAssetLoader, _localAssetFileProvider)
                        : (_offlineAssetLoader, _offlineAssetFileProvider);
                    loader.LoadPackages(assetIds, cancellationToken);
                    foreach (var assetModel in assetModels)
                    {
                        var modelKey = assetModel.modelKey;
                        // A key with no resolved path is left out of the map. Sending that model
                        // later throws KeyNotFoundException unless the model is already in the
                        // world state.
                        if (files.TryGetFilePath(modelKey.VariantId, out var filePath))
                            assetPackagePaths[modelKey] = filePath;
                    }
                }
                else
                {
                    // Blocks synchronously until the cache download finishes. Paths are then taken
                    // from the cache for every key of this source.
                    _assetRendererDataProvider.DownloadAssetsToCacheAsync(assetIds, cancellationToken).GetAwaiter()
                        .GetResult();
                    foreach (var assetModel in assetModels)
                    {
                        var modelKey = assetModel.modelKey;
                        assetPackagePaths[modelKey] = _assetRendererDataProvider.GetPathToCachedAssetRendererData(modelKey);
                    }
                }
            }
        }
        finally
        {
            assetDataDownloadFeedbackHandling.endAssetDataDownloads?.Invoke();
        }

        var result = new List<(SentModelInstance, object)>();

        // The editing scope covers all sends and is disposed when the method returns.
        using var updateScope = _rendererAssetWorldState.BeginEditingScope();

        // Index i goes to chunk i / 25, so index 30 falls in chunk 1. GroupBy keeps both chunk
        // order and item order, so results line up with the input.
        foreach (var chunkInstances in instanceModels.Select((t, i) => (t, chunk: i / AssetPreviewChunkSize)).GroupBy(t => t.chunk, t => t.t))
        {
            foreach (var (id, assetModelKey, assetPlacement) in chunkInstances)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A default entry is kept in place, so the result has one entry per input, in
                // input order.
                if (assetModelKey == default)
                {
                    result.Add(default);
                    continue;
                }

                // A model already sent for this key, for example the same customisation on several
                // instances, is reused. Otherwise a new model id is taken.
                if (!_rendererAssetWorldState.TryGetModel(assetModelKey, out var sentModel))
                {
                    var modelId = (int)_eltadorViewIdManager.ModelIds.GetId();

                    // The parent asset id falls back to the variant id when the provider finds
                    // none.
                    var assetId = _assetRendererDataProvider.FindAssetId(assetModelKey) ?? assetModelKey.VariantId;
                    
                    sentModel = SendAsset(assetModelKey, modelId, api, assetPackagePaths[assetModelKey], assetId);
                }

                object instanceData;
                if (id.Type == SceneEntityType.Placeholder)
                {
                    if (_rendererAssetWorldState.TryGetPlaceholderModel(sentModel, out var placeholderModel))
                    {
                        // Pinned before its instance is removed, so the model stays available for
                        // restoring.
                        placeholderModel.Pin();
                        _rendererAssetWorldState.RemovePlaceholderInstance(placeholderModel, id.InstanceId, PlaceholderModelType.Unselectable);
                    }

                    instanceData = new PlaceholderInstanceData
                    {
                        InstanceId = id.InstanceId, Model = placeholderModel, Transform = assetPlacement.ToPlaceholderTransformation()
                    };
                }
                else
                {
                    if (!_rendererAssetWorldState.TryGetAssetInstance(id, out var originalInstance))
                        throw new InvalidOperationException("Unable to locate the current instance in the asset world state");
                    
                    instanceData = new OriginalAssetModelInstance
                    {
                        Instance = originalInstance.data,
                        Model = (SentAssetModel)originalInstance.data.Model,
                        Transform = assetPlacement
                    };

                    // Only the renderer instance is removed. The world-state entry remains and is
                    // used by the customisation flow.
                    api.RemoveModelInstance((int)id.ModelId, (int)id.InstanceId);
                }

                var sentInstance = SendModelInstance(sentModel, assetPlacement, api);
                result.Add((sentInstance, instanceData));
                // Queued so that DeactivateAssetPreview removes it later.
                _previewedAssets.Enqueue((sentInstance, instanceData));
            }

            if(updateWorldForEachChunk)
                api.UpdateWorld();
        }

        return result;
    }

    /// <summary>
    /// The world state is checked again, so an existing model is returned without loading. New
    /// materials that fail to send are only logged, but a failed model creation throws. AddModel
    /// runs for both new and existing models.
    /// </summary>
    private SentAssetModel SendAsset(AssetModelKey modelKey, int modelId, IEltadorWorldApi worldApi, string assetFilePath, Guid parentAssetId)
    {
        if (!_rendererAssetWorldState.TryGetModel(modelKey, out var model))
        {
            var package = _rendererAssetLoader.LoadAssetPackage(assetFilePath, modelKey.VariantId, parentAssetId);

            // GetPreviewMaterial is passed as the callback that supplies material ids while the
            // model data is built.
            var (geometryData, newMaterials) = _rendererAssetLoader.CreateModelData(modelKey, package, GetPreviewMaterial);


            foreach (var material in newMaterials)
            {
                var materialParameter = material.Material.Material;
                var textureParams = material.Material.Texture;
                var result = worldApi.AddMaterial(material.Id, ref materialParameter, ref textureParams);
                if (result != EltadorResult.Ok)
                {
                    _logger.LogError($"Unable to send asset material {material.Filename} to renderer: {result}.");
                }
            }
            var sendModelResult = worldApi.CreateModelFromGeometry2(modelId, geometryData);
            if (sendModelResult != EltadorResult.Ok)
                throw new EltadorRendererException(sendModelResult, $"Failed to preview asset {modelKey.VariantId}");
            
            model = new SentAssetModel
            {
                ModelId = modelId,
                VariantId = modelKey.VariantId,
                Customizations = modelKey.ParametricOptions,
                Source = modelKey.Source,
            };
        }
        
        _rendererAssetWorldState.AddModel(model);

        return model;
    }

    private (int materialId, bool existing) GetPreviewMaterial(Guid assetId, AssetSourceType source, string materialName, IMaterialCustomizationData? customizationData)
    {
        // The key includes this controller, so preview materials are not shared with other
        // instances. A material already in the collection is reported as existing.
        var key = (this, assetId, source, materialName, customizationData);
        if (_materialCollection.HasId(new ExportId(key), out var materialId))
            return (materialId, true);

        _previewMaterials[key] = _materialCollection.GetId(new ExportId(key));
        return (_materialCollection.GetId(new ExportId(key)), false);
    }
    
    private SentModelInstance SendModelInstance(SentAssetModel model, dmat4 transformation, IEltadorWorldApi api, int? instanceId = default)
    {
        dmat4 NormalizeTransformation(dmat4 t)
        {
            // Divides a homogeneous matrix by its m33 term. For example, m33 = 2 halves every
            // entry and gives m33 = 1.
            if (!t.m33.Equals(1.0d)) t /= t.m33;
            return t;
        }

        var modelInstanceParams = ModelInstanceParams.FromMatrix(NormalizeTransformation(transformation).ToFloatMat4());
        // When no id is given, one is taken from the model and assigned to instanceId, so the
        // returned instance carries it.
        var result = api.AddModelInstance(model.ModelId, instanceId ?? (instanceId = (int)model.InstanceIds.GetId()).Value, ref modelInstanceParams);
        if (result != EltadorResult.Ok)
            throw new EltadorRendererException(result, $"Failed to preview asset {model.VariantId}");

        // The count rises only after the renderer accepted the instance.
        ++model.UsageCount;
        return new SentModelInstance
        {
            InstanceId = instanceId.Value,
            Model = model
        };
    }
    
    /// <summary>
    /// Removes preview instances without putting placeholders back. In both modes only placeholder
    /// originals can be restored; replaced asset instances are not sent again here.
    /// </summary>
    public void ClearPreviewedAssets() => DeactivateAssetPreview(false);
    public void DeactivateAssetPreview() => DeactivateAssetPreview(true);

    private void DeactivateAssetPreview(bool replaceWithPlaceholders)
    {
        if (!_previewedAssets.Any())
            return;

        using var instanceApi = _instance.BeginApiScope();
        // Without a world API nothing is removed, and the queue is left as it was.
        if (instanceApi.TryGetWorldApi(out var worldApi))
        {
            var processedItemCount = 0;
            // Walks the queue in slices of 25 by an offset. For example, 60 items give slices of
            // 25, 25 and 10, and then an empty slice ends the loop.
            var instances = GetNextAssetPreviewChunk();

            while (instances.Any())
            {
                foreach (var (instanceId, instanceData) in instances)
                {
                    worldApi.RemoveModelInstance((int)instanceId.ModelId, (int)instanceId.InstanceId);

                    if (replaceWithPlaceholders)
                    {
                        switch (instanceData)
                        {
                            case PlaceholderInstanceData placeholder:
                               _rendererAssetWorldState.AddPlaceholderInstance(placeholder.Model, placeholder.InstanceId, placeholder.Transform, PlaceholderModelType.Unselectable);
                               break;
                        }
                    }
                }

                // The renderer world is updated after each slice is removed.
                RendererAssetInteractionHelper.UpdateWorld(_instance);

                instances = GetNextAssetPreviewChunk();
            }

            // Models left without instances are dropped once every slice has been removed.
            _rendererAssetWorldState.RemoveUnusedModels();

            while (!_previewedAssets.IsEmpty)
            {
                _previewedAssets.TryDequeue(out _);
            }

            IEnumerable<(RendererInstanceId instanceId, object originalInstanceData)> GetNextAssetPreviewChunk()
            {
                // Skip takes the current offset when called, so adding the count right after does
                // not shift this slice.
                var chunk = _previewedAssets.Skip(processedItemCount).Take(AssetPreviewChunkSize);
                processedItemCount += chunk.Count();
                return chunk;
            }
        }
    }
    /// <summary>
    /// Records what a placeholder preview replaced: the instance id, the pinned model and the
    /// transform needed to add it back.
    /// </summary>
    private struct PlaceholderInstanceData
    {
        public uint InstanceId { get; init; }
        public PlaceholderModel Model { get; init; }
        public PlaceholderTransformation Transform { get; init; }
    }

    /// <summary>
    /// Records what an asset preview replaced: the original instance, its model and its transform.
    /// The customisation flow uses this to re-send the original.
    /// </summary>
    private struct OriginalAssetModelInstance
    {
        public SentModelInstance Instance { get; init; }
        public SentAssetModel Model { get; init; }
        public dmat4 Transform { get; init; }
    }
}
