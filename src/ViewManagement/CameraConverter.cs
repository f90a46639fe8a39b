using Eltador.Cad.Views;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement.Calculations;
using GlmSharp;
using Fields = Eltador.RendererApi.EltadorAPI.CameraParams.Fields;

namespace Eltador.ViewManagement;

/// <summary>
/// Converts between the CAD camera and the renderer camera. The CAD field of view is horizontal, in degrees; the
/// renderer's orthographic window is (left, right, bottom, top) around the view axis.
/// </summary>
public static class CameraConverter
{
    /// <summary>The projection type is always set; field of view and two-point only where the CAD camera gives them.</summary>
    public static EltadorAPI.CameraParams ToCameraParams(Camera camera)
    {
        var cameraParams = new EltadorAPI.CameraParams
        {
            Position = new vec3((float)camera.Position.x, (float)camera.Position.y, (float)camera.Position.z),
            Orientation = (quat)CameraOrientation.FromDirection(camera.Direction, camera.Up),
            ActiveFields = Fields.ProjectionType,
        };
        if (camera is OrthogonalCamera orthogonal)
        {
            var (x, y) = ((float)orthogonal.Width / 2, (float)orthogonal.Height / 2);
            cameraParams.ProjectionType = EltadorAPI.ProjectionType.Orthographic;
            cameraParams.OrthoWindow = new vec4(-x, x, -y, y);
            return cameraParams;
        }
        if (camera.FieldOfView is { } fov)
        {
            (cameraParams.Fov, cameraParams.FovType) = ((float)Calculator.DegreeToRadian(fov), EltadorAPI.FovType.Horizontal);
            cameraParams.ActiveFields |= Fields.Fov;
        }
        if (camera.TwoPointPerspective is { } twoPoint)
        {
            cameraParams.TwoPoint = twoPoint;
            cameraParams.ActiveFields |= Fields.TwoPoint;
        }
        return cameraParams;
    }

    /// <summary>A vertical field of view is turned horizontal at the aspect ratio of the camera's Resolution.</summary>
    public static Camera FromCameraParams(EltadorAPI.CameraParams cameraParams)
    {
        var window = cameraParams.OrthoWindow;
        var camera = cameraParams.ProjectionType == EltadorAPI.ProjectionType.Orthographic
            ? new OrthogonalCamera { Width = window.y - window.x, Height = window.w - window.z }
            : new Camera
            {
                FieldOfView = cameraParams.ActiveFields.HasFlag(Fields.Fov)
                    ? new FieldOfView(cameraParams).ToHorizontal(cameraParams.Resolution.x / cameraParams.Resolution.y).Degrees
                    : null,
                TwoPointPerspective = cameraParams.ActiveFields.HasFlag(Fields.TwoPoint) ? cameraParams.TwoPoint : null,
            };
        var orientation = (dquat)cameraParams.Orientation;
        camera.Position = (dvec3)cameraParams.Position;
        camera.Direction = orientation * CameraOrientation.Forward;
        camera.Up = orientation * CameraOrientation.Up;
        return camera;
    }
}
