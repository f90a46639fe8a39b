namespace Eltador;

/// <summary>
/// Describes the GUI modes of the application.
/// </summary>
public enum GuiMode
{
    /// <summary>
    /// The default mode.
    /// </summary>
    Default = 0,

    /// <summary>
    /// The restricted mode.
    /// </summary>
    Restricted = 1,

    /// <summary>
    /// The video editor mode.
    /// </summary>
    VideoEditor = 2,

    /// <summary>
    /// The BIM mode.
    /// </summary>
    Bim = 3,

    /// <summary>
    /// The collaboration mode.
    /// </summary>
    Collaboration = 4,

    /// <summary>
    /// The view management mode.
    /// </summary>
    ViewManagement = 5,

    /// <summary>
    /// The asset library mode.
    /// </summary>
    AssetLibrary = 6,

    /// <summary>
    /// The site context mode.
    /// </summary>
    SiteContext = 7
}
