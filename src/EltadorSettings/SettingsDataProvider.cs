using System.IO;
using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.EltadorSettings;

/// <summary>
/// Holds the current settings, starting from the user's profile, which it keeps in
/// <see cref="IApplicationDirectories.UserSettingsJson"/>; a setting the profile lacks starts at its default.
/// </summary>
public class SettingsDataProvider : ISettingsDataProvider
{
	private readonly IApplicationDirectories _directories;
	private readonly IFileSystemProvider _fileSystemProvider;
	private bool _isLoading;

	public SettingsDataProvider(IApplicationDirectories directories, IFileSystemProvider fileSystemProvider)
	{
		_directories = directories;
		_fileSystemProvider = fileSystemProvider;
		// A setting written directly (not loaded) is the user's change.
		CurrentSettingsData.SettingChanged += (_, e) =>
		{
			if (!_isLoading)
			{
				SettingsDataChanged?.Invoke(this, new SettingsChangedEventArgs(SettingsChangeType.User, [e.SettingType]));
			}
		};
		LoadSettings(SettingsChangeType.Automated, RetrieveUserProfileSettings());
	}

	public ObservableSettingsData CurrentSettingsData { get; } = new();

	public event EventHandler<SettingsChangedEventArgs>? SettingsDataChanged;

	public void LoadDefaults(ISet<Type> settingsScope) => LoadSettings(SettingsChangeType.User, new SettingsData(), settingsScope);

	/// <summary>
	/// With a scope, each setting of the scope takes the given value or its default, and the others
	/// stay; without one, the given values are taken over.
	/// </summary>
	public void LoadSettings(SettingsChangeType changeType, SettingsData settings, ISet<Type>? settingsScope = null)
	{
		_isLoading = true;
		IReadOnlyList<Type> changed;
		try
		{
			changed = CurrentSettingsData.Load(settingsScope == null ? settings : SettingsProjector.CreateProjection(settings, settingsScope).SettingsData);
		}
		finally
		{
			_isLoading = false;
		}

		SettingsDataChanged?.Invoke(this, new SettingsChangedEventArgs(changeType, changed));
	}

	/// <summary>
	/// The settings saved in the user's profile; empty when nothing was saved yet.
	/// </summary>
	public SettingsData RetrieveUserProfileSettings()
	{
		var file = _directories.UserSettingsJson;
		return _fileSystemProvider.Exists(file) ? JsonConvert.DeserializeObject<SettingsData>(_fileSystemProvider.ReadAllText(file))! : new SettingsData();
	}

	/// <summary>
	/// Writes every current setting into the user's profile.
	/// </summary>
	public void SaveGeneralSettings()
	{
		var file = _directories.UserSettingsJson;
		_fileSystemProvider.CreateDirectory(Path.GetDirectoryName(file));
		var settings = CurrentSettingsData.GetSettingsProjection(SettingsData.SettingTypes.Values.ToHashSet()).SettingsData;
		_fileSystemProvider.WriteAllText(file, JsonConvert.SerializeObject(settings, Formatting.Indented));
	}
}
