/*
 * A capture state registered with the base class under CaptureStates.ExportStandalone. It adds an
 * observable flag that marks the export as a web export.
 */
namespace Eltador.Renderer;

public class StandaloneExportState : BaseCaptureState
{
    public StandaloneExportState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
        : base(apiCaptureState, shutdownManager, CaptureStates.ExportStandalone)
    {
    }
    private bool _isWebExport;
    public bool IsWebExport
    {
        get => _isWebExport;
        set => SetProperty(ref _isWebExport, value);
    }
}
