using System;

namespace Eltador.CustomAssetEditor.Settings
{
    /// <summary>
    /// Manages persisted Custom Asset Editor settings; Load falls back to standard settings when
    /// the file is missing, and Save is what raises SettingsSaved.
    /// </summary>
    public interface ICustomAssetSettingsManager
    {
        /// <summary>
        /// Gets a flag indicating whether any Custom Asset Editor settings exists.
        /// </summary>
        bool SettingsExist { get; }

        /// <summary>
        /// An event to notify that Custom Asset Editor settings have been modified. The sender of the event
        /// is the current instance of the manager, the event arguments provide the new settings.
        /// </summary>
        event EventHandler<CustomAssetSettingsSavedEventArgs> SettingsSaved;

        /// <summary>
        /// Loads the settings from disk.
        /// For now with standard settings upon file not found.
        /// </summary>
        CustomAssetSettings Load();

        /// <summary>
        /// Saves the settings.
        /// </summary>
        /// <param name="settings">The settings to save.</param>
        void Save(CustomAssetSettings settings);

        /// <summary>
        /// Checks if the loaded settings fits to the installed software settings.
        /// </summary>
        /// <returns>true if the settings are valid; false otherwise</returns>
        bool Validate();
    }
}
