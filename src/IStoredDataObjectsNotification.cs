namespace Eltador;

/// <summary>
/// A change in stored data has occurred.
/// </summary>
public interface IStoredDataObjectsNotification
{
	/// <summary>
	/// Occurs when a data item is created, deleted, modified or replaced.
	/// </summary>
	event EventHandler<StoredDataObjectsModificationsEventArgs> DataChanged;
}
