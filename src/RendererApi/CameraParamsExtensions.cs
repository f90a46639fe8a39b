using Eltador.BasicTypes;

namespace Eltador.RendererApi;

public static class CameraParamsExtensions
{
    /// <summary>
    /// The projection mode of a camera whose ActiveFields name the projection type: orthographic, else two-point
    /// where the two-point field is set and true, else perspective. False when the projection type is not given.
    /// </summary>
    public static bool TryGetProjectionMode(this EltadorAPI.CameraParams camera, out ProjectionModes mode)
    {
        var fields = camera.ActiveFields;
        mode = camera.ProjectionType == EltadorAPI.ProjectionType.Orthographic ? ProjectionModes.ORTHOGRAPHIC
            : fields.HasFlag(EltadorAPI.CameraParams.Fields.TwoPoint) && camera.TwoPoint ? ProjectionModes.TWO_POINT
            : ProjectionModes.PERSPECTIVE;
        return fields.HasFlag(EltadorAPI.CameraParams.Fields.ProjectionType);
    }
}
