namespace Eltador.FileSystem;

/// <summary>
/// The bool results report whether each entry was queued.
/// </summary>
public interface IDeletionQueue : IDisposable
{
	bool AddFileDeletion(string file);
	bool AddDirectoryDeletion(string directory);

	/// <summary>
	/// Tries to execute all queued deletions.
	/// </summary>
	void ExecuteQueuedDeletions();
}
