using System.ComponentModel;

namespace Eltador;

/// <summary>
/// Provides state information about a <see cref="GuiMode"/>.
/// </summary>
public interface IApplicationModeState : INotifyPropertyChanged
{
    /// <summary>
    /// Gets the GUI mode this object belongs to.
    /// </summary>
    GuiMode GuiMode { get; }

    /// <summary>
    /// Gets a value indicating whether this GUI mode is available in the current context
    /// with the current set of prerequisites.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Gets a value indicating whether the GUI mode is enabled.
    /// </summary>
    bool IsEnabled { get; }

    /// <summary>
    /// Attempt to set the enabled state of the mode, determining whether it's actually
    /// enabled/disabled afterwards.
    /// </summary>
    Task<bool> TrySetEnabledAsync(bool enabled);

    /// <summary>
    /// Event that is raised when the preview mode is about to be disabled.
    /// Used for the recognition of double engagement in <see cref="IApplicationState.TryEnterGuiModeAsync"/>.
    /// </summary>
    event EventHandler<CancelEventArgs> PreviewModeDisable;
}
