namespace Eltador.Materials.Library;

public class MaterialEnvironment
{
    public MaterialEnvironment(IApplicationDirectories applicationDirectories)
    {
        UserSettingsDirectory = applicationDirectories.LocalUserData;
    }

    /// <summary>
    /// Path to the directory the material user settings are written to.
    /// </summary>
    public string UserSettingsDirectory { get; }
}
