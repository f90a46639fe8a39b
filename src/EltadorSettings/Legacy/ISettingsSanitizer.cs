namespace Eltador.EltadorSettings.Legacy
{
    /// <summary>
    /// Sanitizes loaded legacy settings.
    /// </summary>
    public interface ISettingsSanitizer
    {
        /// <summary>
        /// Sanitizes the given settings data.
        /// </summary>
        /// <param name="data">The settings data to sanitize.</param>
        void Sanitize(SettingsData data);
    }
}
