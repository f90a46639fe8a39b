/*
 * An ICommand that hands Execute and CanExecute to supplied delegates, treating a missing
 * predicate as always executable. It forwards CanExecuteChanged subscriptions to the shared
 * RoutedCommand.RequerySuggested event, so re-query notices come from there rather than from this
 * command.
 */
using System;
using System.Windows.Input;
using Eltador.AvaloniaTheme;

namespace Eltador
{
	public class RelayCommand : ICommand
	{
		private readonly Func<object, bool> _canExecute;

		private readonly Action<object> _execute;

		public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			if (_canExecute != null)
			{
				return _canExecute(parameter);
			}
			return true;
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add
			{
				RoutedCommand.RequerySuggested += value;
			}
			remove
			{
				RoutedCommand.RequerySuggested -= value;
			}
		}
	}
}
