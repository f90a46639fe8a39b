using System.Collections.Generic;
using System.Globalization;

namespace Eltador.EltadorSettings.Localization;

/// <summary>
/// Provides functionality for loading available languages and the currently active language.
/// </summary>
public interface ILanguagesProvider
{
    /// <summary>
    /// Gets the available languages.
    /// </summary>
    IReadOnlyCollection<CultureInfo> SupportedLanguages { get; }

    /// <summary>
    /// Gets the currently set language.
    /// </summary>
    CultureInfo ActiveLanguage { get; }

    /// <summary>
    /// Gets the language code of built-in language texts.
    /// </summary>
    CultureInfo AssemblyDefaultLanguage { get; }

    /// <summary>
    /// Activates the language represented by the given culture code
    /// </summary>
    /// <param name="languageCode">The culture info code of the language to activate.</param>
    void SetActiveLanguage(string languageCode);
}
