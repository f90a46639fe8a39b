using System.Collections.Concurrent;

namespace Eltador.Assets.Local;

/// <summary>
/// Parsed asset definitions by id. The file each was read from is given with it but not kept: nothing
/// asks for it.
/// </summary>
public class LocalAssetDefinitionCache
{
    private readonly ConcurrentDictionary<Guid, AssetDefinition> _definitions = new();

    public bool TryGetDefinition(Guid assetId, out AssetDefinition definition) => _definitions.TryGetValue(assetId, out definition!);

    public void AddDefinitionEntry(AssetDefinition definition, string path) => _definitions[definition.Id] = definition;
}
