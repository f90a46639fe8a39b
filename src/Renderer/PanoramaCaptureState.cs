/*
 * Panorama capture state: passes its services and CaptureStates.CapturePanorama to the base class,
 * and adds one observable stereo flag.
 */
using System.Diagnostics.Tracing;
using System.Net.Http.Headers;

namespace Eltador.Renderer
{
  public class PanoramaCaptureState : BaseCaptureState
  {
    private bool _isStereo;

    public PanoramaCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager)
      : base(apiCaptureState, shutdownManager, CaptureStates.CapturePanorama) { }

    public bool IsStereo 
    {
      get => _isStereo;
      set { SetProperty(ref _isStereo, value); }
    }
  }
}
