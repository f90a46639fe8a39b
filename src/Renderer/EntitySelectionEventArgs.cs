/*
 * Event data for a selection change on an entity, holding the target type, the world-space
 * position and the selected instance.
 */
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.Renderer
{
	public class EntitySelectionEventArgs : SelectionEventArgs
	{
		public EntitySelectionTargetType TargetType { get; }
		public RendererInstanceId? SelectedInstance { get; }
		public vec3 WorldspacePosition { get; }

		public EntitySelectionEventArgs(int modelId, int instanceId, EntitySelectionTargetType targetType, SelectionStatusChange statusChange, vec3 worldspacePosition)
			: base(statusChange)
		{
			// A model ID of -1 leaves SelectedInstance null; otherwise the IDs are wrapped as an
			// instance tagged as an entity.
			SelectedInstance = modelId != -1 ? new RendererInstanceId(modelId, instanceId, SceneEntityType.Entity) : null;
			TargetType = targetType;
			WorldspacePosition = worldspacePosition;
		}
	}
}
