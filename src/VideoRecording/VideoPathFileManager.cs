/*
 * Saves and loads the video path of a CAD document to and from a file, and remembers the last file
 * used under one project-settings key that both operations share. Saving writes the stored path
 * bytes for the document and marks that path clean. Loading is allowed only while video capture is
 * available and the GUI is in video editor mode; it then hands the file bytes to the capture
 * state.
 */
using System;
using System.IO;
using Eltador.Cad.Documents;
using Eltador.FileSystem;
using Eltador.Localization;
using Eltador.Renderer;

namespace Eltador.VideoRecording;

public sealed class VideoPathFileManager
{
	private readonly VideoCaptureState _videoCaptureState;

	private readonly IFileSystemProvider _fileSystemProvider;

	private readonly IProjectSettings _projectSettings;

	private readonly IApplicationState _applicationState;

	public bool CanLoadPath
	{
		get
		{
			if (_videoCaptureState.IsAvailable)
			{
				return _applicationState.GuiMode == GuiMode.VideoEditor;
			}
			return false;
		}
	}

	/// <summary>
	/// Falls back to a default file name when no last-used path has been stored.
	/// </summary>
	public string LastUsedFilePath => _projectSettings.GetLastUsedPath("VideoPathFileManager") ?? "Eltador_VideoPath.xml";

	public VideoPathFileManager(VideoCaptureState videoCaptureState, IFileSystemProvider fileSystemProvider, IProjectSettings projectSettings, IApplicationState applicationState)
	{
		_videoCaptureState = videoCaptureState;
		_fileSystemProvider = fileSystemProvider;
		_projectSettings = projectSettings;
		_applicationState = applicationState;
	}

	public void SavePath(ICadDocument? document, string videoPathFilename)
	{
		// A null document and a document with no recorded path both fail with the same message.
		if (document == null || !_videoCaptureState.VideoPaths.TryGetValue(document, out var videoPath))
		{
			throw new InvalidOperationException(Eltador.Localization.Commands.VideoSavePath_Error_NoPath_Body);
		}
		// The last-used path is recorded before the write, so it changes even if the write then
		// throws.
		_projectSettings.SetLastUsedPath("VideoPathFileManager", videoPathFilename);
		_fileSystemProvider.WriteAllBytes(videoPathFilename, videoPath.Data);
		videoPath.State = VideoPathState.Clean;
	}

	public void LoadPath(ICadDocument? targetDocument, string? videoPathFilename)
	{
		if (!CanLoadPath)
		{
			throw new InvalidOperationException(string.Format(Eltador.Localization.Commands.Shared_Error_InvalidOperation_Body, Eltador.Localization.Commands.VideoLoadPath_Title));
		}
		// A null or empty file name makes the call a no-op once the availability check has passed.
		if (!string.IsNullOrEmpty(videoPathFilename))
		{
			_projectSettings.SetLastUsedPath("VideoPathFileManager", videoPathFilename);
			byte[] data = _fileSystemProvider.ReadAllBytes(videoPathFilename);
			// Only failures while applying the data are wrapped with the file name. A read failure
			// above propagates unchanged.
			try
			{
				_videoCaptureState.LoadVideoPath(targetDocument, data);
			}
			catch (Exception inner)
			{
				throw new InvalidOperationException(string.Format(Eltador.Localization.Commands.VideoLoadPath_Error_InvalidPath, Path.GetFileName(videoPathFilename)), inner);
			}
		}
	}
}
