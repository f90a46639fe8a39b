/*
 * JSON shape of the favorites file. The parameterless constructor starts with an empty array
 * rather than null.
 */
using System;

namespace Eltador.Assets
{
    [Serializable]
    internal class FavoritesStorage
    {
        public Guid[] Favorites { get; set; }

        public FavoritesStorage()
        {
            Favorites = Array.Empty<Guid>();
        }

        public FavoritesStorage(Guid[] favorites)
        {
            Favorites = favorites;
        }
    }
}
