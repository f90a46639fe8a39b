using System.Globalization;

namespace Eltador.Localization;

/// <summary>
/// Holds the language of the user interface.
/// </summary>
public static class LanguageManager
{
    public static void SetLanguage(CultureInfo culture)
    {
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }
}
