using System.ComponentModel;

namespace Eltador.Commands;

/// <summary>
/// Base contract shared by synchronous and async commands. Properties are observable through
/// PropertyChanged so UI bindings update.
/// </summary>
public interface ICommandBase : INotifyPropertyChanged
{
    /// <summary>
    /// Most of the time, the title of the command.
    /// At design time it can also be another placeholder or anything else nonsense that's searchable.
    /// </summary>
    /// <remarks>
    /// At runtime, a command's Title should never be null or empty. If the Title looks like a translation key,
    /// this is an indication that the translation was definitely not loaded.
    /// </remarks>
    string Title { get; }

    /// <summary>
    /// Most of the time, the tooltip value.
    /// At design time it can also be another placeholder or anything else nonsense that's searchable.
    /// This should be normalized by <see cref="DescriptionHelper"/> because usually also the info for the short-cut is wanted.
    /// </summary>
    /// <remarks>
    /// At runtime, a command's HelpText should never be null or empty. If the HelpText looks like a translation key,
    /// this is an indication that the translation was definitely not loaded.
    /// </remarks>
    string HelpText { get; }

    /// <summary>
    /// Adds a hard fallback for a description to this ICommand.
    /// If the localization system fails or reports a missing key, the command will be able to display the help text.
    /// </summary>
    string? FixedHelpText { get; }

    /// <summary>
    /// Null means the command has no icon.
    /// </summary>
    string? IconName { get; }

    /// <summary>
    /// Set by the owner of the command; the command does not decide this itself.
    /// </summary>
    bool IsEnabled { get; }
    
    bool IsChecked { get; }

    bool IsVisibleInToolbar { get; }
}
