
namespace Eltador.EltadorSettings;

/// <summary>
/// Represents a basic ecosystem setting property of type T. GetActiveValue retrieves the current, possibly altered value (which is shown to the user)
/// SetActiveValue can be called to alter this value. GetSerializedValue retrieves the stored value while
/// SetSerializedValue sets the stored value, thus altering the saved settings.
/// Note: At the moment the setter to the active value is optional.
/// </summary>
/// <typeparam name="T">Type of the setting values.</typeparam>
public class StandardSetting<T> : ObservableObject, ICurrentSingleSetting<T>
{
    /// <summary>
    /// Only true when the constructor taking a default value was used; otherwise SetToDefault does
    /// nothing and returns false.
    /// </summary>
    public bool CanSetToDefault { get; }

    protected readonly ISettingsOwner Owner;
    private T _activeValue;
    private bool _isLocked;
    private T _serializedValue;
    private readonly T _defaultValue;

    public StandardSetting(ISettingsOwner owner)
    {
        Owner = owner;
    }

    public StandardSetting(ISettingsOwner owner, T defaultValue) : this(owner)
    {
        _defaultValue = defaultValue;
        CanSetToDefault = true;
    }

    public T SerializedValue
    {
        get => _serializedValue;
        set
        {
            // Writing an equal value is a no-op: no field change and no notifications queued.
            if (!EqualityComparer<T>.Default.Equals(_serializedValue, value))
            {
                // Decided before the write so the queued notification matches what actually
                // happened to the active value.
                var changeActiveValue = !IsLocked;
                _serializedValue = value;
                
                if (changeActiveValue)
                {
                    _activeValue = value;
                }

                // Notifications are handed to the owner rather than raised here, so listeners fire
                // when the owner runs its queued triggers.
                Owner.QueueTriggers(() =>
                {
                    RaisePropertyChanged(nameof(SerializedValue));
                    if (changeActiveValue)
                    {
                        RaisePropertyChanged(nameof(ActiveValue));
                    }
                });
            }
        }
    }

    public T ActiveValue
    {
        get => _activeValue;
        set
        {
            // While locked the active value diverges from the stored one; unlocked writes go
            // through SerializedValue so both stay equal.
            if (IsLocked)
            {
                SetProperty(ref _activeValue, value);
            }
            else
            {
                SerializedValue = value;
            }
        }
    }

    /// <summary>
    /// Tells whether the active and serialized values can be set differently.
    /// </summary>
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            // Unlocking snaps the active value back to the stored value, dropping any change made
            // while locked.
            if (SetProperty(ref _isLocked, value) && !value)
            {
                SetProperty(ref _activeValue, _serializedValue, nameof(ActiveValue));
            }
        }
    }

    public bool SetToDefault()
    {
        if (CanSetToDefault)
        {
            // Goes through ActiveValue, so when locked the default is only shown and not stored.
            ActiveValue = _defaultValue;
        }
        
        return CanSetToDefault;
    }
}
