using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;

namespace Eltador.ViewManagement;

/// <summary>
/// Saves view data per document and name. Use BeginEditingOperation and dispose it to group edits.
/// The Try methods return false when a view has no linked settings or no sun position.
/// EltadorViewsDataChanged is raised after the stored data changes.
/// </summary>
public interface IEltadorViewDataManager : INotifyPropertyChanged
{
    bool IsEditingOperationInProgress { get; }
    event EventHandler<EventArgs>? EltadorViewsDataChanged;
    IDisposable BeginEditingOperation();
    Task SaveViewDataAsync(ICadDocument document, string viewName, PresetSettingsSource settings, bool isFavorite, ViewSunPosition sunPosition);
    Task RemoveViewDataAsync(ICadDocument document, string viewName);
    bool IsFavoriteView(ICadView view);
    bool IsLinkedToSettings(ICadView view);
    bool HasExplicitSunPosition(ICadView view);
    bool TryGetLinkedSettings(ICadView view, out SettingsData? settings);
    bool TryGetLinkedSettingsName(ICadView view, out string? settingsName);
    bool TryGetLinkedSettingsPresetSource(ICadView view, out PresetSettingsSource linkedPresetSettingsSource);
    bool TryGetSunPosition(ICadView view, out ViewSunPosition? sunPosition);
}
