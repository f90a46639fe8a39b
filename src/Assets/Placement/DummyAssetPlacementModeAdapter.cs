using System;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Adapter that does nothing. It is only meant for deserialization and does not provide a meaningful display
    /// pattern nor a viable interactor.
    /// </summary>
    public class DummyAssetPlacementModeAdapter : IAssetPlacementModeAdapter
    {
        /// <summary>
        /// Both members always throw NotSupportedException, so this adapter must never be asked to
        /// display or place a mode.
        /// </summary>
        public string GetDisplayText(AssetPlacementMode placementMode)
        {
            throw new NotSupportedException();
        }

        public object GetPlacementStrategy(AssetPlacementMode placementMode)
        {
            throw new NotSupportedException();
        }
    }
}
