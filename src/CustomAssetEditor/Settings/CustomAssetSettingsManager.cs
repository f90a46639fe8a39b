/*
 * Stores the Custom Asset Editor's project and output directories as a JSON file in the local user
 * data directory. Load returns a fresh default settings object when the file is missing or cannot
 * be read or parsed, so callers always get an instance. Save writes the given object and then
 * raises SettingsSaved with that same instance. Validate reads the file again and checks that both
 * directories exist.
 */
using System;
using System.IO;
using Eltador.FileSystem;
using Newtonsoft.Json.Linq;

namespace Eltador.CustomAssetEditor.Settings;

public class CustomAssetSettings : ObservableObject
{
    /// <summary>
    /// The property names passed to SetProperty come from nameof, so renaming a property keeps them
    /// in step.
    /// </summary>
    private const string NAME_PROJECT_DIRECTORY = nameof(ProjectDirectory);
    private const string NAME_OUTPUT_DIRECTORY = nameof(OutputDirectory);

    private string _projectDirectory = null!;
    private string _outputDirectory = null!;

    /// <summary>
    /// The directory where the files (CAD, etc.) are located.
    /// </summary>
    public string ProjectDirectory
    {
        get => _projectDirectory;
        set => SetProperty(ref _projectDirectory, value, NAME_PROJECT_DIRECTORY);
    }

    /// <summary>
    /// The output directory for the converted files.
    /// </summary>
    public string OutputDirectory
    {
        get => _outputDirectory;
        set => SetProperty(ref _outputDirectory, value, NAME_OUTPUT_DIRECTORY);
    }

    /// <summary>
    /// A copy of both directories: the clone shares no mutable state, and no SettingsSaved or
    /// property-changed subscriptions carry over.
    /// </summary>
    public CustomAssetSettings Clone() => new() { ProjectDirectory = ProjectDirectory, OutputDirectory = OutputDirectory };
}

public class CustomAssetSettingsManager : ICustomAssetSettingsManager
{
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly string _settingsPath;

    public bool SettingsExist => _fileSystemProvider.Exists(_settingsPath);

    public event EventHandler<CustomAssetSettingsSavedEventArgs>? SettingsSaved;

    public CustomAssetSettingsManager(IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories)
    {
        _fileSystemProvider = fileSystemProvider;

        _settingsPath = Path.Combine(applicationDirectories.LocalUserData, "CustomAssetEditorSettings.json");
    }

    public CustomAssetSettings Load()
    {
        if (!SettingsExist)
            return new CustomAssetSettings();

        try
        {
            // Any exception from reading, parsing or converting goes to the catch below and yields
            // defaults, whose directories are null.
            return JObject.Parse(_fileSystemProvider.ReadAllText(_settingsPath)).ToObject<CustomAssetSettings>()!;
        }
        catch
        {
            return new CustomAssetSettings();
        }
    }

    public void Save(CustomAssetSettings settings)
    {
        _fileSystemProvider.WriteAllText(_settingsPath, JObject.FromObject(settings).ToString());

        // The event runs only after the write returns, and it carries the caller's own instance,
        // not a copy.
        SettingsSaved?.Invoke(this, new CustomAssetSettingsSavedEventArgs(settings));
    }

    public bool Validate()
    {
        if (!SettingsExist)
            return false;

        // Reloads from disk instead of using an instance already held, so edits that were not
        // saved are not validated.
        var settings = Load();
        return _fileSystemProvider.DirectoryExists(settings.ProjectDirectory) && _fileSystemProvider.DirectoryExists(settings.OutputDirectory);
    }
}

public class CustomAssetSettingsSavedEventArgs : EventArgs
{
    public CustomAssetSettings Settings { get; }
    public CustomAssetSettingsSavedEventArgs(CustomAssetSettings settings)
    {
        Settings = settings;
    }
}
