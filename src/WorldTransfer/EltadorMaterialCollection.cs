/*
 * Maps exported material ids to integer ids drawn from an IdManager and raises MaterialAdded when
 * a new mapping is created. Some ids are answered without registering anything: the no-material id
 * gives -1 and an id with no value gives the default id, whose material SendDefaultMaterials
 * pushes to the world API. Clear empties the map, resets the issuer and takes the issuer's first
 * fresh id as the new default.
 */
using System;
using System.Collections.Concurrent;
using Eltador.Cad.ExportedWorld;
using Eltador.Materials;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.WorldTransfer;

public class EltadorMaterialCollection : IEltadorMaterialCollection
{
    private readonly IdManager _idManager = new();
    private readonly ConcurrentDictionary<ExportId, int> _registeredMaterials = new();
    /// <summary>
    /// Only Clear changes this value, taking it from the freshly reset IdManager.
    /// </summary>
    private int _defaultId = 0;

    public int GetId(ExportId materialId)
    {
        if (materialId == ExportId.UseParentMaterial)
            throw new ArgumentException("Root instance cannot have a parent material", nameof(materialId));

        if (materialId == ExportId.NoMaterial)
            return -1;

        if (!materialId.HasValue)
            return _defaultId;

        // Only the call whose factory created the entry sees true, so one registration is
        // announced once; after RemoveId the same material id is registered and announced again.
        if (GetOrAddId(materialId, out var eltadorId))
            MaterialAdded?.Invoke(this, new MaterialAddedEventArgs(materialId, eltadorId));

        return eltadorId;
    }

    private bool GetOrAddId(ExportId materialId, out int id)
    {
        var newValue = false;
        // The flag is set inside the factory, which runs only when the key is absent; the lock
        // keeps two calls for one new id from both running it.
        lock (_registeredMaterials)
        {
            id = _registeredMaterials.GetOrAdd(materialId, key =>
            {
                newValue = true;
                return (int)_idManager.GetId();
            });
        }
        
        return newValue;
    }
    
    public bool HasId(ExportId materialId, out int eltadorId)
    {
        if (!materialId.HasValue)
        {
            eltadorId = 0;
            return false;
        }

        return _registeredMaterials.TryGetValue(materialId, out eltadorId);
    }

    public bool RemoveId(ExportId materialId, out int eltadorId)
    {
        if (!materialId.HasValue)
        {
            eltadorId = 0;
            return false;
        }
        
        return _registeredMaterials.TryRemove(materialId, out eltadorId);
    }

    private static ExportedMaterial GetDefaultMaterial()
    {
        var defaultMatParam = MaterialParameter.Default;
        // Roughness 1 and specular 0 replace the library defaults for the fallback material.
        defaultMatParam.roughness = 1.0f;
        defaultMatParam.specular = 0f;
        return new ExportedMaterial(null, defaultMatParam, TextureParams.Default, null);
    }

    public void SendDefaultMaterials(IEltadorWorldApi worldApi)
    {
        var defaultMaterial = GetDefaultMaterial();
        var defaultMatParam = defaultMaterial.Material;
        var defaultTexParam = defaultMaterial.Texture;
        worldApi.AddMaterial(_defaultId, ref defaultMatParam, ref defaultTexParam);
    }

    public void Clear()
    {
        // The map and issuer are emptied before the default id is drawn, so the default is the
        // first id issued after a reset.
        _registeredMaterials.Clear();
        _idManager.Reset();
        _defaultId = (int)_idManager.GetId();
    }

    public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
}
