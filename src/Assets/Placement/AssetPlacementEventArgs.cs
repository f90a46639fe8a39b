/*
 * Carries what a placement event needs: the definition, where it came from, the chosen placement
 * mode and the parametric option data, all fixed at construction.
 */
using System;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Event args for all user interface events related to asset placement.
    /// </summary>
    public class AssetPlacementEventArgs : EventArgs
    {
        public AssetDefinition Definition { get; }

        public AssetSourceType AssetSource { get; }

        public AssetPlacementMode PlacementMode { get; }

        /// <summary>
        /// Stored as given, with no check for null or format.
        /// </summary>
        public string ParametricOptionsData { get; }

        public AssetPlacementEventArgs(
            AssetDefinition definition,
            AssetSourceType assetSource,
            AssetPlacementMode placementMode,
            string parametricOptionsData)
        {
            Definition = definition;
            AssetSource = assetSource;
            PlacementMode = placementMode;
            ParametricOptionsData = parametricOptionsData;
        }
    }
}
