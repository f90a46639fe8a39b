namespace Eltador.BasicTypes;

/// <summary>
/// Describes the different projection modes.
/// </summary>
public enum ProjectionModes
{
    /// <summary>
    ///     The perspective projection mode.
    /// </summary>
    PERSPECTIVE = 0,

    /// <summary>
    /// The two point perspective projection mode.
    /// </summary>
    TWO_POINT,

    /// <summary>
    ///     The orthographic projection mode.
    /// </summary>
    ORTHOGRAPHIC
}
