using System.Collections.Generic;

namespace Eltador.PromoCodes;

/// <summary>
/// An ad hoc serializable container for promo codes.
/// </summary>
[System.Serializable]
public struct PromoCodeData
{
    /// <summary>
    /// Obtains the asset codes.
    /// </summary>
    public ISet<string> AssetCodes { get; init; }

    /// <summary>
    /// Obtains the material codes.
    /// </summary>
    public ISet<string> MaterialCodes { get; init; }
}
