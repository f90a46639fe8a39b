/*
 * Exposes a settable exported CAD view and a read-only exported document, both nullable.
 */
using System.ComponentModel;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement;

public interface IExportedViewProvider : INotifyPropertyChanged
{
    ICadView? ExportedView { get; set; }
    ICadDocument? ExportedDocument { get; }
}
