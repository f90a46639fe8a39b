// Stand-in for the CAD host API (Eltador.Cad.Documents): documents and their open, close, access and rename events.
namespace Eltador.Cad.Documents
{
    public interface ICadDocument
    {
        string Name { get; }
        bool IsClosed { get; }

        /// <summary>False while the host does not let the document be read or changed.</summary>
        bool IsAccessible { get; }

        bool SupportsEmbeddedData { get; }
    }

    public interface ICadDocuments
    {
        event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;
        event EventHandler<DocumentClosedEventArgs>? DocumentClosed;
        event EventHandler<DocumentAccessChangedEventArgs>? DocumentAccessChanged;
        event EventHandler<DocumentRenamedEventArgs>? DocumentRenamed;
    }

    public class DocumentOpenedEventArgs(ICadDocument document) : EventArgs
    {
        public ICadDocument Document { get; } = document;
    }

    public class DocumentClosedEventArgs(ICadDocument document) : EventArgs
    {
        public ICadDocument Document { get; } = document;
    }

    public class DocumentRenamedEventArgs(ICadDocument document, string oldName) : EventArgs
    {
        public ICadDocument Document { get; } = document;
        public string OldName { get; } = oldName;
    }

    /// <summary>The documents whose IsAccessible changed.</summary>
    public class DocumentAccessChangedEventArgs(ICadDocument[] documents) : EventArgs
    {
        public ICadDocument[] Documents { get; } = documents;
    }

    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public ICadDocument? ActiveDocument { get; init; }
    }
}
