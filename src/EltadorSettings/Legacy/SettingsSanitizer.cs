/*
 * Checks the four optional custom files in the settings (icon, skybox, loading screen and UI
 * overlay). For each enabled file that has no cached bytes, it tries to read the file named by its
 * path through the file-system provider, and ignores IO and access errors. If no content is
 * available afterwards, the feature is switched off. After Sanitize, each of these flags is set
 * only when its content is cached.
 */
using System;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.EltadorSettings.Legacy
{
	public class SettingsSanitizer : ISettingsSanitizer
	{
		private readonly IFileSystemProvider _fileSystemProvider;

		public SettingsSanitizer(IFileSystemProvider fileSystemProvider)
		{
			_fileSystemProvider = fileSystemProvider;
		}

		public void Sanitize(SettingsData data)
		{
			SanitizeFile(ref data.CustomIconEnabled, ref data.CustomIconFile, ref data.CustomIconFileContent);
			SanitizeFile(ref data.SkyboxFromFile, ref data.SkyboxFile, ref data.SkyboxFileContent);

			SanitizeFile(ref data.CustomLoadingScreenEnabled, ref data.CustomLoadingScreenFile, ref data.CustomLoadingScreenFileContent);
			SanitizeFile(ref data.CustomUiOverlayEnabled, ref data.CustomUiOverlayFile, ref data.CustomUiOverlayFileContent);
		}

		private void SanitizeFile(ref bool isEnabled, ref string file, ref byte[] fileCache)
		{
			if (isEnabled)
			{
				// A null or empty path skips the read, which falls through to disabling the
				// feature.
				if (fileCache == null && !string.IsNullOrEmpty(file))
				{
					try
					{
						fileCache = _fileSystemProvider.ReadAllBytes(file);
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}

				if (fileCache == null)
					isEnabled = false;
			}
		}
	}
}
