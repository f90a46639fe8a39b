using System.ComponentModel;
using Eltador.Cad.Documents;

namespace Eltador;

/// <summary>
/// Allows provider/consumer-way accessing embedded data in context of active
/// document.
/// </summary>
/// <typeparam name="TPayload">
/// Stored data type.
/// </typeparam>
/// <remarks>
/// Exception handling description:
/// methods from this interface do not throw any exceptions in case embedded
/// data is broken, instead they are hiding such problems and just pretend that
/// nothing happen. We are handling problems with embedded data on the other
/// level based on <see cref="SetAsync"/> returned value.
/// </remarks>
public interface IEmbeddedDataProvider<TPayload> : IStoredDataObjectsNotification, INotifyPropertyChanged
{
	/// <summary>
	/// Gets active document instance.
	/// </summary>
	ICadDocument? Document { get; }

	/// <summary>
	/// Sets data object for given document.
	/// </summary>
	/// <param name="id">
	/// Id of data object.
	/// </param>
	/// <param name="payload">
	/// Object payload to be set.
	/// </param>
	Task SetAsync(Guid id, EmbeddedData<TPayload> payload);

	/// <summary>
	/// Deletes record for given document which match give id.
	/// </summary>
	/// <param name="id">Id to be delete.</param>
	Task DeleteAsync(Guid id);

	/// <summary>
	/// Retrieves all available data inside embedded data.
	/// </summary>
	/// <returns>List of pairs: (id;name).</returns>
	IList<KeyValuePair<Guid, string>> GetAllStoredData();

	/// <summary>
	/// Renames embedded data with given id.
	/// </summary>
	/// <param name="id">Id of data structure to rename.</param>
	/// <param name="newName">New name.</param>
	Task RenameAsync(Guid id, string newName);

	/// <summary>
	/// Tries to retrieve payload by id.
	/// </summary>
	/// <param name="id">Id of requested payload.</param>
	/// <param name="payload">Seeked payload.</param>
	/// <returns>Returns true if payload was found and retrieved, false otherwise.</returns>
	bool TryGetPayload(Guid id, out EmbeddedData<TPayload>? payload);

	/// <summary>
	/// Checks if embedded data contains payload with given name.
	/// </summary>
	bool ContainsName(string name);

	/// <summary>
	/// Checks if embedded data contains payload with given id.
	/// </summary>
	bool ContainsId(Guid id);

	/// <summary>
	/// Retrieves all metadata, which were stored inside embedded data.
	/// </summary>
	IReadOnlyCollection<EmbeddedMetadata> AllMetadata { get; }

	/// <summary>
	/// Create and returns a handle to a point in embedded data history that allows reverting to this point in the history
	/// </summary>
	/// <returns>A token for the created reset point.</returns>
	Task<IEmbeddedDataResetPointToken?> CreateResetPointAsync();

	///<summary>
	/// Restores the last reset point
	/// </summary>
	/// <returns>True if we were able to restore, false if we weren't</returns>
	Task<bool> RestoreDataFromResetPointAsync(IEmbeddedDataResetPointToken resetPointToken);
}
