namespace Eltador.Screenshot;

/// <summary>
/// When enabled by the user, CAD programs typically display a frame in place of a screenshot operation
/// to indicate the area of the viewport that will be captured. This frame is sometimes called a "safe frame".
/// This interface simplifies toggling the visibility of such a safe frame.
/// </summary>
public interface ISafeFrameManager
{
    /// <summary>
    /// True if the user has currently activated a safe frame.
    /// </summary>
    bool IsSafeFrameActive { get; }

    /// <summary>
    /// Show the safe frame on top of the active view.
    /// </summary>
    void ShowSafeFrame();

    /// <summary>
    /// Hide the safe frame on top of the active view.
    /// </summary>
    void HideSafeFrame();
}
