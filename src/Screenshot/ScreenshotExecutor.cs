/*
 * Starts a screenshot through the renderer's capture API and turns its completion callback into a
 * task. The task yields the file name, null on cancellation, or an error. The screenshot capture
 * state is occupied before the capture begins. It is released either in the callback or when the
 * start call fails. Helpers build a temporary file path or ask the user for one through a save
 * dialog.
 */
using Avalonia.Platform.Storage;
using Eltador.AvaloniaTheme;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Screenshot;

/// <summary>
/// Takes screenshots through the renderer's capture API, holding the screenshot capture state until the renderer
/// reports the file written.
/// </summary>
public class ScreenshotExecutor : IScreenshotExecutor
{
    private readonly IEltadorInstance _eltadorInstance;
    private readonly ScreenshotCaptureState _captureState;

    public ScreenshotExecutor(IEltadorInstance eltadorInstance, ScreenshotCaptureState captureState)
    {
        _eltadorInstance = eltadorInstance;
        _captureState = captureState;
    }

    /// <summary>
    /// Completes with null when the renderer cancelled; throws EltadorNotStartedException without a renderer,
    /// CaptureStateCouldNotOccupyException while another capture runs and EltadorRendererException when the capture fails.
    /// </summary>
    public Task<string?> TakeScreenshotAsync(string fileName, EltadorAPI.EltadorCallbackProcProgress? onProgressChanged = null,
        CancellationToken cancellationToken = default)
    {
        // The token is checked only here and is not passed to the renderer, so a later
        // cancellation does not stop a running capture.
        cancellationToken.ThrowIfCancellationRequested();
        using var api = _eltadorInstance.BeginApiScope();
        if (!api.TryGetCaptureApi(out var captureApi))
            throw new EltadorNotStartedException();

        // This throws while another capture mode holds the lock; nothing has started yet, so
        // nothing needs releasing.
        _captureState.Start();
        // RunContinuationsAsynchronously keeps awaiting code from running inside the renderer's
        // callback.
        var tcs = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        var started = captureApi.StartScreenshotCapturing(fileName, code =>
        {
            // The lock is released first, whatever the result, before the task completes.
            _captureState.Stop();
            var result = (EltadorResult)code;
            if (result == EltadorResult.Success)
            {
                // Full progress, 1, is reported only on success.
                onProgressChanged?.Invoke(1);
                tcs.TrySetResult(fileName);
            }
            else if (result == EltadorResult.ELTADOR_OPERATION_CANCELED)
                tcs.TrySetResult(null);
            else
                tcs.TrySetException(new EltadorRendererException(result, "Could not take the screenshot."));
        });
        // A failed start releases the lock here and throws instead of returning the task.
        if (started != EltadorResult.Success)
        {
            _captureState.Stop();
            throw new EltadorRendererException(started, "Could not start the screenshot.");
        }
        return tcs.Task;
    }

    /// <summary>
    /// Each call builds a new GUID-named .jpg path in the temp directory.
    /// </summary>
    public Task<string?> TakeScreenshotToTempFileAsync(EltadorAPI.EltadorCallbackProcProgress? onProgressChanged = null,
        CancellationToken cancellationToken = default)
        => TakeScreenshotAsync(Path.Combine(FileSystem.TempPath.GetTempPath(), $"EltadorScreenshot_{Guid.NewGuid()}.jpg"), onProgressChanged, cancellationToken);

    public async Task<string?> TryGetFileNameAsync(EltadorWindow window, CancellationToken cancellationToken = default)
    {
        var file = await window.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            FileTypeChoices = FileFormat.ScreenshotFilePickerFileTypes.ToList(),
            DefaultExtension = FileFormat.Png.Extension,
        });
        // Cancellation is checked only after the dialog closes. A dismissed dialog gives a null
        // file, so the result is null.
        cancellationToken.ThrowIfCancellationRequested();
        return file?.TryGetLocalPath();
    }
}
