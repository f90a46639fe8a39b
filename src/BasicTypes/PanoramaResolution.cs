namespace Eltador.BasicTypes;

/// <summary>
/// Describes the resolution of panoramas.
/// </summary>
public enum PanoramaResolution
{
    /// <summary>
    /// The value of the panorama's resolution
    /// </summary>
    _2048 = 0,

    /// <summary>
    /// The value of the panorama's resolution
    /// </summary>
    _4096 = 1,

    /// <summary>
    /// The value of the panorama's resolution
    /// </summary>
    _8192 = 2
}
