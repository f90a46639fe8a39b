using System.Diagnostics;
using Eltador.AvaloniaTheme.WindowsInterop;
using Eltador.CustomAssetEditor.Settings;
using Eltador.EltadorSettings.Localization;
using Eltador.Execution;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Starts the external editor as a separate process and allows one instance at a time. It exposes
/// the running state and a task that completes when that process exits.
/// </summary>
public class CustomAssetEditorController : ObservableObject
{
    private readonly IProcessProvider _processProvider;
    private readonly ILanguagesProvider _languagesProvider;
    private readonly ICustomAssetSettingsManager _settingsManager;
    private readonly string _editorPath;

    private IProcessHandle _processHandle;
    private CustomAssetEditorState _state;
    private TaskCompletionSource _taskCompletionSource;
    /// <summary>
    /// Not readonly. The exit handler and SetCustomAssetEditorOutputDirectory replace it so that the
    /// next read loads the settings again.
    /// </summary>
    private Lazy<bool> _isAssetEditorConfigured;

    /// <summary>
    /// Obtains a value indicating whether the custom asset editor is configured, i.e. it has a valid output directory.
    /// </summary>
    public bool IsAssetEditorConfigured => _isAssetEditorConfigured.Value;

    /// <summary>
    /// Obtains the current state of the custom asset editor.
    /// </summary>
    public CustomAssetEditorState State
    {
        get => _state;
        private set => SetProperty(ref _state, value);
    }

    /// <summary>
    /// Guards _processHandle, _taskCompletionSource and State. Launch, exit handling, activation
    /// and close all take this lock.
    /// </summary>
    private readonly object _stateSync = new();

    public CustomAssetEditorController(
        IProcessProvider processProvider,
        IApplicationDirectories applicationDirectories,
        ILanguagesProvider languagesProvider,
        ICustomAssetSettingsManager settingsManager)
    {
        _processProvider = processProvider;
        _languagesProvider = languagesProvider;
        _settingsManager = settingsManager;

        _editorPath = applicationDirectories.CustomAssetEditorLauncherExe;
        // Deferred so the settings are loaded only when the value is first read.
        _isAssetEditorConfigured = new Lazy<bool>(GetIsAssetEditorConfigured);
    }

    private bool GetIsAssetEditorConfigured()
    {
        var outputDirectory = GetCustomAssetEditorOutputDirectory();
        return !string.IsNullOrEmpty(outputDirectory);
    }

    /// <summary>
    /// Launches the asset sources and temporary assets tabs of the Custom Asset Editor.
    /// </summary>
    /// <returns>A task that waits until the current custom asset editor instance exits.</returns>
    public Task LaunchBrowserAreaAsync() => StartCustomAssetEditorWithArgumentsAsync();

    /// <summary>
    /// Launches the Custom Asset Editor in "Create new" mode.
    /// </summary>
    /// <returns>A task that waits until the current custom asset editor instance exits.</returns>
    public Task LaunchCreateNewAsync() => StartCustomAssetEditorWithArgumentsAsync("-CreateNew");

    /// <summary>
    /// Launches the Custom Asset Editor in "Edit asset" mode.
    /// </summary>
    /// <param name="assetId">The id of the asset being edited.</param>
    /// <returns>A task that waits until the current custom asset editor instance exits.</returns>
    public Task EditExistingAssetAsync(Guid assetId) => StartCustomAssetEditorWithArgumentsAsync($"-Asset {assetId}");

    /// <summary>
    /// Launches the batch import functionality the Custom Asset Editor.
    /// </summary>
    /// <returns>A task that waits until the current custom asset editor instance exits.</returns>
    public Task LaunchBatchImportAsync() => StartCustomAssetEditorWithArgumentsAsync("-BatchImport");

