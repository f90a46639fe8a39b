using System.Threading.Tasks;
using Eltador.Cad.Views;
using Eltador.RendererApi;

namespace Eltador.Renderer;

/// <summary>
/// A service to unify the API camera commands and to abstract the <see cref="CameraParams"/> from callers. The camera
/// setter is responsible for checking requirements and providing the legacy or new mechanisms.
/// </summary>
/// <remarks>
/// Any component that wants to set the camera via API shall use this service.
/// </remarks>
public interface IRendererCameraSetter
{
    /// <summary>
    /// Gets a flag indicating whether the camera state can be set fully without any data loss.
    /// </summary>
    /// <param name="camera">The camera to check if a loss-free set is possible.</param>
    /// <returns><c>true</c> if the camera state can be set directly; <c>false</c> otherwise.</returns>
    bool CanSetFullPositionAndOrientation(EltadorAPI.CameraParams camera);
    
    /// <summary>
    /// Moves the camera to a new position and orientation in the Eltador viewport. The supplied <see cref="EltadorAPI.CameraParams"/>
    /// instance addresses the new attributes of the viewport. This function will complete its task asynchronous and return early.
    /// </summary>
    /// <param name="camera">New camera parameters.</param>
    /// <param name="transitionFlags">Additional flags to indicate the intention of the camera set.</param>
    void Set(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);

        
    /// <summary>
    /// Combines <see cref="Set(Eltador.RendererApi.EltadorAPI.CameraParams,Eltador.RendererApi.CameraTransitionFlags)"/> and
    /// <see cref="ICameraAggregationContext"/> into a single method.
    /// </summary>
    /// <param name="camera">New camera parameters.</param>
    /// <param name="transitionFlags">Additional flags to indicate the intention of the camera set.</param>
    /// <returns>An object to awaits the camera set completion.</returns>
    Task<SetCameraResult> SetAsync(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);
        
    /// <summary>
    /// Strips the roll component of the viewport camera.
    /// </summary>
    void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = CameraTransitionFlags.None);

    /// <summary>
    /// Creates a new camera aggregating context.
    /// </summary>
    ICameraAggregationContext OpenCameraAggregationContext();
}
