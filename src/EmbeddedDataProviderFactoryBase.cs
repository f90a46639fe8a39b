/*
 * Hands out one embedded-data provider per document, created on first request and kept in a
 * dictionary. When the shared embedded-data service reports modifications to a document that has a
 * cached provider, the factory passes that document's current empty-scope data and the ids
 * involved to the provider's Update. Modifications for documents without a provider are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador
{
    public abstract class EmbeddedDataProviderFactoryBase<TPayload>
    {
        protected abstract EmbeddedDataProviderBase<TPayload> CreateProvider(ICadDocument document);

        protected ICadEmbeddedDataObjects EmbeddedDataObjects { get; }
        protected ILogger Logger { get; }

        private readonly Dictionary<ICadDocument, EmbeddedDataProviderBase<TPayload>> _cachedProviders =
            new Dictionary<ICadDocument, EmbeddedDataProviderBase<TPayload>>();

        protected EmbeddedDataProviderFactoryBase(ICadEmbeddedDataObjects embeddedDataObjects, ILogger logger)
        {
            EmbeddedDataObjects = embeddedDataObjects;
            // Subscribed once for the factory's lifetime. The handler looks up the provider by the
            // event's document.
            EmbeddedDataObjects.DataObjectsModified += OnDataObjectsModified;

            Logger = logger;
        }

        private void OnDataObjectsModified(object sender, DataObjectsModifiedEventArgs e)
        {
            if (_cachedProviders.TryGetValue(e.Document, out EmbeddedDataProviderBase<TPayload> provider))
            {
                var modifications = GetModifications(e);
                var allData = GetAllData(e.Document);

                provider.Update(allData, modifications);
            }
        }

        /// <summary>
        /// The provider gets its first Update before it is cached. Modification events for this
        /// document are ignored until the Add.
        /// </summary>
        protected EmbeddedDataProviderBase<TPayload> GetOrCreateProvider(ICadDocument document)
        {
            if (!_cachedProviders.TryGetValue(document, out EmbeddedDataProviderBase<TPayload> provider))
            {
                provider = CreateProvider(document);
                var allData = GetAllData(document);
                provider.Update(allData);

                _cachedProviders.Add(document, provider);
            }

            return provider;
        }

        /// <summary>
        /// Keeps only empty-scope objects. If two of them share an id, ToDictionary throws
        /// ArgumentException.
        /// </summary>
        private static Dictionary<Guid, string> ExtractData(DataObject[] dataObjects)
                    => dataObjects.Where(x => x.Identifier.Scope == string.Empty).ToDictionary(x => x.Identifier.Id, x => x.Data);


        /// <summary>
        /// Only ids are passed on. Removed entries carry identifiers, while added and modified
        /// entries carry whole data objects.
        /// </summary>
        private static StoredDataObjectsModifications GetModifications(DataObjectsModifiedEventArgs args)
        {
            return new StoredDataObjectsModifications(
                args.Added.Select(x => x.Identifier.Id).ToArray(),
                args.Modified.Select(x => x.Identifier.Id).ToArray(),
                args.Removed.Select(x => x.Id).ToArray()
            );
        }

        private Dictionary<Guid, string> GetAllData(ICadDocument document)
        {
            var allData = this.EmbeddedDataObjects.GetAllStoredData(document);
            return ExtractData(allData);
        }
    }
}
