// Stand-in for the CAD program: an in-memory host with documents, views, embedded data, viewport context and rendering sync.
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Cad
{
    /// <summary>
    /// The CAD program in memory. A test or the stand-in host drives it through its methods and
    /// properties; each change raises the event that goes with it.
    /// </summary>
    public class InMemoryCadHost : ICadEnvironment, ICadDocuments, ICadViews, ICadEmbeddedDataObjects, ICadRenderingSync, ICadRenderingSession
    {
        private readonly List<InMemoryCadView> _views = [];
        private readonly Dictionary<ICadDocument, Dictionary<DataObjectIdentifier, DataObject>> _data = [];
        private ViewportContext? _viewportContext;

        public HostCad HostCad { get; set; }

        /// <summary>The document and view the renderer shows; setting a different one raises ViewportContextChanged.</summary>
        public ViewportContext? ViewportContext
        {
            get => _viewportContext;
            set
            {
                if (Equals(_viewportContext, value))
                    return;
                _viewportContext = value;
                ViewportContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ICadView? PreselectedView { get; private set; }
        public ICadView? ExportedView { get; private set; }
        public ICadView? ReportedView { get; private set; }

        public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
        public event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
        public event EventHandler<DocumentRenamedEventArgs>? DocumentRenamed;
        public event EventHandler<ViewChangedEventArgs>? ViewChanged;
        public event EventHandler<ViewRemovedEventArgs>? ViewRemoved;
        public event EventHandler<DataObjectsModifiedEventArgs>? DataObjectsModified;
        public event EventHandler? ViewportContextChanged;

        public InMemoryCadDocument OpenDocument(string name, bool supportsEmbeddedData = true)
        {
            var document = new InMemoryCadDocument(name, supportsEmbeddedData);
            DocumentOpened?.Invoke(this, new(document));
            return document;
        }

        public void CloseDocument(InMemoryCadDocument document)
        {
            document.IsClosed = true;
            DocumentClosed?.Invoke(this, new(document));
        }

        public void RenameDocument(InMemoryCadDocument document, string name)
        {
            var oldName = document.Name;
            document.Name = name;
            DocumentRenamed?.Invoke(this, new(document, oldName));
        }

        public void SetAccessible(bool accessible, params InMemoryCadDocument[] documents)
        {
            foreach (var document in documents)
                document.IsAccessible = accessible;
            DocumentAccessChanged?.Invoke(this, new([.. documents]));
        }

        public InMemoryCadView AddView(ICadDocument document, string name)
        {
            var view = new InMemoryCadView(document, name);
            _views.Add(view);
            return view;
        }

        public void RenameView(InMemoryCadView view, string name)
        {
            var oldName = view.Name;
            view.Name = name;
            ViewChanged?.Invoke(this, new(view, oldName));
        }

        public void RemoveView(InMemoryCadView view)
        {
            _views.Remove(view);
            ViewRemoved?.Invoke(this, new(view));
        }

        public Task<IEnumerable<ICadView>> GetAllViewsAsync() =>
            Task.FromResult<IEnumerable<ICadView>>(_views.Where(v => v.Document == ViewportContext?.Document).ToArray());

        public Task ExecuteOperationsAsync(ICadDocument document, params CadEmbeddedDataOperation[] operations)
        {
            if (!_data.TryGetValue(document, out var store))
                _data[document] = store = [];
            var before = new Dictionary<DataObjectIdentifier, DataObject>(store);
            foreach (var operation in operations)
            {
                switch (operation)
                {
                    case SetEmbeddedDataOperation set:
                        store[set.DataObject.Identifier] = set.DataObject;
                        break;
                    case DeleteEmbeddedDataOperation delete:
                        store.Remove(delete.Identifier);
                        break;
                    case ResetEmbeddedDataOperation:
                        store.Clear();
                        break;
                }
            }

            DataObjectsModified?.Invoke(this, new(
                document,
                store.Values.Where(o => !before.ContainsKey(o.Identifier)).ToArray(),
                store.Values.Where(o => before.TryGetValue(o.Identifier, out var old) && old != o).ToArray(),
                before.Keys.Where(id => !store.ContainsKey(id)).ToArray()));
            return Task.CompletedTask;
        }

        public DataObject? GetStoredData(ICadDocument document, DataObjectIdentifier identifier) =>
            _data.GetValueOrDefault(document)?.GetValueOrDefault(identifier);

        public DataObject[] GetAllStoredData(ICadDocument document) =>
            _data.TryGetValue(document, out var store) ? [.. store.Values] : [];

        public Task PreselectViewForNextStartAsync(ICadView view)
        {
            PreselectedView = view;
            return Task.CompletedTask;
        }

        /// <summary>Records the view as exported and reported; the viewport then shows it.</summary>
        public Task ExportViewAsync(ICadView view)
        {
            ExportedView = view;
            return SetReportedViewAsync(view);
        }

        public Task SetReportedViewAsync(ICadView view)
        {
            ReportedView = view;
            ViewportContext = new(view.Document, view);
            return Task.CompletedTask;
        }
    }

    public class InMemoryCadDocument(string name, bool supportsEmbeddedData) : ICadDocument
    {
        public string Name { get; internal set; } = name;
        public bool IsClosed { get; internal set; }
        public bool IsAccessible { get; internal set; } = true;
        public bool SupportsEmbeddedData { get; } = supportsEmbeddedData;
    }

    /// <summary>A view whose camera, sun position and world (instances and materials) a test sets.</summary>
    public class InMemoryCadView(ICadDocument document, string name) : ICadView
    {
        private int _exports;

        public string Name { get; internal set; } = name;
        public ICadDocument Document { get; } = document;
        public Camera Camera { get; set; } = new();
        public SunPosition SunPosition { get; set; } = new ExplicitSunPosition();
        public List<FlatWorldEntity> Entities { get; } = [];
        public Dictionary<ExportId, WorldGraphMaterial> Materials { get; } = [];

        public Task<Camera> GetCameraAsync() => Task.FromResult(Camera);

        public Task<SunPosition> GetSunPositionAsync() => Task.FromResult(SunPosition);

        /// <summary>Reports 0 and 100 and hands out a copy of the world as it is now.</summary>
        public async Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress progress)
        {
            await progress.ReportProgressAsync(new(0, "Exporting " + Name));
            var handle = new InMemoryFlatWorldHandle(this, ++_exports, new([.. Entities], new Dictionary<ExportId, WorldGraphMaterial>(Materials)));
            await progress.ReportProgressAsync(new(100, "Exporting " + Name));
            return handle;
        }
    }

    internal sealed class InMemoryFlatWorldHandle(InMemoryCadView view, int export, FlatWorldSnapshot snapshot) : IFlatWorldHandle
    {
        private InMemoryCadView View { get; } = view;
        private int Export { get; } = export;
        private FlatWorldSnapshot Snapshot { get; } = snapshot;

        /// <summary>The latest export of the same view among the candidates.</summary>
        public Task<IFlatWorldHandle?> PickBestMatchAsync(IEnumerable<IFlatWorldHandle> candidates) =>
            Task.FromResult<IFlatWorldHandle?>(candidates.OfType<InMemoryFlatWorldHandle>().Where(c => c.View == View).MaxBy(c => c.Export));

        public Task<FlatWorldSnapshot> GetWorldSnapshotAsync() => Task.FromResult(Snapshot);

        public Task<FlatWorldDelta> GetWorldDeltaFromAsync(IFlatWorldHandle from)
        {
            var old = ((InMemoryFlatWorldHandle)from).Snapshot;
            var ids = Snapshot.Entities.Select(e => e.Id).ToHashSet();
            return Task.FromResult(new FlatWorldDelta(
                Snapshot.Entities.Except(old.Entities).ToArray(),
                old.Entities.Select(e => e.Id).Where(id => !ids.Contains(id)).ToArray(),
                Snapshot.Materials.Where(m => !old.Materials.TryGetValue(m.Key, out var o) || o != m.Value).ToDictionary(),
                old.Materials.Keys.Where(k => !Snapshot.Materials.ContainsKey(k)).ToArray()));
        }
    }
}
