using System.IO;

namespace Eltador.Assets
{
  public class AssetEnvironment
  {
    public AssetEnvironment(IApplicationDirectories applicationDirectories)
    {
      UserSettingsDirectory = applicationDirectories.LocalUserData;
      // Metadata and package data share one "Assets" root under the cache directory, not under the
      // user data directory.
      var assetRootDirectory = Path.Combine(applicationDirectories.Cache, "Assets");
      MetaDataDirectory = Path.Combine(assetRootDirectory, "Meta");
      PackageDataDirectory = Path.Combine(assetRootDirectory, "Data");
    }

    /// <summary>
    /// Path to the directory the Eltador user settings can be written to.
    /// This is used to retrieve the preferences.json in which the offline
    /// directory is stored.
    /// </summary>
    public string UserSettingsDirectory { get; }

    public string MetaDataDirectory { get; }

    public string PackageDataDirectory { get; }
  }
}
