/*
 * Tracks when content items were first registered so that items registered within the last seven
 * days can be flagged as new. The constructor loads one id-to-date file for assets and one for
 * materials into an in-memory index keyed by content type, pairing each map with the file path it
 * came from. Registering ids adds dates to that index and writes the whole map for that type back
 * to its file. Queries read only the in-memory data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.Assets;
using Eltador.FileSystem;
using Eltador.Materials.Library;
using Newtonsoft.Json;

namespace Eltador.Content;

/// <inheritdoc />
public class NewContentItemManager : INewContentItemManager
{
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;
    private readonly JsonSerializer _serializer;

    /// <summary>
    /// Maps each content type to its backing file path and to the date each item id was first
    /// registered. Only Asset and Material get an entry, so lookups for any other type throw.
    /// </summary>
    private readonly Dictionary<ContentType, (string, Dictionary<Guid, DateTime>)> _itemDates;

    private readonly string _legacyAssetDatesFile;

    /// <summary>
    /// Initialises a new instance of <see cref="NewContentItemManager"/>.
    /// </summary>
    /// <param name="assetEnvironment">The asset environment to use</param>
    /// <param name="materialEnvironment">The material environment to use</param>
    /// <param name="fileSystemProvider">The file system provider to use</param>
    /// <param name="logger">The logger to log problems to</param>
    public NewContentItemManager(AssetEnvironment assetEnvironment, MaterialEnvironment materialEnvironment,
        IFileSystemProvider fileSystemProvider, ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
        _serializer = new JsonSerializer();
        _itemDates = new Dictionary<ContentType, (string, Dictionary<Guid, DateTime>)>();

        // Used only to delete this file after a per-type file is written.
        _legacyAssetDatesFile = Path.Combine(assetEnvironment.UserSettingsDirectory, "assetDates.json");
        BuildIndex(ContentType.Asset, Path.Combine(assetEnvironment.UserSettingsDirectory, "assetVariantDates.json"));
        BuildIndex(ContentType.Material, Path.Combine(materialEnvironment.UserSettingsDirectory, "materialDates.json"));
    }

    private void BuildIndex(ContentType contentType, string path)
    {
        var data = new Dictionary<Guid, DateTime>();

        if (_fileSystemProvider.Exists(path))
        {
            // A missing file, a read or parse error (logged, not thrown) or a null result all
            // leave an empty map, which RegisterNewItems then treats as a first run.
            try
            {
                using var reader = new JsonTextReader(new StreamReader(_fileSystemProvider.OpenRead(path)));
                data = _serializer.Deserialize<Dictionary<Guid, DateTime>>(reader) ?? new Dictionary<Guid, DateTime>();
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }

        _itemDates[contentType] = (path, data);
    }

    /// <inheritdoc />
    public IEnumerable<Guid> GetNewItems(ContentType contentType)
    {
        // ToArray takes a snapshot, so a later registration does not change a result that was
        // already returned.
        return _itemDates[contentType].Item2.Keys.Where(id => IsNew(contentType, id)).ToArray();
    }

    /// <inheritdoc />
    public bool IsNew(ContentType contentType, Guid id)
    {
        if (_itemDates[contentType].Item2.TryGetValue(id, out var addDate))
        {
            // Counts whole days since registration: an item added three days ago gives 3 and is
            // new, seven days ago gives 7 and is not, and DateTime.MinValue entries are always
            // old.
            return (DateTime.Today - addDate).Days < 7;
        }

        return false;
    }

    /// <inheritdoc />
    public void RegisterNewItems(ContentType contentType, IEnumerable<Guid> ids)
    {
        var data = _itemDates[contentType].Item2;
        var dataUpdated = false;
        // An empty map means a first run. Every given id is stamped with DateTime.MinValue so none
        // shows as new, and the file is written even when ids is empty.
        if (data.Count == 0)
        {
            // first run, mark everything as old
            foreach (var id in ids)
            {
                data[id] = DateTime.MinValue;
            }

            dataUpdated = true;
        }
        else
        {
            var today = DateTime.Today;
            foreach (var id in ids)
            {
                // Ids that are already known keep their first date, so registering them again does
                // not make them new.
                if (!data.ContainsKey(id))
                {
                    data[id] = today;
                    dataUpdated = true;
                }
            }
        }

        if (dataUpdated)
        {
            WriteNewItemsData(contentType);
        }
    }

    private void WriteNewItemsData(ContentType contentType)
    {
        var (path, data) = _itemDates[contentType];

        // The directory is created first so that the file can be created on a fresh profile.
        _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(path)!);
        
        using var writer = new JsonTextWriter(_fileSystemProvider.CreateText(path));
        _serializer.Serialize(writer, data);

        // remove legacy file (it's not contentType-aware)
        _fileSystemProvider.Delete(_legacyAssetDatesFile);
    }
}
