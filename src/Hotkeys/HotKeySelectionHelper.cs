/*
 * Builds a hotkey from keyboard events while the user is choosing one, and raises StateChanged
 * after each update or reset. UpdateHotKey takes the event's modifier flags and, unless the
 * pressed key is itself a modifier, its physical key. Update then discards certain keys pressed
 * without modifiers. GetActiveHotKey packages the current pair as a KeyStroke.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Input;

namespace Eltador.Hotkeys;

public sealed class HotKeySelectionHelper : IHotKeySelectHelper
{
    private PhysicalKey _key = PhysicalKey.None;
    private KeyModifiers _keyModifiers = KeyModifiers.None;

    public event EventHandler StateChanged;

    /// <summary>
    /// A lone modifier press never sets _key, so this stays false until a non-modifier key arrives.
    /// </summary>
    public bool HasFullHotKey => _key != PhysicalKey.None;


    /// <summary>
    /// True whenever no modifier is held, including before any key has been pressed.
    /// </summary>
    public bool IsDangerousHotKey => _keyModifiers == KeyModifiers.None;

    /// <summary>
    /// Maps both left and right variants of each modifier key to its flag. It is used only to tell
    /// modifier presses apart from real keys.
    /// </summary>
    private static readonly Dictionary<PhysicalKey, KeyModifiers> Modifiers = new()
    {
        { PhysicalKey.AltLeft, KeyModifiers.Alt },
        { PhysicalKey.AltRight, KeyModifiers.Alt },

        { PhysicalKey.ShiftLeft, KeyModifiers.Shift},
        { PhysicalKey.ShiftRight, KeyModifiers.Shift},

        { PhysicalKey.ControlLeft, KeyModifiers.Control },
        { PhysicalKey.ControlRight, KeyModifiers.Control },

        { PhysicalKey.MetaLeft, KeyModifiers.Meta },
        { PhysicalKey.MetaRight, KeyModifiers.Meta },
    };

    /// <summary>
    /// Keys that are rejected when chosen without any modifier held.
    /// </summary>
    private static readonly List<PhysicalKey> ProhibitedUnmodifiedKeys = new List<PhysicalKey>
    {
        PhysicalKey.Enter,
        PhysicalKey.NumPadEnter,
        PhysicalKey.Escape,
        PhysicalKey.Space,
        PhysicalKey.Delete,
        PhysicalKey.Backspace,
        PhysicalKey.MetaLeft,
        PhysicalKey.MetaRight,
    };

    /// <summary>Returns the internal representation of the selected (complete) key.</summary>
    public KeyStroke GetActiveHotKey() => new KeyStroke(_keyModifiers, _key);
    
    public void UpdateHotKey(KeyEventArgs e)
    {
        _keyModifiers = e.KeyModifiers;
        // Modifiers are replaced on every event, but the key only when a non-modifier is pressed.
        // For example, the Ctrl event sets only Control, and the following A event sets key A,
        // giving Control+A.
        if (!Modifiers.ContainsKey(e.PhysicalKey))
        {
            _key = e.PhysicalKey;
        }

        Update();
    }

    public void Reset()
    {
        _keyModifiers = KeyModifiers.None;
        _key = PhysicalKey.None;

        RaiseStateChanged();
    }

    private void Update()
    {
        // Escape alone resets both fields to None, whereas Shift+Escape is kept.
        if (ProhibitedUnmodifiedKeys.Contains(_key) && _keyModifiers == KeyModifiers.None )
        {
            _keyModifiers = KeyModifiers.None;
            _key = PhysicalKey.None;
        }

        RaiseStateChanged();
    }

    private void RaiseStateChanged()
    {
        this.StateChanged?.Invoke(this, EventArgs.Empty);
    }
}
