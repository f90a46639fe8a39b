using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorSettings;

/// <summary>
/// A named preset as JSON: {"Name": ..., "Payload": {setting: value, ...}}.
/// </summary>
public class EmbeddedSettingSerializer : IEmbeddedDataSerializer<SettingsData>
{
	public string Serialize(EmbeddedData<SettingsData> data) => JsonConvert.SerializeObject(data);

	public EmbeddedData<SettingsData> Deserialize(string jsonSerializedData) =>
		JsonConvert.DeserializeObject<EmbeddedData<SettingsData>>(jsonSerializedData)!;

	/// <summary>
	/// Objects without a preset payload (other data of the same document, such as view data) are
	/// refused, so the preset providers leave them out.
	/// </summary>
	public string ExtractEmbeddedName(string jsonSerializedData) =>
		JObject.Parse(jsonSerializedData) is var json && json[nameof(EmbeddedData<SettingsData>.Payload)] is JObject
			? json.Value<string>(nameof(EmbeddedData<SettingsData>.Name))!
			: throw new InvalidDataException("The embedded object holds no preset.");
}
