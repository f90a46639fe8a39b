namespace Eltador.Localization;

/// <summary>
/// English texts of the SiteContext strings.
/// </summary>
public static class SiteContext
{
    public const string ModusTitle = "Site Context";
}
