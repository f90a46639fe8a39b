using System;
using System.Collections.Generic;
using Eltador.Assets;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.Renderer;

/// <summary>
/// Provides access to the current state of the assets in the renderer. Offers a uniform access to assets in the
/// synchronization, validation, layout surgery and customization process.
/// </summary>
public interface IRendererAssetWorldState
{
    /// <summary>
    /// Starts a edit operation, the given handle needs to be disposed after finished to properly complete the operation.
    /// </summary>
    /// <returns>The disposable handle representing the edit operation.</returns>
    IDisposable BeginEditingScope();

    /// <summary>
    /// Gets the mappings between asset ids and model/source-asset-ids for the current world state for the given
    /// <paramref name="sourceType"/>.
    /// </summary>
    /// <param name="sourceType">The source-type of assets to retrieve.</param>
    /// <returns>The wanted mappings.</returns>
    IEnumerable<AssetModelKey> GetSentAssetsIdsForSourceType(AssetSourceType sourceType);

    /// <summary>
    /// Gets all instance ids of the given model and type.
    /// </summary>
    /// <param name="modelId">The model id.</param>
    /// <param name="type">The type of instance.</param>
    /// <returns>The instance ids.</returns>
    IEnumerable<uint> GetInstanceIds(uint modelId, SceneEntityType type);

    /// <summary>
    /// Adds the given model to the current synchronisation world state.
    /// </summary>
    /// <param name="model">The model to add.</param>
    void AddModel(SentAssetModel model);
        
    /// <summary>
    /// Adds the given RPC-replacement model to the current synchronisation world state.
    /// </summary>
    /// <param name="model">The model to add.</param>
    void AddRpcReplacementModel(SentModel model);

    /// <summary>
    /// Gets the model with the given id.
    /// </summary>
    /// <param name="key">The key of the model.</param>
    /// <param name="model">The model instance of the model with the given id, or null if nothing could be found.</param>
    /// <returns>Returns <c>true</c> if a model was found, <c>false</c> otherwise.</returns>
    /// <remarks>This does not include RPC-replacement models!</remarks>
    bool TryGetModel(AssetModelKey key, out SentAssetModel? model);

    /// <summary>
    /// Gets all models with the given asset id.
    /// </summary>
    /// <param name="id">The asset id.</param>
    /// <param name="source">The asset source.</param>
    /// <param name="models">The models having the given asset id, or null if none could be found.</param>
    /// <returns>Returns <c>true</c> if at least one model could be found, <c>false</c> otherwise.</returns>
    bool TryGetModels(Guid id, AssetSourceType source, out ICollection<SentAssetModel>? models);

    /// <summary>
    /// Removes the model with the given id from the current synchronisation world state.
    /// </summary>
    /// <param name="key">The id of the models.</param>
    /// <returns>Returns <c>true</c> if the model could be removed, <c>false</c> otherwise.</returns>
    bool RemoveModel(AssetModelKey key);
        
    /// <summary>
    /// Removes the RPC-replacement model with the given id from the current synchronisation world state.
    /// </summary>
    /// <param name="id">The id of the models.</param>
    /// <returns>Returns <c>true</c> if the model could be removed, <c>false</c> otherwise.</returns>
    bool RemoveRpcReplacementModel(int id);

    /// <summary>
    /// Finds all ids of models which are not used.
    /// </summary>
    IEnumerable<int> GetUnusedModelIds();

    /// <summary>
    /// Triggers a removal of all models, which are not used.
    /// </summary>
    void RemoveUnusedModels();

    /// <summary>
    /// Removes all models from the current synchronisation world state.
    /// </summary>
    void ClearAllModels();

    /// <summary>
    /// Unpins all pinned models.
    /// </summary>
    void UnpinAllModels();

