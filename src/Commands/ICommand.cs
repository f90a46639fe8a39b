namespace Eltador.Commands;

/// <summary>
/// Describes a command that should be enabled/disabled by the owner of the command.
/// </summary>
public interface ICommand : ICommandBase
{
	/// <summary>
	/// Execute the command's action.
	/// </summary>
	void Execute();

}
