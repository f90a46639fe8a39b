/*
 * Tests run ImageLoader and VideoTextureHandler against the renderer _r, which the tests start and
 * stop, and capture log output with RecordingLogger. PNG files decode through SkiaSharp, while TGA
 * loading, video validation and thumbnail creation work only while the renderer runs. Thumbnails
 * are written to the system temp path and handed to the deletion queue passed in.
 */
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.RendererApi;
using SkiaSharp;
using Xunit;

namespace Eltador.Common.Tests;

public class ImageAndVideoTests : TempDirTest
{
    // 2x2 TGA, 24 bits, 3-byte id field, rows bottom-up in BGR: blue, red over lime, white.
    static readonly byte[] Tga = [3, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 2, 0, 24, 0, 9, 9, 9,
        255, 0, 0, 0, 0, 255, 0, 255, 0, 255, 255, 255];

    /// <summary>
    /// Started in the constructor, so each test begins with a running renderer.
    /// </summary>
    readonly StandInRenderer _r = new();
    readonly RecordingLogger _log = new();

    public ImageAndVideoTests() => _r.Start();

    /// <summary>
    /// A new loader is created on every access, sharing the renderer, file system and logger.
    /// </summary>
    ImageLoader Loader => new(_r, Fs, new TestDirectories(Dir), _log);
    VideoTextureHandler Videos(IDeletionQueue queue) => new(_r, Fs, queue, _log);

    string Write(string name, byte[] bytes)
    {
        File.WriteAllBytes(P(name), bytes);
        return P(name);
    }

    /// <summary>
    /// The expected thumbnail path: the temp folder, the video name without its extension, then the
    /// suffix.
    /// </summary>
    static string Thumbnail(string name) => Path.Combine(TempPath.GetTempPath(), name + "_thumbnail.jpg");

    [Fact]
    public void TryLoadImage_DecodesPng()
    {
        using var source = new SKBitmap(4, 3);
        using var data = source.Encode(SKEncodedImageFormat.Png, 90);
        Assert.True(Loader.TryLoadImage(Write("a.png", data.ToArray()), out var image));
        // The 4x3 bitmap keeps its size through encoding and loading.
        using (image) Assert.Equal((4, 3), (image!.Width, image.Height));
    }

    [Fact]
    public void LoadImage_ReadsTgaOfAnyCaseThroughRenderer()
    {
        // An upper-case extension is still recognised as TGA.
        using var image = Loader.LoadImage(Write("t.TGA", Tga));
        Assert.Equal([SKColors.Lime, SKColors.White, SKColors.Blue, SKColors.Red],
            new[] { image.GetPixel(0, 0), image.GetPixel(1, 0), image.GetPixel(0, 1), image.GetPixel(1, 1) });
    }

    [Fact]
    public void ConvertToPng_WritesPngUnderFreshGuidFolder()
    {
        var tga = Write("tex.tga", Tga);
        // Returns the new file path together with the bytes written there.
        var (path, bytes) = Loader.ConvertToPng(tga);
        var folder = Path.GetDirectoryName(path)!;
        // The layout is ConvertedTextures, then a GUID folder, then the source name with a png
        // extension.
        Assert.Equal(P("ConvertedTextures"), Path.GetDirectoryName(folder));
        Assert.True(Guid.TryParse(Path.GetFileName(folder), out _));
        Assert.Equal("tex.png", Path.GetFileName(path));
        Assert.Equal(bytes, File.ReadAllBytes(path));
        // Bytes 1 to 3 of a PNG signature spell PNG.
        Assert.Equal("PNG"u8.ToArray(), bytes[1..4]);
        // Converting the same file again uses a new GUID folder and therefore a different path.
        Assert.NotEqual(path, Loader.ConvertToPng(tga).filePath);
    }

    [Theory]
    [InlineData("missing.png", null)]
    [InlineData("bad.png", "not an image")]
    [InlineData("bad.tga", "not an image")]
    public void TryLoadImage_FalseAndNullWhenMissingOrUndecodable(string name, string? content)
    {
        // A null content writes no file, which gives the missing case.
        if (content != null) File.WriteAllText(P(name), content);
        Assert.False(Loader.TryLoadImage(P(name), out var image));
        Assert.Null(image);
    }

    [Fact]
    public void LoadImage_TgaNeedsRunningRenderer()
    {
        // With the renderer stopped, LoadImage throws, TryLoadImage returns false, and only one
        // message is logged across both calls.
        _r.Stop();
        var tga = Write("t.tga", Tga);
        Assert.Throws<NotSupportedException>(() => Loader.LoadImage(tga));
        Assert.False(Loader.TryLoadImage(tga, out _));
        Assert.Single(_log.Messages);
    }

    [Fact]
    public void ValidateVideoTexture_OnlyKnownVideoWhileRunning()
    {
        var handler = Videos(new DeletionQueue(Fs));
        // A one-byte file passes, so validation here does not inspect the content.
        var video = Write("clip.mp4", [0]);
        Assert.True(handler.ValidateVideoTexture(video));
        _r.Stop();
        Assert.False(handler.ValidateVideoTexture(video));
    }

    [Fact]
    public void TryGenerateVideoThumbnail_WritesTempJpegQueuedForDeletion()
    {
        var name = Guid.NewGuid().ToString();
        var queue = new DeletionQueue(Fs);
        // A fresh GUID name avoids clashes in the shared temp folder.
        Assert.True(Videos(queue).TryGenerateVideoThumbnail(Write(name + ".mp4", [0]), out var thumbnail));
        Assert.Equal(Thumbnail(name), thumbnail);
        Assert.True(File.Exists(thumbnail));
        queue.ExecuteQueuedDeletions();
        Assert.False(File.Exists(thumbnail));
    }

    [Fact]
    public void TryGenerateVideoThumbnail_FailureGivesNull()
    {
        var handler = Videos(new DeletionQueue(Fs));
        var (stale, blocked) = (Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
        // A stale thumbnail is removed even though generation fails for the .txt file.
        File.WriteAllText(Thumbnail(stale), "old");
        Assert.False(handler.TryGenerateVideoThumbnail(Write(stale + ".txt", [0]), out var thumbnail));
        Assert.Null(thumbnail);
        Assert.False(File.Exists(Thumbnail(stale)));
        // A directory at the thumbnail path makes writing fail. Only this failure adds the single
        // log message.
        Directory.CreateDirectory(Thumbnail(blocked));
        Assert.False(handler.TryGenerateVideoThumbnail(Write(blocked + ".mp4", [0]), out thumbnail));
        Directory.Delete(Thumbnail(blocked));
        Assert.Null(thumbnail);
        Assert.Single(_log.Messages);
        // With the renderer stopped, generation fails for a video file that does exist.
        _r.Stop();
        Assert.False(handler.TryGenerateVideoThumbnail(P(blocked + ".mp4"), out thumbnail));
        Assert.Null(thumbnail);
    }
}
