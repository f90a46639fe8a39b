/*
 * Synchronous command base: Execute runs the subclass's work and then reports the command.
 */
namespace Eltador.Commands;

public abstract class Command : CommandBase, ICommand
{
    protected Command()
    {
    }

    protected abstract void OnExecute();

    public void Execute()
    {
        OnExecute();
        CommandObserver.OnCommandExecuted(this);
    }
}
