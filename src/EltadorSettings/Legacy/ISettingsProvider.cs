namespace Eltador.EltadorSettings.Legacy
{
    /// <summary>
    /// Provides functionality to access legacy settings.
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// Reads the settings from the given file.
        /// </summary>
        /// <param name="filePath">The path to the file that contains the legacy settings.</param>
        /// <returns>A <see cref="SettingsData"/> instance that contains the loaded settings.</returns>
        SettingsData Read(string filePath);
    }
}
