/*
 * Event data listing the asset and variant IDs of a failed download; both are init-only.
 */
using System;
using System.Collections.Generic;

namespace Eltador.WorldTransfer;

public class AssetDownloadFailedEventArgs : EventArgs
{
    public IReadOnlyCollection<Guid> AssetIds { get; init; }
    public IReadOnlyCollection<Guid> VariantIds { get; init; }
}
