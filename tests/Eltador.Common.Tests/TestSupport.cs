using Eltador.FileSystem;

// Dispatcher.UIThread is one queue for the whole process: test classes that run its jobs must not run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Eltador.Common.Tests;

/// <summary>A fresh temporary folder per test, deleted afterwards.</summary>
public abstract class TempDirTest : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("eltador-tests-").FullName;
    protected readonly FileSystemProvider Fs = new();

    protected string P(params string[] parts) => Path.Combine([Dir, .. parts]);

    public void Dispose() => Directory.Delete(Dir, true);
}

/// <summary>Every folder under root; logs folders as given.</summary>
public sealed class TestDirectories(string root, params string[] logs) : IApplicationDirectories
{
    public string LocalUserData => Path.Combine(root, "local");
    public IEnumerable<string> GetLogsDirectories() => logs;
    public string RendererRoot => root;
    public string RendererBinaries => root;
    public string RendererTextures => root;
    public string RendererWriteable => root;
    public string Logs => root;
    public string RoamingUserData => root;
    public string ChaosUserData => root;
    public string UserDocuments => root;
    public string UserFolder => root;
    public string Temporary => root;
    public string Cache => root;
    public string AssetConverterGltfExe => root;
    public string CustomAssetEditorLauncherExe => root;
    public string AppSettingsJson => root;
    public string UserSettingsJson => Path.Combine(root, "UserSettings.json");
}

/// <summary>Records the messages logged.</summary>
public sealed class RecordingLogger : ILogger
{
    public List<string> Messages { get; } = [];
    public void LogException(Exception exception, LogLevel level = LogLevel.Error) => Messages.Add(exception.Message);
    public void LogException(Exception exception, string message, LogLevel level = LogLevel.Error) => Messages.Add(message);
    public void LogError(string message) => Messages.Add(message);
    public void LogWarning(string message) => Messages.Add(message);
    public void LogInformation(string message) => Messages.Add(message);
    public void LogDebug(string message) => Messages.Add(message);
}
