using Eltador.Assets.Converter;
using Eltador.FileFormats;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Eltador.Assets
{
  /// <summary>
  /// Contains meta information about an asset. This is similar to the
  /// Eltador-specific MSAD.
  /// </summary>
  [Serializable]
  public class AssetDefinition
  {
    public Guid Id { get; set; }

    public int Revision { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? Category { get; set; }

    public IList<string>? Tags { get; set; } = null;

    public AssetOutline? Outline { get; set; } = null;

    /// <summary>
    /// The language of this asset's content. This does not necessarily
    /// match the system language, e.g. if a specific language version is
    /// not available on the current system.
    /// </summary>
    /// <remarks>
    /// For regional variants of languages there might 'fallback'
    /// languages, e.g. if 'en_US' is active but not available for a given
    /// asset, the asset with language 'en_CA' or 'en_GB' might be active,
    /// e.g. those variants which are known to be relatively 'compatible'.
    /// </remarks>
    /// <example>'en_US', 'de_DE'.</example>
    public string? Language { get; set; }

    [JsonConverter(typeof(Base64ToBitmapImageConverter))]
    public SKBitmap? PreviewImage { get; set; } = null;

    public int ContentProvider { get; set; }

    /// <summary>
    /// Returns if the asset definition is up to date. Meaning that the definition matches the given revision and language.
    /// </summary>
    /// <param name="revision">The revision to check for.</param>
    /// <param name="language">The language to check for.</param>
    /// <returns>True if the definition is up to date. Otherwise false.</returns>
    public bool IsUpToDate(int revision, CultureInfo language)
    {
      // CultureInfo.ToString yields the culture name with a hyphen, for example "en-US".
      var languageString = language.ToString();
      if (Language != null)
      {
        // A stored revision at or above the requested one counts as current. For example, stored 3
        // and requested 2 gives true. The language must match as a whole string in the hyphen form,
        // ignoring case, and no regional fallback is tried here.
        return Revision >= revision && Language.Replace('_', '-').Equals(languageString, StringComparison.InvariantCultureIgnoreCase);
      }
      else if (languageString.Equals("en-US", StringComparison.InvariantCultureIgnoreCase))
      {
        return Revision >= revision;
      }
      return false;
    }
  }
}
