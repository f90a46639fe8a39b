using System.ComponentModel;
using System.Diagnostics;
using Avalonia.Threading;
using Eltador.Assets;
using Eltador.CustomAssetEditor.Settings;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorSettings.Setting;
using Eltador.Execution;
using Eltador.FileFormats;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using Eltador.RendererAssetLibrary;
using Eltador.Stubs.Host;
using Eltador.WorldTransfer;
using Eltador.Cad;
using Xunit;

namespace Eltador.Common.Tests;

public class AssetLibraryTests : AssetHostTest
{
    static readonly AssetOutline Square = new() { Points = [new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0)], TriangleIndices = [0, 1, 2, 0, 2, 3] };
    static readonly PlaceholderTransformation Identity = new() { RotationScale = [1, 0, 0, 0, 1, 0, 0, 0, 1], Translation = [0, 0, 0] };

    sealed class LiveUpdates : ILiveUpdatesState
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public bool LiveUpdatesEnabled => AreLiveUpdatesEnforced;
        public bool AreLiveUpdatesRequested { get; set; }
        public bool AreLiveUpdateChangesPossible => true;
        public bool AreLiveUpdatesEnforced { get; private set; }
        bool _blocked;
        public bool AreLiveUpdatesBlockedByCad { get => _blocked; set { _blocked = value; PropertyChanged?.Invoke(this, new(nameof(AreLiveUpdatesBlockedByCad))); } }
        public void AddBlockingReason(LiveUpdateBlockingReason reason) { }
        public void RemoveBlockingReason(LiveUpdateBlockingReason reason) { }
        public void ClearBlockingReasons() { }
        public bool IsBlockingReason(LiveUpdateBlockingReason reason) => false;
        public void StartEnforcedLiveUpdates() => AreLiveUpdatesEnforced = true;
        public void StopEnforcedLiveUpdates() => AreLiveUpdatesEnforced = false;
    }

    sealed class Processes : IProcessProvider, IProcessHandle
    {
        public ProcessStartInfo? Started;
        public bool EnableRaisingEvents { get; set; }
        public IntPtr MainWindowHandle => 7;
        public event EventHandler? Exited;
        public IProcessHandle Start(ProcessStartInfo startInfo) { Started = startInfo; return this; }
        public void Close() { if (EnableRaisingEvents) Exited?.Invoke(this, EventArgs.Empty); }
    }

    [Fact]
    public async Task ModeState_AvailableWithoutHeadsetOrCadBlockAndClearsSelectionOnLeave()
    {
        var (cad, contexts, hmd, live) = (new InMemoryCadHost(), new ViewportContextProvider(), new HmdState(), new LiveUpdates());
        var observer = new RendererActiveDocumentObserver(contexts, cad);
        contexts.Context = new(cad.OpenDocument("d"), null);
        Dispatcher.UIThread.RunJobs();
        Renderer.Start();
        var mouse = R<StandInAssetMouseState>();
        var mode = new AssetLibraryModeState(Renderer, observer, hmd, live, mouse);
        var changes = 0;
        mode.PropertyChanged += (_, e) => changes += e.PropertyName == nameof(mode.IsAvailable) ? 1 : 0;
        hmd.IsEnabled = true;
        Assert.False(mode.IsAvailable);
        hmd.IsEnabled = false;
        live.AreLiveUpdatesBlockedByCad = true;
        Assert.Equal((false, 3), (mode.IsAvailable, changes));
        live.AreLiveUpdatesBlockedByCad = false;
        Assert.True(await mode.TrySetEnabledAsync(true));
        Assert.True(Renderer.IsInSceneInteractionMode && live.AreLiveUpdatesEnforced);
        mouse.SelectEntity(new RendererInstanceId(1, 1));
        Assert.True(await mode.TrySetEnabledAsync(false));
        Assert.Empty(mouse.SelectedEntities);
        Assert.False(Renderer.IsInSceneInteractionMode || live.AreLiveUpdatesEnforced);
    }

    [Fact]
    public void PreviewController_ShowsCustomisationsAndRestoresPinnedPlaceholders()
    {
        var id = WriteAsset(P("offline"), "Chair");
        Settings.SetValue<OfflineAssetsDirectory, string>(P("offline"));
        var preview = R<AssetPreviewController>();
        Renderer.Start();
        var definition = new AssetPlacementDefinition(AssetSourceType.LOCAL, id, id, "Chair", Square);
        var placed = new[] { R<StandInRendererAssetInteractionController>().PlaceAsset(definition, Identity), R<StandInRendererAssetInteractionController>().PlaceAsset(definition, Identity) };
        R<IRendererAssetWorldState>().TryGetPlaceholderModel((AssetModelKey)definition, out var placeholder);
        var previews = preview.ActivateAssetCustomisationPreviews(placed, ["red", "red"]).ToArray();
        Assert.Equal((2, 0, true), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder!.IsPinned));
        Assert.Equal(placed[0], preview.DeactivateAssetCustomisationPreview(previews[0]));
        Assert.Equal((1, 1, true), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder.IsPinned));
        preview.DeactivateAssetCustomisationPreview(previews[1]);
        Assert.Equal((0, 2, false), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder.IsPinned));
    }

    [Fact]
    public async Task CustomAssetEditor_LaunchesWithArgumentsAndFollowsTheProcessToExit()
    {
        var processes = new Processes();
        var editor = new CustomAssetEditorController(processes, new TestDirectories(Dir), new FixedCultureLanguagesProvider("en-US"), R<ICustomAssetSettingsManager>());
        Assert.False(editor.IsAssetEditorConfigured);
        var asset = Guid.NewGuid();
        var run = editor.EditExistingAssetAsync(asset);
        Assert.Equal((Dir, $"-Language en-US -Asset {asset}", CustomAssetEditorState.Running), (processes.Started!.FileName, processes.Started.Arguments, editor.State));
        Assert.Throws<InvalidOperationException>(() => { _ = editor.LaunchBatchImportAsync(); });
        Directory.CreateDirectory(P("local"));
        editor.SetCustomAssetEditorOutputDirectory(P("out"));
        editor.Close();
        await run;
        Assert.Equal((CustomAssetEditorState.NotRunning, true, P("out")), (editor.State, editor.IsAssetEditorConfigured, editor.GetCustomAssetEditorOutputDirectory()));
    }

    [Fact]
    public void PlaceholderModel_ReportsNoInstancesLeftOnlyWhenUnpinned()
    {
        var model = new PlaceholderModel(1, new PlaceholderData());
        var raised = 0;
        model.NoInstancesLeft += (_, _) => raised++;
        model.IncrementInstanceCount();
        model.Pin();
        model.DecrementInstanceCount();
        Assert.Equal(0, raised);
        model.Unpin();
        model.Unpin();
        Assert.Equal(1, raised);
        Assert.Throws<InvalidOperationException>(model.DecrementInstanceCount);
        model.IncrementInstanceCount();
        model.DecrementInstanceCount();
        Assert.Equal(2, raised);
    }

    [Fact]
    public void PlacementDefinition_GivesPlaceholderDataAndModelKey()
    {
        var (asset, variant) = (Guid.NewGuid(), Guid.NewGuid());
        var definition = new AssetPlacementDefinition(AssetSourceType.REMOTE, asset, variant, "Table", Square, "oak");
        var data = definition.ToPlaceholderData();
        Assert.Equal((4, 6, 1), (data.Vertices.Count, data.NumIndices, data.IndexCollectors.Count));
        Assert.Equal([0, 1, 2, 0, 2, 3], data.IndexCollectors[0].Indices);
        Assert.Equal(new AssetModelKey(variant, AssetSourceType.REMOTE, "oak"), (AssetModelKey)definition);
    }
}
