using System;
using System.Collections.Generic;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Provides access to general plug-in settings.
    /// </summary>
    public interface ISettingsDataProvider
    {
        /// <summary>
        /// Provides the current settings snapshot.
        /// </summary>
        ObservableSettingsData CurrentSettingsData { get; }

        /// <summary>
        /// Raised if the <see cref="CurrentSettingsData"/> value changed.
        /// </summary>
        event EventHandler<SettingsChangedEventArgs> SettingsDataChanged;

        /// <summary>
        /// Loads default settings and applies it to the plugin and the renderer.
        /// </summary>
        /// <param name="settingsScope">See <see cref="LoadSettings"/></param>
        void LoadDefaults(ISet<Type> settingsScope);

        /// <summary>
        /// Loads the settings.
        /// </summary>
        /// <param name="changeType">The change type that caused to load the settings.</param>
        /// <param name="settings">The new settings to load.</param>
        /// <param name="settingsScope">The scope to constrain the settings to load.</param>
        void LoadSettings(SettingsChangeType changeType, SettingsData settings, ISet<Type>? settingsScope = null);

        /// <summary>
        /// Retrieves the user profile settings from global plugin-level settings.
        /// </summary>
        SettingsData RetrieveUserProfileSettings();

        /// <summary>
        /// Save the general settings.
        /// </summary>
        void SaveGeneralSettings();
    }
}
