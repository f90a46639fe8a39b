namespace Eltador;

/// <summary>
/// Provides paths to application resources.
/// </summary>
public interface IApplicationDirectories
{
	/// <summary>
	/// Gets the path of the lib folder.
	/// </summary>
	/// <remarks>
	/// This path is independent of the current architecture.
	/// </remarks>
	string RendererRoot { get; }

	/// <summary>
	/// Gets the path of the lib/Bin/x64 folder.
	/// </summary>
	/// <remarks>
	/// This path is only valid for binaries that are native to x64.
	/// </remarks>
	string RendererBinaries { get; }

	/// <summary>
	/// Gets the path of the lib/Textures folder.
	/// </summary>
	string RendererTextures { get; }

	/// <summary>
	/// Gets the directory in which we can or should write things for the renderer.
	/// </summary>
	string RendererWriteable { get; }

	/// <summary>
	/// Gets the directory in which we should put logs
	/// </summary>
	string Logs { get; }

	/// <summary>
	/// Gets the directory in which application local user data (e.g. thumbnails) should be stored.
	/// This is located in [user]/AppData/Local
	/// </summary>
	/// <remarks>
	/// Use <see cref="LocalUserData"/> if you need local user data. Local user data contains
	/// device-dependant information like thumbnails or document states.
	/// </remarks>
	string LocalUserData { get; }

	/// <summary>
	/// Gets the directory in which application high level user data (e.g. display mode settings) should be stored.
	/// This is located in [user]/AppData/Roaming
	/// </summary>
	/// <remarks>
	/// Use <see cref="RoamingUserData"/> if you need roaming user data.
	/// </remarks>
	string RoamingUserData { get; }

    /// <summary>
    /// Gets the directory in which vendor-wide data should be stored
    /// This is located in [user]/AppData/Local[_devSuffix]
    /// It matches the existing vendor-wide data folder
    /// </summary>
    string ChaosUserData { get; }
    
    /// <summary>
	/// Gets the directory in which user generated content should be stored
	/// </summary>
	string UserDocuments { get; }

    /// <summary>
    /// Gets the current user's folder
    /// </summary>
    string UserFolder { get; }

    /// <summary>
    /// Gets the directory in which temporary objects
    /// (or intermediate results of computations) should be stored.
    /// </summary>
    /// <remarks>
    /// Do NOT assume that temporary objects actually go away once the
    /// application terminates. However, be aware that they will eventually go away.
    /// For example Windows will periodically clean the temporary folder according to
    /// "Datenträgerbereinigung"
    /// </remarks>
    string Temporary { get; }

	/// <summary>
	/// Gets the directory in which temporary objects that may be cached by the
	/// application are to be stored.
	/// </summary>
	/// <remarks>
	/// Objects contained in the cache are considered to have equal lifetime to those stored in
	/// <see cref="Temporary"/> but also need to survive application restarts without changes.
	/// That means that, as an example, objects stored in the cache <b>will not</b> be removed when
	/// starting a new instance of the application. However, they are free to vanish if the cache
	/// gets too full (e.g. because it exceeds a certain size limit or because files are older than a
	/// certain age) or if the resource is unreachable.
    /// Do NOT assume that cached objects actually go away once the
    /// application terminates. However, be aware that they will eventually go away.
    /// For example Windows will periodically clean the temporary folder according to
    /// "Datenträgerbereinigung"
	/// </remarks>
	string Cache { get; }

	/// <summary>
	/// Fully qualified path to Eltador.AssetConverterGltf.exe
	/// </summary>
	string AssetConverterGltfExe { get; }

	/// <summary>
	/// Gets the full path to Eltador.CustomAssetEditor.Launcher.exe
	/// </summary>
	string CustomAssetEditorLauncherExe { get; }

	/// <summary>
	/// Gets the full path to AppSettings.json
	/// </summary>
	string AppSettingsJson { get; }

	/// <summary>
	/// Gets the full path to ~\Eltador\UserSettings.json
	/// </summary>
	string UserSettingsJson { get; }

	/// <summary>
	/// Returns an enumerable all available logs directories.
	/// </summary>
	IEnumerable<string> GetLogsDirectories();
}
