using System;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Event arguments that describe the nature of placement completion.
    /// </summary>
    public class AssetPlacementCompletionEventArgs : EventArgs
    {
        public bool ReturnToAssetSelection { get; }

        public bool HasLeftPlacementMode { get; }

        /// <summary>
        /// The two flags are set independently here, so any combination can be reported.
        /// </summary>
        public AssetPlacementCompletionEventArgs(bool returnToAssetSelection, bool hasLeftPlacementMode)
        {
            ReturnToAssetSelection = returnToAssetSelection;
            HasLeftPlacementMode = hasLeftPlacementMode;
        }
    }
}
