using Autofac;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Eltador.Assets;
using Eltador.BasicTypes;
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.Commands;
using Eltador.Hmd;
using Eltador.License;
using Eltador.Renderer;
using Eltador.Renderer.Commands;
using Eltador.Renderer.Input;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using Eltador.RendererAssetLibrary;
using Eltador.Screenshot;
using Eltador.Stubs.Host;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;
using GlmSharp;
using Xunit;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.Common.Tests;

/// <summary>Sets Avalonia's headless platform up once, so windows can open in tests.</summary>
static class HeadlessUi
{
    /// <summary>
    /// Lazy&lt;bool&gt; uses the default thread-safe mode, so the platform is configured at most
    /// once even if several tests ask at the same time; it is skipped if an application already
    /// exists.
    /// </summary>
    static readonly Lazy<bool> Setup = new(() =>
    {
        if (Application.Current == null)
            AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions()).SetupWithoutStarting();
        return true;
    });

    /// <summary>
    /// Reading Value is what triggers the one-time setup.
    /// </summary>
    public static void Ensure() => _ = Setup.Value;
}

static class Jobs
{
    /// <summary>Runs the UI jobs until done holds; other tests may run them on their threads meanwhile.</summary>
    public static void RunUntil(Func<bool> done) => Assert.True(SpinWait.SpinUntil(() => { Dispatcher.UIThread.RunJobs(); return done(); }, 5000));
}

sealed class ThrowingCommand(Exception error) : Command
{
    /// <summary>
    /// The exception can be swapped between executions, so one command can first be cancelled and
    /// then fail.
    /// </summary>
    public Exception Error { get; set; } = error;
    /// <summary>
    /// Changing IsEnabled lets a test check that the UI wrapper mirrors the command's state.
    /// </summary>
    public void Enable(bool enabled) => IsEnabled = enabled;
    protected override void OnExecute() => throw Error;
}

sealed class ThrowingAsyncCommand(Exception error) : AsyncCommand
{
    /// <summary>
    /// Yielding first makes the exception come from the awaited task, not from the synchronous
    /// call.
    /// </summary>
    protected override async Task OnExecuteAsync() { await Task.Yield(); throw error; }
}

sealed class LicenceAskingCommand(ILicenseKeyStorageWrapper license) : AsyncCommand
{
    protected override Task OnExecuteAsync() => license.GetLicenseKeyAsync();
}

public class RendererStateTests : TempDirTest, IDisposable
{
    readonly StandInHost _stand = new();
    /// <summary>
    /// One lock shared by every capture state that a test builds directly, so those states compete
    /// for it.
    /// </summary>
    readonly ApiCaptureState _lock = new();
    /// <summary>
    /// Counts open shutdown scopes and can be asked for a shutdown, which the capture state tests
    /// inspect.
    /// </summary>
    readonly StandInShutdownManager _shutdown = new();
    /// <summary>
    /// Stays null until the first Get; code that uses _c! directly must come after a Get call.
    /// </summary>
    IContainer? _c;

    StandInRenderer _r => _stand.Renderer;

    /// <summary>A service of the module's container.</summary>
    T Get<T>() where T : notnull => (_c ??= Joined.Container(_stand, Dir)).Resolve<T>();

