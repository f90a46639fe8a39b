namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Imports legacy settings files.
    /// </summary>
    public interface ILegacySettingsImporter
    {
        /// <summary>
        /// Imports the given legacy settings file and converts it to current <see cref="SettingsData"/>.
        /// </summary>
        SettingsData Import(string filePath);
    }
}
