using System;
using System.Threading.Tasks;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// Provides access to embedded settings data.
    /// </summary>
    public interface IEmbeddedSettingsProvider : IEmbeddedDataProvider<SettingsData>
    {
        /// <summary>
        /// Gets the current settings preset id.
        /// </summary>
        Guid ActivePresetId { get; }

        /// <summary>
        /// Sets the <see cref="ActivePresetId"/> value.
        /// </summary>
        Task SetActivePresetIdAsync(Guid value);

        /// <summary>
        /// Gets the settings data for the given ID.
        /// </summary>
        bool TryGetSettingsData(Guid guid, out SettingsData settingsData);

        /// <summary>
        /// Gets the name of a provider composed by its id.
        /// </summary>
        string PresetName(Guid id);
    }
}
