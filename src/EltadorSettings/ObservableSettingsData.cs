using System.ComponentModel;

namespace Eltador.EltadorSettings;

/// <summary>
/// The current settings: one setting object per type, kept for the lifetime of this data, so
/// handlers on a setting stay attached when new settings are loaded into it.
/// </summary>
public class ObservableSettingsData
{
	private readonly SettingsData _data = new();
	private readonly Dictionary<Type, INotifyPropertyChanged> _settings = new();

	/// <summary>
	/// Raised after the value of a setting changed.
	/// </summary>
	public event EventHandler<SettingChangedEventArgs>? SettingChanged;

	public ISetting<TSetting> GetSetting<TSetting>() where TSetting : ISingleValueObject
	{
		if (!_settings.TryGetValue(typeof(TSetting), out var setting))
		{
			_settings[typeof(TSetting)] = setting = new SettingHandle<TSetting>((TSetting)Get(typeof(TSetting)));
		}

		return (ISetting<TSetting>)setting;
	}

	public TValue GetValue<TSetting, TValue>() where TSetting : ISingleValueObject<TValue> => ((TSetting)Get(typeof(TSetting))).Value;

	public void SetValue<TSetting, TValue>(TValue value) where TSetting : ISingleValueObject<TValue> => ((TSetting)Get(typeof(TSetting))).Value = value;

	/// <summary>
	/// Copies of the current values of the scope's settings.
	/// </summary>
	public SettingsProjection GetSettingsProjection(ISet<Type> scope)
	{
		foreach (var type in scope)
		{
			Get(type);
		}

		return SettingsProjector.CreateProjection(_data, scope);
	}

	/// <summary>
	/// Takes over the values of the given settings and returns the types whose value changed.
	/// </summary>
	internal IReadOnlyList<Type> Load(SettingsData settings)
	{
		var changed = new List<Type>();
		foreach (var value in settings.Values)
		{
			var setting = Get(value.GetType());
			if (!Equals(setting.Value, value.Value))
			{
				((ISettingValue)setting).Assign(value.Value);
				changed.Add(value.GetType());
			}
		}

		return changed;
	}

	private ISingleValueObject Get(Type type)
	{
		if (!_data.TryGet(type, out var setting))
		{
			setting = SettingsData.CreateDefault(type);
			setting.PropertyChanged += (_, _) => SettingChanged?.Invoke(this, new SettingChangedEventArgs(type));
			_data.Set(setting);
		}

		return setting;
	}

	/// <summary>
	/// Hands out a setting object and passes its change notifications on as its own.
	/// </summary>
	private sealed class SettingHandle<TSetting> : ISetting<TSetting> where TSetting : ISingleValueObject
	{
		public SettingHandle(TSetting value)
		{
			Value = value;
			value.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
		}

		public TSetting Value { get; }

		public event PropertyChangedEventHandler? PropertyChanged;
	}
}