    /// <summary>
    /// Adds the given instance to the current synchronisation world state.
    /// </summary>
    /// <param name="instance">The instance to add to the user based synchronisation world state.</param>
    /// <param name="isReadonly">Flag indicating whether the given instance is part of read-only CAD-Entity.</param>
    void AddAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly);
        
    /// <summary>
    /// Adds the given RPC-replacement instance to the current synchronisation world state.
    /// </summary>
    /// <param name="instance">The instance to add to the user based synchronisation world state.</param>
    void AddRpcReplacementAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly);

    /// <summary>
    /// Gets information about the instance with the given id.
    /// </summary>
    /// <param name="instance">The id of the asset to retrieve.</param>
    /// <param name="data">The found data if available, <c>null</c> otherwise.</param>
    /// <returns>Returns <c>true</c> if the instance id is valid, <c>false</c> otherwise.</returns>
    bool TryGetAssetInstance(RendererInstanceId instance, out (SentModelInstance data, dmat4 transformation) data);

    /// <summary>
    /// Gets the transformation of a placeholder asset.
    /// </summary>
    /// <param name="instanceId">The instance id of the asset.</param>
    /// <param name="transformation">See <see cref="TryGetAssetInstance"/>.</param>
    /// <returns>See <see cref="TryGetAssetInstance"/>.</returns>
    bool TryGetPlaceholderTransform(RendererInstanceId instanceId, out dmat4 transformation);

    /// <summary>
    /// Removes the instance with the given id from the current synchronisation world state.
    /// </summary>
    /// <param name="instance">The id of the asset to remove from the user based synchronisation world state.</param>
    bool RemoveAssetInstance(RendererInstanceId instance);

    /// <summary>
    /// Returns true if the world state contains the assetInstance and is readOnly.
    /// </summary>
    /// <param name="instanceId">An asset instance id.</param>
    /// <returns>True, if the instance in world state is readOnly; False, otherwise.</returns>
    bool IsAssetInstanceReadOnly(RendererInstanceId instanceId);

    /// <summary>
    /// Removes all assets from the current synchronisation world state.
    /// </summary>
    void ClearAllAssetInstances();

    /// <summary>
    /// Adds a placeholder model to the current world state.
    /// </summary>
    /// <param name="placeholderModel">The placeholder model to add.</param>
    void AddPlaceholderModel(AssetModelKey assetModelKey, PlaceholderModel placeholderModel);

    /// <summary>
    /// Tries to retrieve a model with the given keys.
    /// </summary>
    /// <param name="assetModelKey">The mode id of the placeholder to retrieve.</param>
    /// <param name="placeholderModel">The model if found. null if not.</param>
    /// <returns>True, if a model with the given key is found. False, otherwise.</returns>
    bool TryGetPlaceholderModel(AssetModelKey assetModelKey, out PlaceholderModel? placeholderModel);

    /// <summary>
    /// Tries to retrieve a model by one of its instanceIds.
    /// </summary>
    /// <param name="instanceId">An instanceId of the model to retrieve.</param>
    /// <param name="placeholderModel">The model if found. null if not.</param>
    /// <returns>True, if a model is found. False, otherwise.</returns>
    bool TryGetPlaceholderModel(RendererInstanceId instanceId, out PlaceholderModel? placeholderModel);

    /// <summary>
    /// Returns the asset variant id for the given model.
    /// </summary>
    /// <param name="modelId">The id of the model to retrieve the variant of.</param>
    /// <returns>The asset variant id.</returns>
    Guid GetAssetVariantIdForModel(uint modelId);
                
    /// <summary>
    /// Returns the asset model key for the given model.
    /// </summary>
    /// <param name="placeholderModelId">The id of the model to retrieve the asset model key for.</param>
    /// <returns>The asset model key.</returns>
    AssetModelKey GetAssetKeyForPlaceholder(uint placeholderModelId);
        
    /// <summary>
    /// Removes all placeholder models from the current world state.
    /// </summary>
    void ClearAllPlaceholderModels();

    /// <summary>
    /// Adds an instance of the given placeholder asset model to the current world state.
    /// </summary>
    /// <param name="placeholderModel">The model of the placeholder instance.</param>
    /// <param name="instanceId">The instance id of the placeholder instance.</param>
    /// <param name="placeholderTransformation">The transformations of the placeholder instance.</param>
    /// <param name="type">The <see cref="PlaceholderModelType"/>.</param>
    void AddPlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId,
        PlaceholderTransformation placeholderTransformation, PlaceholderModelType type = PlaceholderModelType.Selectable);

    /// <summary>
    /// Adds an instance of the given placeholder asset model to the current world state.
    /// </summary>
    /// <param name="instanceData">An array of the placeholder info with the model instance of the placeholder, the instance id and the transformations.</param>
    /// <param name="type">The <see cref="PlaceholderModelType"/>.</param>
    void AddPlaceholderInstances((PlaceholderModel placeholderModel, uint instanceId, PlaceholderTransformation placeholderTransformation)[] instanceData,
        PlaceholderModelType type = PlaceholderModelType.Selectable);

    /// <summary>
    /// Removes the instance with the given id from the current world state.
    /// </summary>
    /// <param name="placeholderModel">The model of the placeholder instance to remove.</param>
    /// <param name="instanceId">The instance to remove.</param>
    /// <param name="type">The <see cref="PlaceholderModelType"/>.</param>
    bool RemovePlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId, PlaceholderModelType type = PlaceholderModelType.Selectable);

    /// <summary>
    /// Updates the <see cref="PlaceholderModelType"/> of an instance within the world state.
    /// </summary>
    /// <param name="placeholderInstanceId">The instance id of the placeholder instance to update.</param>
    /// <param name="type">The <see cref="PlaceholderModelType"/> to set to.</param>
    void SetPlaceholderModelType(RendererInstanceId placeholderInstanceId, PlaceholderModelType type);

    /// <summary>
    /// Updates the transformations of an asset instance.
    /// </summary>
    /// <param name="placeholderModel">The model of the placeholder instance to update.</param>
    /// <param name="instanceId">The instance to update.</param>
    /// <param name="placeholderTransformation">The new transformations.</param>
    /// <param name="type">The <see cref="PlaceholderModelType"/> the instance was added with.</param>
    void UpdatePlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId,
        PlaceholderTransformation placeholderTransformation, PlaceholderModelType type = PlaceholderModelType.Selectable);
}
