using Autofac;
using Eltador.Cad;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Stubs.Host;
using Eltador.VideoRecording;
using GlmSharp;
using Xunit;

namespace Eltador.Common.Tests;

public class VideoTests : TempDirTest, IDisposable
{
    readonly StandInHost _stand = new();
    /// <summary>
    /// This is the container for the whole test, built once in the constructor.
    /// </summary>
    readonly IContainer _c;
    /// <summary>
    /// This is the document that Joined.Show reported; the path file tests save and load against
    /// it.
    /// </summary>
    readonly InMemoryCadDocument _doc;

    /// <summary>The module's classes joined over the stand-ins; the running renderer shows a document.</summary>
    public VideoTests()
    {
        _c = Joined.Container(_stand, Dir);
        // Resolved only so that the observer exists before Joined.Show reports the document; the
        // instance is not kept.
        _c.Resolve<IRendererActiveDocumentObserver>();
        _doc = Joined.Show(_stand);
    }

    /// <summary>
    /// Hides TempDirTest.Dispose. Because the class lists IDisposable again, the interface call
    /// reaches this method, which disposes the host and then deletes the temporary folder.
    /// </summary>
    public new void Dispose()
    {
        _stand.Dispose();
        base.Dispose();
    }

    [Fact]
    public void KeyframeWrapper_MapsUnsetToNullAndWritesThroughToRendererKeyframe()
    {
        var keyframe = new VideoPathKeyframe();
        // Values that were never set read back as null.
        Assert.Equal((null, null, null, null), (keyframe.Timestamp, keyframe.TimeOfDay, keyframe.FieldOfView, keyframe.FocalDistance));
        keyframe.Timestamp = TimeSpan.FromSeconds(2.5);
        keyframe.TimeOfDay = TimeSpan.FromHours(25.5);
        keyframe.FieldOfView = 0.7f;
        keyframe.CameraConfiguration = new KeyframeCamera(new vec3(1, 2, 3), new vec3(4, 5, 6));
        var api = keyframe.GetRenderingApiKeyFrame();
        // The unset FocalDistance goes out as -1. Position (1,2,3) and LookAt (4,5,6) give z
        // values of 3 and 6.
        Assert.Equal((2.5f, 25.5f, 0.7f, -1f, 3f, 6f), (api.Timestamp, api.TimeOfDay, api.FieldOfView, api.FocalDistance, api.Position.z, api.LookAt.z));
        Assert.Equal(TimeSpan.FromHours(1.5), keyframe.TimeOfDay);
        keyframe.Timestamp = null;
        // Setting the timestamp back to null sends -1 again.
        Assert.Equal(-1f, keyframe.GetRenderingApiKeyFrame().Timestamp);
    }

    [Fact]
    public void PathPropertiesWrapper_WritesSecondsAndSwitchesThrough()
    {
        // The 10 seconds stored in the raw params read back as a TimeSpan; writing one minute
        // sends 60f, and EasingInOut stays at its default of false.
        var properties = new VideoPathProperties(new VideoPathParams { TotalDuration = 10 });
        Assert.Equal(TimeSpan.FromSeconds(10), properties.TotalDuration);
        properties.TotalDuration = TimeSpan.FromMinutes(1);
        properties.ShakyCam = true;
        var api = properties.GetRenderingApiVidepPathParams();
        Assert.Equal((60f, true, false), (api.TotalDuration, api.ShakyCam, api.EasingInOut));
    }

