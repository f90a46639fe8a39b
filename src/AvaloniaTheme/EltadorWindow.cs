using Avalonia;
using Avalonia.Controls;

namespace Eltador.AvaloniaTheme;

/// <summary>
/// The window type of the add-in's own windows.
/// </summary>
public class EltadorWindow : Window
{
    /// <summary>
    /// The window that holds the owner, or null when the owner is in none.
    /// </summary>
    public static EltadorWindow? GetWindow(object? owner) => owner as EltadorWindow ?? (owner is Visual visual ? TopLevel.GetTopLevel(visual) as EltadorWindow : null);
}
