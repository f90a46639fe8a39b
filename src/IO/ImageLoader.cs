/*
 * Loads images into SkiaSharp bitmaps. Formats listed in UnsupportedFileExtensions are first
 * converted to PNG through the renderer's utilities API. LoadImage decodes other files straight
 * from the path. For listed extensions, it reads the whole file into memory, converts it with
 * ConvertToPng and decodes the PNG bytes. TryLoadImage wraps this with an existence check and
 * exception logging. The string overload of ConvertToPng also writes the converted PNG into a
 * fresh temporary folder.
 */
using System;
using System.Linq;
using System.IO;
using Eltador.FileSystem;
using Eltador.RendererApi;
using SkiaSharp;

namespace Eltador.IO;

public class ImageLoader : IImageLoader {
    private readonly IEltadorInstance _instance;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly ILogger _logger;

    public ImageLoader(IEltadorInstance instance, IFileSystemProvider fileSystemProvider, IApplicationDirectories applicationDirectories, ILogger logger) {
        _instance = instance;
        _fileSystemProvider = fileSystemProvider;
        _applicationDirectories = applicationDirectories;
        _logger = logger;
    }
    /// <summary>
    /// Returns false when the file is missing, cannot be decoded or decoding throws; the exception
    /// is logged, and image stays null unless loading succeeded.
    /// </summary>
    public bool TryLoadImage(string filepath, out SKBitmap? image) {
        image = null;
        try {
            if (!_fileSystemProvider.Exists(filepath)) {
                return false;
            }
            image = LoadImage(filepath);
            // SKBitmap.Decode returns null for data it cannot decode, which becomes a false result
            // here.
            return image != null;

        } catch (Exception e) {
            _logger.LogException(e);
        }
        return false;
    }

    public SKBitmap LoadImage(string filepath) {
        if (IsImageFormatUnsupported(filepath)) {
            using var stream = _fileSystemProvider.OpenRead(filepath);
            // The buffer is sized from the stream length and filled by copying into a MemoryStream
            // wrapped around it, so the array itself ends up holding the file.
            byte[] bytes = new byte[stream.Length];
            using (var memoryStream = new MemoryStream(bytes)) {
                stream.CopyTo(memoryStream);
            }
            // A failed conversion returns null, which is turned into NotSupportedException here.
            // TryLoadImage catches and logs that exception.
            using var pngStream = new MemoryStream(ConvertToPng(bytes) ?? throw new NotSupportedException());
            return SKBitmap.Decode(pngStream);
        }
        return SKBitmap.Decode(filepath);
    }

    private static readonly string[] UnsupportedFileExtensions = [
        ".tga"
    ];

    public (string filePath, byte[] imageData) ConvertToPng(string file) {
        // A new GUID folder per call keeps conversions of same-named files apart. For example,
        // grass.tga becomes Temporary/ConvertedTextures/<guid>/grass.png.
        var pngFilePath = Path.Combine(_applicationDirectories.Temporary, "ConvertedTextures", Guid.NewGuid().ToString(), Path.GetFileNameWithoutExtension(file) + ".png");
        _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(pngFilePath));
        var pngImageData = ConvertToPng(_fileSystemProvider.ReadAllBytes(file));
        _fileSystemProvider.WriteAllBytes(pngFilePath, pngImageData);
        return (pngFilePath, pngImageData);
    }

    public byte[] ConvertToPng(byte[] imageData) {
        using var api = _instance.BeginApiScope();
        // The API scope is disposed on return. Null comes back if the utilities API is unavailable
        // or the conversion fails.
        if (api.TryGetUtilitiesApi(out IEltadorUtilitiesApi utilitiesApi) && utilitiesApi.TryConvertToPng(imageData, out byte[] pngImageData)) {
            return pngImageData;
        }
        return null;
    }

    /// <summary>
    /// The suffix match ignores case, so "a.TGA" counts.
    /// </summary>
    public bool IsImageFormatUnsupported(string filePath) =>
        UnsupportedFileExtensions.Any(e => filePath.EndsWith(e, StringComparison.InvariantCultureIgnoreCase));
}
