namespace Eltador.BasicTypes;

/// <summary>
///    Describes the frames per second values.
/// </summary>
public enum FramesPerSecond
{
    /// <summary>
    ///   Describes the value 25 frames per second.
    /// </summary>
    _25 = 0,

    /// <summary>
    ///  Describes the value 30 frames per second.
    /// </summary>
    _30,

    /// <summary>
    ///  Describes the value 60 frames per second.
    /// </summary>
    _60,

    /// <summary>
    ///  Describes the value 120 frames per second.
    /// </summary>
    _120
}
