namespace Eltador.Commands;

/// <summary>
/// Reports every executed command to whoever listens, e.g. usage tracking.
/// </summary>
public static class CommandObserver
{
    public static event EventHandler<CommandBase>? CommandExecuted;

    public static void OnCommandExecuted(CommandBase command) => CommandExecuted?.Invoke(null, command);
}
