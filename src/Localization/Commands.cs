/*
 * English texts for command titles and message bodies, kept as compile-time constants. Titles and
 * bodies pair up by their name prefix, and several bodies carry a {0} placeholder for the caller
 * to fill.
 */
namespace Eltador.Localization;

/// <summary>
/// English texts of the Commands strings.
/// </summary>
public static class Commands
{
    public const string Shared_FeatureNotIncluded_Title = "Not included in your license";

    public const string AssetLibrary_Title = "Asset Library";

    public const string VideoEditor_Title = "Video Editor";

    public const string Shared_EltadorNotStarted_Title = "Eltador is not running";

    public const string Shared_EltadorNotStarted_Body = "Start Eltador and try again.";

    public const string Shared_Unlicensed_Title = "No valid license";

    /// <summary>
    /// The {0} placeholder comes after the sentence, so the formatted text is appended to it.
    /// </summary>
    public const string Shared_Unlicensed_Body = "This needs a valid license. {0}";

    public const string Shared_GenericError_Title = "Error";

    /// <summary>
    /// {0} is the subject of the sentence, such as the name of the attempted action.
    /// </summary>
    public const string Shared_Error_InvalidOperation_Body = "{0} is not possible right now.";

    public const string VideoSavePath_Error_NoPath_Body = "There is no video path to save.";

    public const string VideoLoadPath_Title = "Load video path";

    public const string VideoLoadPath_Error_InvalidPath = "{0} does not hold a valid video path.";
}
