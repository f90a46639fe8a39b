using SkiaSharp;

namespace Eltador.Materials
{
    public static class ColorHelper
    {
        /// <summary>
        /// Calculate the color when blending a foreground color with a background color.
        /// The intensities of the foreground and background colors are determined by amount. amount affects
        /// the luminance of the resulting color.
        /// </summary>
        public static SKColor Blend(SKColor color, SKColor backColor, double amount)
        {
            // amount 1 gives color and 0 gives backColor; e.g. red 200 over 100 at 0.25 gives 50 +
            // 75 = 125. Alpha is not blended and the result is opaque.
            var inverseAmount = 1.0 - amount;
            byte r = (byte)((color.Red * amount) + backColor.Red * inverseAmount);
            byte g = (byte)((color.Green * amount) + backColor.Green * inverseAmount);
            byte b = (byte)((color.Blue * amount) + backColor.Blue * inverseAmount);

            return new SKColor(r, g, b);
        }
    }
}
