using System.ComponentModel;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// A single setting that allows to read the current value and notifies when the value changes.
    /// </summary>
    public interface ICurrentSingleSetting : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a flag indicating whether the settings is not at default values.
        /// </summary>
        bool CanSetToDefault { get; }

        /// <summary>
        /// Gets and sets a flag indicating whether the setting is locked, meaning it is readonly.
        /// </summary>
        bool IsLocked { get; set; }

        /// <summary>
        /// Sets the setting back to defaults.
        /// </summary>
        /// <returns>True if setting was set to default, false if not.</returns>
        bool SetToDefault();
    }
}
