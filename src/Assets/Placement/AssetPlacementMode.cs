using Avalonia.Controls;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Where assets can be placed. This includes common cases like placing against walls or ceilings.
    /// </summary>
    public abstract class AssetPlacementMode
    {
        /// <summary>
        /// May be null, as GenericPlacementMode shows, so callers must handle that.
        /// </summary>
        public abstract string PlacementName { get; }
    }
}
