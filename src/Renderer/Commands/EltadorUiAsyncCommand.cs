/*
 * Runs a wrapped async command on the thread pool so Execute returns at once, and sends any
 * exception it throws back to the UI thread for the base class's error handling.
 */
using System;
using Avalonia;
using Eltador.Commands;
using Avalonia.Threading;

namespace Eltador.Renderer.Commands
{
    public class EltadorUiAsyncCommand<TCommand> : EltadorUiCommandBase where TCommand : AsyncCommand
    {
        private readonly TCommand _eltadorCommand;

        public EltadorUiAsyncCommand(Visual owner, TCommand eltadorCommand, ILogger logger) : base(owner, eltadorCommand, logger)
        {
            _eltadorCommand = eltadorCommand;
        }

        public override void Execute(object parameter)
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    await _eltadorCommand.ExecuteAsync();
                }
                catch (Exception e)
                {
                    // HandleError shows dialogs, so it is invoked through the UI dispatcher
                    // instead of on the pool thread.
                    await Dispatcher.InvokeAsync(() => { this.HandleError(e); });
                }
            });
        }
    }
}
