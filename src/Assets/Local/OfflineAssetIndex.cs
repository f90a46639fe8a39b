using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;

namespace Eltador.Assets.Local;

/// <summary>
/// The index of the legacy offline asset library, a copy of the server's assets on disk in the folder
/// of the <see cref="OfflineAssetsDirectory"/> setting.
/// </summary>
public sealed class OfflineAssetIndex(ISettingsDataProvider settingsDataProvider, AssetDefinitionParser parser, IFileSystemProvider fileSystemProvider, ILogger logger)
    : FolderAssetIndex<OfflineAssetsDirectory>(settingsDataProvider, Cad.Assets.AssetSourceType.REMOTE, parser, fileSystemProvider, logger);
