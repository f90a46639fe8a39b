/*
 * Sets text or images on a window's clipboard, retrying on failure and reporting success as a bool
 * instead of throwing. Each subclass supplies the platform-specific way to place an image.
 */
using System.Threading.Tasks;
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Eltador.AvaloniaTheme;
using SkiaSharp;
using System;
using System.Globalization;

namespace Eltador
{
    public abstract class SafeClipboard : ISafeClipboard
    {
        private const int MaxAttempts = 4;
        private const int BackOffMilliseconds = 500;

        public async Task<bool> TrySetTextAsync(EltadorWindow window, string text)
        {
            // Null or empty text is refused without touching the clipboard.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return await this.PerformActionAsync(() => window.Clipboard.SetTextAsync(text));
        }

        public async Task<bool> TrySetImageAsync(EltadorWindow window, SKBitmap image)
        {
            if (image == null)
            {
                return false;
            }
                        
            // Converted once before the retries, so every attempt uses the same bitmap.
            var bitmap = (Bitmap)ImageConverter.Instance.Convert(image, typeof(Bitmap), null, CultureInfo.InvariantCulture);

            return await this.PerformActionAsync(() => this.SetImageImplAsync(window.Clipboard, bitmap));
        }

        /// <summary>
        /// Every exception counts as a failed attempt. After four failures it returns false, having
        /// waited 500 ms after each one, 2 seconds in total.
        /// </summary>
        private async Task<bool> PerformActionAsync(Func<Task> clipboardAction)
        {
            var attempts = 0;

            while (attempts < MaxAttempts)
            {
                try
                {
                    await clipboardAction();
                    return true;
                }
                catch
                {
                    attempts++;
                    await Task.Delay(BackOffMilliseconds); // try again after a delay
                }
            }

            return false;
        }

        protected abstract Task SetImageImplAsync(IClipboard clipboard, Bitmap bitmap);
    }
}
