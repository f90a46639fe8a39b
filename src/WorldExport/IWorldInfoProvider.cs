/*
 * Gets world info for a CAD view; also sets or clears a cached last world.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;

namespace Eltador.WorldExport;

public interface IWorldInfoProvider
{
	Task<WorldInfo> GetWorldInfoAsync(ICadView view);

	void SetCachedLastWorld(IFlatWorldHandle worldHandle, ExportedWorld world);

	void ClearCachedLastWorld();
}
