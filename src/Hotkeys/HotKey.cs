/*
 * Keeps a hotkey in sync with two integer settings, one for the modifier flags and one for the
 * physical key, and exposes them as a KeyStroke. Setting KeyStroke writes both settings through
 * Activate or Deactivate. External changes to the key setting arrive through
 * SettingsOnPropertyChanged and are re-applied the same way. Each of these paths raises
 * RegistrationChanged, and a stored key of PhysicalKey.None means the hotkey is off.
 */
using System;
using Avalonia.Input;
using Eltador.EltadorSettings;

namespace Eltador.Hotkeys;

public sealed class HotKey : IHotKey
{
    public KeyStroke? KeyStroke
    {
        get => _keyStroke;
        set
        {
            // A stroke whose key is None counts as clearing the hotkey, not as an error.
            if (value == null || value.Item2 == PhysicalKey.None)
            {
                Deactivate();
                return;
            }
            Activate(value.Item1, value.Item2);
        }
    }

    /// <summary>
    /// Reads the stored setting rather than _keyStroke, so it reflects the settings even where the
    /// two could differ.
    /// </summary>
    public bool IsActive => _pureKey.ActiveValue != (int)PhysicalKey.None;

    public event EventHandler RegistrationChanged;

    private readonly ICurrentSingleSetting<int> _modifierKeys;
    private readonly ICurrentSingleSetting<int> _pureKey;
    private KeyModifiers Modifiers => (KeyModifiers)_modifierKeys.ActiveValue;
    private PhysicalKey Key => (PhysicalKey)_pureKey.ActiveValue;

    public HotKey(ICurrentSingleSetting<int> modifierKeys, ICurrentSingleSetting<int> pureKey)
    {
        _modifierKeys = modifierKeys;
        _pureKey = pureKey;
        // If either setting is null, no subscription is made and KeyStroke stays null.
        if (modifierKeys == null || pureKey == null)
        {
            return;
        }

        // Only the key setting is watched. A change to the modifier setting alone does not update
        // _keyStroke until the key setting changes.
        pureKey.PropertyChanged += SettingsOnPropertyChanged;

        // Get current Hotkey from Settings
        if (Key != PhysicalKey.None)
        {
            _keyStroke = new KeyStroke(Modifiers, Key);
        }
    }

    /// <summary>
    /// True while Activate or Deactivate write the settings, so the PropertyChanged events those
    /// writes raise are ignored instead of re-entering Activate.
    /// </summary>
    private bool _isChanging = false;
    private KeyStroke? _keyStroke;

    private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // nameof yields "ActiveValue", so only changes to that property react.
        if (_isChanging || args.PropertyName != nameof(_pureKey.ActiveValue))
        {
            return;
        }

        if (Key == PhysicalKey.None)
        {
            Deactivate();
            return;
        }

        try
        {
            Activate(Modifiers, Key);
        }
        catch
        {
            // If activation throws, the hotkey is cleared to None before the exception is
            // rethrown.
            Deactivate();
            throw;
        }
    }

    private void Activate(KeyModifiers modifierKeys, PhysicalKey key)
    {
        if (key == PhysicalKey.None)
        {
            throw new ArgumentException("A key must be provided.", nameof(key));
        }

        _keyStroke = new KeyStroke(modifierKeys, key);
        _isChanging = true;
        try
        {
            _modifierKeys.ActiveValue = (int)modifierKeys;
            _pureKey.ActiveValue = (int)key;
        }
        finally
        {
            _isChanging = false;
        }

        RegistrationChanged?.Invoke(this, EventArgs.Empty);
    }

    private void Deactivate()
    {
        _keyStroke = null;
        _isChanging = true;
        try
        {
            _modifierKeys.ActiveValue = (int)KeyModifiers.None;
            _pureKey.ActiveValue = (int)PhysicalKey.None;
        }
        finally
        {
            _isChanging = false;
        }

        RegistrationChanged?.Invoke(this, EventArgs.Empty);
    }
}
