/*
 * Captures thumbnails and viewport screenshots through the renderer's capture API. Each capture
 * starts by marking the shared screenshot capture state as busy. It then temporarily loads a small
 * set of screenshot settings over the current ones and writes the image to a uniquely named temp
 * file. When the renderer's completion callback runs, the previous settings are restored, the
 * capture state is released, the file's bytes are returned through a task, and the temp file is
 * removed. Thumbnails fit the current window into a 300 by 168 box, keeping its aspect ratio.
 */
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.ExtensionMethods;
using Eltador.FileSystem;
using Eltador.RendererApi;
using static Eltador.RendererApi.EltadorAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Renderer;

public class ThumbnailCreator
{
    /// <summary>
    /// Bounding box for thumbnails. The actual size is scaled down to fit inside it without
    /// changing the window's aspect ratio.
    /// </summary>
    public const double ThumbnailMaxWidth = 300;
    public const double ThumbnailMaxHeight = 168;

    private readonly SettingsData _thumbnailKeepAspectRatioSettings;
    private readonly SettingsData _viewportSettings;
    private readonly ISet<Type> _thumbnailSettingsScope;
    private readonly ISet<Type> _viewportScreenshotScope;
    private readonly IEltadorInstance _eltadorInstance;
    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly ScreenshotCaptureState _captureState;
    private readonly IFileSystemProvider _fileSystemProvider;

    public ThumbnailCreator(IEltadorInstance eltadorInstance, ISettingsDataProvider settingsDataProvider, ScreenshotCaptureState captureState, IFileSystemProvider fileSystemProvider)
    {
        _eltadorInstance = eltadorInstance;
        _settingsDataProvider = settingsDataProvider;
        _captureState = captureState;
        _fileSystemProvider = fileSystemProvider;

        // Template reused by every thumbnail call. The X and Y values set here are overwritten per
        // call with the scaled window size.
        _thumbnailKeepAspectRatioSettings = new SettingsData();
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotResolutionX { Value = (uint)ThumbnailMaxWidth });
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotResolutionY { Value = (uint)ThumbnailMaxHeight });
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotResolution { Value = ScreenshotResolution.CUSTOM });
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotViewportAspectRatio { Value = false });
        _thumbnailKeepAspectRatioSettings.Set(new Setting.CustomUiOverlayFile { Value = null });

        // Only the setting types in a scope are overridden and later restored. All other user
        // settings are left untouched.
        _thumbnailSettingsScope = new HashSet<Type>
        {
            typeof(Setting.ScreenshotResolutionX),
            typeof(Setting.ScreenshotResolutionY),
            typeof(Setting.ScreenshotResolution),
            typeof(Setting.ScreenshotViewportAspectRatio),
            typeof(Setting.CustomUiOverlayFile)
        };

        // A viewport screenshot only switches resolution to WINDOW, so the capture matches the
        // current window size.
        _viewportSettings = new SettingsData();
        _viewportSettings.Set(new Setting.ScreenshotResolution { Value = ScreenshotResolution.WINDOW });

        _viewportScreenshotScope = new HashSet<Type>
        {
            typeof(Setting.ScreenshotResolution)
        };
    }

    public Task<byte[]> CreateThumbnailWithWindowAspectRatioAsync()
    {
        // The API scope ends when this method returns, while the capture finishes later through
        // the callback that completes the returned task.
        using var api = _eltadorInstance.BeginApiScope();
        if (!api.TryGetCaptureApi(out var captureApi) || !api.TryGetCameraApi(out var cameraApi) || !api.TryGetSelectionApi(out var selectionApi))
            throw new EltadorNotStartedException();

        cameraApi.GetCamera(out var cameraInformation);

        var windowWidth = cameraInformation.Resolution.x;
        var windowHeight = cameraInformation.Resolution.y;

        // Example: a 1920x1080 window gives 300/1920 = 0.15625 and 168/1080 ≈ 0.1556. The smaller
        // factor wins, so the result is about 298.7x168, and the uint cast truncates that to
        // 298x168.
        var scaleByWidth = ThumbnailMaxWidth / windowWidth;
        var scaleByHeight = ThumbnailMaxHeight / windowHeight;
        var shrinkWindow = Math.Min(scaleByWidth, scaleByHeight);

        var newWindowWidth = windowWidth * shrinkWindow;
        var newWindowHeight = windowHeight * shrinkWindow;

        // These calls change the shared template, so the size of the most recent call is what gets
        // loaded.
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotResolutionX { Value = (uint)newWindowWidth });
        _thumbnailKeepAspectRatioSettings.Set(new Setting.ScreenshotResolutionY { Value = (uint)newWindowHeight });

        // Hover highlights are cleared before capturing.
        selectionApi.DeactivateAllHoverEffects();

        return StartScreenshotCaptureAsync(captureApi, _thumbnailKeepAspectRatioSettings, _thumbnailSettingsScope);
    }

    public Task<byte[]> CreateViewportScreenshotAsync()
    {
        using var api = _eltadorInstance.BeginApiScope();
        if (!api.TryGetCaptureApi(out var captureApi) || !api.TryGetSelectionApi(out var selectionApi))
            throw new EltadorNotStartedException();

        selectionApi.DeactivateAllHoverEffects();

        return StartScreenshotCaptureAsync(captureApi, _viewportSettings, _viewportScreenshotScope);
    }

    private Task<byte[]> StartScreenshotCaptureAsync(IEltadorCaptureApi captureApi, SettingsData settings, ISet<Type> settingsScope)
    {
        // Use a temp directory instead of saving the generated screenshot in the current save directory
        // A temp directory has the advantage that a possibly existing screenshot is not overwritten
        var tempScreenshotFilename = System.IO.Path.Combine(FileSystem.TempPath.GetTempPath(), $"EltadorThumbnail_{Guid.NewGuid()}.jpg");

        // Takes a snapshot of the current values for just this scope, so the callback can put them
        // back exactly.
        var settingsProjection = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(settingsScope);
        var currentSettings = settingsProjection.SettingsData;

        // Occupied first, so a busy capture throws before any setting is overridden.
        _captureState.Start();
        _settingsDataProvider.LoadSettings(SettingsChangeType.Automated, settings, settingsScope);

        var tcs = new TaskCompletionSource<byte[]>();
        // The callback releases the capture state and restores settings before completing the
        // task, so continuations already see the original settings.
        captureApi.StartScreenshotCapturing(tempScreenshotFilename, code =>
        {
            _captureState.Stop();
            _settingsDataProvider.LoadSettings(SettingsChangeType.Automated, currentSettings, settingsScope);

            var result = (EltadorResult)code;
            switch (result)
            {
                case EltadorResult.ELTADOR_SUCCESS:
                    // The file is read only on success. The task is cancelled on
                    // ELTADOR_OPERATION_CANCELED and faulted on any other result.
                    var screenshotData = _fileSystemProvider.ReadAllBytes(tempScreenshotFilename);
                    tcs.SetResult(screenshotData);
                    break;
                case EltadorResult.ELTADOR_OPERATION_CANCELED:
                    tcs.SetCanceled();
                    break;
                default:
                    tcs.SetException(new EltadorRendererException(result, "Could not generate thumbnail", null));
                    break;
            }

            // Don't use a clean up procedure to delete the result of screenshot creation
            // when the screenshot application is shut down as the behavior might become unpredictable
            if (System.IO.File.Exists(tempScreenshotFilename))
            {
                try
                {
                    _fileSystemProvider.Delete(tempScreenshotFilename);
                }
                catch
                {
                    // Nothing to do, it's just a cleanup
                }
            }
        });

        return tcs.Task;
    }
}