    public new void Dispose()
    {
        _stand.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Compares with a distance tolerance of 1e-5 and prints the actual vector when it fails.
    /// </summary>
    static void Near(dvec3 expected, dvec3 actual)
        => Assert.True((new dvec3(expected.x - actual.x, expected.y - actual.y, expected.z - actual.z)).Length < 1e-5, $"{actual.x} {actual.y} {actual.z}");

    /// <summary>
    /// Reads the camera the renderer last received and converts it back, to see what was actually
    /// sent.
    /// </summary>
    Camera RendererCamera() { _r.GetCamera(out var c); return CameraConverter.FromCameraParams(c); }

    ICameraSyncState Sync() => Get<ICameraSyncState>();

    /// <summary>
    /// An up vector that is not level, together with a field of view and two-point perspective,
    /// shows which fields the sync keeps and which it drops.
    /// </summary>
    static readonly Camera Rolled = new() { Position = new(1, 2, 3), Direction = new(1, 0, 0), Up = new(0, -1, 1), FieldOfView = 60, TwoPointPerspective = true };

    // Capture locks

    [Fact]
    public void CaptureStates_HoldTheSharedLockOneAtATime()
    {
        BaseCaptureState[] states = [new PanoramaCaptureState(_lock, _shutdown), new ScreenshotCaptureState(_lock, _shutdown),
            new BatchRenderingCaptureState(_lock, _shutdown), new VraySceneExportState(_lock, _shutdown), new StandaloneExportState(_lock, _shutdown)];
        // Each state in turn must be able to take the lock that the previous one released.
        foreach (var state in states)
        {
            state.Start();
            // A running capture holds one shutdown scope open.
            Assert.Equal((true, 1), (state.IsRunning, _shutdown.OpenScopes));
            Assert.All(states.Where(o => o != state), o =>
            {
                Assert.False(o.IsAvailable || o.IsRunning);
                // While one state holds the lock, every other state reports unavailable and its
                // Start throws.
                Assert.Throws<CaptureStateCouldNotOccupyException>(o.Start);
            });
            state.Stop();
            // Stop frees the lock and closes the scope.
            Assert.Equal((false, true, 0), (state.IsRunning, state.IsAvailable, _shutdown.OpenScopes));
        }
    }

    [Fact]
    public void CaptureLock_ReleaseByAnotherStateThrowsAndKeepsIt()
    {
        // Releasing while nothing holds the lock does not throw.
        _lock.Release(CaptureStates.CapturePanorama);
        _lock.State = CaptureStates.CaptureVideo;
        // A release by a state that does not hold the lock throws with that state's name and
        // leaves the holder in place.
        var e = Assert.Throws<CaptureStateCouldNotReleaseException>(() => _lock.Release(CaptureStates.CapturePanorama));
        Assert.Equal(("CapturePanorama", "CaptureVideo"), (e.Message, _lock.StateName));
        // The lock cannot be freed by assigning NotCapturing; only a release frees it.
        Assert.Throws<ArgumentException>(() => _lock.State = CaptureStates.NotCapturing);
    }

    [Fact]
    public void CaptureState_StartAfterShutdownRequestLeavesTheLockFree()
    {
        var panorama = new PanoramaCaptureState(_lock, _shutdown);
        var changes = new List<string?>();
        panorama.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
        _shutdown.RequestShutdown();
        // Start fails once shutdown has been requested, and the lock is still free afterwards.
        Assert.Throws<InvalidOperationException>(panorama.Start);
        Assert.True(_lock.IsAvailable);
        // Each property is announced twice, consistent with the state entering running and then
        // leaving it again.
        Assert.Equal(["IsRunning", "IsAvailable", "IsRunning", "IsAvailable"], changes);
    }

    // Camera

    [Fact]
    public void CameraSync_SendsHostCameraAndKeepsItsOverrides()
    {
        var sync = Sync();
        _r.Start();
        // With sync requested, the host camera's field of view, two-point flag and projection mode
        // are kept as overrides.
        sync.SyncHostAppToEltadorRequested = true;
        sync.SetCamera(Rolled, CameraTransitionFlags.None);
        Assert.Equal((60, true, ProjectionModes.TWO_POINT), (Math.Round(sync.OverwrittenFieldOfView!.Value.Degrees), sync.OverwrittenTwoPointPerspective, sync.GetOverwrittenProjectionMode()));
        // A None transition is sent as DisableTransition while syncing.
        Assert.Equal(CameraTransitionFlags.DisableTransition, _r.LastCameraTransitionFlags);
        var sent = RendererCamera();
        Near(new(1, 2, 3), sent.Position);
        Near(new dvec3(0, -1, 1).Normalized, sent.Up);
        Assert.Equal(60, sent.FieldOfView!.Value, 3);

        // Turning sync off sends the camera again with a level up vector and clears the overrides.
        sync.SyncHostAppToEltadorRequested = false;
        Near(new(0, 0, 1), RendererCamera().Up);
        Assert.Null(sync.GetOverwrittenProjectionMode());
    }

    [Fact]
    public void CameraSync_WithoutSyncSendsOnlyLevelPositionAndDirection()
    {
        var sync = Sync();
        _r.Start();
        // Without sync, only position and direction go through: up is levelled to +z, no field of
        // view or two-point flag is sent, and the given flags are passed on unchanged.
        sync.SetCamera(Rolled, CameraTransitionFlags.None);
        var sent = RendererCamera();
        Near(new(1, 0, 0), sent.Direction);
        Near(new(0, 0, 1), sent.Up);
        Assert.Equal((null, null, CameraTransitionFlags.None), (sent.FieldOfView, sent.TwoPointPerspective, _r.LastCameraTransitionFlags));
    }

    [Theory]
    [InlineData(CaptureStates.CaptureScreenshot, true)]
    [InlineData(CaptureStates.CaptureVideo, false)]
    public async Task CameraSync_OnlyScreenshotCaptureLetsSyncRunAndNoViewExport(CaptureStates capture, bool syncs)
    {
        var sync = Sync();
        sync.SyncHostAppToEltadorRequested = true;
        // A request alone is not enough: sync is off while a view export runs. _c exists here
        // because Sync() created it.
        Assert.False(await Joined.DuringViewExport(_c!, () => sync.SyncHostAppToEltador));
        // A screenshot capture leaves sync running, while a video capture turns it off.
        Get<IApiCaptureState>().Occupy(capture);
        Assert.Equal(syncs, sync.SyncHostAppToEltador);
    }

    [Fact]
    public void CameraSync_OrthographicRecordsOnlyTheWindow()
    {
        var sync = Sync();
        _r.Start();
        sync.SyncHostAppToEltadorRequested = true;
        // An 8 × 4 orthographic camera records the window (−4, 4, −2, 2), half of width and height
        // each way; its field of view and two-point flag are not recorded.
        sync.SetCamera(new OrthogonalCamera { Width = 8, Height = 4, FieldOfView = 50, TwoPointPerspective = true }, CameraTransitionFlags.None);
        Assert.Equal((new vec4(-4, 4, -2, 2), null, null, ProjectionModes.ORTHOGRAPHIC),
            (sync.OverwrittenOrthographicWindow, sync.OverwrittenFieldOfView, sync.OverwrittenTwoPointPerspective, sync.GetOverwrittenProjectionMode()));
        var sent = Assert.IsType<OrthogonalCamera>(RendererCamera());
        Assert.Equal((8.0, 4.0), (sent.Width, sent.Height));
    }

    [Fact]
    public void CameraSync_AnnouncesOverridesClearedByTheNextCamera()
    {
        var sync = Sync();
        _r.Start();
        sync.SyncHostAppToEltadorRequested = true;
        sync.SetCamera(new OrthogonalCamera { Width = 8, Height = 4 }, CameraTransitionFlags.None);
        var changes = new List<string?>();
        sync.PropertyChanged += (_, e) => changes.Add(e.PropertyName);
        // The next perspective camera clears the orthographic window, and that clearing is
        // announced.
        sync.SetCamera(Rolled, CameraTransitionFlags.None);
        Assert.Contains(nameof(sync.OverwrittenOrthographicWindow), changes);
    }

    [Fact]
    public void ViewportAspectRatio_FromTheRunningRenderersViewportOnly()
    {
        var viewport = Get<IViewportInformationProvider>();
        _r.Start();
        _r.SetCamera(new CameraParams { Resolution = new(1920, 1080) });
        // 1920 / 1080 ≈ 1.778 while running; stopping gives null, and the same ratio returns after
        // a restart without a new camera.
        Assert.Equal(1920 / 1080.0, viewport.AspectRatio);
        _r.Stop();
        Assert.Null(viewport.AspectRatio);
        _r.Start();
        Assert.Equal(1920 / 1080.0, viewport.AspectRatio);
    }

    [Fact]
    public void CameraConverter_TurnsVerticalFieldOfViewHorizontal()
    {
        // Only Fov is flagged as active. With the identity orientation the camera faces +y; the
        // vertical 90° at a 2 : 1 aspect becomes horizontal 2·atan(2·tan 45°) = 2·atan 2 ≈
        // 126.87°.
        var camera = CameraConverter.FromCameraParams(new CameraParams
        {
            Orientation = new(0, 0, 0, 1), Fov = (float)Math.PI / 2, FovType = FovType.Vertical, Resolution = new(2, 1),
            ActiveFields = CameraParams.Fields.Fov
        });
        Assert.Equal(2 * Math.Atan(2) * 180 / Math.PI, camera.FieldOfView!.Value, 3);
        Near(new(0, 1, 0), camera.Direction);
    }

    [Fact]
    public void CameraSetter_AggregatesSetsUntilTheLastContextCloses()
    {
        var setter = new RendererCameraSetter(_r);
        // Before the renderer starts, setting fails at once.
        Assert.Equal(SetCameraResult.Failed, setter.SetAsync(new CameraParams()).Result);
        _r.Start();
        // While the context is open, sets are held: the first task stays pending and the renderer
        // still has no camera.
        var outer = setter.OpenCameraAggregationContext();
        var inner = setter.SetAsync(new CameraParams { Position = new(1, 0, 0), Orientation = new(0, 0, 0, 1) }, CameraTransitionFlags.ApplyReverb);
        setter.Set(new CameraParams { Position = new(2, 0, 0), Orientation = new(0, 0, 0, 1) }, CameraTransitionFlags.DisableTransition);
        Assert.False(inner.IsCompleted);
        Assert.Equal(EltadorResult.Error, _r.GetCamera(out _));
        // Closing the context sends only the last set, with x = 2 and its flags, and completes
        // both the held task and the context's task.
        outer.Dispose();
        Assert.Equal((SetCameraResult.Complete, SetCameraResult.Complete), (inner.Result, outer.CameraResultTask.Result));
        Assert.Equal((2, CameraTransitionFlags.DisableTransition), (RendererCamera().Position.x, _r.LastCameraTransitionFlags));
    }

    [Fact]
    public void Navigation_SendsFlyWalkAndLocksInOrthographic()
    {
        var navigation = new NavigationState(_r, new RendererCameraObserver(_r));
        _r.Start();
        Assert.Equal(MovementMode.Fly, navigation.ActiveMode);
        // Walking mode is sent as sp_fly "0".
        navigation.ActiveMode = MovementMode.Walking;
        Assert.Equal("0", _r.Settings["sp_fly"]);
        // A mode change coming from the renderer updates ActiveMode without writing the setting
        // back, so sp_fly stays "0".
        _r.ChangeMovementMode(MovementMode.Fly);
        Assert.Equal((MovementMode.Fly, "0"), (navigation.ActiveMode, _r.Settings["sp_fly"]));
        _r.SetCamera(new CameraParams { ProjectionType = ProjectionType.Orthographic, ActiveFields = CameraParams.Fields.ProjectionType });
        Assert.True(navigation.IsModeLocked);
        // A perspective camera without ProjectionType flagged in ActiveFields does not count as a
        // projection change, so the lock stays.
        _r.SetCamera(new CameraParams { ProjectionType = ProjectionType.Perspective });
        Assert.True(navigation.IsModeLocked);
        _r.SetCamera(new CameraParams { ProjectionType = ProjectionType.Perspective, ActiveFields = CameraParams.Fields.ProjectionType });
        Assert.False(navigation.IsModeLocked);
    }

    // Asset world

    static PlaceholderTransformation T => new() { RotationScale = [1, 0, 0, 0, 1, 0, 0, 0, 1], Translation = [0, 0, 0] };

    [Fact]
    public void AssetWorld_KeepsModelsInstancesAndPlaceholdersInEntityGroupOne()
    {
        // Models, asset instances and placeholder instances all go into entity group
        // RendererAssetWorldState.EntityGroupId, checked below as group 1.
        var world = new RendererAssetWorldState(_r);
        _r.Start();
        var model = new SentAssetModel { ModelId = 5, VariantId = Guid.NewGuid(), Source = AssetSourceType.LOCAL, Customizations = "red" };
        world.AddModel(model);
        var instance = new SentModelInstance { Model = model, InstanceId = 7 };
        world.AddAssetInstance(instance, dmat4.Identity, isReadonly: true);
        // The lookup key includes the customization "red".
        Assert.True(world.TryGetModel(new AssetModelKey(model.VariantId, AssetSourceType.LOCAL, "red"), out _));
        Assert.True(world.TryGetAssetInstance(instance, out var data) && data.data == instance && world.IsAssetInstanceReadOnly(instance));

        _r.AddPlaceholderModel(9, new PlaceholderData());
        var placeholder = new PlaceholderModel(9, new PlaceholderData());
        world.AddPlaceholderModel(new AssetModelKey(model.VariantId, AssetSourceType.LOCAL, null), placeholder);
        world.AddPlaceholderInstances([(placeholder, 1, T), (placeholder, 2, T)]);
        Assert.Equal([(SceneEntityType.Model, new(5, 7)), (SceneEntityType.Placeholder, new(9, 1)), (SceneEntityType.Placeholder, new(9, 2))],
            _r.EntityGroups[RendererAssetWorldState.EntityGroupId].OrderBy(e => e.Id.ModelId).ThenBy(e => e.Id.InstanceId));
        Assert.True(world.TryGetPlaceholderModel(model, out var found) && found == placeholder);

        // Removals inside an editing scope are held back and reported in one event when the scope
        // ends, in removal order.
        var removed = new List<RendererInstanceId>();
        world.ModelInstancesRemoved += (_, ids) => removed.AddRange(ids);
        using (world.BeginEditingScope())
        {
            world.RemoveAssetInstance(instance);
            world.RemovePlaceholderInstance(placeholder, 1);
            Assert.Empty(removed);
        }
        Assert.Equal([new(5, 7, SceneEntityType.Model), new(9, 1, SceneEntityType.Placeholder)], removed);
        Assert.Equal([(SceneEntityType.Placeholder, new(9, 2))], _r.EntityGroups[1]);
    }

    [Fact]
    public void AssetWorld_RejectsUnknownModelsAndReportsPartialPlaceholderAdds()
    {
        var world = new RendererAssetWorldState(_r);
        _r.Start();
        // An instance whose model was never added is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => world.AddAssetInstance(new() { Model = new SentAssetModel(), InstanceId = 1 }, dmat4.Identity, false));
        _r.AddPlaceholderModel(9, new PlaceholderData());
        var placeholder = new PlaceholderModel(9, new PlaceholderData());
        world.AddPlaceholderModel(new AssetModelKey(Guid.Empty, AssetSourceType.REMOTE, null), placeholder);
        // The second instance has a default transformation, which the renderer rejects; the first
        // instance stays added, so the exception reports the error and the count is 1.
        var e = Assert.Throws<EltadorRendererException>(() => world.AddPlaceholderInstances([(placeholder, 1, T), (placeholder, 2, new())]));
        Assert.Equal((EltadorResult.Error, 1), (e.ErrorCode, placeholder.InstanceCount));
        Assert.Equal([1u], world.GetInstanceIds(9, SceneEntityType.Placeholder));
    }

    [Fact]
    public void AssetWorld_ClearingInstancesKeepsTheirModelsAndPlaceholderUpdatesKeepTheirType()
    {
        var world = new RendererAssetWorldState(_r);
        _r.Start();
        var model = new SentAssetModel { ModelId = 5, VariantId = Guid.NewGuid() };
        world.AddModel(model);
        world.AddAssetInstance(new() { Model = model, InstanceId = 7 }, dmat4.Identity, false);
        // Clearing instances keeps model 5 registered and reports it as unused, so a new instance
        // of it can follow.
        world.ClearAllAssetInstances();
        Assert.Equal([5], world.GetUnusedModelIds());
        world.AddAssetInstance(new() { Model = model, InstanceId = 8 }, dmat4.Identity, false);

        _r.AddPlaceholderModel(9, new PlaceholderData());
        var placeholder = new PlaceholderModel(9, new PlaceholderData());
        world.AddPlaceholderModel(new AssetModelKey(Guid.NewGuid(), AssetSourceType.REMOTE, null), placeholder);
        // Unselectable placeholder instances stay out of the entity group, and updating one with
        // the same type keeps it out, so the group holds only (5, 8).
        world.AddPlaceholderInstance(placeholder, 1, T, PlaceholderModelType.Unselectable);
        world.UpdatePlaceholderInstance(placeholder, 1, T, PlaceholderModelType.Unselectable);
        Assert.Equal([(SceneEntityType.Model, new(5, 8))], _r.EntityGroups[RendererAssetWorldState.EntityGroupId]);
    }

    [Fact]
    public void AssetWorld_RemovesAPlaceholderModelWhenItsLastInstanceGoes()
    {
        var world = new RendererAssetWorldState(_r);
        _r.Start();
        _r.AddPlaceholderModel(9, new PlaceholderData());
        var placeholder = new PlaceholderModel(9, new PlaceholderData());
        var key = new AssetModelKey(Guid.NewGuid(), AssetSourceType.REMOTE, "a");
        world.AddPlaceholderModel(key, placeholder);
        world.AddPlaceholderInstance(placeholder, 1, T, PlaceholderModelType.Unselectable);
        Assert.Empty(_r.EntityGroups[1]);
        // The lookup succeeds with different parametric options, so they do not take part in
        // matching this placeholder.
        Assert.True(world.TryGetPlaceholderModel(key with { ParametricOptions = "b" }, out _));
        world.RemovePlaceholderInstance(placeholder, 1, PlaceholderModelType.Unselectable);
        // Removing the last instance removes the placeholder model from the renderer through a
        // queued UI job, so the test waits for it.
        Jobs.RunUntil(() => _r.PlaceholderModels.Count == 0);
        Assert.False(world.TryGetPlaceholderModel(key with { ParametricOptions = "b" }, out _));
        Assert.Empty(_r.PlaceholderModels);
    }

    // Video paths

    static void Activate(InMemoryCadHost host, VideoCaptureState state, InMemoryCadDocument document)
    {
        // The state follows the host's active document through queued work, so the UI jobs run
        // until it has switched.
        host.ViewportContext = new(document, null);
        Jobs.RunUntil(() => state.SourceDocument == document);
    }

    /// <summary>The module's video capture state and the editor, over the running renderer.</summary>
    (InMemoryCadHost, StandInVideoEditor, VideoCaptureState) Video()
    {
        // The renderer is started before the services are resolved.
        _r.Start();
        return (_stand.Cad, Get<StandInVideoEditor>(), Get<VideoCaptureState>());
    }

    [Fact]
    public void VideoPaths_OnePerDocumentInStepWithTheEditorAndClosesWaitForExport()
    {
        var (host, editor, state) = Video();
        var (a, b) = (host.OpenDocument("a"), host.OpenDocument("b"));
        Activate(host, state, a);
        // Keyframes added in the editor become the document's active path, marked Modified and
        // valid.
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 0);
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 1);
        Assert.Equal((2, VideoPathState.Modified, true), (state.ActiveVideoPath!.KeyframeCount, state.ActiveVideoPath.State, state.HasValidPath));
        // Document b has no path, so the editor is emptied; switching back to a loads its two
        // keyframes again.
        Activate(host, state, b);
        Assert.Equal((0, null), (editor.GetVideoPathkeyframeCount(), state.ActiveVideoPath));
        Activate(host, state, a);
        Assert.Equal(2, editor.GetVideoPathkeyframeCount());

