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

	public string ExtractEmbeddedName(string jsonSerializedData) =>
		JObject.Parse(jsonSerializedData).Value<string>(nameof(EmbeddedData<SettingsData>.Name))!;
}
