/*
 * Adapts a command object into a bindable UI command. It listens for the command's property
 * changes and raises them again as CanExecuteChanged or as changes of its own Title, ToolTip and
 * IsActive, which read straight through to the command. Subclasses supply Execute and pass
 * failures to HandleError, which picks logging and a dialog by exception type. Dialogs are
 * parented to the window found from the owner visual.
 */
using Avalonia;
using Avalonia.Threading;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Eltador.AvaloniaTheme;
using Eltador.Commands;
using Eltador.License;
using Eltador.Localization;

namespace Eltador.Renderer.Commands
{
    public abstract class EltadorUiCommandBase : ObservableObject, IEltadorUiCommand
    {
        /// <summary>
        /// Captured at construction as the Avalonia UI thread dispatcher; subclasses use it to get
        /// back onto the UI thread.
        /// </summary>
        protected readonly Dispatcher Dispatcher;
        private readonly CommandBase _eltadorCommand;
        private readonly Visual _owner;
        private readonly ILogger _logger;


        public event EventHandler CanExecuteChanged;

        protected EltadorUiCommandBase(Visual owner, CommandBase eltadorCommand, ILogger logger)
        {
            Dispatcher = Avalonia.Threading.Dispatcher.UIThread;
            _owner = owner;
            _eltadorCommand = eltadorCommand;
            _logger = logger;

            PropertyChangedWeakEventManager.AddHandler(_eltadorCommand, Command_OnPropertyChanged, this);
        }

        private void Command_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_eltadorCommand.IsEnabled):
                    // Nothing is queued when no one listens to CanExecuteChanged. Otherwise the
                    // event is raised later on the UI thread, whatever thread the command changed
                    // IsEnabled on.
                    if (CanExecuteChanged != null)
                    {
                        Dispatcher.InvokeAsync(() =>
                        {
                            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                            RoutedCommand.InvalidateRequerySuggested(null);
                        });
                    }
                    break;
                // Title, HelpText and IsChecked changes are raised again under this class's
                // property names, on the current thread and without the dispatcher.
                case nameof(_eltadorCommand.Title):
                    RaisePropertyChanged(nameof(Title));
                    break;
                case nameof(_eltadorCommand.HelpText):
                    RaisePropertyChanged(nameof(ToolTip));
                    break;
                case nameof(_eltadorCommand.IsChecked):
                    RaisePropertyChanged(nameof(IsActive));
                    break;
            }
        }


        public abstract void Execute(object parameter);

        public bool CanExecute(object parameter) => _eltadorCommand.IsEnabled;

        public virtual string Title => _eltadorCommand.Title;

        public virtual string ToolTip => _eltadorCommand.HelpText;

        public bool IsActive => _eltadorCommand.IsChecked;

        protected void HandleError(Exception ex)
        {
            // The first matching case wins. Not-started and invalid-license errors only show a
            // localized dialog, and the license dialog inserts the exception message into its
            // body. CommandExecutionException and every other type are logged and then shown with
            // their message. OperationCanceledException and types derived from it, such as
            // TaskCanceledException, are swallowed with no log and no dialog.
            switch (ex)
            {
                case EltadorNotStartedException _:
                    MessageBox.ShowAsync(EltadorWindow.GetWindow(_owner), Eltador.Localization.Commands.Shared_EltadorNotStarted_Title, Eltador.Localization.Commands.Shared_EltadorNotStarted_Body, MessageBox.GetOkButton);
                    break;
                case EltadorLicenseInvalidException _:
                    MessageBox.ShowAsync(EltadorWindow.GetWindow(_owner), Eltador.Localization.Commands.Shared_Unlicensed_Title, string.Format(Eltador.Localization.Commands.Shared_Unlicensed_Body, ex.Message), MessageBox.GetOkButton);
                    break;
                case CommandExecutionException cex:
                    _logger.LogException(ex, "Error executing " + cex.Method + ".", LogLevel.Error);
                    MessageBox.ShowAsync(EltadorWindow.GetWindow(_owner), Eltador.Localization.Commands.Shared_GenericError_Title, ex.Message, MessageBox.GetOkButton);
                    break;
                case OperationCanceledException _:
                    break;
                default:
                    _logger.LogException(ex);
                    MessageBox.ShowAsync(EltadorWindow.GetWindow(_owner), Eltador.Localization.Commands.Shared_GenericError_Title, ex.Message, MessageBox.GetOkButton);
                    break;
            }
        }
    }
}
