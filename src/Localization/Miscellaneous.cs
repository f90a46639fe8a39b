namespace Eltador.Localization;

/// <summary>
/// English texts of the Miscellaneous strings.
/// </summary>
public static class Miscellaneous
{
    public const string DefaultMode_Title = "Default";
}
