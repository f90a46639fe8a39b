/*
 * Builds a snapshot of the current view from three sources. The document comes from the shared
 * context provider, and the camera and sun position each come through their own renderer API
 * scope. Each getter opens a scope, asks it for the needed API, converts the raw parameters with a
 * converter, and disposes the scope on return or throw.
 */
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewManagement;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador
{
	public class ViewportSnapshotProvider
	{
		private readonly IEltadorInstance _eltador;

		private readonly ViewportContextProvider _viewportContextProvider;

		public ViewportSnapshotProvider(IEltadorInstance eltador, ViewportContextProvider viewportContextProvider)
		{
			_eltador = eltador;
			_viewportContextProvider = viewportContextProvider;
		}

		/// <summary>
		/// Requires Context to be set, or reading Document throws. Camera and sun are read in
		/// separate API scopes, and either may throw EltadorRendererException.
		/// </summary>
		public ViewportSnapshot CaptureCurrentViewport()
		{
			// Initializer assignments run in order, so the document is read first, and a camera
			// failure means the sun is never queried.
			return new ViewportSnapshot
			{
				Document = _viewportContextProvider.Context.Document,
				Camera = GetCamera(),
				SunPosition = GetSunPosition()
			};
		}

		private Camera GetCamera()
		{
			using IEltadorApiScope eltadorApiScope = _eltador.BeginApiScope();
			IEltadorCameraApi cameraApi;
			if (!eltadorApiScope.TryGetCameraApi(out cameraApi))
			{
				// A missing camera API is reported with NO_DOCUMENT_OPEN, the same code a caller
				// would see for a closed document.
				throw new EltadorRendererException(EltadorResult.NO_DOCUMENT_OPEN, "Could not get camera API.");
			}
			EltadorResult result = cameraApi.GetCamera(out var cameraParams);
			if (result != EltadorResult.Success)
			{
				throw new EltadorRendererException(result, "Could not get camera params.");
			}
			return CameraConverter.FromCameraParams(cameraParams);
		}

		private SunPosition GetSunPosition()
		{
			using IEltadorApiScope eltadorApiScope = _eltador.BeginApiScope();
			IEltadorSunAndLocationApi sunAndLocationApi;
			if (!eltadorApiScope.TryGetSunAndLocationApi(out sunAndLocationApi))
			{
				throw new EltadorRendererException(EltadorResult.NO_DOCUMENT_OPEN, "Could not get time of day API.");
			}
			// The sun position is derived from the date and time data, which is why the time API
			// is used here.
			EltadorResult result = sunAndLocationApi.GetDate(out var timeData);
			if (result != EltadorResult.Success)
			{
				throw new EltadorRendererException(result, "Could not get current time.");
			}
			return SunPositionConverter.FromTimeData(timeData);
		}
	}
}
