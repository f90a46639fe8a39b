// Stand-in for the Win32 clipboard helper: keeps the image it is given instead of placing it on the Windows clipboard.
using Avalonia.Media.Imaging;

namespace Eltador.Clipboard
{
	public static class ClipboardHandleAvalonia
	{
		/// <summary>Gets the image last set.</summary>
		public static Bitmap? Image { get; private set; }

		public static void SetImage(Bitmap bitmap) => Image = bitmap;
	}
}
