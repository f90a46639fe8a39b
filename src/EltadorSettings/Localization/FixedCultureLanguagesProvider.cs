/*
 * Pins localization to one culture: the constructor makes it the only supported, active and
 * default language and applies it to LanguageManager, while SetActiveLanguage always throws
 * NotSupportedException.
 */
using System.Globalization;
using Eltador.Localization;

namespace Eltador.EltadorSettings.Localization;

public class FixedCultureLanguagesProvider : ILanguagesProvider
{
    public IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }
    public CultureInfo ActiveLanguage { get; }
    public CultureInfo AssemblyDefaultLanguage { get; }

    public void SetActiveLanguage(string languageCode)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// CultureInfo throws for a code it does not recognize, before any state is set here.
    /// </summary>
    public FixedCultureLanguagesProvider(string languageCode) : this(new CultureInfo(languageCode))
    {
    }
    
    public FixedCultureLanguagesProvider(CultureInfo cultureInfo)
    {
        SupportedLanguages = new List<CultureInfo> { cultureInfo };
        ActiveLanguage = cultureInfo;
        AssemblyDefaultLanguage = cultureInfo;
        LanguageManager.SetLanguage(cultureInfo);
    }
}
