/*
 * Event data naming the renderer instance that an entity event refers to.
 */
using System;

namespace Eltador.Renderer
{
	public class EntityEventArgs : EventArgs
	{
		public RendererInstanceId Entity { get; }

		public EntityEventArgs(RendererInstanceId entity)
		{
			Entity = entity;
		}

		protected EntityEventArgs()
		{
		}
	}
}
