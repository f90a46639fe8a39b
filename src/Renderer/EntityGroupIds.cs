/*
 * Group ids for renderer entities; Ungrouped is -1, and no member uses 0.
 */
namespace Eltador.Renderer
{
    public enum EntityGroupIds
    {
        Ungrouped = -1,
        Assets = 1,
        SiteContext = 2,
        SiteContextPlaceholder = 3,
        NativeMassings = 4,
    }
}