    private Task StartCustomAssetEditorWithArgumentsAsync(string arguments = null)
    {
        lock (_stateSync)
        {
            // A second launch while the editor runs throws instead of returning the pending task.
            if (_processHandle is not null) throw new InvalidOperationException("The custom asset editor is already running.");

            // The language always comes first and the mode arguments follow, e.g. "-Language
            // <name> -Asset <guid>". With null arguments only a trailing space follows.
            var arg = $"-Language {_languagesProvider.ActiveLanguage.Name} {arguments}";
            var startInfo = CreateProcessStartInfo(arg);

            _processHandle = _processProvider.Start(startInfo);
            // Set before subscribing so Exited is raised. The returned task completes only from
            // that handler.
            _processHandle.EnableRaisingEvents = true;
            _processHandle.Exited += ProcessHandle_OnExited;

            // Created under the same lock the exit handler takes. An editor that exits immediately
            // still finds this completion source set. Continuations are queued, not run inside the
            // exit handler, so one that launches again waits for the lock and is not undone by it.
            _taskCompletionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            State = CustomAssetEditorState.Running;
            return _taskCompletionSource.Task;
        }
    }

    private ProcessStartInfo CreateProcessStartInfo(string arguments = null)
    {
        if (OperatingSystem.IsMacOS())
        {
            // `open --wait-apps` stays alive until the app quits, so the tracked handle's exit
            // follows the editor's. Everything after --args goes to the editor.
            return new("open", $"--wait-apps \"{_editorPath}\" --args {arguments}");
        }

        return new(_editorPath, arguments);
    }

    private void ProcessHandle_OnExited(object sender, System.EventArgs e)
    {
        lock (_stateSync)
        {
            // The handle is unsubscribed and cleared before the task completes, which lets a new
            // launch pass the running check.
            _processHandle.Exited -= ProcessHandle_OnExited;
            _processHandle = null;
            _taskCompletionSource.SetResult();
            _taskCompletionSource = null;
            State = CustomAssetEditorState.NotRunning;
            // Re-created so IsAssetEditorConfigured reloads the settings on its next read.
            _isAssetEditorConfigured = new Lazy<bool>(GetIsAssetEditorConfigured);
        }
    }

    /// <summary>
    /// Activates the custom asset editor window.
    /// </summary>
    /// <exception cref="InvalidOperationException">The custom asset editor is not running.</exception>
    public void ActivateEditorWindow()
    {
        lock (_stateSync)
        {
            if (State == CustomAssetEditorState.NotRunning)
                throw new InvalidOperationException("Editor is not running.");

            if (OperatingSystem.IsWindows())
            {
                // Restoring before foregrounding brings back a minimized window.
                User32.ShowWindow(_processHandle.MainWindowHandle, User32.CmdShow.SW_RESTORE);
                User32.SetForegroundWindow(_processHandle.MainWindowHandle);
            }
            else if (OperatingSystem.IsMacOS())
            {
                var runningApplication = MacInterop.AppKit.RunningApplication.RunningApplicationsWithBundleIdentifier("com.chaos.eltador.customasseteditor").FirstOrDefault();
                // On macOS the app is found by bundle identifier rather than through the process
                // handle. If none is found, nothing happens; other platforms do nothing at all.
                if (runningApplication is null) return;
                runningApplication.ActivateWithOptions(MacInterop.AppKit.RunningApplication.ActivationOptions.NSApplicationActivateAllWindows |
                    MacInterop.AppKit.RunningApplication.ActivationOptions.NSApplicationActivateIgnoringOtherApps);
            }
        }
    }

    /// <summary>
    /// Returns the custom asset editor output directory.
    /// </summary>
    public string GetCustomAssetEditorOutputDirectory()
    {
        var settings = _settingsManager.Load();
        return settings.OutputDirectory;
    }

    /// <summary>
    /// Sets the asset editor output directory to the provided path.
    /// </summary>
    public void SetCustomAssetEditorOutputDirectory(string outputDirectory)
    {
        // Load, change and save keeps the other settings intact.
        var settings = _settingsManager.Load();
        settings.OutputDirectory = outputDirectory;
        _settingsManager.Save(settings);
        _isAssetEditorConfigured = new Lazy<bool>(GetIsAssetEditorConfigured);
    }

    /// <summary>
    /// Closes the asset editor.
    /// </summary>
    public void Close()
    {
        lock (_stateSync)
        {
            // Does nothing when no editor runs. State and the launch task change only in the exit
            // handler.
            _processHandle?.Close();
        }
    }
}
