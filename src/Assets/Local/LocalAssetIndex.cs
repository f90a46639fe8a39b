using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;

namespace Eltador.Assets.Local;

/// <summary>
/// The index of the user's own assets in the folder of the <see cref="LocalAssetsDirectory"/> setting.
/// </summary>
public sealed class LocalAssetIndex(ISettingsDataProvider settingsDataProvider, AssetDefinitionParser parser, IFileSystemProvider fileSystemProvider, ILogger logger)
    : FolderAssetIndex<LocalAssetsDirectory>(settingsDataProvider, Cad.Assets.AssetSourceType.LOCAL, parser, fileSystemProvider, logger);
