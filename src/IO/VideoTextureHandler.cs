/*
 * Asks the renderer's utilities API, inside a disposable API scope, whether a video can be used as
 * a texture, and has it render a thumbnail image for the video. Thumbnails are written to the
 * temporary folder and queued for later deletion. Any failure, including a missing API, gives
 * false.
 */
using System;
using System.IO;
using Eltador.FileSystem;
using Eltador.RendererApi;

namespace Eltador.IO;

public class VideoTextureHandler : IVideoTextureHandler {
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IDeletionQueue _deletionQueue;
    private readonly ILogger _logger;

    public VideoTextureHandler(IEltadorInstance eltadorInstance, IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger) {
        _eltadorInstance = eltadorInstance;
        _fileSystemProvider = fileSystemProvider;
        _deletionQueue = deletionQueue;
        _logger = logger;
    }

    public bool ValidateVideoTexture(string videoTexturePath) {
        using var api = _eltadorInstance.BeginApiScope();
        if (api.TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi)) {
            // Only VideoIsValid counts as supported; every other check result is false.
            return utilitiesApi.CheckVideoTextureSupport(videoTexturePath) == VideoCheckResult.VideoIsValid;
        }
        return false;
    }

    public bool TryGenerateVideoThumbnail(string videoTexturePath, out string thumbnailPath) {
        using var api = _eltadorInstance.BeginApiScope();
        try {
            if (api.TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi)) {
                // The name comes from the video's file name only. For example, clip.mp4 becomes
                // clip_thumbnail.jpg, so videos sharing a file name map to the same path.
                thumbnailPath = Path.Combine(TempPath.GetTempPath(), Path.GetFileNameWithoutExtension(videoTexturePath) + "_thumbnail.jpg");
                // Removed beforehand so a file from an earlier run cannot remain at the path if
                // generation fails.
                if (_fileSystemProvider.Exists(thumbnailPath)) {
                    _fileSystemProvider.Delete(thumbnailPath);
                }
                if (utilitiesApi.TryGenerateVideoThumbnail(videoTexturePath, thumbnailPath)) {
                    // Only successfully generated thumbnails are queued for deletion, and the
                    // caller receives the path.
                    _deletionQueue.AddFileDeletion(thumbnailPath);
                    return true;
                }
            }
        } catch (Exception ex) {
            _logger.LogException(ex);
        }
        // Reached when the API is missing, generation fails or an exception was logged. The out
        // path is then null.
        thumbnailPath = null;
        return false;
    }
}
