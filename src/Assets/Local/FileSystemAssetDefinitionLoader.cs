/*
 * Resolves an asset definition by id. It serves the definition from the local definition cache
 * when it is there. Otherwise it looks up the definition's path in the asset index, reads that
 * file and parses it. Each newly parsed definition is added to the cache together with its file
 * location, so later requests for the same id skip both the index lookup and the file read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.FileSystem;

namespace Eltador.Assets.Local
{
    public class FileSystemAssetDefinitionLoader : IAssetDefinitionLoader
    {
        private readonly IAssetIndex _assetIndex;

        private readonly LocalAssetDefinitionCache _definitionCache;

        private readonly IFileSystemProvider _fileSystemProvider;

        private readonly AssetDefinitionParser _parser;

        /// <summary>
        /// The public constructor takes the offline index and passes it on as IAssetIndex. The
        /// protected constructor lets subclasses supply a different index.
        /// </summary>
        public FileSystemAssetDefinitionLoader(OfflineAssetIndex assetIndex, AssetDefinitionParser parser,
            IFileSystemProvider fileSystemProvider, LocalAssetDefinitionCache definitionCache) :
            this((IAssetIndex)assetIndex,
                parser,
                fileSystemProvider,
                definitionCache)
        {
        }

        protected FileSystemAssetDefinitionLoader(IAssetIndex assetIndex, AssetDefinitionParser parser,
            IFileSystemProvider fileSystemProvider, LocalAssetDefinitionCache definitionCache)
        {
            _assetIndex = assetIndex;
            _parser = parser;
            _fileSystemProvider = fileSystemProvider;
            _definitionCache = definitionCache;
        }

        public async Task<AssetDefinition> GetDefinitionAsync(Guid assetId, int targetRevision = -1,
            CancellationToken cancellationToken = default)
        {
            if (_definitionCache.TryGetDefinition(assetId, out var cachedDefinition))
                return cachedDefinition;

            var definitionLocation = await _assetIndex.GetAssetDefinitionPathAsync(assetId).ConfigureAwait(false);

            // WaitAsync stops waiting when the token is cancelled and throws
            // OperationCanceledException, but it does not stop the underlying read.
            var serializedDefinition = await _fileSystemProvider
                                               .ReadAllTextAsync(definitionLocation)
                                               .WaitAsync(cancellationToken)
                                               .ConfigureAwait(false);
            var definition = _parser.ParseDefinition(serializedDefinition);

            _definitionCache.AddDefinitionEntry(definition, definitionLocation);

            return definition;
        }
    }
}
