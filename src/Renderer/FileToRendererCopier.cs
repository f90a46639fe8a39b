/*
 * Copies a file for a settings file type through the file system provider and caches the result
 * per type. A repeat request for the same source reuses the earlier copy unless the source has
 * been written since. Only one entry is kept per type, and a new source for that type replaces it.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using System;
using System.Collections.Generic;

namespace Eltador.Renderer
{
	public class FileToRendererCopier
	{
		private readonly IEltadorFileSystemProvider _eltadorFileSystemProvider;
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly Dictionary<SettingsFileType, FileCacheInfo> _fileCache = new();

		public FileToRendererCopier(IEltadorFileSystemProvider eltadorFileSystemProvider, IFileSystemProvider fileSystemProvider)
		{
			_eltadorFileSystemProvider = eltadorFileSystemProvider;
			_fileSystemProvider = fileSystemProvider;
		}

		public bool TryCopyFile(string filename, SettingsFileType fileType, out string resultFile)
		{
			resultFile = string.Empty;

			// A cache hit returns the earlier copy without checking the size or copying again.
			if (TryGetCachedValue(filename, fileType, out var fileCacheInfo))
			{
				resultFile = fileCacheInfo.CopiedFile;
				return true;
			}

			var fileInfo = _fileSystemProvider.GetFileInfo(filename);
			// Empty source files are rejected without a copy.
			if (fileInfo.Length == 0)
			{
				return false;
			}

			var path = _eltadorFileSystemProvider.CopyFileToEltador(filename, fileType);

			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			// Cached only after a successful copy. The source's last write time is taken now and
			// replaces any earlier entry for this type.
			_fileCache[fileType] = new FileCacheInfo(filename, path, _fileSystemProvider);
			resultFile = path;
			return true;
		}

		private struct FileCacheInfo
		{
			public readonly string OriginFile;
			public readonly DateTime LastEdited;
			public readonly string CopiedFile;

			public FileCacheInfo(string originFile, string copiedFile, IFileSystemProvider fileSystemProvider)
			{
				OriginFile = originFile;
				LastEdited = fileSystemProvider.GetLastWriteTime(originFile);
				CopiedFile = copiedFile;
			}
		}

		/// <summary>
		/// Misses when there is no entry for the type, the path differs, or the source was written
		/// after the recorded time.
		/// </summary>
		private bool TryGetCachedValue(string fileName, SettingsFileType fileType, out FileCacheInfo fileCacheInfo)
		{
			if (!_fileCache.TryGetValue(fileType, out fileCacheInfo))
			{
				return false;
			}

			// The comparison is ordinal and case-sensitive, so "C:\a.png" and "c:\a.png" count as
			// different sources.
			if (fileCacheInfo.OriginFile != fileName)
			{
				return false;
			}

			if (_fileSystemProvider.GetLastWriteTime(fileName) > fileCacheInfo.LastEdited)
			{
				return false;
			}

			return true;
		}
	}
}
