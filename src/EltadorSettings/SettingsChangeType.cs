namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Describes what caused a settings change.
    /// </summary>
    public enum SettingsChangeType
    {
        /// <summary>
        /// Values are explicit so a stored or compared change type stays stable.
        /// </summary>
        User = 0,
        Automated = 1,
        PresetLoad = 2,
        DocumentLoad = 3,
    }
}
