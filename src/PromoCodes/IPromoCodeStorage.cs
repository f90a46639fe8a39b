using System;

namespace Eltador.PromoCodes
{
    /// <summary>
    /// Provides store and restore operations for promo codes.
    /// </summary>
    public interface IPromoCodeStorage
    {
        /// <summary>
        /// Raised if the promo codes changed.
        /// </summary>
        /// <remarks>
        /// The event is only fired if the <see cref="StorePromoCodes"/> called.
        /// </remarks>
        event EventHandler<EventArgs>? PromoCodesChanged;

        /// <summary>
        /// Loads the promo codes.
        /// </summary>
        /// <returns>The promo code data, if loaded.</returns>
        PromoCodeData? LoadPromoCodes();

        /// <summary>
        /// Stores the promo codes.
        /// </summary>
        /// <param name="promoCodeData">The promo codes to store.</param>
        void StorePromoCodes(PromoCodeData? promoCodeData);
    }
}
