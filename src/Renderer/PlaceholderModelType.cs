/*
 * Whether a placeholder is selectable; Selectable is 0, the enum default.
 */
namespace Eltador.Renderer
{
    public enum PlaceholderModelType
    {
        Selectable = 0,
        Unselectable = 1
    }
}
