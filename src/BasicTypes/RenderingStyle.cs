namespace Eltador.BasicTypes;

/// <summary>
///    Describes rendering styles.
/// </summary>
public enum RenderingStyle
{
    /// <summary>
    ///  Describes no rendering style.
    /// </summary>
    NONE = 0,

    /// <summary>
    /// Describes the "white" rendering style.
    /// </summary>
    WHITE,

    /// <summary>
    /// Describes the "polystyrol" rendering style.
    /// </summary>
    POLYSTYROL,

    /// <summary>
    ///   Describes the "light view" rendering style.
    /// </summary>
    LIGHT_VIEW
}
