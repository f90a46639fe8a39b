using Eltador.RendererApi;

namespace Eltador.Renderer;

/// <summary>
/// Carries the renderer camera as reported by a camera change; ActiveFields tells which optional fields it holds.
/// </summary>
public class CameraParamsChangedEventArgs : EventArgs
{
    public EltadorAPI.CameraParams CameraParams { get; }

    public CameraParamsChangedEventArgs(EltadorAPI.CameraParams cameraParams)
    {
        CameraParams = cameraParams;
    }
}
