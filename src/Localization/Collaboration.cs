namespace Eltador.Localization;

/// <summary>
/// English texts of the Collaboration strings.
/// </summary>
public static class Collaboration
{
    public const string ModusTitle = "Collaboration";
}
