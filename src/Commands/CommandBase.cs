/*
 * Holds the observable display state shared by commands: the title, help texts and icon, plus the
 * enabled, checked and toolbar-visibility flags. Setters are protected, so only subclasses change
 * this state, and each setter goes through SetProperty so bound controls see the change.
 */
using Eltador.Localization;

namespace Eltador.Commands;

public abstract class CommandBase : ObservableObject, ICommandBase
{
    private string _helpText;
    private string _fixedHelpText;
    private string _title;
    private string _iconName;

    private bool _isChecked;
    /// <summary>
    /// Commands start enabled, visible in the toolbar and unchecked.
    /// </summary>
    private bool _isEnabled = true;
    private bool _isVisibleInToolbar = true;

    /// <summary>
    /// The prefix ends with a newline, so any text appended after it starts on its own line.
    /// </summary>
    protected string FeatureDisabled => $"{Localization.Commands.Shared_FeatureNotIncluded_Title}\n";

    public string Title
    {
        get => _title;
        protected set => SetProperty(ref _title, value);
    }

    public string HelpText
    {
        get => _helpText;
        protected set => SetProperty(ref _helpText, value);
    }

    public string FixedHelpText
    {
        get => _fixedHelpText;
        protected set => SetProperty(ref _fixedHelpText, value);
    }

    public string IconName
    {
        get => _iconName;
        protected set => SetProperty(ref _iconName, value);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        protected set => SetProperty(ref _isEnabled, value);
    }

    public bool IsChecked
    {
        get => _isChecked;
        protected set => SetProperty(ref _isChecked, value);
    }

    public bool IsVisibleInToolbar
    {
        get => _isVisibleInToolbar;
        protected set => SetProperty(ref _isVisibleInToolbar, value);
    }
    
    /// <summary>
    /// Has no body here; its signature fits an EventHandler, so subclasses can override it and
    /// subscribe it to events.
    /// </summary>
    protected virtual void SetAvailability(object sender, EventArgs args)
    {
    }
}
