using System.ComponentModel;
using System.Windows.Input;

namespace Eltador.Progress;

public interface IProgressInfo : INotifyPropertyChanged
{
	ICommand? CancelCommand { get; }

	string Title { get; }     // The title of the progress window.
	string Text { get; }      // The progress description for the user.
	bool Completed { get; }   // Has the progress completed successfully.
	bool Canceled { get; }    // Has the progress been canceled or interrupted.

	/// <summary>
	/// The mode decides how Value and Maximum are read. In Indeterminate mode neither is
	/// meaningful.
	/// </summary>
	ProgressMode Mode { get; } // Switch between Percentage, Fraction, or Indeterminate. 
	/// <summary>
	/// In Percentage mode this lies in 0..100. In Fraction mode it lies in 0..Maximum.
	/// </summary>
	int Value { get; }         // Current Progress value in Percentage or Fraction mode.
	/// <summary>
	/// Used only in Fraction mode.
	/// </summary>
	int Maximum { get; }       // Progress maximum in Fraction mode.

	/// <summary>
	/// Display a new percentage-based progress state while taking into account a base progress provided as the first parameter.
	/// Any previous set values will be overridden.
	/// </summary>
	/// <param name="baseProgress">Base progress, less or equal than totalProgress.</param>
	/// <param name="partialProgress">Partial progress, less or equal than totalProgress.</param>
	/// <param name="totalProgress">Total progress, greater than zero.</param>
	/// <param name="title">Title that is displayed on top of the dialog.</param>
	/// <param name="text">Optional text that is displayed below the title.</param>
	/// <remarks>
	/// baseProgress + partialProgress less or equal than totalProgress
	/// </remarks>
	void SetBasedProgress(int baseProgress, int partialProgress, int totalProgress, string title, string? text = null);

	/// <summary>
	/// Display a new percentage-based progress state. Any previous set values will be overridden.
	/// </summary>
	/// <param name="absoluteProgressPercentage">Absolute progress in percentage: from 0 to 100.</param>
	/// <param name="title">Title that is displayed on top of the dialog.</param>
	/// <param name="text">Optional text that is displayed below the title.</param>
	void SetProgress(int absoluteProgressPercentage, string title, string? text = null);

	/// <summary>
	/// Display a new fraction (current / maximum) based progress state. Any previous set values will be overridden.
	/// </summary>
	/// <param name="current">Current progress amount, must be less or equal than maximum.</param>
	/// <param name="maximum">Progress maximum, must be greater or equal than current.</param>
	/// <param name="title">Title that is displayed on top of the dialog.</param>
	/// <param name="text">Optional text that is displayed below the title.</param>
	/// <remarks>
	/// current <= maximum
	/// </remarks>
	void SetProgress(int current, int maximum, string title, string? text = null);

	/// <summary>
	/// Display an indeterminate progress state. That is a progress that cannot be measured and does
	/// therefore not indicate in any way how much of a process was already completed.
	/// Any previous set values will be overridden.
	/// </summary>
	void SetIndeterminate(string title, string? text = null);

	/// <summary>
	/// Used when the progress has an associated cancellation token source.
	/// </summary>
	void SetCancellationTokenSource(CancellationTokenSource cancellationTokenSource);

	/// <summary>
	/// Mark the progress as successfully completed.
	/// </summary>
	void Complete();
}
