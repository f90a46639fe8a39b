using System.Collections.Generic;
using Eltador.RendererApi;
using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Selection and hover state of assets in the viewport. SelectionChangeCompleted is not raised for
/// single selections, so anything that must react to every change should observe SelectedEntities.
/// TryGetLastHoveredEntity returns false when nothing has been hovered. ClearHoveredEntities leaves
/// the selection untouched, while ClearAllEntities clears both selection and hover.
/// ReapplyVisualEffects re-applies the hover and selection highlights to the current state.
/// </summary>
public interface IAssetMouseState
{
    /// <summary>
    /// Gets a read-only collection of the currently selected entity IDs.
    /// </summary>
    /// <returns>List of currently selected entity IDs.</returns>
    Eltador.Collections.IReadOnlyObservableCollection<RendererInstanceId> SelectedEntities { get; }

    /// <summary>
    /// An event which indicates a new selection was available and confirmed.
    /// </summary>
    /// <remarks>Since there is no single select event so far, the event is not set up when a single item is selected.</remarks>
    event System.EventHandler SelectionChangeCompleted;

    /// <summary>
    /// Gets the entity id that was last hovered over with the mouse cursor.
    /// </summary>
    /// <param name="lastHoveredEntity">Out param for last hovered entity</param>
    /// <returns>Whether there was a last hovered entity</returns>
    bool TryGetLastHoveredEntity(out RendererInstanceId lastHoveredEntity);

    /// <summary>
    /// Selects the given entity.
    /// </summary>
    /// <param name="id">Instance id of the entity.</param>
    void SelectEntity(RendererInstanceId id);

    /// <summary>
    /// Deselects the given entity.
    /// </summary>
    /// <param name="id">Instance id of the entity.</param>
    void DeselectEntity(RendererInstanceId id);

    /// <summary>
    /// Selects the given entities.
    /// </summary>
    /// <param name="entityIds">Entity ids of the entities.</param>
    /// <param name="entityType">SceneEntityType of the entities.</param>
    void SelectMultipleEntities(IEnumerable<ModelEntityId> entityIds, SceneEntityType entityType);

    /// <summary>
    /// Clears the hover state of any entity if there is one or more.
    /// </summary>
    void ClearHoveredEntities();

    /// <summary>
    /// Clears all entity-selection and hover states if there is any one.
    /// </summary>
    void ClearAllEntities();

    /// <summary>
    /// Forcefully applies hover-effect and selection-effect to currently selected and hovered entities.
    /// </summary>
    void ReapplyVisualEffects();

    /// <summary>
    /// Gets a flag indicating whether the given entity is within a layout.
    /// </summary>
    /// <param name="entity">The renderer instance id</param>
    /// <returns>True if entity needs to be selected manually outside a layout. False, otherwise.</returns>
    bool IsAssetSelectable(RendererInstanceId entity);
}
