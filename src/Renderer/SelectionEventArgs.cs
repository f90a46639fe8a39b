using Eltador.RendererApi;

namespace Eltador.Renderer
{
	/// <summary>
	/// A selection or hover change reported by the renderer.
	/// </summary>
	public abstract class SelectionEventArgs : EventArgs
	{
		protected SelectionEventArgs(SelectionStatusChange statusChange)
		{
			StatusChange = statusChange;
		}

		public SelectionStatusChange StatusChange { get; }
	}
}
