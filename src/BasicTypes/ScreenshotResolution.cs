namespace Eltador.BasicTypes;

/// <summary>
/// Describes screenshot resolutions.
/// </summary>
public enum ScreenshotResolution : uint
{
    /// <summary>
    /// Describes the resolution of the window.
    /// </summary>
    WINDOW = 0,

    /// <summary>
    /// Describes the resolution 1024x1024 pixel.
    /// </summary>
    _1024,

    /// <summary>
    /// Describes the resolution 1280x720 pixel.
    /// </summary>
    HD,

    /// <summary>
    ///  Describes the resolution 1920x1080 pixel.
    /// </summary>
    FULL_HD,

    /// <summary>
    /// Describes the resolution 3840x2160 pixel.
    /// </summary>
    ULTRA_HD,

    /// <summary>
    /// Customized.
    /// </summary>
    CUSTOM
}
