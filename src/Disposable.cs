namespace Eltador;

/// <summary>
/// Base of the dispose pattern: Dispose runs <see cref="Dispose(bool)"/> once.
/// </summary>
public abstract class Disposable : IDisposable
{
    private bool _disposed;

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
