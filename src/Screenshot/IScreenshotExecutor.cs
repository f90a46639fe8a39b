/*
 * Takes screenshots to a given or temporary file, with an optional progress callback and
 * cancellation, and obtains a file name using a window.
 */
using Eltador.AvaloniaTheme;
using Eltador.RendererApi;

namespace Eltador.Screenshot;

public interface IScreenshotExecutor
{
    Task<string?> TakeScreenshotAsync(string fileName, EltadorAPI.EltadorCallbackProcProgress? onProgressChanged = null,
        CancellationToken cancellationToken = default);

    Task<string?> TakeScreenshotToTempFileAsync(EltadorAPI.EltadorCallbackProcProgress? onProgressChanged = null,
        CancellationToken cancellationToken = default);

    Task<string?> TryGetFileNameAsync(EltadorWindow window, CancellationToken cancellationToken = default);
}
