/*
 * Triggers a renderer world update, then waits until one frame has rendered, inside a single API
 * scope.
 */
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary;

public static class RendererAssetInteractionHelper
{
    public static void UpdateWorld(IEltadorInstance instance)
    {
        using var scope = instance.BeginApiScope();
        if (scope.TryGetWorldApi(out var world))
        {
            world.UpdateWorld(null);
            world.WaitForNumFramesRendered(1);
        }
    }
}