        state.Start();
        Assert.True(state.IsExporting);
        // Closing a document during an export keeps its path until the export stops; only then is
        // it removed and the editor cleared.
        host.CloseDocument(a);
        Assert.True(state.VideoPaths.ContainsKey(a));
        state.Stop();
        Assert.False(state.VideoPaths.ContainsKey(a));
        Assert.Equal(0, editor.GetVideoPathkeyframeCount());
    }

    [Fact]
    public void VideoPaths_RejectedDataIsDroppedAndResetIsMarked()
    {
        var (host, editor, state) = Video();
        var a = host.OpenDocument("a");
        Activate(host, state, a);
        // Two bytes are too short to read, so loading throws EndOfStreamException and stores
        // nothing.
        Assert.Throws<EndOfStreamException>(() => state.LoadVideoPath(a, [1, 2]));
        Assert.Empty(state.VideoPaths);
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 0);
        var data = editor.GetVideoPath();
        // A new path in the editor marks the state Reset with no keyframes.
        editor.CreateNewVideoPath();
        Assert.Equal((VideoPathState.Reset, 0), (state.ActiveVideoPath!.State, state.ActiveVideoPath.KeyframeCount));
        // Loading data afterwards fills the editor, but the state stays Reset.
        state.LoadVideoPath(a, data);
        Assert.Equal((1, VideoPathState.Reset), (editor.GetVideoPathkeyframeCount(), state.ActiveVideoPath.State));
    }

    [Fact]
    public void VideoPreview_HoldsTheCaptureLockWhileItRuns()
    {
        var (_, editor, state) = Video();
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 0);
        // A preview holds the capture lock, so the state is unavailable until the preview stops.
        editor.StartPreviewAt();
        Assert.Equal((true, false), (state.IsPreviewing, state.IsAvailable));
        editor.StopPreview();
        Assert.Equal((false, true), (state.IsPreviewing, state.IsAvailable));
    }

    // Screenshot, safe frame, input

    [Fact]
    public async Task Screenshot_WritesTheFileHoldingTheScreenshotLock()
    {
        var capture = new ScreenshotCaptureState(_lock, _shutdown);
        var executor = new ScreenshotExecutor(_r, capture);
        // The screenshot fails with EltadorNotStartedException while the renderer is stopped.
        await Assert.ThrowsAsync<EltadorNotStartedException>(() => executor.TakeScreenshotAsync(P("a.jpg")));
        _r.Start();
        var running = false;
        // |= records whether the capture was running at any change, because it is no longer
        // running when the await returns.
        capture.PropertyChanged += (_, e) => running |= capture.IsRunning;
        Assert.Equal(P("a.jpg"), await executor.TakeScreenshotAsync(P("a.jpg")));
        Assert.True(running && File.Exists(P("a.jpg")) && _lock.IsAvailable);
        // A path in a missing directory fails in the renderer.
        await Assert.ThrowsAsync<EltadorRendererException>(() => executor.TakeScreenshotAsync(P("missing", "a.jpg")));
        _lock.Occupy(CaptureStates.CaptureVideo);
        // A lock held by video capture makes the screenshot fail to occupy it.
        await Assert.ThrowsAsync<CaptureStateCouldNotOccupyException>(() => executor.TakeScreenshotAsync(P("b.jpg")));
    }

    [Fact]
    public void SafeFrame_IsShownAgainAfterARendererRestart()
    {
        var frame = new SafeFrameManager(_r, new RecordingLogger());
        // Showing the frame before the renderer starts does not activate it.
        frame.ShowSafeFrame();
        Assert.False(frame.IsSafeFrameActive);
        _r.Start();
        frame.ShowSafeFrame();
        _r.Stop();
        // The requested frame is shown again after a restart.
        _r.Start();
        Assert.True(_r.SafeFrameVisible && frame.IsSafeFrameActive);
        frame.HideSafeFrame();
        Assert.False(_r.SafeFrameVisible || frame.IsSafeFrameActive);
    }

    [Fact]
    public void Keys_DownAndUpFromRendererCallbacksWithModifiers()
    {
        var keys = Get<KeyInputHandler>();
        var log = new List<string>();
        keys.KeyDown += (_, e) => log.Add($"down {e.Key} {keys.GetModifiers()}");
        keys.KeyUp += (_, e) => log.Add($"up {e.Key}");
        _r.Start();
        // Shift, then B twice, then B is released; the repeated B press adds no second KeyDown, so
        // only three entries arrive.
        foreach (var press in new Action[] { () => _r.PressKey(KeyScancode.KeyLeftShift), () => _r.PressKey(KeyScancode.KeyB), () => _r.PressKey(KeyScancode.KeyB), () => _r.ReleaseKey(KeyScancode.KeyB) })
            press();
        // Key events are delivered through queued UI jobs, so the test waits for them.
        Jobs.RunUntil(() => log.Count == 3);
        Assert.Equal(["down ShiftLeft Shift", "down B Shift", "up B"], log);
        // With the headset state enabled, key presses are not passed on.
        Get<IHmdState>().IsEnabled = true;
        _r.PressKey(KeyScancode.KeyC);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(3, log.Count);
        // Stopping drops pending events and resets modifiers, even though Shift was never
        // released.
        _r.Stop();
        Assert.Equal((false, KeyModifiers.None), (keys.HasPendingEvents, keys.GetModifiers()));
    }

    [Fact]
    public void InputDevice_FollowsTheRenderer()
    {
        var input = new InputDeviceHandler(_r);
        _r.ChangeInputDevice(EltadorInputDevice.Gamepad);
        // The handler reads the current device when the renderer starts, follows changes while it
        // runs and keeps the last value after it stops.
        _r.Start();
        Assert.Equal(EltadorInputDevice.Gamepad, input.InputDevice);
        _r.ChangeInputDevice(EltadorInputDevice.SpaceMouse);
        Assert.Equal(EltadorInputDevice.SpaceMouse, input.InputDevice);
        _r.Stop();
        _r.ChangeInputDevice(EltadorInputDevice.MouseAndKeyboard);
        Assert.Equal(EltadorInputDevice.SpaceMouse, input.InputDevice);
    }

    [Fact]
    public void MiniMap_RaisesOnlyOnChange()
    {
        var (map, names) = (Get<MiniMapState>(), new List<string?>());
        map.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        map.IsMiniMapActive = true;
        // Setting the same value again raises no second notification.
        map.IsMiniMapActive = true;
        Assert.Equal(["IsMiniMapActive"], names);
    }

    // Sun, date and location

    [Fact]
    public void Sun_SentOnlyWhileLiveUpdatesAreOnUnlessForced()
    {
        var live = new LiveUpdatesState();
        var sun = new SunSettingsUpdater(_r, live);
        _r.Start();
        // With live updates off, plain sends do nothing, so the renderer still has no date.
        sun.SendSunAndLocation(SunAndLocationSettings.Default);
        sun.SendTimeData(new TimeData { year = 2020 });
        Assert.Equal(EltadorResult.Error, _r.GetDate(out _));
        // A forced send applies the default settings, which give year 2017 and latitude 12.
        sun.SendSunAndLocation(SunAndLocationSettings.Default, ignoreLiveUpdateState: true);
        Assert.True(_r.GetDate(out var date) == EltadorResult.Success && date.year == 2017 && _r.Location!.Latitude == 12);

        live.AreLiveUpdatesRequested = live.AreLiveUpdateChangesPossible = true;
        // With live updates on, the explicit sun is sent, but the date stays at 2017 although a
        // DateTime of 2001 was given.
        sun.SendSunAndLocation(new() { Location = new() { NorthAngle = 90 }, ExplicitSun = new() { Altitude = 30 }, DateTime = new(2001, 1, 1) });
        Assert.True(_r.ExplicitSun!.Altitude == 30 && _r.GetDate(out date) == 0 && date.year == 2017);
        // Full time data sets the date to 1999 and clears the explicit sun, while the north angle
        // stays at 90 from the previous send.
        sun.SendSunAndLocation(new() { FullTimeData = new TimeData { year = 1999 }, Location = new() { Latitude = 1 } });
        Assert.True(_r.GetDate(out date) == 0 && date.year == 1999 && _r.Location.NorthAngle == 90 && _r.ExplicitSun == null);
    }

    [Fact]
    public void Sun_SentLiveInTheStartedModuleOnceLiveUpdatesAreRequested()
    {
        var sun = Get<SunSettingsUpdater>();
        // When live updates are requested before the start, time data is sent in the started
        // module.
        Get<ILiveUpdatesState>().AreLiveUpdatesRequested = true;
        _r.Start();
        sun.SendTimeData(new TimeData { year = 2020 });
        Assert.True(_r.GetDate(out var date) == EltadorResult.Success && date.year == 2020);
    }

    // UI commands

    static List<Window> OpenedWindows()
    {
        HeadlessUi.Ensure();
        var opened = new List<Window>();
        // The class handler catches every window opened in the process; the lock is there because,
        // per Jobs, other tests may run UI jobs on their own threads.
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => { lock (opened) opened.Add(w); });
        return opened;
    }

    /// <summary>
    /// The dialogs are expected to hold a StackPanel whose first child is the body text.
    /// </summary>
    static (string, string?) Dialog(Window w) => (w.Title!, ((TextBlock)((StackPanel)w.Content!).Children[0]).Text);

    [Fact]
    public void UiCommands_ShowTheNotStartedAndUnlicensedDialogs()
    {
        var opened = OpenedWindows();
        var logger = new RecordingLogger();
        // A not-started error and an invalid licence each show their own dialog, the second one
        // with the exception message filled in, and neither is logged.
        new EltadorUiCommand<ThrowingCommand>(new Border(), new(new EltadorNotStartedException()), logger).Execute(null!);
        new EltadorUiAsyncCommand<ThrowingAsyncCommand>(new Border(), new(new EltadorLicenseInvalidException("Expired.")), logger).Execute(null!);
        Jobs.RunUntil(() => opened.Count == 2);
        Assert.Equal([(Localization.Commands.Shared_EltadorNotStarted_Title, Localization.Commands.Shared_EltadorNotStarted_Body),
            (Localization.Commands.Shared_Unlicensed_Title, string.Format(Localization.Commands.Shared_Unlicensed_Body, "Expired."))], opened.Select(Dialog));
        Assert.Empty(logger.Messages);
        opened.ForEach(w => w.Close());
    }

    [Fact]
    public void UiCommand_AskingForAMissingLicence_ShowsTheUnlicensedDialog()
    {
        var opened = OpenedWindows();
        var logger = new RecordingLogger();
        // With the container's licence storage, the wrapped command's request for the key ends in
        // the unlicensed dialog, with nothing logged.
        new EltadorUiAsyncCommand<LicenceAskingCommand>(new Border(), new(Get<ILicenseKeyStorageWrapper>()), logger).Execute(null!);
        Jobs.RunUntil(() => opened.Count == 1);
        Assert.Equal(Localization.Commands.Shared_Unlicensed_Title, Dialog(opened[0]).Item1);
        Assert.Empty(logger.Messages);
        opened[0].Close();
    }

    [Fact]
    public void UiCommand_LogsOtherErrorsIgnoresCancellationAndMirrorsState()
    {
        var opened = OpenedWindows();
        var logger = new RecordingLogger();
        var command = new ThrowingCommand(new OperationCanceledException());
        var ui = new EltadorUiCommand<ThrowingCommand>(new Border(), command, logger);
        var changed = 0;
        ui.CanExecuteChanged += (_, _) => changed++;
        // The first execution throws OperationCanceledException, which shows nothing and logs
        // nothing.
        ui.Execute(null!);
        command.Error = new InvalidOperationException("Broken");
        // Any other error is logged once and shown in the generic error dialog with its message.
        ui.Execute(null!);
        // Disabling the wrapped command raises CanExecuteChanged once on the wrapper, through
        // queued UI jobs, and CanExecute then returns false.
        command.Enable(false);
        Jobs.RunUntil(() => changed == 1);
        Assert.Equal((false, 1, "Broken"), (ui.CanExecute(null!), changed, Assert.Single(logger.Messages)));
        Assert.Equal((Localization.Commands.Shared_GenericError_Title, "Broken"), Dialog(Assert.Single(opened)));
        opened[0].Close();
    }
}
