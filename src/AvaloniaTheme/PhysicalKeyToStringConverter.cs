/*
 * Turns a physical key into its label: modifier pairs get fixed words, Alt and Meta chosen by
 * platform, other keys their enum name without a leading "Key" or "Digit".
 */
using Avalonia.Input;

namespace Eltador.AvaloniaTheme;

/// <summary>
/// The text of a physical key as shown to the user, e.g. "Ctrl", "A", "5", "F5".
/// </summary>
public static class PhysicalKeyToStringConverter
{
    public static string Convert(PhysicalKey key)
    {
        switch (key)
        {
            case PhysicalKey.ControlLeft or PhysicalKey.ControlRight:
                return "Ctrl";
            case PhysicalKey.AltLeft or PhysicalKey.AltRight:
                return OperatingSystem.IsMacOS() ? "Option" : "Alt";
            case PhysicalKey.ShiftLeft or PhysicalKey.ShiftRight:
                return "Shift";
            case PhysicalKey.MetaLeft or PhysicalKey.MetaRight:
                return OperatingSystem.IsMacOS() ? "Cmd" : "Win";
        }

        var name = key.ToString();
        foreach (var prefix in new[] { "Key", "Digit" })
        {
            // The length check keeps a name equal to the prefix whole; KeyA gives "A", Digit5 "5",
            // F5 stays "F5".
            if (name.Length > prefix.Length && name.StartsWith(prefix)) return name[prefix.Length..];
        }

        return name;
    }
}
