// Stand-in for the CAD host API (Eltador.Cad.RenderingSync): the host's side of a rendering: view sync, viewport context and snapshot.
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync
{
    public interface ICadRenderingSync
    {
        /// <summary>Makes the view the one the next rendering start shows.</summary>
        Task PreselectViewForNextStartAsync(ICadView view);
    }

    /// <summary>A running rendering of the host.</summary>
    public interface ICadRenderingSession
    {
        /// <summary>Sends the view's world to the renderer and reports the view as shown.</summary>
        Task ExportViewAsync(ICadView view);

        /// <summary>Reports the view as shown, keeping the world already sent.</summary>
        Task SetReportedViewAsync(ICadView view);
    }

    /// <summary>The document and view the renderer shows.</summary>
    public record ViewportContext(ICadDocument Document, ICadView? View);

    public class ViewportSnapshot
    {
        public ICadDocument? Document { get; set; }
        public Camera? Camera { get; set; }
        public SunPosition? SunPosition { get; set; }
    }
}
