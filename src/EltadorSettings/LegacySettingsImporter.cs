using System.Reflection;
using Eltador.EltadorSettings.Legacy;

namespace Eltador.EltadorSettings;

/// <summary>
/// Reads a legacy settings file and gives each of its fields to the setting class of the same name;
/// the cached file bytes have no setting and stay behind.
/// </summary>
public class LegacySettingsImporter : ILegacySettingsImporter
{
	private readonly ISettingsProvider _settingsProvider;

	public LegacySettingsImporter(ISettingsProvider settingsProvider)
	{
		_settingsProvider = settingsProvider;
	}

	public SettingsData Import(string filePath)
	{
		var legacy = _settingsProvider.Read(filePath);
		var settings = new SettingsData();
		foreach (var field in typeof(Legacy.SettingsData).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (SettingsData.SettingTypes.TryGetValue(field.Name, out var type))
			{
				var setting = (ISettingValue)SettingsData.CreateDefault(type);
				setting.Assign(field.GetValue(legacy));
				settings.Set(setting);
			}
		}

		return settings;
	}
}
