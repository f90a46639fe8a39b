/*
 * Keeps an in-memory map from asset id to definition file path and parsed head for a folder chosen
 * by a setting, so lookups by id need no disk scan. The map is built lazily under a lock on first
 * read and dropped by ForceRefresh. It is patched in place when a watched file is created or
 * changed, and rebuilt from scratch after renames, deletions or a change of the folder setting.
 * Watcher errors are counted and show as NeedsRefresh until the next refresh.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using CadAssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Assets.Local;

/// <summary>
/// An <see cref="IAssetIndex"/> over the folder a setting names: every "*.asset" file below it is the
/// definition of one asset, and the folder holding it is the asset's data folder. The index is built on
/// first use, rebuilt when the folder setting changes, and kept current by a file system watcher.
/// </summary>
public abstract class FolderAssetIndex<TDirectorySetting> : IAssetIndex where TDirectorySetting : ISingleValueObject<string>
{
    private const string DefinitionPattern = "*.asset";
    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly AssetDefinitionParser _parser;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;
    private readonly CadAssetSourceType _source;
    private readonly object _sync = new();
    /// <summary>
    /// Null means not built yet, and the Entries getter fills it on the next read. When two files
    /// carry the same id, the file enumerated last wins.
    /// </summary>
    private Dictionary<Guid, (string Path, AssetDefinitionHead Head)>? _entries;
    private FileSystemWatcher? _watcher;
    /// <summary>
    /// Raised by watcher errors through Interlocked; only ForceRefresh sets it back to zero.
    /// </summary>
    private int _errorCount;

    protected FolderAssetIndex(ISettingsDataProvider settingsDataProvider, CadAssetSourceType source, AssetDefinitionParser parser,
        IFileSystemProvider fileSystemProvider, ILogger logger)
    {
        _settingsDataProvider = settingsDataProvider;
        _source = source;
        _parser = parser;
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
        SourceDirectory = ReadDirectory();
        // The old watcher is disposed first, because StartTrackingChanges does nothing while one
        // exists. Then the new folder is watched and the map is dropped, so the next read scans
        // the new folder.
        settingsDataProvider.CurrentSettingsData.SettingChanged += (_, e) =>
        {
            if (e.SettingType != typeof(TDirectorySetting)) return;
            StopTrackingChanges();
            SourceDirectory = ReadDirectory();
            StartTrackingChanges();
            ForceRefresh();
        };
        StartTrackingChanges();
    }

    public bool NeedsRefresh => _errorCount > 0;

    public string SourceDirectory { get; private set; }

    public bool IsActive => _watcher is { EnableRaisingEvents: true };

    public event EventHandler<EventArgs>? AssetsChanged;

    public event EventHandler<AssetChangedEventArgs>? AssetChanged;

    /// <summary>
    /// ToArray copies the pairs, so the queryable is a snapshot that later file events do not
    /// alter.
    /// </summary>
    public Task<IQueryable<KeyValuePair<Guid, AssetDefinitionHead>>> GetQueryableDefinitionHeadsAsync()
        => Task.Run(() => Entries.Select(e => KeyValuePair.Create(e.Key, e.Value.Head)).ToArray().AsQueryable());

    /// <summary>
    /// An unknown id makes Find throw KeyNotFoundException, which surfaces as the faulted task.
    /// </summary>
    public Task<string> GetAssetDefinitionPathAsync(Guid identifier) => Task.Run(() => Find(identifier).Path);

    public Task<string> GetAssetDataPathAsync(Guid identifier) => Task.Run(() => Path.GetDirectoryName(Find(identifier).Path)!);

    public void ForceRefresh()
    {
        lock (_sync)
        {
            _entries = null;
            _errorCount = 0;
        }
        // Raised outside the lock, so handlers do not run while it is held.
        AssetsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void StartTrackingChanges()
    {
        lock (_sync)
        {
            // A missing folder leaves the index with no watcher and IsActive false. Watching is
            // tried again only when the setting changes or a caller starts tracking again.
            if (_watcher is not null || !_fileSystemProvider.DirectoryExists(SourceDirectory)) return;
            _watcher = new FileSystemWatcher(SourceDirectory, DefinitionPattern) { IncludeSubdirectories = true };
            _watcher.Created += (_, e) => OnDefinitionChanged(e.FullPath);
            _watcher.Changed += (_, e) => OnDefinitionChanged(e.FullPath);
            // Renames and deletions rebuild the whole map, as it is keyed by id and a removed file
            // cannot be read to learn its id.
            _watcher.Renamed += (_, _) => ForceRefresh();
            _watcher.Deleted += (_, _) => ForceRefresh();
            _watcher.Error += (_, _) => Interlocked.Increment(ref _errorCount);
            _watcher.EnableRaisingEvents = true;
        }
    }

    public void StopTrackingChanges()
    {
        lock (_sync)
        {
            _watcher?.Dispose();
            _watcher = null;
        }
    }

    private Dictionary<Guid, (string Path, AssetDefinitionHead Head)> Entries
    {
        get
        {
            lock (_sync)
            {
                if (_entries is not null) return _entries;
                var entries = new Dictionary<Guid, (string, AssetDefinitionHead)>();
                if (_fileSystemProvider.DirectoryExists(SourceDirectory))
                {
                    foreach (var file in _fileSystemProvider.EnumerateFiles(SourceDirectory, DefinitionPattern, SearchOption.AllDirectories))
                    {
                        // A file that fails to parse is logged and skipped, so one bad definition
                        // does not empty the index.
                        if (TryReadHead(file) is { } entry)
                            entries[entry.Id] = (file, entry.Head);
                    }
                }
                return _entries = entries;
            }
        }
    }

    private string ReadDirectory() => _settingsDataProvider.CurrentSettingsData.GetValue<TDirectorySetting, string>();

    private (string Path, AssetDefinitionHead Head) Find(Guid identifier)
        => Entries.TryGetValue(identifier, out var entry) ? entry
            : throw new KeyNotFoundException($"The asset {identifier} is not in the index of {SourceDirectory}.");

    private (Guid Id, AssetDefinitionHead Head)? TryReadHead(string file)
    {
        try
        {
            using var stream = _fileSystemProvider.OpenRead(file);
            return _parser.ParseHeadOnly(stream);
        }
        catch (Exception e)
        {
            _logger.LogException(e, $"Could not read the asset definition {file}", LogLevel.Warning);
            return null;
        }
    }

    private void OnDefinitionChanged(string file)
    {
        // A file still being written does not parse yet; its next change event reads it again.
        if (TryReadHead(file) is not { } entry)
            return;
        lock (_sync)
        {
            // With no map built there is nothing to patch, since the next read scans the file
            // anyway; the event is still raised.
            if (_entries is not null) _entries[entry.Id] = (file, entry.Head);
        }
        AssetChanged?.Invoke(this, new AssetChangedEventArgs(_source, entry.Id));
    }
}
