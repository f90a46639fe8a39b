using Autofac;
using Avalonia.Threading;
using Eltador.Cad;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Stubs.Host;
using Xunit;

namespace Eltador.Common.Tests;

public class PresetTests : TempDirTest, IDisposable
{
    private readonly StandInHost _stand = new();
    private readonly ISettingsDataProvider _settings;
    private readonly IEmbeddedSettingsProviderFactory _factory;
    private readonly VisualSettingsManager _manager;
    private readonly InMemoryCadDocument _a;

    public PresetTests()
    {
        // The three services come from one container, and the tests rely on them seeing each
        // other's changes: a value set through the data provider makes the manager report unsaved
        // changes.
        var c = Joined.Container(_stand, Dir);
        (_settings, _factory, _manager) = (c.Resolve<ISettingsDataProvider>(), c.Resolve<IEmbeddedSettingsProviderFactory>(), c.Resolve<VisualSettingsManager>());
        // Opening and showing "a" here gives each test an active document before it starts.
        _a = Open("a");
    }

    public new void Dispose()
    {
        _stand.Dispose();
        base.Dispose();
    }

    private InMemoryCadDocument Open(string name)
    {
        var document = _stand.Cad.OpenDocument(name);
        Show(document);
        return document;
    }

    private void Show(InMemoryCadDocument document)
    {
        _stand.Cad.ViewportContext = new(document, null);
        // Without draining the queue, the manager could still hold the previous document's preset
        // when the test asserts.
        Dispatcher.UIThread.RunJobs();
    }

    private float SunPower => _settings.CurrentSettingsData.GetValue<SunPower, float>();

    /// <summary>
    /// The names come in the manager's order, not creation order: the asserted lists put "Night"
    /// before "Preset" although "Night" was created later.
    /// </summary>
    private string[] Names => _manager.AllPresets.Select(p => p.Name).ToArray();

    [Fact]
    public async Task GeneratedDefaultPreset_IsWrittenOnItsFirstSave()
    {
        var stored = _factory.CreateForDocument(_a);
        var preset = _manager.ActivePreset;
        // The default preset "Preset" exists in the manager, but the document's embedded storage
        // is still empty; nothing is written until the first save.
        Assert.Equal(("Preset", 0), (preset.Name, stored.AllMetadata.Count));
        PresetReference? saved = null;
        _manager.PresetSaved += (_, e) => saved = e.Preset;

        _settings.CurrentSettingsData.SetValue<SunPower, float>(10);
        Assert.True(_manager.HasUnsavedChanges);
        await _manager.SaveVisualSettingsIntoActivePresetAsync();

        // The save raises PresetSaved with the same preset object and makes it the stored active
        // preset of the document.
        Assert.Equal((preset, preset.Id), (saved, stored.ActivePresetId));
        Assert.True(stored.TryGetSettingsData(preset.Id, out var data));
        Assert.Equal(10f, data.Get<SunPower>().Value);
        Assert.False(_manager.HasUnsavedChanges);
    }

    [Fact]
    public async Task Presets_CreateRenameDuplicateDelete()
    {
        _settings.CurrentSettingsData.SetValue<SunPower, float>(10);
        var first = _manager.ActivePreset;

        // The new preset is loaded from defaults (SunPower 80, not the unsaved 10), and the name
        // asked for comes back with the suffix " 1" while a preset named "Preset" exists.
        await _manager.CreatePresetAsync("preset");
        var second = _manager.ActivePreset;
        Assert.Equal(("preset 1", 80f), (second.Name, SunPower));
        await _manager.RenamePresetAsync(second.Id, "Night");
        Assert.Equal("Night", _manager.ActivePreset.Name);
        // Renaming to a name already in use fails with PresetWriteException and leaves the name
        // "Night" in place.
        await Assert.ThrowsAsync<PresetWriteException>(() => _manager.RenamePresetAsync(second.Id, "Preset"));
        // The duplicate is named with " Copy" and holds 10, the value changed in the first preset
        // before the second one was created.
        var copy = await _manager.DuplicatePresetAsync(first.Id);
        Assert.Equal(["Night", "Preset", "Preset Copy"], Names);
        Assert.True(_manager.TryGetPresetSettingsById(copy.Id, out var copied));
        Assert.Equal(10f, copied.Get<SunPower>().Value);

        await _manager.DeletePresetAsync(second.Id);

        Assert.Equal(["Preset", "Preset Copy"], Names);
        // Deleting the active preset leaves another preset active in its place.
        Assert.NotEqual(second.Id, _manager.ActivePreset.Id);
    }

