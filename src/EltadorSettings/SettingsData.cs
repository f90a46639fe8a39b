using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorSettings;

/// <summary>
/// A bag of setting values keyed by setting type (the classes of <see cref="Setting"/>); a type it
/// does not hold reads as that setting's default. Serialized to JSON as one property per setting,
/// named after its class.
/// </summary>
[JsonConverter(typeof(SettingsDataJsonConverter))]
public class SettingsData
{
	/// <summary>
	/// Every setting class, by name.
	/// </summary>
	internal static readonly IReadOnlyDictionary<string, Type> SettingTypes = typeof(SettingsData).Assembly.GetTypes()
		.Where(t => t.Namespace == "Eltador.EltadorSettings.Setting" && typeof(ISettingValue).IsAssignableFrom(t) && !t.IsAbstract)
		.ToDictionary(t => t.Name);

	private readonly Dictionary<Type, ISingleValueObject> _values = new();

	/// <summary>
	/// The setting values this data holds.
	/// </summary>
	public IReadOnlyCollection<ISingleValueObject> Values => _values.Values;

	/// <summary>
	/// Stores the value under its setting type, replacing the one held before.
	/// </summary>
	public void Set(ISingleValueObject value) => _values[value.GetType()] = value;

	public bool TryGet(Type settingType, out ISingleValueObject value) => _values.TryGetValue(settingType, out value!);

	/// <summary>
	/// The held value of the setting type, else a new setting at its default.
	/// </summary>
	public ISingleValueObject Get(Type settingType) => TryGet(settingType, out var value) ? value : CreateDefault(settingType);

	public TSetting Get<TSetting>() where TSetting : ISingleValueObject => (TSetting)Get(typeof(TSetting));

	internal static ISingleValueObject CreateDefault(Type settingType) => (ISingleValueObject)Activator.CreateInstance(settingType)!;

	internal static ISingleValueObject Copy(ISingleValueObject value)
	{
		var copy = (ISettingValue)CreateDefault(value.GetType());
		copy.Assign(value.Value);
		return copy;
	}

	private sealed class SettingsDataJsonConverter : JsonConverter<SettingsData>
	{
		public override void WriteJson(JsonWriter writer, SettingsData? value, JsonSerializer serializer)
		{
			var json = new JObject();
			foreach (var setting in value!.Values)
			{
				json[setting.GetType().Name] = setting.Value is null ? JValue.CreateNull() : JToken.FromObject(setting.Value, serializer);
			}

			json.WriteTo(writer);
		}

		/// <summary>
		/// Properties that name no setting class are skipped.
		/// </summary>
		public override SettingsData ReadJson(JsonReader reader, Type objectType, SettingsData? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			var data = new SettingsData();
			foreach (var property in JObject.Load(reader).Properties())
			{
				if (SettingTypes.TryGetValue(property.Name, out var type))
				{
					var setting = (ISettingValue)CreateDefault(type);
					setting.Assign(property.Value.ToObject(setting.ValueType, serializer));
					data.Set(setting);
				}
			}

			return data;
		}
	}
}
