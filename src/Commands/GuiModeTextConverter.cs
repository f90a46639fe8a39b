/*
 * Maps a GUI mode to the display title shown for it; most titles come from the localized
 * resources.
 */
namespace Eltador.Commands;

public static class GuiModeTextConverter
{
    public static string ConvertToLocalizedText(GuiMode mode)
    {
        string title;
        switch (mode)
        {
            case GuiMode.Bim:
                title = Localization.Bim.ModusTitle;
                break;
            case GuiMode.Collaboration:
                title = Localization.Collaboration.ModusTitle;
                break;
            case GuiMode.AssetLibrary:
                title = Localization.Commands.AssetLibrary_Title;
                break;
            case GuiMode.Default:
                title = Localization.Miscellaneous.DefaultMode_Title;
                break;
            case GuiMode.Restricted:
                // This title is a fixed literal, so it reads the same in every language.
                title = "Restricted";
                break;
            case GuiMode.VideoEditor:
                title = Localization.Commands.VideoEditor_Title;
                break;
            case GuiMode.ViewManagement:
                title = Localization.ViewManagement.ModusTitle;
                break;
            case GuiMode.SiteContext:
                title = Localization.SiteContext.ModusTitle;
                break;
            default:
                // Any mode without a case, including a newly added enum member or an undefined
                // value, throws here, so a new mode needs its own case.
                throw new NotImplementedException();
        }

        return title;
    }
}
