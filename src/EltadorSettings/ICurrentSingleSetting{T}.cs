namespace Eltador.EltadorSettings
{
    /// <summary>
    /// SerializedValue is what is written to SettingsData, while ActiveValue is the value in use;
    /// the two may differ.
    /// </summary>
    public interface ICurrentSingleSetting<T> : ICurrentSingleSetting
    {
        /// <summary>
        /// Implementation to set and get the serialized values to store in the SettingsData.
        /// </summary>
        T SerializedValue { get; set; }

        /// <summary>
        /// Current value.
        /// </summary>
        T ActiveValue { get; set; }
    }
}
