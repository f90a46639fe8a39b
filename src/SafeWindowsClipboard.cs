/*
 * Windows clipboard that places images through ClipboardHandleAvalonia instead of the Avalonia
 * clipboard passed in.
 */
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;
using Eltador.Clipboard;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Eltador
{
    [SupportedOSPlatform("windows")]
    public class SafeWindowsClipboard : SafeClipboard
    {
        protected override Task SetImageImplAsync(IClipboard clipboard, Bitmap bitmap)
        {
            // Synchronous call, so the base class retries only when it throws.
            ClipboardHandleAvalonia.SetImage(bitmap);
            return Task.CompletedTask;
        }
    }
}
