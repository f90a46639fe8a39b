namespace Eltador.EltadorViews
{
    /// <summary>
    /// Provides functionality to serialize or deserialize view data to be stored as host application data.
    /// </summary>
    public interface IEltadorViewsSerializer
    {
        /// <summary>
        /// Serializes the given Eltador View data into the string form, it is serialized.
        /// </summary>
        /// <param name="viewData">The data to serialize.</param>
        /// <returns>The serialized data as string.</returns>
        string Serialize(EltadorViewData viewData);

        /// <summary>
        /// Deserialized the given serialized view data.
        /// </summary>
        /// <param name="data">The string form of the data.</param>
        /// <returns>The deserialized Eltador View data.</returns>
        EltadorViewData Deserialize(string data);
    }
}
