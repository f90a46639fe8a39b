using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Avalonia.Threading;
using System.ComponentModel;

/// This class observes the current document of a ViewportContextProvider.
/// While the current "Document" of the ViewportContext is null "Source" and "IsSourceAccessible" stay null
/// Will post methods to UI-Dispatcher since access to "DocumentClosed", "DocumentOpened" and "DocumentAccessChanged" can be from random worker threads, 
/// and also PropertyUpdates of ICadDocuments can have random calling threads access
namespace Eltador.Renderer
{
  public class RendererActiveDocumentObserver : ObservableObject, IRendererActiveDocumentObserver
  {
    private readonly ViewportContextProvider _viewportContextProvider;
    private ICadDocument _source;

    public RendererActiveDocumentObserver(ViewportContextProvider viewportContextProvider, ICadDocuments documents)
    {
      _viewportContextProvider = viewportContextProvider;

      documents.DocumentOpened += OnDocumentOpened;
      documents.DocumentClosed += OnDocumentClosed;
      documents.DocumentAccessChanged += OnDocumentAccessChanged;

      _viewportContextProvider.PropertyChanged += ViewportContextProviderOnPropertyChanged;
    }

    /// The source for this observer is provided by the contexts active document.
    public ICadDocument Source
    {
      get => _source;
      private set
      {
        // Accessibility is derived from the source, so it is re-announced whenever the source
        // changes.
        if(SetProperty(ref _source, value))
        {
          RaisePropertyChanged(nameof(IsSourceAccessible));
        }
      }
    }

    public bool? IsSourceAccessible => _source?.IsAccessible;

    private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      // Only the document shown in the current viewport context becomes the source; other opened
      // documents are ignored.
      if (e.Document == _viewportContextProvider.Context?.Document)
      {
        Dispatcher.UIThread.Post(() =>
        {
          Source = e.Document;
        });
      }
    }

    private void OnDocumentAccessChanged(object sender, DocumentAccessChangedEventArgs e)
    {
      foreach (var document in e.Documents)
      {
        // An access change affects only the observed document; the notification is marshalled to
        // the UI thread.
        if (_source == document)
        {
          Dispatcher.UIThread.Post(() =>
          {
            RaisePropertyChanged(nameof(IsSourceAccessible));
          });
        }
          
      }
    }

    private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
    {
      // Compared on the UI thread, after the context changes posted before it have been applied,
      // so closing a document the viewport has just left does not clear the new source.
      Dispatcher.UIThread.Post(() =>
      {
        if (_source == e.Document)
        {
          Source = null;
        }
      });
    }

    private void ViewportContextProviderOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The context is read before posting, so the UI thread applies the document that was current
      // when the change was raised.
      var currentContext = _viewportContextProvider.Context;

      Dispatcher.UIThread.Post(() =>
      {
        Source = currentContext?.Document;
      });
    }
  }
}
