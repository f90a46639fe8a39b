using System;
using SkiaSharp;

namespace Eltador.Materials
{
    public static class BitmapHelper
    {
        /// <summary>
        /// Multiplies each channel by the matching channel of color and sets alpha from inverse
        /// brightness; returns a new immutable bitmap and leaves the input untouched.
        /// </summary>
        public static SKBitmap ShadeDiffuse(SKBitmap bitmapData, SKColor color, System.Threading.CancellationToken cancellationToken)
        {
            return CalculateEffect(bitmapData, color, ShadeDiffuse, cancellationToken);
        }

        /// <summary>
        /// Moves each channel toward white by the matching channel of color; returns a new
        /// immutable bitmap and leaves the input untouched.
        /// </summary>
        public static SKBitmap TintSpecular(SKBitmap bitmapData, SKColor color, System.Threading.CancellationToken cancellationToken)
        {
            return CalculateEffect(bitmapData, color, TintSpecular, cancellationToken);
        }

        private static SKBitmap CalculateEffect(SKBitmap bitmapData, SKColor color,
            Action<SKColor[], int, float, float, float, float> calculation,
            System.Threading.CancellationToken cancellationToken)
        {
            var floatMaxByteValue = 255.0F;

            // Red and blue are swapped here and swapped back by the Invoke argument order, so each
            // pixel channel is scaled by the same channel of color.
            float tintRedAmount = color.Blue / floatMaxByteValue;
            float tintGreenAmount = color.Green / floatMaxByteValue;
            float tintBlueAmount = color.Red / floatMaxByteValue;

            var newBitmap = bitmapData.Copy(); //Creates a copy of the incoming bitmap.

            // Pixels returns a copy of the pixel data, so the edited array has to be written back
            // below.
            var pixels = newBitmap.Pixels; //Allows access to the Pixeldata

            for (int k = 0; k < pixels.Length; k++)
            {
                // Checked per pixel, so cancellation stops a large bitmap promptly by throwing
                // OperationCanceledException, after releasing the copy.
                if (cancellationToken.IsCancellationRequested)
                {
                    newBitmap.Dispose();
                    cancellationToken.ThrowIfCancellationRequested();
                }

                calculation.Invoke(pixels, k, floatMaxByteValue, tintBlueAmount, tintGreenAmount, tintRedAmount);
            }

            newBitmap.Pixels = pixels;
            newBitmap.SetImmutable();
            return newBitmap;
        }

        /// <summary>
        /// Calculates the new alpha value and rgb value for the specified pixel depending on the color and pixel,
        /// and return the new argbData onto the imageBitmap.
        /// The amount generates the transparency
        ///
        ///        if color is black => add shadows (dark)
        ///        if color is other than black =>
        ///                                       if 3d texture type is dark => texture color is not affected, diffuse color is
        ///                                       if 3d texture type is light => texture color is affected, diffuse color is not
        ///    </summary>
        /// <param name="pixels">Handle to the Bitmap Data</param>
        private static void ShadeDiffuse(SKColor[] pixels, int k, float floatMaxByteValue, float redShade, float greenShade, float blueShade)
        {
            byte newAlpha = pixels[k].Alpha;
            if (newAlpha > 0)
            {
                //This method sets the alpha of the shaded area to an inverse brightness of the input pixel (from 0 to 255, black to white). Since this
                //only applies where the bitmap isn't purely transparent, this has no impact on RGBAUNormWith1MaskBitmaps or RGBAUNormWithWhiteBitmaps
                //but it has the benefit of allowing existing Revit materials to take advantage of this and be semi-transparent when white
                float brightness = (pixels[k].Blue + pixels[k].Green + pixels[k].Red) / 3.0f;
                // Average brightness inverted: pixel (200, 100, 0) averages 100 and gets alpha
                // 155, white becomes fully transparent, and fully transparent pixels keep alpha 0.
                newAlpha = (byte)(floatMaxByteValue - brightness);
            }

            // Example: red 200 with a color red of 128 (about 0.502) gives 100, truncated by the
            // byte cast.
            var newRed =
                (byte)(pixels[k].Red * redShade); //red shade that we have changed accordingly (amount and color)
            var newGreen = (byte)(pixels[k].Green * greenShade); //same thing
            var newBlue = (byte)(pixels[k].Blue * blueShade); //same thing

            pixels[k] = new SKColor(newRed, newGreen, newBlue, newAlpha);
        }

        /// <summary>
        /// Calculates the new alpha value and rgb value for the specified pixel depending on the color and pixel, and
        /// return the new argbData onto the imageBitmap. The amount generates the transparency
        ///         if color is black => add shadows (dark)
        ///         if color is other than black =>
        ///                                        if 3d texture type is dark => texture color is not affected, diffuse color is
        ///                                        if 3d texture type is light => texture color is affected, diffuse color is not
        ///   </summary>
        /// <param name="pixels">Handle to the Bitmap Data</param>
        private static void TintSpecular(SKColor[] pixels, int k, float floatMaxByteValue, float redTint, float greenTint, float blueTint)
        {
            byte newAlpha = pixels[k].Alpha;
            if (newAlpha > 0)
            {
                //This method sets the alpha of the shaded area to an inverse brightness of the input pixel (from 0 to 255, black to white). Since this
                //only applies where the bitmap isn't purely transparent, this has no impact on RGBAUNormWith1MaskBitmaps or RGBAUNormWithWhiteBitmaps
                //but it has the benefit of allowing existing Revit materials to take advantage of this and be semi-transparent when white

                // In Eltador2D this was inverted. Probably a bug that leads to different behaviour in light vs dark mode.
                float brightness = (pixels[k].Blue + pixels[k].Green + pixels[k].Red) / 3.0f;
                // Only darker pixels get alpha equal to their brightness; at 160 and above the
                // original alpha stays.
                if (brightness < 160)
                {
                    newAlpha = (byte)(brightness);
                }
            }

            // Each channel moves toward 255 by the tint fraction: 100 with tint 0.5 gives 100 +
            // 155 * 0.5 = 177 after truncation.
            var newRed = (byte)(pixels[k].Red + ((floatMaxByteValue - pixels[k].Red) * redTint)); //red shade that we have changed accordingly (amount and color)
            var newGreen = (byte)(pixels[k].Green + ((floatMaxByteValue - pixels[k].Green) * greenTint)); //same thing
            var newBlue = (byte)(pixels[k].Blue + ((floatMaxByteValue - pixels[k].Blue) * blueTint)); //same thing

            pixels[k] = new SKColor(newRed, newGreen, newBlue, newAlpha);
        }
    }
}
