namespace Eltador.Commands;

/// <summary>
/// Describes an async command that should be enabled/disabled by the owner of the command.
/// </summary>
public interface IAsyncCommand : ICommandBase
{
	/// <summary>
	/// Execute the command's action.
	/// </summary>
	Task ExecuteAsync();
}
