using System;

namespace Eltador.Assets.Local
{
    /// <summary>
    /// A variant whose state (e.g. favourite) changed, with the source it belongs to.
    /// </summary>
    public class VariantChangedEventArgs : EventArgs
    {
        public Eltador.Cad.Assets.AssetSourceType Source { get; }

        public Guid VariantId { get; }

        public VariantChangedEventArgs(Eltador.Cad.Assets.AssetSourceType source, Guid variantId)
        {
            Source = source;
            VariantId = variantId;
        }
    }
}
