/*
 * Turns a hotkey into display text by joining localized names for each set modifier and the key
 * with " + ". Modifiers always appear in the fixed order Control, Alt, Shift, Meta, each named by
 * its left-side key.
 */
using System.Text;
using Avalonia.Input;
using Eltador.AvaloniaTheme;

namespace Eltador.Hotkeys;

public static class HotKeyFormatter
{
    public static string FormatLocalizedKey(IHotKey hotkey)
    {
        // A null stroke yields an empty string.
        return hotkey.KeyStroke is null ? string.Empty : FormatLocalizedKey(hotkey.KeyStroke!);
    }

    public static string FormatLocalizedKey(KeyStroke keyStroke)
    {
        var modifiers = keyStroke.Item1;
        var key = keyStroke.Item2;

        StringBuilder sb = new();
        // Example: Control|Shift with key A gives the Control name, " + ", the Shift name, " + ",
        // then the name of A.
        if ((modifiers & Avalonia.Input.KeyModifiers.Control) != 0)
        {
            sb.Append($"{PhysicalKeyToStringConverter.Convert(PhysicalKey.ControlLeft)} + ");
        }
        if ((modifiers & Avalonia.Input.KeyModifiers.Alt) != 0)
        {
            sb.Append($"{PhysicalKeyToStringConverter.Convert(PhysicalKey.AltLeft)} + ");
        }
        if ((modifiers & Avalonia.Input.KeyModifiers.Shift) != 0)
        {
            sb.Append($"{PhysicalKeyToStringConverter.Convert(PhysicalKey.ShiftLeft)} + ");
        }
        if ((modifiers & Avalonia.Input.KeyModifiers.Meta) != 0)
        {
            sb.Append($"{PhysicalKeyToStringConverter.Convert(PhysicalKey.MetaLeft)} + ");
        }
        // With key None, the text ends in a trailing " + " if any modifier is set, and is empty
        // otherwise.
        if (key != PhysicalKey.None)
        {
            sb.Append(PhysicalKeyToStringConverter.Convert(key));
        }

        return sb.ToString();
    }
}
