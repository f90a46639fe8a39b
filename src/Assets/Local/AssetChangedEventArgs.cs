using System;
using Eltador.Cad.Assets;

namespace Eltador.Assets.Local
{
    /// <summary>
    /// Source is the Eltador.Cad.Assets AssetSourceType, as FavoritesManager also uses.
    /// </summary>
    public class AssetChangedEventArgs : EventArgs
    {
        public Eltador.Cad.Assets.AssetSourceType Source { get; }

        public Guid AssetId { get; }

        public AssetChangedEventArgs(Eltador.Cad.Assets.AssetSourceType source, Guid assetId)
        {
            Source = source;
            AssetId = assetId;
        }
    }
}
