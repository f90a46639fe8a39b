using Eltador.RendererApi;

namespace Eltador.Renderer;

/// <summary>
/// Passes on the renderer's camera changes; it subscribes to them anew each time the renderer starts.
/// </summary>
public class RendererCameraObserver : IRendererCameraObserver
{
    private readonly IEltadorInstance _instance;

    public event EventHandler<CameraParamsChangedEventArgs>? CameraParamsChanged;

    public RendererCameraObserver(IEltadorInstance instance)
    {
        _instance = instance;
        _instance.AddStartedWeakEventHandler((_, _) => SubscribeToCameraChanges(), this);
    }

    private void SubscribeToCameraChanges()
    {
        using var scope = _instance.BeginApiScope();
        if (scope.TryGetCameraApi(out var cameraApi))
            cameraApi.SubscribeToCameraChanged(camera => CameraParamsChanged?.Invoke(this, new CameraParamsChangedEventArgs(camera)), out _);
    }
}
