using SkiaSharp;

namespace Eltador.IO
{
    /// <summary>
    /// Loads bitmaps and converts formats that SkiaSharp cannot read. Call IsImageFormatUnsupported
    /// first; when it returns true, convert to BGRA32 PNG before loading. LoadImage returns null
    /// and TryLoadImage returns false on failure, so callers must handle a missing bitmap. The path
    /// overload of ConvertToPng writes a new file and returns its path, which differs from the
    /// input path.
    /// </summary>
    public interface IImageLoader
    {
        /// <summary>
        /// Loads an image from the given file path.
        /// </summary>
        /// <param name="filepath">The path to the image file.</param>
        /// <returns>The loaded image or null if the image could not be loaded.</returns>
        SKBitmap? LoadImage(string filepath);

        /// <summary>
        /// Converts the given image to a SkiaSharp compatible BGRA32 PNG format and returns the converted image.
        /// </summary>
        /// <param name="imageData">The original image data.</param>
        /// <returns>The converted image data.</returns>
        byte[] ConvertToPng(byte[] imageData);

        /// <summary>
        /// Converts the given image and saves it as SkiaSharp compatible BGRA32 PNG.
        /// </summary>
        /// <param name="filePath">The file path to the image to convert.</param>
        /// <returns>The new file path and image data of the converted image.</returns>
        (string filePath, byte[] imageData) ConvertToPng(string filePath);

        /// <summary>
        /// Checks if the given image is unsupported which requires conversion.
        /// </summary>
        /// <param name="filePath">The file path to the image to check for format support.</param>
        /// <returns>True if the image format is unsupported; else otherwise.</returns>
        bool IsImageFormatUnsupported(string filePath);

        /// <summary>
        /// Attempts to load the given image file.
        /// </summary>
        /// <param name="filepath">The path to the image file.</param>
        /// <param name="image">If successful holds the loaded image, otherwise <c>null</c>.</param>
        bool TryLoadImage(string filepath, out SKBitmap? image);
    }
}
