using System;

namespace Eltador;

/// <summary>
/// Represents changes to the stored data objects.
/// </summary>
/// <param name="Added">Array of added item keys.</param>
/// <param name="Modified">Array of modified item keys.</param>
/// <param name="Removed">Array of removed item keys.</param>
public record StoredDataObjectsModifications(Guid[] Added, Guid[] Modified, Guid[] Removed);
