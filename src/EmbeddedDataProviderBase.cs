/*
 * Stores payloads of one type as serialized named objects in a CAD document. All reads and writes
 * go through the strategy object. The provider keeps an id-to-name cache that changes only when
 * Update is called, and it raises PropertyChanged and DataChanged from there. Reset points save a
 * snapshot of all stored data, which can later replace the document's embedded data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador
{
    public abstract class EmbeddedDataProviderBase<TPayload> : IEmbeddedDataProvider<TPayload>, IStoredDataObjectsNotification, INotifyPropertyChanged
    {
        private readonly IEmbeddedDataSerializer<TPayload> _serializer;
        private readonly ILogger _logger;

        /// <summary>
        /// Carries no data. A token is matched to its reset point only by reference.
        /// </summary>
        private class EmbeddedDataResetPointToken : IEmbeddedDataResetPointToken
        {
            public EmbeddedDataResetPointToken()
            {
            }
        }

        /// <summary>
        /// Snapshot taken by the last CreateResetPointAsync. It stays null until that method is
        /// first called.
        /// </summary>
        private IList<DataObject> _resetPointData;
        private IEmbeddedDataResetPointToken _resetToken;

        protected EmbeddedDataProviderBase(
            ICadDocument document,
            IEmbeddedDataSerializer<TPayload> serializer,
            ILogger logger, 
            ICadEmbeddedDataObjects strategy)
        {
            Document = document;
            _serializer = serializer;
            _logger = logger;
            Strategy = strategy;
        }

        public ICadDocument Document { get; }

        public ICadEmbeddedDataObjects Strategy { get; }

        /// <summary>
        /// Maps ids to names of this provider's objects, as of the last Update. Name and id checks
        /// and AllMetadata read this, not the document.
        /// </summary>
        private Dictionary<Guid, string> _metadata = new Dictionary<Guid, string>();

        /// <summary>
        /// Ids of the objects of another kind in the same document, which the serializer refuses.
        /// </summary>
        private HashSet<Guid> _otherKind = new HashSet<Guid>();

        /// <summary>
        /// The public overloads work on the empty scope. Scoped access goes through the protected
        /// overloads.
        /// </summary>
        public Task SetAsync(Guid id, EmbeddedData<TPayload> payload)
        {
            return this.SetAsync(id, payload, string.Empty);
        }

        /// <summary>
        /// Serializes the embedded data payload
        /// </summary>
        /// <param name="payload">The payload.</param>
        /// <returns></returns>
        protected string Serialize(EmbeddedData<TPayload> payload)
        {
            return _serializer.Serialize(payload);
        }

        protected Task SetAsync(Guid id, EmbeddedData<TPayload> payload, string scope)
        {
            return this.Strategy.ExecuteOperationsAsync(
                this.Document,
                this.GetSetOperation(new DataObjectIdentifier(id, scope), payload)
            );
        }

        /// <summary>
        /// The name is stored inside the serialized payload, not in the identifier.
        /// </summary>
        protected SetEmbeddedDataOperation GetSetOperation(DataObjectIdentifier id, EmbeddedData<TPayload> payload)
        {
            return new SetEmbeddedDataOperation
            {
                DataObject = new DataObject(id, this.Serialize(payload))
            };
        }

        /// <summary>
        /// Deletes only the empty-scope object with this id. The name cache changes only when a
        /// later Update reports the removal.
        /// </summary>
        public virtual async Task DeleteAsync(Guid id)
        {
            var deleteOperation = new DeleteEmbeddedDataOperation
            {
                Identifier = new DataObjectIdentifier(id, string.Empty)
            };

            await this.Strategy.ExecuteOperationsAsync(this.Document, deleteOperation);
        }

        public bool TryGetPayload(Guid id, out EmbeddedData<TPayload> payload)
        {
            return TryGetPayload(id, out payload, string.Empty);
        }

        /// <summary>
        /// Returns false, with payload null, both when no object exists and when reading or
        /// deserializing throws. Such exceptions are logged, not rethrown.
        /// </summary>
        protected bool TryGetPayload(Guid id, out EmbeddedData<TPayload> payload, string scope)
        {
            payload = null;

            try
            {
                var rawDataObject = Strategy.GetStoredData(Document, new DataObjectIdentifier(id, scope));
                if (rawDataObject != null)
                {
                    payload = _serializer.Deserialize(rawDataObject.Data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Uniqueness is checked against the cached names. With {A: "Wall", B: "Roof"}, Rename(A,
        /// "Wall") returns at once, and Rename(A, "Roof") throws because B already uses that name.
        /// Otherwise the stored payload is read and written back under the new name.
        /// </summary>
        public virtual async Task RenameAsync(Guid id, string newName)
        {
            if (_metadata.TryGetValue(id, out string currentName) && currentName == newName)
            {
                return;
            }

            if (_metadata.ContainsValue(newName))
            {
                throw new Exception("Name already used");
            }
            else
            {
                DataObject dataObject = Strategy.GetStoredData(Document, new DataObjectIdentifier(id, string.Empty));
                if (dataObject == null)
                {
                    throw new InvalidOperationException("Embedded object doesn't exist.");
                }
                else
                {
                    // Only the payload is kept; the old name is replaced.
                    var payload = _serializer.Deserialize(dataObject.Data).Payload;
                    var data = new EmbeddedData<TPayload>(newName, payload);
                    await SetAsync(id, data);
                }
            }
        }

        /// <summary>
        /// Rebuilds the name cache from raw stored strings by extracting only each name, not the
        /// whole payload.
        /// </summary>
        public void Update(IReadOnlyDictionary<Guid, string> storedData)
        {
            // Objects of another kind are left out silently; other entries whose name cannot be
            // extracted are logged and left out of the new map.
            Dictionary<Guid, string> allMetadata = new Dictionary<Guid, string>();
            HashSet<Guid> otherKind = new HashSet<Guid>();

            foreach (var raw in storedData)
            {
                try
                {
                    allMetadata[raw.Key] = _serializer.ExtractEmbeddedName(raw.Value);
                }
                catch (InvalidDataException)
                {
                    otherKind.Add(raw.Key);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, $"Couldn't deserialize embedded Data {raw.Key}", LogLevel.Warning);
                }
            }
            _otherKind = otherKind;

            // Same count and every key mapping to the same name means no change. In that case the
            // cache is kept and no event is raised.
            if (allMetadata.Count == _metadata.Count && allMetadata.All(x =>
                _metadata.TryGetValue(x.Key, out string value) && value == x.Value))
            {
                return; // no changes detected
            }

            _metadata = allMetadata;

            // Bindings to AllMetadata reread it, and a new list is built on each read.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AllMetadata)));
        }

        /// <summary>
        /// Refreshes the cache first, so handlers of DataChanged see the new names.
        /// </summary>
        public void Update(IReadOnlyDictionary<Guid, string> storedData, StoredDataObjectsModifications updates)
        {
            // Saved before Update replaces the set, so objects that were of the other kind before
            // this change are also filtered out.
            var otherKindBefore = _otherKind;
            Update(storedData);

            // Changes of the other kind's objects, before or after this change, are not this provider's.
            bool Own(Guid id) => !otherKindBefore.Contains(id) && !_otherKind.Contains(id);
            updates = new StoredDataObjectsModifications(updates.Added.Where(Own).ToArray(), updates.Modified.Where(Own).ToArray(), updates.Removed.Where(Own).ToArray());

            // The event is raised only if some of this provider's ids are left after filtering.
            if (updates.Modified.Length > 0 || updates.Added.Length > 0 || updates.Removed.Length > 0)
            {
                OnDataChanged(updates);
            }
        }

        protected virtual void OnDataChanged(StoredDataObjectsModifications updates)
        {
            DataChanged?.Invoke(this, new StoredDataObjectsModificationsEventArgs(updates));
        }

        /// <summary>
        /// Reads straight from the document, across every scope and kind, bypassing the cache, and
        /// returns each raw serialized string.
        /// </summary>
        public IList<KeyValuePair<Guid, string>> GetAllStoredData()
        {
            var allStoredData = Strategy.GetAllStoredData(this.Document);
            return allStoredData.Select(x => new KeyValuePair<Guid, string>(x.Identifier.Id, x.Data)).ToList();
        }

        public bool ContainsName(string name)
        {
            return this._metadata.ContainsValue(name);
        }

        public bool ContainsId(Guid id)
        {
            return _metadata.ContainsKey(id);
        }

        /// <summary>
        /// Replaces any earlier snapshot and token, so an older token no longer matches.
        /// </summary>
        public Task<IEmbeddedDataResetPointToken> CreateResetPointAsync()
        {
            _resetPointData = Strategy.GetAllStoredData(Document);
            _resetToken = new EmbeddedDataResetPointToken();
            return Task.FromResult(_resetToken);
        }

        /// <summary>
        /// The token is checked before the snapshot, so a stale token gives ArgumentException even
        /// when data exists.
        /// </summary>
        public Task<bool> RestoreDataFromResetPointAsync(IEmbeddedDataResetPointToken resetPointToken)
        {
            if (!ReferenceEquals(_resetToken, resetPointToken))
            {
                throw new ArgumentException("Non-matching reset token.");
            }

            if (_resetPointData == null)
            {
                throw new InvalidOperationException("No reset data available.");
            }

            return RestoreDataFromResetPointAsyncInternal();
        }

        private async Task<bool> RestoreDataFromResetPointAsyncInternal()
        {
            try
            {
                var setOperations = _resetPointData.Select(x => new SetEmbeddedDataOperation
                    {
                        DataObject = x
                    })
                    .ToArray();

                // Reset comes first so objects created after the snapshot are removed before the
                // snapshot is written back; the snapshot holds every stored object, including
                // scoped ones, each restored in its own scope.
                CadEmbeddedDataOperation[] operations = [new ResetEmbeddedDataOperation(), .. setOperations];
                await Strategy.ExecuteOperationsAsync(Document, operations);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                // Any failure while applying the operations is logged and reported as false rather
                // than thrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Built from the cache, not the document, so it reflects only the last Update.
        /// </summary>
        public virtual IReadOnlyCollection<EmbeddedMetadata> AllMetadata =>
            _metadata.Select(x => new EmbeddedMetadata(x.Key, x.Value)).ToList();

        public event EventHandler<StoredDataObjectsModificationsEventArgs> DataChanged;
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
