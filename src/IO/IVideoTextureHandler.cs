namespace Eltador.IO;

/// <summary>
/// Handles video texture files.
/// </summary>
public interface IVideoTextureHandler
{
    /// <summary>
    /// Validates whether the provided video texture meets specific criteria to be processed in Eltador.
    /// </summary>
    /// <param name="videoTexturePath">The file path of the video texture to validate. Cannot be <c>null</c>.</param>
    bool ValidateVideoTexture(string videoTexturePath);

    /// <summary>
    /// Attempts to generate a thumbnail for the specified video file and saves it to the provided path.
    /// </summary>
    /// <param name="videoTexturePath">The file path of the video texture for which to generate a thumbnail. Cannot be <c>null</c> or empty.</param>
    /// <param name="thumbnailPath">When this method returns, contains the file path of the generated thumbnail if the operation was successful;
    /// otherwise, <c>null</c>.</param>
    /// <returns><c>true</c> if the thumbnail was successfully generated and saved; otherwise, <c>false</c>.</returns>
    bool TryGenerateVideoThumbnail(string videoTexturePath, out string? thumbnailPath);
}
