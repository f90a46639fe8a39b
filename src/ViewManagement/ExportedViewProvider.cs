/*
 * Tracks which view and document are being exported by following the viewport context. On any
 * property change of the context provider it copies the context's view, and setting the view also
 * sets ExportedDocument to that view's document, or null.
 */
using System.ComponentModel;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement
{
  public class ExportedViewProvider : ObservableObject, IExportedViewProvider
  {
    private readonly ViewportContextProvider _viewportContextProvider;
    private ICadView _exportedView;
    private ICadDocument _exportedDocument;

    public ExportedViewProvider(ViewportContextProvider viewportContextProvider)
    {
      _viewportContextProvider = viewportContextProvider;
      _viewportContextProvider.PropertyChanged += ViewportContextProviderOnPropertyChanged;
    }

    /// <summary>
    /// The property name is not checked, so every notification resyncs the view, including one
    /// where the context is null, which clears both properties.
    /// </summary>
    private void ViewportContextProviderOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      ExportedView = _viewportContextProvider.Context?.View;
    }

    public ICadView ExportedView
    {
      get => _exportedView;
      set
      {
        SetProperty(ref _exportedView, value);
        // The document is assigned after the view, so listeners of ExportedView can see the old
        // document briefly.
        ExportedDocument = value?.Document;
      }
    }

    public ICadDocument ExportedDocument
    {
      get => _exportedDocument;
      set => SetProperty(ref _exportedDocument, value);
    }
  }
}
