using Eltador.Materials;
using SkiaSharp;
using Xunit;

namespace Eltador.Common.Tests;

public sealed class MaterialTests
{
    // Unpremultiplied, so the pixels read back exactly as written.
    private static SKBitmap Source()
    {
        var bitmap = new SKBitmap(new SKImageInfo(2, 2, SKColorType.Bgra8888, SKAlphaType.Unpremul));
        bitmap.Pixels = [new(200, 100, 50), new(160, 160, 160, 200), new(10, 20, 30, 0), new(40, 60, 80)];
        return bitmap;
    }

    // Color (128, 255, 64) scales red by 128/255, green by 1, blue by 64/255; results truncate.
    // Shade: channel * scale; alpha 255 - brightness (mean of r, g, b) unless it is 0.
    // Tint: channel + (255 - channel) * scale; alpha = brightness below 160, else kept.
    // Skia drops the colour of the fully transparent pixel, which stays transparent.
    [Theory]
    [InlineData(false, new uint[] { 0x8A64640C, 0x5F50A028, 0, 0xC3143C14 })]
    [InlineData(true, new uint[] { 0x74E3FF65, 0xC8CFFFB7, 0, 0x3C93FF7B })]
    public void ShadeAndTintFollowTheirFormulas(bool tint, uint[] expected)
    {
        Func<SKBitmap, SKColor, CancellationToken, SKBitmap> effect = tint ? BitmapHelper.TintSpecular : BitmapHelper.ShadeDiffuse;
        using var source = Source();

        using var result = effect(source, new SKColor(128, 255, 64), default);
        Assert.Equal(expected.Select(c => (SKColor)c), result.Pixels);
        Assert.True(result.IsImmutable);
        Assert.Equal(Source().Pixels, source.Pixels);
    }

    [Fact]
    public void CancelledEffectThrows()
    {
        using var source = Source();
        Assert.Throws<OperationCanceledException>(() => BitmapHelper.ShadeDiffuse(source, SKColors.Red, new CancellationToken(true)));
    }

    [Fact]
    public void BlendMixesChannelsByAmountAndIsOpaque()
    {
        // 200*.25 + 100*.75 = 125; 40*.25 + 80*.75 = 70; 0*.25 + 255*.75 = 191.25
        Assert.Equal(new SKColor(125, 70, 191), ColorHelper.Blend(new SKColor(200, 40, 0, 10), new SKColor(100, 80, 255), 0.25));
    }
}
