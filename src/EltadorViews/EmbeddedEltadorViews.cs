/*
 * Keeps per-view data as named entries embedded in a CAD document. The serializer wraps the JSON
 * from IEltadorViewsSerializer in an object holding the entry name under "Name" and the view data
 * as a string under "EltadorView"; Parse checks that string before anything else is read. The
 * provider finds entries by name through the base class's AllMetadata and TryGetPayload, and
 * creates missing ones with SetAsync. The factory gets its providers from GetOrCreateProvider, and
 * each one it creates shares the factory's serializer, logger and embedded-data objects.
 */
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Wraps the view data with its entry name. Objects without view data (another kind of
    /// embedded data in the same document) are refused, so the view providers leave them out.
    /// </summary>
    public class EmbeddedEltadorViewsSerializer : IEmbeddedDataSerializer<EltadorViewData>
    {
        private readonly IEltadorViewsSerializer _viewsSerializer;

        public EmbeddedEltadorViewsSerializer(IEltadorViewsSerializer viewsSerializer)
        {
            _viewsSerializer = viewsSerializer;
        }

        public string Serialize(EmbeddedData<EltadorViewData> data)
        {
            // The view data is kept as a nested JSON string, not a nested object, so Parse can
            // tell view entries from other embedded data by the token's type.
            return new JObject { ["Name"] = data.Name, ["EltadorView"] = _viewsSerializer.Serialize(data.Payload) }.ToString(Formatting.None);
        }

        public EmbeddedData<EltadorViewData> Deserialize(string jsonSerializedData)
        {
            var (json, name) = Parse(jsonSerializedData);
            return new EmbeddedData<EltadorViewData>(name, _viewsSerializer.Deserialize((string)json["EltadorView"]));
        }

        public string ExtractEmbeddedName(string jsonSerializedData) => Parse(jsonSerializedData).Name;

        private static (JObject Json, string Name) Parse(string jsonSerializedData)
        {
            var json = JObject.Parse(jsonSerializedData);
            // A missing field gives null, whose Type is null and not String, so both an absent and
            // a non-string field throw.
            if (json["EltadorView"]?.Type != JTokenType.String)
                throw new InvalidDataException("The embedded object holds no view data.");
            return (json, (string)json["Name"]);
        }
    }

    /// <summary>
    /// View data embedded in one document, one entry per view name.
    /// </summary>
    public class EmbeddedEltadorViewsProvider : EmbeddedDataProviderBase<EltadorViewData>, IEmbeddedEltadorViewsProvider
    {
        public EmbeddedEltadorViewsProvider(ICadDocument document, EmbeddedEltadorViewsSerializer serializer, ILogger logger, ICadEmbeddedDataObjects strategy)
            : base(document, serializer, logger, strategy)
        {
        }

        public bool TryGetViewData(string viewName, out EltadorViewData viewData)
        {
            viewData = null;
            // If several entries share the name, the first one in AllMetadata is used.
            var metadata = AllMetadata.FirstOrDefault(m => m.Name == viewName);
            if (metadata == null || !TryGetPayload(metadata.Id, out var data))
                return false;
            viewData = data.Payload;
            return true;
        }

        /// <summary>
        /// A new entry is written to the document right away; its write is not awaited.
        /// </summary>
        public (Guid Id, EmbeddedData<EltadorViewData> Data) GetOrCreateEmbeddedData(string viewName)
        {
            var metadata = AllMetadata.FirstOrDefault(m => m.Name == viewName);
            if (metadata != null && TryGetPayload(metadata.Id, out var existing))
                return (metadata.Id, existing);
            // An entry that exists but whose payload could not be read keeps its id, so the new
            // data is written under that id rather than a fresh one.
            var id = metadata?.Id ?? Guid.NewGuid();
            var data = new EmbeddedData<EltadorViewData>(viewName, new EltadorViewData { ViewReference = { Name = viewName } });
            // Because the task is discarded, a failed write is not observed here, and the caller
            // gets the data before it is stored.
            _ = SetAsync(id, data);
            return (id, data);
        }

        /// <summary>
        /// Throws when the entry is missing or cannot be read.
        /// </summary>
        public EltadorViewData GetPayload(Guid id)
            => TryGetPayload(id, out var data) ? data.Payload : throw new KeyNotFoundException($"No readable view data {id}.");
    }

    public class EmbeddedEltadorViewsProviderFactory : EmbeddedDataProviderFactoryBase<EltadorViewData>, IEmbeddedEltadorViewsProviderFactory
    {
        private readonly EmbeddedEltadorViewsSerializer _serializer;

        public EmbeddedEltadorViewsProviderFactory(ICadEmbeddedDataObjects embeddedDataObjects, EmbeddedEltadorViewsSerializer serializer, ILogger logger)
            : base(embeddedDataObjects, logger)
        {
            _serializer = serializer;
        }

        /// <summary>
        /// The cast relies on CreateProvider below making only EmbeddedEltadorViewsProvider
        /// instances.
        /// </summary>
        public IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document) => (IEmbeddedEltadorViewsProvider)GetOrCreateProvider(document);

        protected override EmbeddedDataProviderBase<EltadorViewData> CreateProvider(ICadDocument document)
            => new EmbeddedEltadorViewsProvider(document, _serializer, Logger, EmbeddedDataObjects);
    }
}
