/*
 * Serves one-way bindings by encoding the SkiaSharp bitmap as PNG and decoding those bytes into an
 * Avalonia bitmap; any other value gives null.
 */
using System.Globalization;
using System.IO;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using SkiaSharp;

namespace Eltador.AvaloniaTheme;

/// <summary>
/// Converts a SkiaSharp bitmap into an Avalonia bitmap.
/// </summary>
public sealed class ImageConverter : IValueConverter
{
    public static ImageConverter Instance { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not SKBitmap bitmap) return null;
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        // The bytes are copied out, so disposing the encoded data leaves the stream readable.
        using var stream = new MemoryStream(data.ToArray());
        return new Bitmap(stream);
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
