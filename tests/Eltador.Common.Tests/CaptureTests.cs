/*
 * Runs projection mode, screenshots and thumbnails, the window caption, the help panel and user
 * texture copies against a settings provider rooted in the test's temporary directory. Some tests
 * resolve everything from the Joined container over a StandInHost; others build single services
 * from the shared fields. The assertions check values going both ways between settings and
 * renderer, and that capture work restores the settings it changes or leaves them alone when it
 * cannot start. They also check that copied files are deleted when their owner is disposed.
 */
using Autofac;
using Eltador.BasicTypes;
using Eltador.Cad;
using Eltador.EltadorSettings;
using Eltador.Renderer;
using Eltador.Renderer.Help;
using Eltador.RendererApi;
using Eltador.Screenshot;
using Eltador.Stubs.Host;
using SkiaSharp;
using Xunit;
using static Eltador.RendererApi.EltadorAPI;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.Common.Tests;

/// <summary>Renderer states over the settings: projection mode, thumbnails, caption, help panel, user textures.</summary>
public class CaptureTests : TempDirTest
{
    /// <summary>
    /// These fields are shared by the tests that build services by hand: one renderer, one capture
    /// lock and one shutdown manager per test instance.
    /// </summary>
    readonly StandInRenderer _r = new();
    readonly ApiCaptureState _lock = new();
    readonly StandInShutdownManager _shutdown = new();
    readonly SettingsDataProvider _settings;

    /// <summary>
    /// Settings and their JSON file live under Dir, so each test instance starts from default
    /// settings.
    /// </summary>
    public CaptureTests() => _settings = new SettingsDataProvider(new TestDirectories(Dir), Fs);

    ObservableSettingsData Current => _settings.CurrentSettingsData;

    [Fact]
    public void ProjectionMode_MirroredBetweenSettingAndRenderer()
    {
        using var stand = new StandInHost();
        var c = Joined.Container(stand, Dir);
        var state = c.Resolve<IEltadorCameraProjectionState>();
        var current = c.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        var r = stand.Renderer;
        r.Start();
        // Perspective is the default before any setting or camera change.
        Assert.Equal(ProjectionModes.PERSPECTIVE, state.GetProjectionMode());
        current.SetValue<Setting.ProjectionMode, ProjectionModes>(ProjectionModes.ORTHOGRAPHIC);
        Assert.True(state.IsInOrthographicMode && !state.IsInPerspectiveMode);

        // ActiveFields tells the renderer which fields this update carries. Only the two-point
        // flag is set here, and it lands in both the state and the setting.
        r.SetCamera(new CameraParams { TwoPoint = true, ActiveFields = CameraParams.Fields.TwoPoint });
        Assert.Equal((ProjectionModes.TWO_POINT, ProjectionModes.TWO_POINT), (state.GetProjectionMode(), current.GetValue<Setting.ProjectionMode, ProjectionModes>()));
        // An update that carries only ProjectionType with its default value returns the state to
        // perspective.
        r.SetCamera(new CameraParams { ActiveFields = CameraParams.Fields.ProjectionType });
        Assert.True(state.IsInPerspectiveMode);

        c.Resolve<ScreenshotCaptureState>().Start();
        // While a screenshot capture is running, camera projection changes are not taken into the
        // state, so it stays perspective.
        r.SetCamera(new CameraParams { ProjectionType = ProjectionType.Orthographic, ActiveFields = CameraParams.Fields.ProjectionType });
        Assert.True(state.IsInPerspectiveMode);
        // The setter takes an undefined mode, but reading it back throws InvalidDataException.
        state.SetToProjectionMode((ProjectionModes)99);
        Assert.Throws<InvalidDataException>(() => state.GetProjectionMode());
    }

