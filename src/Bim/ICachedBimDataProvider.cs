using Eltador.Cad.Bim;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;

namespace Eltador.Bim;

/// <summary>
/// Provides access to BIM data from the CAD host application.
/// This provides methods that are mostly async, whereas the synchrounsous version is <see cref="IBimDataProvider"/>.
/// Please use this method from the UI preferably, because it handles thread safety to COM CAD interfaces for the developpers...
/// </summary>
public interface ICachedBimDataProvider
{
    /// <summary>
    ///  Gets a value indicating whether BIM is supported by the current platform.
    /// </summary>
    bool IsBimSupported { get; }

    /// <summary>
    /// Gets the <see cref="IBimElement">elements</see> of the active view in the host CAD application.
    /// </summary>
    /// <returns>An array of elements.</returns>
    Task<IBimElement[]> GetBimElementsOfActiveViewAsync();

    /// <summary>
    /// Queries a <see cref="IBimElement"/> based on the specified <see cref="RendererInstanceId"/>.
    /// </summary>
    /// <param name="id">The render instance id.</param>
    /// <returns>A task that completes with the element.</returns>
    Task<IBimElement> GetByRenderInstanceIdAsync(RendererInstanceId id);

    /// <summary>
    /// Queries all render instances (i.e. entities) for a given <see cref="IBimElement"/> based on the specified <see cref="ExportId"/>.
    /// </summary>
    /// <param name="id">The export id.</param>
    /// <returns>A task that completes with the instances.</returns>
    Task<IEnumerable<RendererInstanceId>> GetInstancesByElementIdAsync(ExportId id);

    /// <summary>
    /// Asynchronously applies a search query to visibility of all Bim elements.
    /// If no matching elements are found, all Bim elements become invisible.
    /// </summary>
    /// <param name="query">A search query string.</param>
    /// <returns>A task that can be awaited for the completion of the operation.</returns>
    Task ApplySearchQueryAsync(string query);

    /// <summary>
    /// Resets <see cref="IBimElement">Bim element</see> engagement for search, such that all elements become visible.
    /// </summary>
    void Clear();
}
