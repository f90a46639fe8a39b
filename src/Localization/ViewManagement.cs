namespace Eltador.Localization;

/// <summary>
/// English texts of the ViewManagement strings.
/// </summary>
public static class ViewManagement
{
    public const string ModusTitle = "View Management";
}