    [Fact]
    public async Task Thumbnail_JpegBytesWithTheSettingsRestored()
    {
        var capture = new ScreenshotCaptureState(_lock, _shutdown);
        var creator = new ThumbnailCreator(_r, _settings, capture, Fs);
        _r.Start();
        _r.SetCamera(new CameraParams { Resolution = new(1000, 1000) });
        var widths = new List<uint>();
        // Records each value the screenshot width setting takes, to show it being set for the
        // thumbnail and then put back.
        Current.SettingChanged += (_, e) =>
        {
            if (e.SettingType == typeof(Setting.ScreenshotResolutionX))
                widths.Add(Current.GetValue<Setting.ScreenshotResolutionX, uint>());
        };
        var jpeg = await creator.CreateThumbnailWithWindowAspectRatioAsync();
        // 0xFF 0xD8 is the JPEG start-of-image marker.
        Assert.Equal([0xFF, 0xD8], jpeg[..2]);
        // For the square 1000 by 1000 window, the width is first set to 168 for the thumbnail and
        // then restored to 1920.
        Assert.Equal([168u, 1920u], widths);
        // Hover effects were switched off once for the capture, and the capture lock was released
        // afterwards.
        Assert.Equal((1, true), (_r.HoverEffectsDeactivated, _lock.IsAvailable));
        // No temporary thumbnail file is left in the temp directory.
        Assert.Empty(Directory.GetFiles(FileSystem.TempPath.GetTempPath(), "EltadorThumbnail_*"));

        Assert.NotEmpty(await creator.CreateViewportScreenshotAsync());
        Assert.Equal(ScreenshotResolution.FULL_HD, Current.GetValue<Setting.ScreenshotResolution, ScreenshotResolution>());
    }

    [Fact]
    public async Task Thumbnail_BusyCaptureLeavesTheSettingsAlone()
    {
        var creator = new ThumbnailCreator(_r, _settings, new ScreenshotCaptureState(_lock, _shutdown), Fs);
        _r.Start();
        // Holding the lock with a panorama capture makes the screenshot fail before any setting is
        // touched, so no SettingChanged event fires.
        _lock.Occupy(CaptureStates.CapturePanorama);
        var changed = 0;
        Current.SettingChanged += (_, _) => changed++;
        await Assert.ThrowsAsync<CaptureStateCouldNotOccupyException>(() => creator.CreateViewportScreenshotAsync());
        Assert.Equal((0, ScreenshotResolution.FULL_HD), (changed, Current.GetValue<Setting.ScreenshotResolution, ScreenshotResolution>()));
        // The capture state passed here is null, yet the call raises EltadorNotStartedException.
        // The renderer-started check therefore comes before any use of the capture state.
        await Assert.ThrowsAsync<EltadorNotStartedException>(() => new ThumbnailCreator(new StandInRenderer(), _settings, null!, Fs).CreateViewportScreenshotAsync());
    }

    [Fact]
    public async Task Screenshots_SizedAsTheModuleAsked()
    {
        using var stand = new StandInHost();
        var c = Joined.Container(stand, Dir);
        var (current, creator) = (c.Resolve<ISettingsDataProvider>().CurrentSettingsData, c.Resolve<ThumbnailCreator>());
        stand.Renderer.Start();
        stand.Renderer.SetCamera(new CameraParams { Resolution = new(1920, 1080) });
        // The thumbnail keeps the window aspect at a height of 168: 168 × 1920 / 1080 = 298.67,
        // which gives width 298.
        Assert.Equal((298, 168), Size(await creator.CreateThumbnailWithWindowAspectRatioAsync()));
        Assert.Equal((1920, 1080), Size(await creator.CreateViewportScreenshotAsync()));

        // The CUSTOM resolution makes the executor use the explicit X and Y settings below.
        current.SetValue<Setting.ScreenshotResolution, ScreenshotResolution>(ScreenshotResolution.CUSTOM);
        current.SetValue<Setting.ScreenshotResolutionX, uint>(640);
        current.SetValue<Setting.ScreenshotResolutionY, uint>(360);
        var file = await c.Resolve<IScreenshotExecutor>().TakeScreenshotAsync(P("s.jpg"));
        Assert.Equal((640, 360), Size(File.ReadAllBytes(file!)));
    }

    static (int, int) Size(byte[] jpeg)
    {
        // SkiaSharp decodes the JPEG only to read its pixel size.
        using var bitmap = SKBitmap.Decode(jpeg);
        return (bitmap.Width, bitmap.Height);
    }

