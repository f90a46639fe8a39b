/*
 * Runs a wrapped synchronous command on the calling thread and passes any exception it throws to
 * the base class's error handling; the command parameter is ignored.
 */
using System;
using Avalonia;
using Eltador.Commands;

namespace Eltador.Renderer.Commands
{
    public class EltadorUiCommand<TCommand> : EltadorUiCommandBase where TCommand : Command
    {
        private readonly TCommand _eltadorCommand;

        public EltadorUiCommand(Visual owner, TCommand eltadorCommand, ILogger logger) : base(owner, eltadorCommand, logger)
        {
            _eltadorCommand = eltadorCommand;
        }

        public override void Execute(object parameter)
        {
            try
            {
                _eltadorCommand.Execute();
            }
            catch (Exception e)
            {
                this.HandleError(e);
            }
        }
    }
}
