/*
 * Keeps the set of favorite variant ids in memory, loaded from favorites.json in the user settings
 * directory when the manager is constructed. Adding and removing change only the in-memory set,
 * and raise VariantFavoriteStateChanged only when the set actually changes. Nothing is written to
 * disk until StoreFavorites serializes the whole set back to the same file. Load and save failures
 * are logged and swallowed, so callers never get an exception from either.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using Eltador.Assets.Local;
using Eltador.Cad.Assets;
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class FavoritesManager : IFavoritesManager
    {
        private readonly IFileSystemProvider _fileSystemProvider;

        private readonly ILogger _logger;

        private readonly JsonSerializer _serializer;

        private readonly string _favoriteIndexLocation;

        /// <summary>
        /// Not readonly because BuildIndex swaps in a new set. It starts empty, so a missing or
        /// unreadable file leaves no favorites.
        /// </summary>
        private ISet<Guid> _favorites;

        public event EventHandler<VariantChangedEventArgs> VariantFavoriteStateChanged;

        public FavoritesManager(AssetEnvironment environment, IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            _serializer = new JsonSerializer();
            _favorites = new HashSet<Guid>();
            _favoriteIndexLocation = Path.Combine(environment.UserSettingsDirectory, "favorites.json");
            BuildIndex();
        }

        public void BuildIndex()
        {
            // With no file on disk the current set is kept as it is, which on first start is the
            // empty set from the constructor.
            if (!_fileSystemProvider.Exists(_favoriteIndexLocation))
                return;

            try
            {
                using var stringReader = new StringReader(_fileSystemProvider.ReadAllText(_favoriteIndexLocation));
                using JsonReader reader = new JsonTextReader(stringReader);
                var storage = _serializer.Deserialize<FavoritesStorage>(reader);
                // Replaces the whole set rather than merging it, so duplicate ids in the file
                // collapse to one and no change events are raised. A null result or a null array
                // throws here and is logged, and the previous set is kept.
                _favorites = new HashSet<Guid>(storage.Favorites);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        public bool IsFavorite(Guid variantId)
        {
            return _favorites.Contains(variantId);
        }

        public bool AddFavorite(Guid variantId)
        {
            // HashSet.Add returns false for an id that is already present, so repeated adds raise
            // no event.
            var isAdded = _favorites.Add(variantId);
            if (isAdded)
                VariantFavoriteStateChanged?.Invoke(
                    this,
                    new VariantChangedEventArgs(Eltador.Cad.Assets.AssetSourceType.Category, variantId));
            return isAdded;
        }

        public bool RemoveFavorite(Guid variantId)
        {
            var isRemoved = _favorites.Remove(variantId);
            if (isRemoved)
                VariantFavoriteStateChanged?.Invoke(
                    this,
                    new VariantChangedEventArgs(Eltador.Cad.Assets.AssetSourceType.Category, variantId));
            return isRemoved;
        }

        public void StoreFavorites()
        {
            var storage = new FavoritesStorage(_favorites.ToArray());

            using var stringWriter = new StringWriter();
            using var writer = new JsonTextWriter(stringWriter);

            try
            {
                _serializer.Serialize(writer, storage);

                var serializedFavorites = stringWriter.ToString();
                _fileSystemProvider.WriteAllText(_favoriteIndexLocation, serializedFavorites);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        public IEnumerable<Guid> GetIdentifiers()
        {
            return _favorites.ToList();
        }
    }
}
