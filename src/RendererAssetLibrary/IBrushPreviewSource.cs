/*
 * A preview source whose content is given as an Avalonia brush.
 */
using Avalonia.Media;

namespace Eltador.RendererAssetLibrary;

public interface IBrushPreviewSource : IPreviewSource
{
    IBrush Brush { get; }
}
