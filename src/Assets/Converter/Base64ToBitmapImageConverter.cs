using Newtonsoft.Json;
using SkiaSharp;

namespace Eltador.Assets.Converter;

/// <summary>
/// Reads and writes an <see cref="SKBitmap"/> as a base64 string of its encoded (PNG) image.
/// </summary>
public class Base64ToBitmapImageConverter : JsonConverter<SKBitmap?>
{
    public override SKBitmap? ReadJson(JsonReader reader, Type objectType, SKBitmap? existingValue, bool hasExistingValue, JsonSerializer serializer)
        => reader.Value is string { Length: > 0 } base64 ? SKBitmap.Decode(Convert.FromBase64String(base64)) : null;

    public override void WriteJson(JsonWriter writer, SKBitmap? value, JsonSerializer serializer)
    {
        if (value is null)
            writer.WriteNull();
        else
            writer.WriteValue(Convert.ToBase64String(value.Encode(SKEncodedImageFormat.Png, 100).ToArray()));
    }
}
