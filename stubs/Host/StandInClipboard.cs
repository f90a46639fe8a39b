// Stand-in for the platform clipboard on an OS the module has none for: text goes to the window's clipboard, the image is kept.
using Avalonia.Input.Platform;
using Avalonia.Media.Imaging;

namespace Eltador.Stubs.Host;

public sealed class StandInClipboard : SafeClipboard
{
	/// <summary>Gets the image last set.</summary>
	public Bitmap? Image { get; private set; }

	protected override Task SetImageImplAsync(IClipboard clipboard, Bitmap bitmap)
	{
		Image = bitmap;
		return Task.CompletedTask;
	}
}
