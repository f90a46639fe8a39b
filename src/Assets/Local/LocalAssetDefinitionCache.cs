using System.Collections.Concurrent;

namespace Eltador.Assets.Local;

/// <summary>
/// Parsed asset definitions by id, with the file each was read from.
/// </summary>
public class LocalAssetDefinitionCache
{
    private readonly ConcurrentDictionary<Guid, (AssetDefinition Definition, string Path)> _entries = new();

    public bool TryGetDefinition(Guid assetId, out AssetDefinition definition)
    {
        var found = _entries.TryGetValue(assetId, out var entry);
        definition = entry.Definition;
        return found;
    }

    public void AddDefinitionEntry(AssetDefinition definition, string path) => _entries[definition.Id] = (definition, path);
}
