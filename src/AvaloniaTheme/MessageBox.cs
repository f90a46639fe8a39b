using Avalonia.Controls;
using Avalonia.Layout;

namespace Eltador.AvaloniaTheme;

/// <summary>
/// A small dialog with a title, a message and buttons that close it.
/// </summary>
public static class MessageBox
{
    public static Button GetOkButton() => new() { Content = "OK", IsDefault = true };

    /// <summary>
    /// Shows the dialog, modal to the owner when there is one, and completes with the content of
    /// the button that closed it (null when closed otherwise).
    /// </summary>
    public static async Task<object?> ShowAsync(Window? owner, string title, string message, params Func<Button>[] buttons)
    {
        object? result = null;
        var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Spacing = 8 };
        var dialog = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            Content = new StackPanel { Margin = new(16), Spacing = 16, Children = { new TextBlock { Text = message }, buttonPanel } }
        };
        foreach (var createButton in buttons)
        {
            var button = createButton();
            button.Click += (_, _) => { result = button.Content; dialog.Close(); };
            buttonPanel.Children.Add(button);
        }

        if (owner != null)
        {
            await dialog.ShowDialog(owner);
        }
        else
        {
            var closed = new TaskCompletionSource();
            dialog.Closed += (_, _) => closed.SetResult();
            dialog.Show();
            await closed.Task;
        }

        return result;
    }
}
