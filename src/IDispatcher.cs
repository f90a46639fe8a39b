using System.Threading.Tasks;

namespace Eltador;

/// <summary>
/// Describes objects that handle command invocation.
/// </summary>
public interface IDispatcher
{
    /// <summary>
    /// Posts an <see cref="Action"/> to the UI thread.
    /// </summary>
    /// <param name="action">The action.</param>
    void Post(Action action);

    /// <summary>
    /// Invokes an <see cref="Action"/> on the UI thread.
    /// This method blocks until the action has been invoked.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="cancellationToken">A token informing the caller if the dispatcher has terminated.</param>
    void Invoke(Action action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Invokes an asynchronous <see cref="Action"/> on the UI thread.
    /// This method blocks until the task has been completed.
    /// </summary>
    /// <param name="function">The <see cref="Func"/> to invoke.</param>
    /// <param name="cancellationToken">A token informing the caller if the dispatcher has terminated.</param>
    void Invoke(Func<Task> function, CancellationToken cancellationToken = default);

    /// <summary>
    /// Invokes a <see cref="Func{T}"/> on the UI thread.
    /// This method blocks until the <paramref name="func"/> has been invoked and returns its result.
    /// </summary>
    /// <typeparam name="T">The return type.</typeparam>
    /// <param name="func">The <see cref="Func{T}"/> to invoke.</param>
    /// <param name="cancellationToken">A token informing the caller if the dispatcher has terminated.</param>
    /// <returns>An instance of <typeparamref name="T"/>.</returns>
    T Invoke<T>(Func<T> func, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously invokes an <see cref="Action"/> on the UI thread.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="cancellationToken">A token informing the caller if the dispatcher has terminated.</param>
    /// <returns>A task that completes once <paramref name="action"/> is invoked.</returns>
    Task InvokeAsync(Action action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously invokes a <see cref="Func"/> on the UI thread.
    /// This method directs the dispatcher to not block until the task has been completed.
    /// </summary>
    /// <param name="function">The <see cref="Func"/> to invoke.</param>
    /// <param name="cancellationToken">A token informing the caller if the dispatcher has terminated.</param>
    /// <returns>A task that completes once <paramref name="function"/> is invoked.</returns>
    Task InvokeAsync(Func<Task> function, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an indication whether the current thread is the dispatcher's backing thread.
    /// </summary>
    bool CheckAccess();
}
