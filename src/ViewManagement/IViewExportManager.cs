/*
 * Exports CAD views asynchronously, one variant also awaiting the camera transition's
 * SetCameraResult, with flags for export and camera-update progress.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Cad.Views;
using Eltador.Renderer;

namespace Eltador.ViewManagement;

public interface IViewExportManager : INotifyPropertyChanged
{
    bool IsExportInProgress { get; }
    bool IsCameraUpdateInProgress { get; }
    Task ExportViewAsync(ICadView view);
    Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view);
}
