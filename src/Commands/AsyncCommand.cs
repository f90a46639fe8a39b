/*
 * Asynchronous command base: ExecuteAsync awaits the subclass's work and then reports the command.
 */
namespace Eltador.Commands;

public abstract class AsyncCommand : CommandBase, IAsyncCommand
{
    protected abstract Task OnExecuteAsync();

    public async Task ExecuteAsync()
    {
        await OnExecuteAsync();
        CommandObserver.OnCommandExecuted(this);
    }
}
