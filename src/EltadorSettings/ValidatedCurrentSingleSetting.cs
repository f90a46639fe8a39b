using System.ComponentModel;

namespace Eltador.EltadorSettings;

/// <summary>
/// Decorator which makes the <see cref="ActiveValue"/> property validate the new value and only pass on to the decorated setting when valid.
/// <see cref="SerializedValue"/> is always passed straight through.
/// </summary>
/// <typeparam name="T"></typeparam>
public class ValidatedCurrentSingleSetting<T> : ObservableObject, ICurrentSingleSetting<T>
{
    private readonly ICurrentSingleSetting<T> _setting;
    private readonly Func<T, bool> _isValid;

    public ValidatedCurrentSingleSetting(ICurrentSingleSetting<T> setting, Func<T, bool> isValid)
    {
        _setting = setting;
        // Weak subscription, so the wrapped setting does not keep this decorator alive.
        PropertyChangedWeakEventManager.AddHandler(_setting, OnSettingPropertyChanged, this);
        _isValid = isValid;
    }

    private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Forwards every change of the wrapped setting unchanged, so bindings on the decorator
        // follow it.
        RaisePropertyChanged(e.PropertyName);
    }

    public bool CanSetToDefault => _setting.CanSetToDefault;

    public bool IsLocked
    {
        get => _setting.IsLocked;
        set => _setting.IsLocked = value;
    }

    public bool SetToDefault()
    {
        return _setting.SetToDefault();
    }

    public T SerializedValue
    {
        get => _setting.SerializedValue;
        set => _setting.SerializedValue = value;
    }

    public T ActiveValue
    {
        get => _setting.ActiveValue;
        set
        {
            // An invalid value is silently dropped with no exception; the wrapped value stays as
            // it was.
            if (!Equals(value, ActiveValue) && _isValid(value))
            {
                // Passes through the wrapped setting's own lock handling, so validation comes
                // first and locking second.
                _setting.ActiveValue = value;
            }
        }
    }
}
