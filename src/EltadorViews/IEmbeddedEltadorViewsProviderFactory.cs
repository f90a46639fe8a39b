using Eltador.Cad.Documents;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// A factory interface to create instances of <see cref="IEmbeddedEltadorViewsProvider"/> for documents.
    /// </summary>
    public interface IEmbeddedEltadorViewsProviderFactory
    {
        /// <summary>
        /// Creates an embedded data provider for the given document.
        /// </summary>
        /// <returns>The embedded Eltador views provider for the given document</returns>
        IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document);
    }
}
