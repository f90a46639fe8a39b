namespace Eltador;

/// <summary>
/// Allows serialization and deserialization of embedded data. It does not orchestrate nor check the version of the data format.
/// </summary>
/// <typeparam name="TPayload">Stored data type.</typeparam>
public interface IEmbeddedDataSerializer<TPayload>
{
	/// <summary>
	/// Serialize embedded data to payload.
	/// </summary>
	/// <param name="data">Embedded data to be serialized.</param>
	string Serialize(EmbeddedData<TPayload> data);

	/// <summary>
	/// Deserialize embedded data from payload.
	/// </summary>
	/// <param name="jsonSerializedData">Serialized embedded data which will be deserialized.</param>
	EmbeddedData<TPayload> Deserialize(string jsonSerializedData);

	/// <summary>
	/// Extract embedded data name from the serialized data without fully deserializing it.
	/// This method is intended to work well in cases where the remainder of the serialized embedded data is too damaged to be deserialized,
	/// but we still succeeded in deserializing the wrapper type in which the embedded data resides.
	/// </summary>
	/// <param name="jsonSerializedData">The serialized data from which to extract the embedded data name.</param>
	/// <returns>The extracted embedded data name.</returns>
	string ExtractEmbeddedName(string jsonSerializedData);
}
