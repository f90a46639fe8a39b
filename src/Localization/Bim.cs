namespace Eltador.Localization;

/// <summary>
/// English texts of the Bim strings.
/// </summary>
public static class Bim
{
    public const string ModusTitle = "BIM";
}
