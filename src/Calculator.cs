namespace Eltador;

/// <summary>
/// Angle conversions of the camera and sun calculations.
/// </summary>
public static class Calculator
{
    public static double RadianToDegree(double radians) => radians * 180.0 / Math.PI;

    public static double DegreeToRadian(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>
    /// The horizontal field of view (radians) of a vertical one at the aspect ratio width / height.
    /// </summary>
    public static double FovVerticalToHorizontal(double verticalFov, double aspectRatio) => 2 * Math.Atan(Math.Tan(verticalFov / 2) * aspectRatio);

    public static double FovHorizontalToVertical(double horizontalFov, double aspectRatio) => 2 * Math.Atan(Math.Tan(horizontalFov / 2) / aspectRatio);

    /// <summary>
    /// The orientation that looks in the same direction as the given one, without roll about the view axis
    /// (the renderer's up axis is z; see <see cref="ViewManagement.Calculations.CameraOrientation"/>).
    /// </summary>
    public static GlmSharp.dquat RemoveRoll(GlmSharp.dquat orientation) =>
        ViewManagement.Calculations.CameraOrientation.FromDirection(orientation * ViewManagement.Calculations.CameraOrientation.Forward);
}
