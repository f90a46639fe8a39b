/*
 * Event data for a mouse interaction with an entity, holding the interaction kind and the clicked
 * button mapped to the app's MouseButton.
 */
using Eltador.RendererApi;

namespace Eltador.Renderer
{
	public class EntityMouseInteractionEventArgs : EntityEventArgs
	{
		public EntityInteractionEventKind Action { get; }
		public MouseButton? PressedButton { get; }

		public EntityMouseInteractionEventArgs(RendererInstanceId instanceId, EntityInteractionEventKind action, EltadorAPI.EntityMouseInteractionParams interactionParams)
			: base(instanceId)
		{
			Action = action;
			// Only left, right and middle map to a button; any other value gives a null
			// PressedButton.
			PressedButton = interactionParams.ClickedMouseButtons switch
			{
				EltadorAPI.EntityMouseInteractionMouseButton.Left => MouseButton.LEFT,
				EltadorAPI.EntityMouseInteractionMouseButton.Right => MouseButton.RIGHT,
				EltadorAPI.EntityMouseInteractionMouseButton.Middle => MouseButton.MIDDLE,
				_ => null
			};
		}
	}
}
