/*
 * A capture state registered with the base class under CaptureStates.ExportVrayScene. It adds no
 * members of its own.
 */
namespace Eltador.Renderer;

public class VraySceneExportState : BaseCaptureState
{
    public VraySceneExportState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager) :
        base(apiCaptureState, shutdownManager, CaptureStates.ExportVrayScene)
    {
    }
}
