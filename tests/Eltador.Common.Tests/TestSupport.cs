using Autofac;
using Avalonia.Threading;
using Eltador.Cad;
using Eltador.FileSystem;
using Eltador.Stubs.Host;
using Eltador.ViewManagement;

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
    public void LogDebug(string message) => Messages.Add(message);
}

/// <summary>The module's container as the stand-in host builds it, with test folders and logger.</summary>
static class Joined
{
    public static IContainer Container(StandInHost stand, string root = "/none", ILogger? log = null) => stand.Build(b =>
    {
        b.RegisterInstance(new TestDirectories(root)).As<IApplicationDirectories>();
        b.RegisterInstance(log ?? new RecordingLogger()).As<ILogger>();
    });

    /// <summary>Starts the renderer and shows a new document in it, as the CAD program reports it.</summary>
    public static InMemoryCadDocument Show(StandInHost stand, string name = "d")
    {
        var document = stand.Cad.OpenDocument(name);
        stand.Renderer.Start();
        stand.Cad.ViewportContext = new(document, null);
        Dispatcher.UIThread.RunJobs();
        return document;
    }

    /// <summary>Exports a new view through the container's view export manager; gives what read saw while it ran.</summary>
    public static async Task<T> DuringViewExport<T>(IContainer c, Func<T> read)
    {
        var (exports, cad, seen) = (c.Resolve<IViewExportManager>(), c.Resolve<InMemoryCadHost>(), new List<T>());
        System.ComponentModel.PropertyChangedEventHandler during = (_, e) => { if (e.PropertyName == nameof(exports.IsExportInProgress) && exports.IsExportInProgress) seen.Add(read()); };
        exports.PropertyChanged += during;
        await exports.ExportViewAsync(cad.AddView(cad.OpenDocument("export"), "v"));
        exports.PropertyChanged -= during;
        return Xunit.Assert.Single(seen);
    }
}
