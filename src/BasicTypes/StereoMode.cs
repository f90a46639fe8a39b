namespace Eltador.BasicTypes;

/// <summary>
///     Describes stereo modes.
/// </summary>
public enum StereoMode
{
    /// <summary>
    ///  Describes no stereo mode.
    /// </summary>
    NONE = 0,

    /// <summary>
    ///  Describes the stereo mode that renders two halves.
    /// </summary>
    DUAL_RENDERING_HALF_WIDTH,

    /// <summary>
    ///  Describes the stereo mode that renders two full images.
    /// </summary>
    DUAL_RENDERING_FULL_WIDTH
}
