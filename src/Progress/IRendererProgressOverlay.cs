namespace Eltador.Progress;

/// <summary>
/// Interface to an overlay showing dynamically updated progress directly embedded in the renderer view control.
/// </summary>
public interface IRendererProgressOverlay
{
	/// <summary>
	/// True while a progress is being displayed. False while the overlay is invisible.
	/// </summary>
	bool IsVisible { get; }

	/// <summary>
	/// Event invoked if the currently shown progress is closed.
	/// If the close was triggered by a progress indicating completion, <see cref="IProgressInfo.Completed"/>
	/// will be true in the progress object. Otherwise it is probably false.
	/// </summary>
	event EventHandler<EventArgs> Closed;

	/// <summary>
	/// Show a new progress info
	/// </summary>
	void ShowProgress(IProgressInfo progressInfo);
}
