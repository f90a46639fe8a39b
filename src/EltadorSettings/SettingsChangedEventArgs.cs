namespace Eltador.EltadorSettings;

/// <summary>
/// Tells what caused a settings load and which settings changed their value.
/// </summary>
public class SettingsChangedEventArgs(SettingsChangeType changeType, IEnumerable<Type> changedSettings) : EventArgs
{
	public SettingsChangeType ChangeType { get; } = changeType;

	public IEnumerable<Type> ChangedSettings { get; } = changedSettings;
}

/// <summary>
/// Tells which setting changed its value.
/// </summary>
public class SettingChangedEventArgs(Type settingType) : EventArgs
{
	public Type SettingType { get; } = settingType;
}
