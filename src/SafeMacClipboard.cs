using Avalonia.Input.Platform;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using System.Threading.Tasks;
using System.IO;

namespace Eltador
{
    public class SafeMacClipboard : SafeClipboard
    {
        /// <summary>
        /// Create identifier for png data, to be able to put image data in the clipboard
        /// </summary>
        private const string DataFormatImage = "public.png";

        /// <summary>
        /// Sends the image as raw PNG bytes under the macOS PNG type.
        /// </summary>
        protected override Task SetImageImplAsync(IClipboard clipboard, Bitmap bitmap)
        {
            var data = new DataTransfer();

            using var stream = new MemoryStream();
            // Quality 100; the stream is copied to an array before disposal.
            bitmap.Save(stream, 100);

            data.Add(DataTransferItem.Create(
                DataFormat.CreateBytesPlatformFormat(DataFormatImage),
                stream.ToArray()));

            return clipboard.SetDataAsync(data);
        }
    }
}
