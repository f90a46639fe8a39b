/*
 * Copies user-chosen files into a texture folder under the renderer's writable directory, naming
 * each copy after its settings file type, and deletes every copy it made on Dispose. If a copy
 * fails with an access or I/O error, it retries under a numbered name until three seconds have
 * passed or 100 attempts have been made. Other errors end at once. An empty string means no copy
 * was made.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Eltador.Renderer
{
	public sealed class EltadorFileSystemProvider : IEltadorFileSystemProvider, IDisposable
	{
		private readonly ILogger _logger;
		private readonly IApplicationDirectories _applicationDirectories;
		private readonly IFileSystemProvider _fileSystemProvider;
		/// <summary>
		/// A thread-safe bag of every successful destination, read by Dispose. The same path can
		/// appear more than once if it is copied repeatedly.
		/// </summary>
		private readonly ConcurrentBag<string> _writtenFiles = new();

		public EltadorFileSystemProvider(IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider, ILogger logger)
		{
			_applicationDirectories = applicationDirectories;
			_fileSystemProvider = fileSystemProvider;
			_logger = logger;
		}

		public string CopyFileToEltador(string filePath, SettingsFileType fileType)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return string.Empty;
			}

			var startTime = DateTime.Now;
			const int maxTime = 3;
			var textureDirectory = Path.Combine(_applicationDirectories.RendererWriteable, "Data", "Textures");
			var extension = Path.GetExtension(filePath);
			var fullFileName = string.Empty;
			var retryCounter = 0;
			var suffix = string.Empty;

			do
			{
				// The clock starts only on the first pass, so the three-second limit counts from
				// the first attempt.
				if (retryCounter == 0)
				{
					startTime = DateTime.Now;
				}

				switch (fileType)
				{
					case SettingsFileType.LoadingScreenBackground:
						fullFileName = Path.Combine(textureDirectory, "CustomLoadingScreenBackground" + suffix + extension);
						break;
					case SettingsFileType.UiOverlay:
						fullFileName = Path.Combine(textureDirectory, "CustomUIOverlay" + suffix + extension);
						break;
					case SettingsFileType.Skybox:
						// The skybox name also holds a sign digit and the ten-digit magnitude of
						// the source path's hash, so different sources get different names; a hash
						// of -42 gives "_10000000042".
						var hash = filePath.GetHashCode();
						var hashSuffix = $"_{(hash < 0 ? 1 : 0)}{Math.Abs(hash):0000000000}";
						fullFileName = Path.Combine(textureDirectory, "CustomSkybox" + suffix + hashSuffix + extension);
						break;
					case SettingsFileType.CustomIcon:
						fullFileName = Path.Combine(textureDirectory, "CustomIcon" + suffix + extension);
						break;
				}

				try
				{
					_fileSystemProvider.CreateDirectory(Path.GetDirectoryName(fullFileName));
					// Passing true overwrites an existing file of the same name.
					_fileSystemProvider.Copy(filePath, fullFileName, true);
					_writtenFiles.Add(fullFileName);
					return fullFileName;
				}
				catch (UnauthorizedAccessException u)
				{
					_logger.LogException(u, LogLevel.Error);
				}
				catch (IOException io)
				{
					_logger.LogException(io, LogLevel.Error);
				}
				catch (Exception e)
				{
					// Errors other than access and I/O failures return empty without a retry.
					_logger.LogException(e);
					return string.Empty;
				}

				retryCounter++;
				// The next name gets a counter, for example "CustomIcon(1).png" after the first
				// failure, then "CustomIcon(2).png".
				suffix = $"({retryCounter})";

				// Stops after 100 failed attempts even if time remains.
				if (retryCounter >= 100)
				{
					break;
				}
			}
			while ((DateTime.Now - startTime).TotalSeconds < maxTime);

			return string.Empty;
		}

		public void Dispose()
		{
			foreach (var writtenFile in _writtenFiles)
			{
				// A failed delete is skipped so the remaining files are still removed.
				try
				{
					_fileSystemProvider.Delete(writtenFile);
				}
				catch
				{
					// ignore
				}
			}

			_writtenFiles.Clear();
		}
	}
}
