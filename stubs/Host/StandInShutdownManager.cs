// Stand-in for the loading program's shutdown manager: counts keep-alive scopes, and RequestShutdown plays the CAD program closing.
namespace Eltador.Stubs.Host;

public sealed class StandInShutdownManager : IShutdownManager
{
	private readonly CancellationTokenSource _shutdown = new();
	private int _scopes;

	public bool IsShutdownRequested => _shutdown.IsCancellationRequested;

	public bool CanBeginKeepAliveScope => !IsShutdownRequested;

	public CancellationToken ShutdownCancellationToken => _shutdown.Token;

	/// <summary>Gets the number of keep-alive scopes that are open.</summary>
	public int OpenScopes => _scopes;

	public event EventHandler<EventArgs>? ShutdownRequested;

	public IDisposable BeginKeepAliveScope(object scopeInfo)
	{
		if (!CanBeginKeepAliveScope)
			throw new InvalidOperationException($"Shutdown requested, no keep-alive scope for {scopeInfo}.");
		Interlocked.Increment(ref _scopes);
		return new Scope(this);
	}

	public void RequestShutdown()
	{
		_shutdown.Cancel();
		ShutdownRequested?.Invoke(this, EventArgs.Empty);
	}

	private sealed class Scope(StandInShutdownManager owner) : IDisposable
	{
		private int _disposed;

		public void Dispose()
		{
			if (Interlocked.Exchange(ref _disposed, 1) == 0)
				Interlocked.Decrement(ref owner._scopes);
		}
	}
}
