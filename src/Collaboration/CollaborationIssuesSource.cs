namespace Eltador.Collaboration;

/// <summary>
///     Describes the source of last opened issues.
/// </summary>
public enum CollaborationIssuesSource
{
    /// <summary>
    ///     Embedded collaboration server provides issues.
    /// </summary>
    Embedded,

    /// <summary>
    ///     BimTrack provided issues.
    /// </summary>
    BimTrack
}
