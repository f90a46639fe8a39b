/*
 * Creates preview sources from a SkiaSharp color or a SkiaSharp bitmap.
 */
using SkiaSharp;

namespace Eltador.RendererAssetLibrary
{
    public interface IPreviewSourceProvider
    {
        IPreviewSource FromColor(SKColor color);

        IPreviewSource FromBitmap(SKBitmap bitmap);
    }
}
