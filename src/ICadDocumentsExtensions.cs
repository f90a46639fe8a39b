/*
 * Checks that a CAD document is open and accessible, and optionally that it supports embedded
 * data.
 */
using Eltador.Cad.Documents;

namespace Eltador;

public static class ICadDocumentsExtensions
{
    public static bool IsValidAndSupportsEmbeddedData(this ICadDocument document)
    {
        return document.IsValid() && document.SupportsEmbeddedData;
    }

    public static bool IsValid(this ICadDocument document)
    {
        return !document.IsClosed && document.IsAccessible;
    }
}
