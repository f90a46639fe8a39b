/*
 * Tests the asset library mode, customisation previews, the custom asset editor launcher and
 * placeholder bookkeeping, each on a container from AssetHostTest. That container has a recording
 * process provider registered in place of the system one. Results are read from the host's
 * renderer, and UI-thread work the code queues is run with Dispatcher.UIThread.RunJobs before
 * assertions.
 */
using Autofac;
using System.Diagnostics;
using Avalonia.Threading;
using Eltador.Assets;
using Eltador.CustomAssetEditor.Settings;
using Eltador.EltadorSettings.Setting;
using Eltador.Execution;
using Eltador.FileFormats;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.Stubs.Host;
using Eltador.WorldTransfer;
using Xunit;

namespace Eltador.Common.Tests;

public class AssetLibraryTests : AssetHostTest
{
    /// <summary>
    /// Unit square in the z = 0 plane, made of two triangles sharing the diagonal 0–2.
    /// </summary>
    static readonly AssetOutline Square = new() { Points = [new(0, 0, 0), new(1, 0, 0), new(1, 1, 0), new(0, 1, 0)], TriangleIndices = [0, 1, 2, 0, 2, 3] };
    /// <summary>
    /// Row-major 3×3 identity with zero translation.
    /// </summary>
    static readonly PlaceholderTransformation Identity = new() { RotationScale = [1, 0, 0, 0, 1, 0, 0, 0, 1], Translation = [0, 0, 0] };

    /// <summary>The OS process start, recorded: the editor's launcher is not on the test machine.</summary>
    sealed class Processes : IProcessProvider, IProcessHandle
    {
        /// <summary>
        /// The last start request, so tests can check file name and arguments.
        /// </summary>
        public ProcessStartInfo? Started;
        public bool EnableRaisingEvents { get; set; }
        /// <summary>
        /// A fixed non-zero window handle.
        /// </summary>
        public IntPtr MainWindowHandle => 7;
        public event EventHandler? Exited;
        /// <summary>
        /// Returns itself as the handle, so the test decides when the process exits.
        /// </summary>
        public IProcessHandle Start(ProcessStartInfo startInfo) { Started = startInfo; return this; }
        /// <summary>
        /// Close raises Exited only if the caller enabled events, so an editor run ends only when
        /// the controller subscribed properly.
        /// </summary>
        public void Close() { if (EnableRaisingEvents) Exited?.Invoke(this, EventArgs.Empty); }
    }

    readonly Processes _processes = new();

    /// <summary>
    /// Registers the recorder as the process provider for every container this class builds.
    /// </summary>
    protected override void Configure(ContainerBuilder builder) => builder.RegisterInstance(_processes).As<IProcessProvider>();

    [Fact]
    public async Task ModeState_AvailableWithoutHeadsetOrCadBlockAndClearsSelectionOnLeave()
    {
        var (app, mode, hmd, mouse) = (R<IApplicationState>(), R<AssetLibraryModeState>(), R<IHmdState>(), R<StandInAssetMouseState>());
        var live = (LiveUpdatesState)R<ILiveUpdatesState>();
        Renderer.Start();
        // Opens a CAD viewport, then runs queued UI jobs so the mode state sees it.
        Host.Cad.ViewportContext = new(Host.Cad.OpenDocument("d"), null);
        Dispatcher.UIThread.RunJobs();
        var changes = 0;
        // Counts only IsAvailable notifications.
        mode.PropertyChanged += (_, e) => changes += e.PropertyName == nameof(mode.IsAvailable) ? 1 : 0;
        hmd.IsEnabled = true;
        Assert.False(mode.IsAvailable);
        hmd.IsEnabled = false;
        live.AreLiveUpdatesBlockedByCad = true;
        // Three changes: headset on makes the mode unavailable, headset off makes it available,
        // and a CAD block makes it unavailable again.
        Assert.Equal((false, 3), (mode.IsAvailable, changes));
        live.AreLiveUpdatesBlockedByCad = false;
        Assert.True(await app.TryEnterGuiModeAsync(GuiMode.AssetLibrary));
        // Entering the library turns on scene interaction and forces live updates; leaving must
        // undo both and clear the mouse selection.
        Assert.True(Renderer.IsInSceneInteractionMode && live.AreLiveUpdatesEnforced);
        mouse.SelectEntity(new RendererInstanceId(1, 1));
        Assert.True(await app.TryEnterGuiModeAsync(GuiMode.Default));
        Assert.Empty(mouse.SelectedEntities);
        Assert.False(Renderer.IsInSceneInteractionMode || live.AreLiveUpdatesEnforced);
    }

