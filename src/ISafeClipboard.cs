using Eltador.AvaloniaTheme;
using SkiaSharp;

namespace Eltador;

/// <summary>
/// Helper for clipboard operations.
/// </summary>
public interface ISafeClipboard
{
	/// <summary>
	/// Returns false instead of throwing when the clipboard cannot be set.
	/// </summary>
	Task<bool> TrySetTextAsync(EltadorWindow window, string text);

	Task<bool> TrySetImageAsync(EltadorWindow window, SKBitmap image);
}
