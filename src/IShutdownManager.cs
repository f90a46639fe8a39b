namespace Eltador;

/// <summary>
/// Provides functionality to keep the backend alive longer than the CAD program process itself.
/// </summary>
/// <remarks>
/// <para>
/// When the CAD program process terminates without clean-up, the backend detects this and shuts down as well.
/// Sometimes it is desirable to suppress this behavior in order to delay the shutdown.
/// </para>
/// <para>
/// The most prominent use case for this functionality are situation in which the user closes the main window of
/// the CAD program but still expects state to be saved and resources to be released before re-opening the program.
/// </para>
/// </remarks>
public interface IShutdownManager
{
	/// <summary>
	/// Gets a value indicating whether we are currently in the clean-up phase before
	/// terminating the application. During this phase it may not make sense for some
	/// background activities to work (at least not at full speed) because we are about to quit.
	/// </summary>
	bool IsShutdownRequested { get; }

	/// <summary>
	/// Returns true if a <see cref="BeginKeepAliveScope"/> could be started and false if it couldn't.
	/// </summary>
	bool CanBeginKeepAliveScope { get; }

	/// <summary>
	/// Gets the <see cref="CancellationToken"/> corresponding to the <see cref="ShutdownRequested"/> event
	/// </summary>
	CancellationToken ShutdownCancellationToken { get; }

	/// <summary>
	/// Begins a keep-alive scope that inhibits termination as long as it is active.
	/// </summary>
	/// <param name="scopeInfo">Free-form information about why this keep-alive scope is necessary. Will be written to log if the session backend is locked because of it.</param>
	/// <returns>An <see cref="IDisposable"/> object that when disposed will terminate the keep-alive scope.</returns>
	IDisposable BeginKeepAliveScope(object scopeInfo);

	/// <summary>
	/// Occurs when, due to interaction from the CAD program, more cleanup is delayed. Most things still
	/// running at this time won't complete as expected because the backend is about to shut down.
	/// </summary>
	event EventHandler<EventArgs> ShutdownRequested;
}