    [Fact]
    public void PreviewController_ShowsCustomisationsAndRestoresPinnedPlaceholders()
    {
        var id = WriteAsset(P("mine"), "Chair");
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        var preview = R<AssetPreviewController>();
        Renderer.Start();
        var definition = new AssetPlacementDefinition(AssetSourceType.LOCAL, id, id, "Chair", Square);
        var placed = new[] { R<StandInRendererAssetInteractionController>().PlaceAsset(definition, Identity), R<StandInRendererAssetInteractionController>().PlaceAsset(definition, Identity) };
        R<IRendererAssetWorldState>().TryGetPlaceholderModel((AssetModelKey)definition, out var placeholder);
        // Two instances of one model each get a "red" preview. Both placeholders are replaced by
        // model instances, and the placeholder model is pinned so it survives with no instances.
        var previews = preview.ActivateAssetCustomisationPreviews(placed, ["red", "red"]).ToArray();
        Assert.Equal((2, 0, true), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder!.IsPinned));
        // Deactivating returns the original placement and brings its placeholder back. The pin
        // holds while a preview remains and is released after the last one.
        Assert.Equal(placed[0], preview.DeactivateAssetCustomisationPreview(previews[0]));
        Assert.Equal((1, 1, true), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder.IsPinned));
        preview.DeactivateAssetCustomisationPreview(previews[1]);
        Assert.Equal((0, 2, false), (Renderer.ModelInstances.Count, Renderer.PlaceholderInstances.Count, placeholder.IsPinned));
    }

    [Fact]
    public void PreviewController_PlacesEachCustomisationWhereThePlaceholderStands()
    {
        var id = WriteAsset(P("mine"), "Sofa");
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        var preview = R<AssetPreviewController>();
        Renderer.Start();
        var at = new PlaceholderTransformation { RotationScale = Identity.RotationScale, Translation = [5, 6, 7] };
        var placed = R<StandInRendererAssetInteractionController>().PlaceAsset(new AssetPlacementDefinition(AssetSourceType.LOCAL, id, id, "Sofa", Square), at);
        var red = preview.ActivateAssetCustomisationPreviews([placed], ["red"]).Single();
        // Customising an existing preview again must keep the placeholder's translation (5, 6, 7)
        // and leave a single model instance.
        preview.ActivateAssetCustomisationPreviews([red], ["green"]);
        Assert.Equal([5f, 6f, 7f], Renderer.ModelInstances.Values.Single().Transformation.ToPlaceholderTransformation().Translation);
    }

    [Fact]
    public async Task CustomAssetEditor_LaunchesWithArgumentsFollowsTheProcessToExitAndValidatesItsSettings()
    {
        var editor = R<CustomAssetEditorController>();
        Assert.False(editor.IsAssetEditorConfigured);
        var asset = Guid.NewGuid();
        var run = editor.EditExistingAssetAsync(asset);
        // The first launch records the test folder as file name and passes the language and asset
        // id as arguments. A second launch while one is running throws.
        Assert.Equal((Dir, $"-Language en-US -Asset {asset}", CustomAssetEditorState.Running), (_processes.Started!.FileName, _processes.Started.Arguments, editor.State));
        Assert.Throws<InvalidOperationException>(() => { _ = editor.LaunchBatchImportAsync(); });
        Directory.CreateDirectory(P("local"));
        // The output directory only counts as configured once the local folder exists.
        editor.SetCustomAssetEditorOutputDirectory(P("out"));
        Assert.True(editor.IsAssetEditorConfigured);
        // Close raises Exited, which completes the edit task and resets the state.
        editor.Close();
        await run;
        Assert.Equal((CustomAssetEditorState.NotRunning, true, P("out")), (editor.State, editor.IsAssetEditorConfigured, editor.GetCustomAssetEditorOutputDirectory()));
        var settings = R<ICustomAssetSettingsManager>();
        bool Valid(string project, string output) { settings.Save(new() { ProjectDirectory = project, OutputDirectory = output }); return settings.Validate(); }
        // Validation passes only when both the project and the output directory exist.
        Assert.Equal((false, false, true), (Valid(Dir, P("none")), Valid(P("none"), Dir), Valid(Dir, Dir)));
    }

    [Fact]
    public void CustomAssetEditor_RelaunchedWhenTheLastRunEndsFollowsItsOwnExit()
    {
        var editor = R<CustomAssetEditorController>();
        Task? again = null;
        // The continuation starts a new launch synchronously inside the first run's exit handling.
        // The state must then show Running, and the second Close must end that second run, not the
        // first.
        editor.LaunchCreateNewAsync().ContinueWith(_ => again = editor.LaunchBatchImportAsync(), TaskContinuationOptions.ExecuteSynchronously);
        editor.Close();
        Assert.True(SpinWait.SpinUntil(() => again != null, 5000));
        Assert.Equal(CustomAssetEditorState.Running, editor.State);
        editor.Close();
        Assert.True(again!.IsCompleted);
    }

    [Fact]
    public void CustomAssetEditor_CloseEndsTheStartedEditor()
    {
        var launcher = P("editor");
        // A real shell script that sleeps 30 s; it uses Unix file modes, so this test needs a Unix
        // host.
        File.WriteAllText(launcher, "#!/bin/sh\nexec sleep 30\n");
        File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        using var container = Joined.Container(Host, launcher);
        var editor = container.Resolve<CustomAssetEditorController>();
        var run = editor.EditExistingAssetAsync(Guid.NewGuid());
        editor.Close();
        // Close must end the real process well before its 30 s sleep ends.
        Assert.True(SpinWait.SpinUntil(() => run.IsCompleted && editor.State == CustomAssetEditorState.NotRunning, 10_000));
    }

    [Fact]
    public void Placeholder_StaysWhilePinnedAndGoesWhenUnpinnedWithoutInstances()
    {
        var (world, host) = (R<IRendererAssetWorldState>(), R<StandInRendererAssetInteractionController>());
        Renderer.Start();
        var definition = new AssetPlacementDefinition(AssetSourceType.LOCAL, Guid.NewGuid(), Guid.NewGuid(), "Chair", Square);
        var (a, b) = (host.PlaceAsset(definition, Identity), host.PlaceAsset(definition, Identity));
        world.TryGetPlaceholderModel(a, out var model);
        // Removing the first instance leaves one. Pinning before removing the second keeps the
        // model alive at zero instances until UnpinAllModels.
        world.RemovePlaceholderInstance(model!, a.InstanceId);
        model!.Pin();
        world.RemovePlaceholderInstance(model, b.InstanceId);
        Dispatcher.UIThread.RunJobs();
        Assert.Single(Renderer.PlaceholderModels);
        world.UnpinAllModels();
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(Renderer.PlaceholderModels);
        // Decrementing an instance count already at zero throws.
        Assert.Throws<InvalidOperationException>(model.DecrementInstanceCount);
    }

    [Fact]
    public void Placement_SendsTheOutlineAsPlaceholderUnderItsModelKey()
    {
        var (world, host, variant) = (R<IRendererAssetWorldState>(), R<StandInRendererAssetInteractionController>(), Guid.NewGuid());
        Renderer.Start();
        // A remote placement with customisation "oak" is keyed by variant, source and
        // customisation, and its square outline reaches the renderer unchanged: 4 vertices and 6
        // indices.
        host.PlaceAsset(new AssetPlacementDefinition(AssetSourceType.REMOTE, Guid.NewGuid(), variant, "Table", Square, "oak"), Identity);
        var (id, data) = Renderer.PlaceholderModels.Single();
        Assert.Equal(new AssetModelKey(variant, AssetSourceType.REMOTE, "oak"), world.GetAssetKeyForPlaceholder(id));
        Assert.Equal((4, 6), (data.Vertices.Count, data.NumIndices));
        Assert.Equal([0, 1, 2, 0, 2, 3], data.IndexCollectors.Single().Indices);
    }
}
