using System;

namespace Eltador;

/// <summary>
/// Represents an event with information about modified stored data objects.
/// </summary>
public class StoredDataObjectsModificationsEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StoredDataObjectsModificationsEventArgs" /> class.
    /// </summary>
    /// <param name="modifications">The modifications.</param>
    public StoredDataObjectsModificationsEventArgs(StoredDataObjectsModifications modifications)
    {
        // The record is stored as given, so a handler sees the same key arrays the raiser built;
        // nothing here copies or checks them for null.
        Modifications = modifications;
    }

    /// <summary>
    /// Gets the modifications.
    /// </summary>
    /// <value>The modifications.</value>
    public StoredDataObjectsModifications Modifications { get; }
}
