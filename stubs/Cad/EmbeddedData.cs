// Stand-in for the CAD host API (Eltador.Cad.EmbeddedData): data objects stored in a document and the operations that change them.
using Eltador.Cad.Documents;

namespace Eltador.Cad.EmbeddedData
{
    public interface ICadEmbeddedDataObjects
    {
        /// <summary>Runs the operations in order on the document's objects, then raises DataObjectsModified once.</summary>
        Task ExecuteOperationsAsync(ICadDocument document, params CadEmbeddedDataOperation[] operations);

        DataObject? GetStoredData(ICadDocument document, DataObjectIdentifier identifier);
        DataObject[] GetAllStoredData(ICadDocument document);
        event EventHandler<DataObjectsModifiedEventArgs>? DataObjectsModified;
    }

    /// <summary>Objects of a document are told apart by id and scope.</summary>
    public record DataObjectIdentifier(Guid Id, string Scope);

    public record DataObject(DataObjectIdentifier Identifier, string Data);

    public abstract class CadEmbeddedDataOperation
    {
    }

    /// <summary>Adds the object, or replaces the one with its identifier.</summary>
    public class SetEmbeddedDataOperation : CadEmbeddedDataOperation
    {
        public required DataObject DataObject { get; init; }
    }

    public class DeleteEmbeddedDataOperation : CadEmbeddedDataOperation
    {
        public required DataObjectIdentifier Identifier { get; init; }
    }

    /// <summary>Removes all objects of the document.</summary>
    public class ResetEmbeddedDataOperation : CadEmbeddedDataOperation
    {
    }

    /// <summary>What one batch of operations added, modified and removed in a document.</summary>
    public class DataObjectsModifiedEventArgs(ICadDocument document, DataObject[] added, DataObject[] modified, DataObjectIdentifier[] removed) : EventArgs
    {
        public ICadDocument Document { get; } = document;
        public DataObject[] Added { get; } = added;
        public DataObject[] Modified { get; } = modified;
        public DataObjectIdentifier[] Removed { get; } = removed;
    }
}