    [Fact]
    public void WindowCaption_FromSettingOrDocumentName()
    {
        using var stand = new StandInHost();
        var c = Joined.Container(stand, Dir);
        var (host, captions) = (stand.Cad, c.Resolve<IEltadorWindowCaptionManager>());
        var current = c.Resolve<ISettingsDataProvider>().CurrentSettingsData;
        var changes = 0;
        captions.PropertyChanged += (_, _) => changes++;
        var plan = host.OpenDocument("Plan");
        host.ViewportContext = new(plan, null);
        // The caption follows the viewport document through queued jobs, so jobs are pumped until
        // it shows. The leading character is a non-breaking space.
        Jobs.RunUntil(() => captions.Caption == "\u00A0- Plan");
        host.RenameDocument(plan, "Site");
        // A rename shows up without pumping jobs. The branded caption is the product name placed
        // before the same text.
        Assert.Equal(("\u00A0- Site", "Eltador\u00A0- Site"), (captions.Caption, captions.BrandedCaption));
        current.SetValue<Setting.CustomWindowCaption, string>("Mine");
        current.SetValue<Setting.CustomWindowCaptionEnabled, bool>(true);
        // When enabled, the custom caption replaces both captions, with no product name added.
        Assert.Equal(("Mine", "Mine"), (captions.Caption, captions.BrandedCaption));
        // Only a lower bound is checked, because each step may raise more than one change.
        Assert.True(changes >= 8);
    }

    [Fact]
    public void HelpPanel_FollowsAndSavesTheSetting()
    {
        var help = new HelpPanelState(_settings);
        var changes = 0;
        help.PropertyChanged += (_, _) => changes++;
        Assert.True(help.IsExpanded);
        // Setting the property writes the value straight into the user settings JSON.
        help.IsExpanded = false;
        Assert.Contains("\"ShowOnScreenHelp\": false", File.ReadAllText(new TestDirectories(Dir).UserSettingsJson));
        Current.SetValue<Setting.ShowOnScreenHelp, bool>(true);
        Current.SetValue<Setting.FieldOfView, float>(60);
        // The ShowOnScreenHelp change reaches the panel, while the unrelated FieldOfView change
        // raises nothing: 2 notifications in total.
        Assert.Equal((true, 2), (help.IsExpanded, changes));
    }

    [Fact]
    public void UserTextures_DeletedWhenTheModuleIsDisposed()
    {
        using var stand = new StandInHost();
        var c = Joined.Container(stand, Dir);
        var copier = c.Resolve<FileToRendererCopier>();
        File.WriteAllText(P("overlay.png"), "png");
        File.WriteAllText(P("sky.jpg"), "jpg");
        Assert.True(copier.TryCopyFile(P("overlay.png"), SettingsFileType.UiOverlay, out var overlay));
        Assert.True(copier.TryCopyFile(P("sky.jpg"), SettingsFileType.Skybox, out var sky));

        // Disposing the container deletes the textures copied during its lifetime.
        c.Dispose();
        Assert.False(File.Exists(overlay) || File.Exists(sky));
    }

    [Fact]
    public void UserTextures_CopiedWhereTheRendererReadsThemAndDeletedOnDispose()
    {
        var provider = new EltadorFileSystemProvider(new TestDirectories(Dir), Fs, new RecordingLogger());
        var copier = new FileToRendererCopier(provider, Fs);
        File.WriteAllText(P("overlay.png"), "png");
        File.WriteAllText(P("empty.png"), "");
        Assert.True(copier.TryCopyFile(P("overlay.png"), SettingsFileType.UiOverlay, out var copy));
        // A UiOverlay lands under Data/Textures as CustomUIOverlay.png with the source content.
        Assert.Equal((P("Data", "Textures", "CustomUIOverlay.png"), "png"), (copy, File.ReadAllText(copy)));
        Assert.True(copier.TryCopyFile(P("overlay.png"), SettingsFileType.CustomIcon, out var icon));
        // An empty source file is refused.
        Assert.False(copier.TryCopyFile(P("empty.png"), SettingsFileType.Skybox, out _));

        File.Delete(copy);
        // The source is unchanged since the last copy, so the call reports success without writing
        // the copy again.
        Assert.True(copier.TryCopyFile(P("overlay.png"), SettingsFileType.UiOverlay, out _));
        Assert.False(File.Exists(copy));
        // A newer write time on the source makes the next call copy the file again.
        File.SetLastWriteTime(P("overlay.png"), DateTime.Now.AddMinutes(1));
        Assert.True(copier.TryCopyFile(P("overlay.png"), SettingsFileType.UiOverlay, out _));
        Assert.True(File.Exists(copy));

        provider.Dispose();
        Assert.False(File.Exists(copy) || File.Exists(icon));
        // Disposing the provider deletes every copy it made. A missing source yields an empty
        // path.
        Assert.Equal(string.Empty, provider.CopyFileToEltador(P("gone.png"), SettingsFileType.LoadingScreenBackground));
    }
}
