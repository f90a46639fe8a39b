using System.ComponentModel;
using Eltador.Renderer;

namespace Eltador;

/// <summary>
/// Provides methods for transitioning between GUI modes.
/// </summary>
public interface IApplicationState : INotifyPropertyChanged
{
    /// <summary>
    /// Gets the GUI mode the application is currently in.
    /// </summary>
    GuiMode GuiMode { get; }

    /// <summary>
    /// Gets a value indicating whether the application is currently shutting down via a call to <see cref="Exit"/>.
    /// This property returns true even during an ongoing execution of a callback mode's exit action that is hooked up
    /// via <see cref="IGuiModeProvider{TModeState}.GuiModeExit"/>.
    /// </summary>
    bool HasExited { get; }

    /// <summary>
    /// Gets the subscription lifetime of the current GUI mode.
    /// </summary>
    IWeakSubscriptionLifetime CurrentModeSubscriptionLifetime { get; }

    /// <summary>
    /// Enables the feature associated with the specified mode if possible.
    /// </summary>
    /// <param name="mode">The mode to enable.</param>
    /// <returns>
    /// A task that completes with a value indicating whether the mode could be entered:
    /// <c>true</c> upon success, <c>false</c> otherwise.
    /// </returns>
    Task<bool> TryEnterGuiModeAsync(GuiMode mode);

    /// <summary>
    /// Enables the feature associated with the current selection mode if its current value indicates a new selection.
    /// </summary>
    /// <param name="mode">The mode to enable.</param>
    /// <returns>
    /// A task that completes with a value indicating whether the mode could be entered:
    /// <c>true</c> upon success, <c>false</c> otherwise, as well as the current <see cref="EntitySelectionEventArgs"/>.
    /// </returns>
    Task<(bool success, EntitySelectionEventArgs? entities)> TryEnterSelectionGuiModeAsync(GuiMode mode);

    /// <summary>
    /// Returns a value indicating whether the application is in a GUI mode from whose current state the specified other mode can be entered.
    /// </summary>
    /// <param name="mode">The mode to enable.</param>
    /// <returns><c>true</c> if the application is in a GUI mode from whose current state the specified mode is supported, <c>false</c> otherwise.</returns>
    bool CanEnterGuiMode(GuiMode mode);

    /// <summary>
    /// Hard-resets the GUI mode and enters <see cref="GuiMode.Default" />.
    /// </summary>
    /// <returns>True if we successfully entered the default mode at the end.</returns>
    Task<bool> ResetGuiModeAsync();

    /// <summary>
    /// Exits back into <see cref="GuiMode.Default"/> and then closes the application.
    /// </summary>
    void Exit();

    /// <summary>
    /// Event that is raised when <see cref="GuiMode"/> is about to be changed.
    /// This event is typically raised at the beginning of the call to <see cref="TryEnterGuiModeAsync"/>
    /// with the old GUI mode and the new GUI mode as its arguments.
    ///
    /// Primary intended to be used by the <see cref="IGuiModeProviderRegistry"/>
    /// </summary>
    event EventHandler<GuiModeChangingEventArgs> GuiModeChanging;

    /// <summary>
    /// Event that is raised when <see cref="GuiMode"/> has been changed.
    /// This event is typically raised at the end of the call to <see cref="TryEnterGuiModeAsync"/>
    /// with the old GUI mode and the new GUI mode as its arguments.
    /// </summary>
    event EventHandler<GuiModeChangedEventArgs> GuiModeChanged;

    /// <summary>
    /// Event that is raised when the availability of any <see cref="GuiMode"/> has
    /// changed, since it is dependent upon the current <see cref="GuiMode"/>.
    /// This event is typically raised at the end of the call to <see cref="TryEnterGuiModeAsync"/>
    /// with a flag to suppress notifications in the case of a trial GUI mode entry and
    /// the object whose availability changed.
    /// The consumer is expected to re-examine repeatedly all GUI mode availability properties on the object thus passed.
    /// </summary>
    event EventHandler<GuiModeAvailabilityChangedEventArgs> GuiModeAvailabilityChanged;
}