    [Fact]
    public async Task Presets_SetActiveResetAndExport()
    {
        var first = _manager.ActivePreset;
        _settings.CurrentSettingsData.SetValue<SunPower, float>(10);
        await _manager.CreatePresetAsync("Day");
        _settings.CurrentSettingsData.SetValue<SunPower, float>(20);

        // Switching back gives 10 and switching to "Day" gives 20, so each preset keeps the value
        // changed while it was active.
        await _manager.SetActivePresetAsync(first.Id);
        Assert.Equal((first, 10f), (_manager.ActivePreset, SunPower));
        await _manager.SetActivePresetByNameAsync("Day");
        Assert.Equal(20f, SunPower);
        await Assert.ThrowsAsync<KeyNotFoundException>(() => _manager.SetActivePresetByNameAsync("Night"));

        var file = P("day.json");
        // The export happens before the reset, so the file still holds 20 after the preset itself
        // goes back to the default 80.
        await _manager.SavePresetToFileAsync(_manager.ActivePreset.Id, file);
        await _manager.ResetPresetToDefaultAsync(_manager.ActivePreset.Id);

        Assert.Equal(80f, SunPower);
        Assert.Equal(20f, new SettingsImporterExporter(Fs).Import(file).Get<SunPower>().Value);
    }

    [Fact]
    public async Task SwitchingDocuments_LoadsTheNewDocumentsActivePreset()
    {
        _settings.CurrentSettingsData.SetValue<SunPower, float>(10);
        await _manager.SaveVisualSettingsIntoActivePresetAsync();
        // Document "b" has no stored presets, so it starts on a generated default with SunPower
        // 80, independent of the 10 saved in "a".
        var b = Open("b");
        Assert.Equal(80f, SunPower);
        // The preset is created from an empty SettingsData, and its value of 30 is set and saved
        // afterwards.
        await _manager.CreatePresetAsync("Other", new SettingsData());
        _settings.CurrentSettingsData.SetValue<SunPower, float>(30);
        await _manager.SaveVisualSettingsIntoActivePresetAsync();

        Show(_a);
        Assert.Equal(10f, SunPower);
        Show(b);
        // Each document's own active preset and values are loaded again when it is shown.
        Assert.Equal((30f, "Other"), (SunPower, _manager.ActivePreset.Name));
    }

    [Fact]
    public async Task DocumentChangedElsewhere_ReloadsThePresetOnce()
    {
        await _manager.SaveVisualSettingsIntoActivePresetAsync();
        var b = Open("b");
        // The switching back and forth happens before the handler is attached; the single load
        // counted below shows the later write is acted on once.
        Show(_a);
        Show(b);
        Show(_a);
        var loads = 0;
        _settings.SettingsDataChanged += (_, e) => loads += e.ChangeType == SettingsChangeType.PresetLoad ? 1 : 0;
        var data = new SettingsData();
        data.Set(new SunPower { Value = 5 });

        // The preset is written through the document's embedded storage, not through the manager,
        // and the manager must still notice and apply the value 5.
        await _factory.CreateForDocument(_a).SetAsync(_manager.ActivePreset.Id, new EmbeddedData<SettingsData>("Preset", data));

        Assert.Equal((1, 5f), (loads, SunPower));
    }
}
