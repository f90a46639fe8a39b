/*
 * Builds WorldInfo from a CAD view. If the fresh export handle picks the cached handle as its best
 * match, only a delta is applied to the cached world; otherwise a full snapshot is converted.
 * GetWorldInfoAsync only reads the cache, and callers fill or clear it through the two public
 * setters. Progress starts before the export and finishes in a finally block.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using Eltador.Progress;
using Eltador.WorldExport;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.WorldTransfer;

public class WorldInfoProvider : IWorldInfoProvider
{
    private readonly ExportProgress _exportProgress;
    private readonly Lock _lock = new();
    /// <summary>
    /// The handle and the world built from it form the base for the next delta; null means a full
    /// snapshot is needed.
    /// </summary>
    private (IFlatWorldHandle, ExportedWorld)? _lastWorld;

    public WorldInfoProvider(ExportProgress exportProgress)
    {
        _exportProgress = exportProgress;
    }

    public async Task<WorldInfo> GetWorldInfoAsync(ICadView view)
    {
        _exportProgress.Start();
        ExportedWorld exportedWorld;
        try
        {
            var worldHandle = await view.ExportWorldAsync(_exportProgress);
            // The cache is read once under the lock, so a concurrent set or clear can't split the
            // handle from its world between the match step and the delta step.
            var lastWorld = GetCachedLastWorld();
            if (lastWorld is not null)
            {
                // The cached handle is the only candidate, and any other result discards it, which
                // forces a full snapshot.
                var matchingHandle = await worldHandle.PickBestMatchAsync([lastWorld.Value.Item1]);
                if (matchingHandle != lastWorld.Value.Item1)
                {
                    lastWorld = null;
                }
            }

            if (lastWorld is null)
            {
                var snapshot = await worldHandle.GetWorldSnapshotAsync();
                exportedWorld = FlatWorldConverterToExportedWorld.CreateWorld(snapshot);
            }
            else
            {
                // The delta is taken relative to the cached handle and applied on top of the world
                // stored with it.
                var delta = await worldHandle.GetWorldDeltaFromAsync(lastWorld.Value.Item1);
                exportedWorld = FlatWorldConverterToExportedWorld.CreateWorld(lastWorld.Value.Item2, delta);
            }

        }
        finally
        {
            // Finish runs even when the export or the conversion throws, so every Start is paired
            // with a Finish.
            _exportProgress.Finish();
        }

        return new WorldInfo(
            new ModifiableWorldTree(exportedWorld.Geometry),
            exportedWorld.Materials);
    }


    public void SetCachedLastWorld(IFlatWorldHandle worldHandle, ExportedWorld world)
    {
        // The scope releases the lock when it is disposed at the end of the method, so the handle
        // and the world are always replaced together.
        using var _ = _lock.EnterScope();
        _lastWorld = ValueTuple.Create(worldHandle, world);
    }

    public void ClearCachedLastWorld()
    {
        using var _ = _lock.EnterScope();
        _lastWorld = null;
    }

    private (IFlatWorldHandle, ExportedWorld)? GetCachedLastWorld()
    {
        using var _ = _lock.EnterScope();
        return _lastWorld;
    }
}
