namespace Eltador.BasicTypes;

/// <summary>
///     Describes material selection modes.
/// </summary>
public enum MaterialSelection
{
    /// <summary>
    ///     All appearance surfaces are selected.
    /// </summary>
    APPEARANCE = 0,

    /// <summary>
    ///     All graphics surfaces are selected.
    /// </summary>
    GRAPHICS = 1
}
