namespace Eltador.Settings
{
    /// <summary>
    /// Represents settings provider that loads deployment settings of Eltador.
    /// </summary>
    public interface IDeploymentSettingsProvider
    {
        /// <summary>
        /// Gets the preferred installer language.
        /// </summary>
        string? InstallerLanguage { get; }

        /// <summary>
        /// Gets a flag indicating whether the following startup dialogs are pre-accepted or automatically applied:
        /// The startup dialogs regarding the setting 'Features' from Import de/activation wizard.
        /// </summary>
        bool SuppressFirstStepsWindow { get; }

        /// <summary>
        /// Gets a flag indicating whether the following startup dialogs are pre-accepted or automatically applied:
        /// The startup dialogs regarding the plugin preference 'Graphics Driver Warning:'.
        /// </summary>
        bool SuppressGraphicsDriverWarning { get; }

        /// <summary>
        /// Gets a flag indicating whether the following startup dialogs are pre-accepted or automatically applied:
        /// The startup dialogs regarding the plugin preference 'Show Update Notifications'.
        /// </summary>
        bool SuppressUpdateNotifications { get; }
    }
}
