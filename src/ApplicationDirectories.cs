/*
 * Works out every folder and file path the application uses, once, in the constructor, and exposes
 * them as read-only properties. Nothing is created or checked on disk here. Install-relative paths
 * hang off the running program's base directory, and user data off the platform's local and
 * roaming application-data folders. Documents and temporary files go under their own standard
 * folders.
 */
using System.IO;

namespace Eltador;

/// <summary>
/// The application's folders under the platform's standard user folders.
/// </summary>
public sealed class ApplicationDirectories : IApplicationDirectories
{
    public ApplicationDirectories()
    {
        // The local application-data folder is kept whole for ChaosUserData. With "Eltador"
        // appended it becomes LocalUserData, which in turn holds the renderer's writable folder,
        // the logs and the cache.
        var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        RendererRoot = Path.Combine(AppContext.BaseDirectory, "lib");
        RendererBinaries = Path.Combine(RendererRoot, "Bin", "x64");
        RendererTextures = Path.Combine(RendererRoot, "Textures");
        ChaosUserData = local;
        LocalUserData = Path.Combine(local, "Eltador");
        RoamingUserData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Eltador");
        RendererWriteable = Path.Combine(LocalUserData, "Renderer");
        Logs = Path.Combine(LocalUserData, "Logs");
        Cache = Path.Combine(LocalUserData, "Cache");
        UserFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        UserDocuments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Eltador");
        Temporary = Path.Combine(Path.GetTempPath(), "Eltador");
        // Tool names get ".exe" only on Windows, so elsewhere the path names the bare file, e.g.
        // "Eltador.AssetConverterGltf".
        var executable = OperatingSystem.IsWindows() ? ".exe" : "";
        AssetConverterGltfExe = Path.Combine(AppContext.BaseDirectory, "Eltador.AssetConverterGltf" + executable);
        CustomAssetEditorLauncherExe = Path.Combine(AppContext.BaseDirectory, "Eltador.CustomAssetEditor.Launcher" + executable);
        AppSettingsJson = Path.Combine(AppContext.BaseDirectory, "AppSettings.json");
        // User settings sit in an "Eltador" folder of the user profile, not in RoamingUserData or
        // LocalUserData.
        UserSettingsJson = Path.Combine(UserFolder, "Eltador", "UserSettings.json");
    }

    public string RendererRoot { get; }
    public string RendererBinaries { get; }
    public string RendererTextures { get; }
    public string RendererWriteable { get; }
    public string Logs { get; }
    public string LocalUserData { get; }
    public string RoamingUserData { get; }
    public string ChaosUserData { get; }
    public string UserDocuments { get; }
    public string UserFolder { get; }
    public string Temporary { get; }
    public string Cache { get; }
    public string AssetConverterGltfExe { get; }
    public string CustomAssetEditorLauncherExe { get; }
    public string AppSettingsJson { get; }
    public string UserSettingsJson { get; }

    public IEnumerable<string> GetLogsDirectories() => [Logs];
}
