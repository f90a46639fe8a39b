// Stand-in for the loading program's asset selection and hover state in the renderer viewport.
using System.Collections.ObjectModel;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;

namespace Eltador.Stubs.Host;

public class StandInAssetMouseState : IAssetMouseState
{
    private readonly ObservableCollection<RendererInstanceId> _selected = new();
    private RendererInstanceId? _hovered;

    public StandInAssetMouseState() => SelectedEntities = new Collections.ReadOnlyObservableCollection<RendererInstanceId>(_selected);

    public Collections.IReadOnlyObservableCollection<RendererInstanceId> SelectedEntities { get; }

    public event EventHandler? SelectionChangeCompleted;

    /// <summary>The host reports the entity under the mouse cursor.</summary>
    public void Hover(RendererInstanceId id) => _hovered = id;

    public bool TryGetLastHoveredEntity(out RendererInstanceId lastHoveredEntity)
    {
        lastHoveredEntity = _hovered.GetValueOrDefault();
        return _hovered.HasValue;
    }

    public void SelectEntity(RendererInstanceId id)
    {
        if (!_selected.Contains(id)) _selected.Add(id);
    }

    public void DeselectEntity(RendererInstanceId id) => _selected.Remove(id);

    public void SelectMultipleEntities(IEnumerable<ModelEntityId> entityIds, SceneEntityType entityType)
    {
        foreach (var id in entityIds) SelectEntity(new RendererInstanceId(id.ModelId, id.InstanceId, entityType));
        SelectionChangeCompleted?.Invoke(this, EventArgs.Empty);
    }

    public void ClearHoveredEntities() => _hovered = null;

    public void ClearAllEntities()
    {
        _selected.Clear();
        _hovered = null;
    }

    public void ReapplyVisualEffects()
    {
    }

    public bool IsAssetSelectable(RendererInstanceId entity) => true;
}
