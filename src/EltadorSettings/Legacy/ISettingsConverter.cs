namespace Eltador.EltadorSettings.Legacy
{
    /// <summary>
    /// Provides settings converting from / to serialized form and the deserialized state of the legacy settings file.
    /// </summary>
    public interface ISettingsConverter
    {
        /// <summary>
        /// Converts the given serializable settings data into deserialized that can be used within local environment.
        /// </summary>
        /// <param name="content">The serializable settings data to convert.</param>
        /// <returns>The deserialized data of the given settings data.</returns>
        byte[] ConvertToDeserializableState(byte[] content);

        /// <summary>
        /// Converts the given deserialized data within local environment into serializable settings data.
        /// </summary>
        /// <param name="content">The data to convert.</param>
        /// <returns>The converted serializable data.</returns>
        byte[] ConvertToSerializableState(byte[] content);
    }
}
