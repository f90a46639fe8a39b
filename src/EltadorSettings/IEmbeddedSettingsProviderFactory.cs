using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// A factory interface to create instances of <see cref="IEmbeddedSettingsProvider"/> for documents.
    /// </summary>
    public interface IEmbeddedSettingsProviderFactory
    {
        /// <summary>
        /// Each document gets its own provider, so preset ids and embedded settings are scoped per
        /// document.
        /// </summary>
        IEmbeddedSettingsProvider CreateForDocument(ICadDocument document);
    }
}
