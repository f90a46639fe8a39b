namespace Eltador.Assets;

/// <summary>
///    Provides queries for retrieving asset definitions.
/// </summary>
public interface IAssetDefinitionQueryProvider
{
    /// <summary>
    ///   Asynchronously queries all assets.
    /// </summary>
    /// <returns> A <see cref="Task{AssetQueryResult}"/> containing the results of a query as an <see cref="AssetQueryResult" />.</returns>
    Task<AssetQueryResult> QueryAllAsync();

    /// <summary>
    ///  Asynchronously queries the asset library using the provided query.
    /// </summary>
    /// <param name="query"> A query to execute.</param>
    /// <returns> A <see cref="Task{AssetQueryResult}"/> containing the results of a query as an <see cref="AssetQueryResult" />.</returns>
    Task<AssetQueryResult> QueryAsync(AssetQuery query);
}
