using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

/// <summary>
/// Tells commands bound in the user interface to ask CanExecute again.
/// </summary>
public static class RoutedCommand
{
    public static event EventHandler? RequerySuggested;

    public static void InvalidateRequerySuggested(TopLevel? topLevel) => RequerySuggested?.Invoke(topLevel, EventArgs.Empty);
}
