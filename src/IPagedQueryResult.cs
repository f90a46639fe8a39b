namespace Eltador;

/// <summary>
/// Describes objects that can represent the results of an API call with paginated responses.
/// </summary>
/// <typeparam name="TResult">The type of the result.</typeparam>
public interface IPagedQueryResult<TResult>
{
    /// <summary>
    /// Gets the total number of records.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Asynchronously gets the results, paginating in the background.
    /// </summary>
    /// <param name="cancellationToken">A token allowing the caller to stop loading data.</param>
    /// <returns>A task that completes with the results.</returns>
    Task<TResult[]> GetAllDataAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously gets a <typeparamref name="TResult"/> by its index.
    /// </summary>
    /// <param name="index">The index to get.</param>
    /// <param name="cancellationToken">A token allowing the caller to stop loading data.</param>
    /// <returns>A task that represents the instance of <typeparamref name="TResult"/> at <paramref name="index"/>.</returns>
    Task<TResult> GetDataAsync(int index, CancellationToken cancellationToken = default);
}