    [Fact]
    public async Task VideoEditorMode_ShowsPathWhileEnabledAndLeavesKeyframeAndPreviewOnDisable()
    {
        var mode = _c.Resolve<VideoEditorModeState>();
        var editor = _c.Resolve<StandInVideoEditor>();
        // The path is hidden first, so the test can show that enabling the mode makes it visible.
        editor.SetVideoPathVisibility(false);
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 0);
        Assert.True(await mode.TrySetEnabledAsync(true));
        Assert.True(editor.GetVideoPathVisibility());
        editor.EnterKeyframeAt(0);
        editor.StartPreviewAt(0);
        Assert.True(await mode.TrySetEnabledAsync(false));
        // Disabling the mode hides the path, stops the preview and leaves the entered keyframe.
        Assert.False(editor.GetVideoPathVisibility() || editor.IsPreviewing || editor.CheckHasEntereKeyframe());
    }

    [Fact]
    public async Task VideoEditorMode_DisableWaitsForRunningVideoExport()
    {
        var mode = _c.Resolve<VideoEditorModeState>();
        var capture = _c.Resolve<IApiCaptureState>();
        await mode.TrySetEnabledAsync(true);
        // While a video capture holds the capture state, disabling the mode cannot complete.
        capture.Occupy(CaptureStates.CaptureVideo);
        var disabling = mode.TrySetEnabledAsync(false);
        Assert.False(disabling.IsCompleted);
        // Releasing the capture lets the pending disable finish successfully.
        capture.Release(CaptureStates.CaptureVideo);
        Assert.True(await disabling);
    }

    [Fact]
    public async Task VideoEditorMode_UnavailableInOrthographicProjectionAndResetWhenRendererStops()
    {
        var mode = _c.Resolve<VideoEditorModeState>();
        Assert.True(await mode.TrySetEnabledAsync(true));
        // Stopping the renderer resets the mode without a call to TrySetEnabledAsync.
        _stand.Renderer.Stop();
        Assert.False(mode.IsEnabled);
        var changed = false;
        mode.PropertyChanged += (_, e) => changed |= e.PropertyName == nameof(mode.IsAvailable);
        // Switching the projection setting to orthographic must raise IsAvailable and make the
        // mode unavailable.
        _c.Resolve<Eltador.EltadorSettings.ISettingsDataProvider>().CurrentSettingsData.SetValue<Eltador.EltadorSettings.Setting.ProjectionMode, BasicTypes.ProjectionModes>(BasicTypes.ProjectionModes.ORTHOGRAPHIC);
        Assert.True(changed);
        Assert.False(mode.IsAvailable);
    }

    [Fact]
    public async Task VideoPathFile_SavedAndLoadedBackInVideoEditorMode()
    {
        var editor = _c.Resolve<StandInVideoEditor>();
        var files = _c.Resolve<VideoPathFileManager>();
        editor.InsertNewKeyframeAt(new VideoPathKeyframe(), 0);
        editor.InsertNewKeyframeAt(new VideoPathKeyframe { FieldOfView = 0.5f }, 1);
        // After saving, the document's path counts as clean and the file becomes the last used
        // path.
        files.SavePath(_doc, P("path.xml"));
        Assert.Equal((VideoPathState.Clean, P("path.xml")), (_c.Resolve<VideoCaptureState>().VideoPaths[_doc].State, files.LastUsedFilePath));
        editor.ClearVideoPath();
        Assert.True(await _c.Resolve<IApplicationState>().TryEnterGuiModeAsync(GuiMode.VideoEditor));
        files.LoadPath(_doc, P("path.xml"));
        Assert.Equal(0.5f, editor.GetVideoPathkeyframeAt(1).FieldOfView);
        // Both keyframes are restored, including the field of view of the second one.
        Assert.Equal((2, true), (_c.Resolve<VideoCaptureState>().ActiveVideoPath!.KeyframeCount, _c.Resolve<VideoCaptureState>().HasValidPath));
    }

    [Fact]
    public async Task VideoPathFile_MessagesForNoPathWrongModeAndInvalidFile()
    {
        var files = _c.Resolve<VideoPathFileManager>();
        // With no keyframes there is nothing to save.
        Assert.Equal("There is no video path to save.", Assert.Throws<InvalidOperationException>(() => files.SavePath(_doc, P("a.xml"))).Message);
        File.WriteAllText(P("bad.xml"), "not a path");
        // Outside video editor mode the load is refused with the mode message, even though the
        // file is also invalid.
        Assert.Equal("Load video path is not possible right now.", Assert.Throws<InvalidOperationException>(() => files.LoadPath(_doc, P("bad.xml"))).Message);
        await _c.Resolve<IApplicationState>().TryEnterGuiModeAsync(GuiMode.VideoEditor);
        Assert.Equal("bad.xml does not hold a valid video path.", Assert.Throws<InvalidOperationException>(() => files.LoadPath(_doc, P("bad.xml"))).Message);
        // A failed load leaves no path entry for the document.
        Assert.False(_c.Resolve<VideoCaptureState>().VideoPaths.ContainsKey(_doc));
    }

    [Fact]
    public async Task Gridlines_ShownOnlyInVideoEditorModeWhileRendererRuns()
    {
        var editor = _c.Resolve<StandInVideoEditor>();
        var gridlines = _c.Resolve<VideoEditorGridlineManager>();
        var app = _c.Resolve<IApplicationState>();
        // Requesting gridlines outside video editor mode does not show them.
        gridlines.ShowGridlines = true;
        Assert.False(editor.GridlinesVisible);
        await app.TryEnterGuiModeAsync(GuiMode.VideoEditor);
        Assert.True(editor.GridlinesVisible);
        await app.TryEnterGuiModeAsync(GuiMode.Default);
        Assert.False(editor.GridlinesVisible);
        await app.TryEnterGuiModeAsync(GuiMode.VideoEditor);
        // Once the renderer has stopped, turning gridlines off no longer reaches the editor, so
        // they stay visible.
        _stand.Renderer.Stop();
        gridlines.ShowGridlines = false;
        Assert.True(editor.GridlinesVisible);
    }
}
