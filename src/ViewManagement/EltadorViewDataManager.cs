/*
 * Keeps per-view data stored in the renderer's source document: a favourite flag, a link to a
 * visual settings preset and a sun position. It answers queries about that data. The constructor
 * subscribes to the document observer, to view renames and removals and to preset list changes,
 * then creates one views provider and one settings provider for the current source. The two Update
 * methods swap those providers when called. Writes and provider changes raise
 * EltadorViewsDataChanged. While a session from BeginEditingOperation is open, the rename handler
 * ignores view renames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Renderer;

namespace Eltador.ViewManagement
{
    public partial class EltadorViewDataManager : ObservableObject, IEltadorViewDataManager
    {
        private readonly IEmbeddedEltadorViewsProviderFactory _embeddedEltadorViewsProviderFactory;
        private readonly IEmbeddedSettingsProviderFactory _embeddedSettingsProviderFactory;
        private readonly ICadViews _cadViews;
        private readonly VisualSettingsManager _visualSettingsManager;
        private readonly IRendererActiveDocumentObserver _rendererDocumentObserver;
        private readonly ILogger _logger;
        /// <summary>
        /// Both providers are null while there is no source document or it is reported
        /// inaccessible, which is why several queries use ?. on them.
        /// </summary>
        private IEmbeddedEltadorViewsProvider _embeddedEltadorViewsProvider;
        private IEmbeddedSettingsProvider _embeddedSettingsProvider;

        /// <summary>
        /// this operation is to prevent external view data modifications until we have finished all the changes internally into view data
        /// </summary>
        private EditingOperationSession _editingOperation;

        /// <summary>
        /// The setter raises the change for IsEditingOperationInProgress, so listeners see both the
        /// start and the end of a session.
        /// </summary>
        private EditingOperationSession EditingOperation
        {
            get => _editingOperation;
            set
            {
                _editingOperation = value;
                RaisePropertyChanged(nameof(IsEditingOperationInProgress));
            }
        }

        public bool IsEditingOperationInProgress => _editingOperation != null;

        /// <summary>
        /// Only one session may be open at a time. The returned object ends the session when
        /// disposed, so callers can wrap internal edits in a using block.
        /// </summary>
        public IDisposable BeginEditingOperation()
        {
            if(IsEditingOperationInProgress)
                throw new InvalidOperationException("An editing operation is already in progress.");
            return new EditingOperationSession(this);
        }

        /// <summary>
        /// The session registers itself as the manager's current operation in its constructor, so
        /// creating one is what starts the editing state.
        /// </summary>
        private class EditingOperationSession : Disposable
        {
            private readonly EltadorViewDataManager _viewDataManager;

            public EditingOperationSession(EltadorViewDataManager viewDataManager)
            {
                _viewDataManager = viewDataManager;
                _viewDataManager.EditingOperation = this;
            }

            protected override void Dispose(bool disposing)
            {
                // The identity check means an older or already ended session cannot clear a newer
                // one. A second Dispose finds the field null or different and does nothing.
                if (disposing && _viewDataManager.EditingOperation == this)
                    _viewDataManager.EditingOperation = null;
            }
        }

        /// <summary>
        /// Raised after provider data changes, explicit saves and removals, and handled view
        /// renames.
        /// </summary>
        public event EventHandler<EventArgs> EltadorViewsDataChanged;

        public EltadorViewDataManager(
            IEmbeddedEltadorViewsProviderFactory embeddedEltadorViewsProviderFactory, 
            IEmbeddedSettingsProviderFactory embeddedSettingsProviderFactory,
            ICadViews cadViews, 
            VisualSettingsManager visualSettingsManager,
            IRendererActiveDocumentObserver rendererDocumentObserver,
            ILogger logger)
        {
            _embeddedEltadorViewsProviderFactory = embeddedEltadorViewsProviderFactory;
            _embeddedSettingsProviderFactory = embeddedSettingsProviderFactory;
            _cadViews = cadViews;
            _visualSettingsManager = visualSettingsManager;
            _rendererDocumentObserver = rendererDocumentObserver;
            _logger = logger;

            // These subscriptions go through weak event helpers tied to this instance. The lambdas
            // give the helpers the way to detach from the CAD view events.
            PropertyChangedWeakEventManager.AddHandler(_rendererDocumentObserver, RendererDocumentObserver_PropertyChanged, this);
            _cadViews.ViewChanged += WeakEventHandler.Build<ViewChangedEventArgs>(CadViews_UpdateViewReferenceOnViewRenamed, this, h => _cadViews.ViewChanged -= h);
            _cadViews.ViewRemoved += WeakEventHandler.Build<ViewRemovedEventArgs>(CadViews_OnViewRemoved, this, h => _cadViews.ViewRemoved -= h);
            // Only changes to the AllPresets property reach this handler.
            PropertyChangedWeakEventManager.AddHandler(_visualSettingsManager, VisualSettingsManager_OnAllPresetsChanged, this, nameof(VisualSettingsManager.AllPresets));

            // Providers are created here for whatever source is current at construction time.
            UpdateEmbeddedEltadorViewsProvider();
            UpdateEmbeddedSettingsProvider();
        }

        /// <summary>
        /// The old provider is unsubscribed before it is dropped, so it can no longer raise this
        /// manager's event. A new one exists only for a present source that is not reported
        /// inaccessible.
        /// </summary>
        private void UpdateEmbeddedEltadorViewsProvider()
        {
            if (_embeddedEltadorViewsProvider != null)
            {
                _embeddedEltadorViewsProvider.DataChanged -= EmbeddedEltadorViewsProvider_DataChanged;
                _embeddedEltadorViewsProvider = null;
            }
            if (_rendererDocumentObserver.Source != null && _rendererDocumentObserver.IsSourceAccessible != false)
            {
                _embeddedEltadorViewsProvider = _embeddedEltadorViewsProviderFactory.CreateForDocument(_rendererDocumentObserver.Source);
                _embeddedEltadorViewsProvider.DataChanged += EmbeddedEltadorViewsProvider_DataChanged;
            }
        }

        /// <summary>
        /// Follows the same rules as the views provider, so both providers are always built for the
        /// same source when these run together.
        /// </summary>
        private void UpdateEmbeddedSettingsProvider()
        {
            if (_embeddedSettingsProvider != null)
            {
                _embeddedSettingsProvider.DataChanged -= EmbeddedSettingsProvider_DataChanged;
                _embeddedSettingsProvider = null;
            }
            if (_rendererDocumentObserver.Source != null && _rendererDocumentObserver.IsSourceAccessible != false)
            {
                _embeddedSettingsProvider = _embeddedSettingsProviderFactory.CreateForDocument(_rendererDocumentObserver.Source);
                _embeddedSettingsProvider.DataChanged += EmbeddedSettingsProvider_DataChanged;
            }
        }

        /// <summary>
        /// Every kind of stored modification is folded into the single aggregate event; the event
        /// arguments are not inspected.
        /// </summary>
        private void EmbeddedEltadorViewsProvider_DataChanged(object sender, StoredDataObjectsModificationsEventArgs e)
        {
            RaiseEltadorViewsDataChanged();
        }

        private void EmbeddedSettingsProvider_DataChanged(object sender, StoredDataObjectsModificationsEventArgs e)
        {
            RaiseEltadorViewsDataChanged();
        }

        private readonly SemaphoreSlim _updateViewsDataLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Serializes the async void rename handler, so overlapping renames update stored
        /// references one at a time.
        /// </summary>
        private readonly SemaphoreSlim _updateViewReferenceNameLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Cleans stored view data against the current document: entries for missing views or with
        /// nothing set are deleted, a non-favourite favourite state is cleared, and links to renamed
        /// presets take the new name.
        /// </summary>
        protected virtual async Task UpdateViewsDataAsync()
        {
            // Changes are collected by stored id during the scan and written only after it
            // finishes, so the metadata sequence is not changed while it is being enumerated.
            var updatedViewsData = new Dictionary<Guid, EmbeddedData<EltadorViewData>>();
            var deletionCandidates = new Dictionary<Guid, EltadorViewDataValidationStates>();

            // Views are fetched once; Validate matches stored references against them by name.
            var allViewsInRendererDocument = await _cadViews.GetAllViewsAsync();

            foreach (var metadata in _embeddedEltadorViewsProvider.AllMetadata)
            {
                var eltadorViewData = _embeddedEltadorViewsProvider.GetPayload(metadata.Id);

                // A link to a renamed preset is rewritten with the preset's new name.
                if (eltadorViewData.VisualSettings != null && TryGetUpdatedSettingsName(eltadorViewData.VisualSettings, out var updatedName))
                {
                    eltadorViewData.VisualSettings.Name = updatedName;
                    // A renamed link is queued for writing even if the same entry is later marked
                    // for deletion. The write pass runs before the deletion pass, so such an entry
                    // is updated and then deleted.
                    updatedViewsData[metadata.Id] = new EmbeddedData<EltadorViewData>(metadata.Name, eltadorViewData);
                }

                // Validation runs after the name fix but does not depend on it, because preset
                // links are checked by Identifier.
                var validationState = Validate(eltadorViewData);
                
                switch (validationState)
                {
                    case EltadorViewDataValidationStates.Valid:
                        break;
                    case EltadorViewDataValidationStates.Invalid:
                    case EltadorViewDataValidationStates.InvalidFavoriteState:
                    case EltadorViewDataValidationStates.InvalidVisualSettings:
                        deletionCandidates[metadata.Id] = validationState;
                        break;
                }
            }

            // Each write is independent: a failure is logged and the remaining entries are still
            // processed.
            foreach (var updatedView in updatedViewsData)
            {
                try
                {
                    await _embeddedEltadorViewsProvider.SetAsync(updatedView.Key, updatedView.Value);
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }
            }

            foreach (var deletionCandidate in deletionCandidates)
            {
                try
                {
                    var id = deletionCandidate.Key;
                    switch (deletionCandidate.Value)
                    {
                        case EltadorViewDataValidationStates.Invalid:
                            await _embeddedEltadorViewsProvider.DeleteAsync(id);
                            break;
                        case EltadorViewDataValidationStates.InvalidFavoriteState:
                            // The payload is read again by id, because the write pass may have
                            // replaced it. An entry that no longer exists is skipped.
                            if (_embeddedEltadorViewsProvider.TryGetPayload(id, out var eltadorDataWithFavInvalid))
                            {
                                // Only the favourite state is removed, so the entry's settings
                                // link and sun position survive.
                                eltadorDataWithFavInvalid.Payload.FavoriteState = null;
                                await _embeddedEltadorViewsProvider.SetAsync(id, eltadorDataWithFavInvalid);
                            }
                            break;
                        // A link to a deleted preset is dropped; the rest stays stored.
                        case EltadorViewDataValidationStates.InvalidVisualSettings:
                            if (_embeddedEltadorViewsProvider.TryGetPayload(id, out var eltadorDataWithSettingsInvalid))
                            {
                                eltadorDataWithSettingsInvalid.Payload.VisualSettings = null;
                                await _embeddedEltadorViewsProvider.SetAsync(id, eltadorDataWithSettingsInvalid);
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }
            }

            // Checks run in a fixed order. A missing view, or an entry with nothing set, is
            // Invalid. Example: the view exists, FavoriteState.IsFavorite is false and the preset
            // is gone, so the result is Invalid and the entry is deleted. If the preset still
            // exists, the result is InvalidFavoriteState instead. An entry holding only a
            // non-favourite state is cleared to an empty entry, which the next run deletes.
            EltadorViewDataValidationStates Validate(EltadorViewData eltadorViewData)
            {
                // Views are matched by exact, case-sensitive name equality with the stored
                // reference.
                var viewExists = allViewsInRendererDocument.Any(x => x.Name == eltadorViewData.ViewReference.Name);
                if (!viewExists)
                    return EltadorViewDataValidationStates.Invalid;

                if (eltadorViewData.FavoriteState == null && eltadorViewData.VisualSettings == null && eltadorViewData.SunPosition == null)
                    return EltadorViewDataValidationStates.Invalid;

                var isFavoriteStateValid = eltadorViewData.FavoriteState == null || eltadorViewData.FavoriteState.IsFavorite;

                // A link is valid when a stored settings entry has the same id as the link's
                // Identifier.
                var isSettingsLinkValid = eltadorViewData.VisualSettings == null ||
                                          _embeddedSettingsProvider.AllMetadata.Any(p => p.Id == eltadorViewData.VisualSettings.Identifier);

                if (!isFavoriteStateValid && !isSettingsLinkValid)
                    return EltadorViewDataValidationStates.Invalid;

                if (!isFavoriteStateValid)
                    return EltadorViewDataValidationStates.InvalidFavoriteState;

                if (!isSettingsLinkValid)
                    return EltadorViewDataValidationStates.InvalidVisualSettings;

                return EltadorViewDataValidationStates.Valid;
            }
        }

        public async Task SaveViewDataAsync(ICadDocument document, string viewName, PresetSettingsSource settings, bool isFavorite, ViewSunPosition sunPosition)
        {
            // When the linked preset is the active one, the current visual settings are saved into
            // it first, so the link refers to up-to-date values. A null settings argument compares
            // its Identifier as null.
            if (_visualSettingsManager.ActivePreset.Id == settings?.Identifier)
            {
                await _visualSettingsManager.SaveVisualSettingsIntoActivePresetAsync();
            }

            // An entry is looked up or created by view name, and all three fields are overwritten,
            // so passing null clears a stored value.
            var (id, eltadorViewEmbeddedData) = _embeddedEltadorViewsProvider.GetOrCreateEmbeddedData(viewName);

            // A non-favourite view is stored as null rather than IsFavorite false, because
            // Validate treats a false favourite state as invalid.
            eltadorViewEmbeddedData.Payload.FavoriteState = !isFavorite ? null : new FavoriteState {IsFavorite = true};
            eltadorViewEmbeddedData.Payload.VisualSettings = settings;
            eltadorViewEmbeddedData.Payload.SunPosition = sunPosition;

            await _embeddedEltadorViewsProvider.SetAsync(id, eltadorViewEmbeddedData);

            RaiseEltadorViewsDataChanged();
        }

        public async Task RemoveViewDataAsync(ICadDocument document, string viewName)
        {
            // A view without stored data returns early and raises no event.
            if (!_embeddedEltadorViewsProvider.ContainsName(viewName))
                return;

            // Single expects exactly one entry with this name.
            var id = _embeddedEltadorViewsProvider.AllMetadata.Single(x => x.Name == viewName).Id;
            await _embeddedEltadorViewsProvider.DeleteAsync(id);

            RaiseEltadorViewsDataChanged();
        }

        private void RaiseEltadorViewsDataChanged()
        {
            EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false when there is no provider, no entry, or the entry is not marked favourite.
        /// Any exception also yields false.
        /// </summary>
        public bool IsFavoriteView(ICadView view)
        {
            try
            {
                return (_embeddedEltadorViewsProvider?.TryGetViewData(view.Name, out EltadorViewData viewData) ?? false)
                    && viewData.FavoriteState?.IsFavorite == true;
            }
            catch
            {
                //do nothing
                return false;
            }
        }

        public bool IsLinkedToSettings(ICadView view)
        {
            try
            {
                // The name check runs before the payload lookup. Any exception, including one from
                // a missing provider, is caught and yields false.
                if (!_embeddedEltadorViewsProvider.ContainsName(view.Name))
                    return false;

                return _embeddedEltadorViewsProvider.TryGetViewData(view.Name, out var viewData)
                    && viewData.VisualSettings != null;
            }
            catch
            {
                //do nothing
                return false;
            }
        }

        public bool HasExplicitSunPosition(ICadView view)
        {
            return TryGetSunPosition(view, out _);
        }

        /// <summary>
        /// The link is resolved through its Identifier to the stored settings data. The result is
        /// false if no such preset is stored.
        /// </summary>
        public bool TryGetLinkedSettings(ICadView view, out SettingsData settings)
        {
            if (TryGetLinkedSettingsPresetSource(view, out var eltadorViewData))
            {
                return _embeddedSettingsProvider.TryGetSettingsData(eltadorViewData.Identifier, out settings);
            }
            settings = null;
            return false;
        }

        /// <summary>
        /// Returns the name saved in the link. This can lag behind a renamed preset until
        /// UpdateViewsDataAsync rewrites it.
        /// </summary>
        public bool TryGetLinkedSettingsName(ICadView view, out string settingsName)
        {
            if(TryGetLinkedSettingsPresetSource(view, out var eltadorViewData))
            {
                settingsName = eltadorViewData.Name;
                return true;
            }
            settingsName = null;
            return false;
        }

        public bool TryGetLinkedSettingsPresetSource(ICadView view, out PresetSettingsSource linkedPresetSettingsSource)
        {
            try
            {
                // With no provider, no entry for the view or no link, the method returns false
                // with a null out value. Exceptions take the same path.
                if (_embeddedEltadorViewsProvider?.TryGetViewData(view.Name, out var viewData) ?? false)
                {
                    if (viewData.VisualSettings != null)
                    {
                        linkedPresetSettingsSource = viewData.VisualSettings;
                        return true;
                    }
                }
            }
            catch
            {
                //do nothing
            }
            linkedPresetSettingsSource = null;
            return false;
        }

        public bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition)
        {
            try
            {
                // Returns true only when a stored entry has a sun position, so views without
                // stored data report none.
                if (_embeddedEltadorViewsProvider?.TryGetViewData(view.Name, out var viewData) ?? false)
                {
                    if (viewData.SunPosition != null)
                    {
                        sunPosition = viewData.SunPosition;
                        return true;
                    }
                }
            }
            catch
            {
                //do nothing
            }
            sunPosition = null;
            return false;
        }

        private void RaiseEltadorViewsDataChangedOnCompletion(Task task)
        {
            EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true only when a stored preset has the link's Identifier and a different name.
        /// Example: a link {Identifier X, Name "Day"} with stored preset X named "Noon" gives true
        /// and "Noon". A missing preset gives false and is handled by Validate instead.
        /// </summary>
        private bool TryGetUpdatedSettingsName(PresetSettingsSource presetSettings, out string updatedName)
        {
            var settingsMetadata = _embeddedSettingsProvider.AllMetadata.FirstOrDefault(p => p.Id == presetSettings.Identifier);
            if (settingsMetadata != null)
            {
                updatedName = settingsMetadata.Name;
                return updatedName != presetSettings.Name;
            }
            updatedName = null;
            return false;
        }

        /// <summary>
        /// This is an async void handler, so every exception is caught and logged here rather than
        /// reaching the event source. The semaphore is released in finally, even on the early
        /// returns.
        /// </summary>
        private async void CadViews_UpdateViewReferenceOnViewRenamed(object sender, ViewChangedEventArgs e)
        {
            
            await _updateViewReferenceNameLock.WaitAsync();
            try
            {
                var document = e.View.Document;
                // Renames are ignored during an internal editing operation, for closed or
                // inaccessible documents and for views of a document whose data is not loaded.
                if (IsEditingOperationInProgress || document == null || document.IsClosed || !document.IsAccessible || document != _embeddedEltadorViewsProvider?.Document)
                    return;

                if(!_embeddedEltadorViewsProvider.AllMetadata.Any())
                    return;

                foreach (var metadata in _embeddedEltadorViewsProvider.AllMetadata)
                {
                    if(!_embeddedEltadorViewsProvider.TryGetPayload(metadata.Id, out var embeddedData))
                        continue;

                    // Entries are matched on the old view name. Only the first match is updated,
                    // and then the loop stops.
                    if (embeddedData.Payload.ViewReference.Name != e.OldName)
                        continue;

                    var eltadorViewData = embeddedData.Payload;
                    eltadorViewData.ViewReference.Name = e.View.Name;

                    // The stored entry's name is also replaced with the new view name, keeping
                    // name-based lookups in line with the reference.
                    var updatedViewData = new EmbeddedData<EltadorViewData>(e.View.Name, eltadorViewData);
                    await _embeddedEltadorViewsProvider.SetAsync(metadata.Id, updatedViewData);
                    EltadorViewsDataChanged?.Invoke(this, EventArgs.Empty);
                    break;
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
            finally
            {
                _updateViewReferenceNameLock.Release();
            }
        }
    }
}
