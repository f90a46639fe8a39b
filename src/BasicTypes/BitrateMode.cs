namespace Eltador.BasicTypes;

/// <summary>
///    Describes the options for the bitrate mode.
/// </summary>
public enum BitrateMode
{
    /// <summary>
    ///     Describes the e-mail bitrate mode.
    /// </summary>
    EMAIL = 0,

    /// <summary>
    ///     Describes the web bitrate mode.
    /// </summary>
    WEB,

    /// <summary>
    ///     Describes the blu-ray bitrate mode.
    /// </summary>
    BLURAY,

    /// <summary>
    ///     Describes the maximum bitrate mode.
    /// </summary>
    MAXIMUM,

    /// <summary>
    ///     Describes the lossless bitrate mode.
    /// </summary>
    LOSSLESS
}
