namespace Eltador.Renderer;

/// <summary>
/// Capture state that occupies CaptureStates.CaptureScreenshot while a screenshot is taken.
/// </summary>
public class ScreenshotCaptureState : BaseCaptureState
{
    public ScreenshotCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
        : base(apiCaptureState, shutdownManager, CaptureStates.CaptureScreenshot)
    {
    }
}
