/*
 * Offers exactly one placement mode, a GenericPlacementMode, which is also the default.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Eltador.Assets.Placement
{
    /// <summary>
    /// Dummy provider of placement modes.
    /// </summary>
    public class DummyAssetPlacementModeProvider : IAssetPlacementModeProvider
    {
        public IReadOnlyCollection<AssetPlacementMode> PlacementModes { get; }

        public AssetPlacementMode DefaultPlacementMode { get; }

        public DummyAssetPlacementModeProvider()
        {
            DefaultPlacementMode = new GenericPlacementMode();
            // The collection holds the same instance as DefaultPlacementMode, so reference
            // comparisons between them match.
            PlacementModes = new ReadOnlyCollection<AssetPlacementMode>(new[] { DefaultPlacementMode });
        }
    }
}
