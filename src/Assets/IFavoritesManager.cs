using Eltador.Assets.Local;

namespace Eltador.Assets;

/// <summary>
///    Describes methods for managing local favorites.
/// </summary>
public interface IFavoritesManager
{
    /// <summary>
    ///  Builds an index of all local favorites.
    /// </summary>
    void BuildIndex();

    /// <summary>
    ///  Determines if the specified variant is a favorite.
    /// </summary>
    /// <param name="variantId"> The identifier of the variant to check.</param>
    /// <returns> True if the variant is a favorite, otherwise false.</returns>
    bool IsFavorite(Guid variantId);

    /// <summary>
    ///  Marks the specified variant as a favorite.
    /// </summary>
    /// <param name="variantId"> The identifier of the variant to mark.</param>
    /// <returns> True if the variant was successfully added to favorites, otherwise false.</returns>
    bool AddFavorite(Guid variantId);

    /// <summary>
    ///  Removes the specified variant from the favorites.
    /// </summary>
    /// <param name="variantId"> The identifier of the variant to reset.</param>
    /// <returns> True if the variant was successfully removed from favorites, otherwise false.</returns>
    bool RemoveFavorite(Guid variantId);

    /// <summary>
    ///  Stores the current favorites.
    /// </summary>
    void StoreFavorites();

    /// <summary>
    ///  Gets the identifiers of all favorites.
    /// </summary>
    /// <returns>    Returns an enumerable of <see cref="Guid"/> representing all favorites.</returns>
    IEnumerable<Guid> GetIdentifiers();

    /// <summary>
    ///     Occurs when the favorite status of a variant changes.
    /// </summary>
    event EventHandler<VariantChangedEventArgs> VariantFavoriteStateChanged;
}
