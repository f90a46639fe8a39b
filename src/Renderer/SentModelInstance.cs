/*
 * Combines a SentModel with an instance id.
 */
using Eltador.RendererApi;

namespace Eltador.Renderer;

public class SentModelInstance
{
    public SentModel Model { get; set; }
    public int InstanceId { get; set; }

    /// <summary>
    /// Both ids are cast to uint, and Model must be set, because its ModelId is read here.
    /// </summary>
    public static implicit operator RendererInstanceId(SentModelInstance instance)
    {
        return new RendererInstanceId
        {
            Type = SceneEntityType.SCENE_ENTITY_INSTANCE,
            InstanceId = (uint)instance.InstanceId,
            ModelId = (uint)instance.Model.ModelId,
        };
    }
}
