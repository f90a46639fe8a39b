namespace Eltador.Assets;

/// <summary>
/// Describes how collision models are handled.
/// </summary>
public enum CollisionModelHandling
{
    /// <summary>
    ///     No collision model is used.
    /// </summary>
    None = 0,

    /// <summary>
    ///     The collision model is taken from the current file.
    /// </summary>
    CurrentFile = 1,

    /// <summary>
    ///     The collision model is taken from an accompanying file.
    /// </summary>
    AccompanyingFile = 2
}
