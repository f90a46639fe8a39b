/*
 * Holds one separate IdManager for each of five kinds: models, materials, placeholders, lights and
 * sounds.
 */
namespace Eltador.Renderer
{
	public class EltadorViewIdManager
	{
		public IdManager ModelIds { get; } = new();
		public IdManager MaterialIds { get; } = new();
		public IdManager PlaceholderIds { get; } = new();
		public IdManager LightIds { get; } = new();
		public IdManager SoundIds { get; } = new();
	}
}
