namespace Eltador.Renderer;

/// <summary>
/// Capture state that occupies CaptureStates.BatchRendering while the renderer renders a batch.
/// </summary>
public class BatchRenderingCaptureState : BaseCaptureState
{
    public BatchRenderingCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
        : base(apiCaptureState, shutdownManager, CaptureStates.BatchRendering)
    {
    }
}
