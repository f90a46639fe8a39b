/*
 * Decides whether camera changes from the host app drive the renderer directly, and while they do,
 * remembers the field of view, two-point flag or orthographic window of the last synced camera.
 * SetCamera is the entry point. It converts the host camera, then either records overrides through
 * UpdateCameraSync or reduces the camera to position, roll-free orientation and any orthographic
 * window, before passing it to the renderer setter. Sync is effective only when it is requested,
 * the capture state is available or taking a screenshot, and no view export is in progress. While
 * sync is off, the override getters return null.
 */
using Avalonia.Threading;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using Eltador.ViewManagement.Calculations;
using GlmSharp;
using System;

namespace Eltador.Renderer
{
	public class CameraSyncState : ObservableObject, ICameraSyncState
	{
		private readonly IApiCaptureState _apiCaptureState;
		private readonly IRendererCameraSetter _rendererCameraSetter;
		private readonly Lazy<IViewExportManager> _viewExportManager;
		private bool _syncHostAppToEltadorRequested;
		private FieldOfView? _overwrittenFieldOfView;
		private bool? _overwrittenTwoPointPerspective;
		private vec4? _overwrittenOrthographicWindow;

		// we don't support setting the POV via sync if we are in capture mode,
		// this would cause unintentional scene modifications
		private bool NoSyncBlockingCaptureProcessRunning =>
			_apiCaptureState.IsAvailable ||
			_apiCaptureState.State == CaptureStates.CaptureScreenshot;

		/// <summary>
		/// Computed on every read rather than stored, so a capture or an export blocks sync without
		/// changing the requested flag.
		/// </summary>
		public bool SyncHostAppToEltador => SyncHostAppToEltadorRequested &&
			NoSyncBlockingCaptureProcessRunning &&
			!_viewExportManager.Value.IsExportInProgress;

		public bool SyncHostAppToEltadorRequested
		{
			get => _syncHostAppToEltadorRequested;
			set
			{
				// SetProperty reports true only on a real change, so assigning the same value
				// again skips the roll strip and the reset.
				if (SetProperty(ref _syncHostAppToEltadorRequested, value))
				{
					RaisePropertyChanged(nameof(SyncHostAppToEltador));

					// we only need to bring these changes renderer side if the sync was actually stopped
					if (!value)
					{
						// The renderer's current camera loses its roll at once, with no animated
						// transition.
						_rendererCameraSetter.StripRollFromCurrentCamera(CameraTransitionFlags.DisableTransition);
					}

					// if we are not syncing to the host app, we have
					// to keep the host app clean of any state changes
					if (!SyncHostAppToEltador)
						ResetCameraSync();
				}
			}
		}

		public CameraSyncState(
			IApiCaptureState apiCaptureState,
			IRendererCameraSetter rendererCameraSetter,
			Lazy<IViewExportManager> viewExportManager)
		{
			_apiCaptureState = apiCaptureState;
			_rendererCameraSetter = rendererCameraSetter;
			_viewExportManager = viewExportManager;

			// Only the capture state is observed here; export progress is read on demand but
			// raises no notification from this class.
			_apiCaptureState.PropertyChanged += (_, _) => RaisePropertyChanged(nameof(SyncHostAppToEltador));
		}

		private void ResetCameraSync()
		{
			OverwrittenFieldOfView = null;
			OverwrittenTwoPointPerspective = null;
			OverwrittenOrthographicWindow = null;
		}

		public virtual FieldOfView? OverwrittenFieldOfView
		{
			// The stored value is hidden rather than cleared while sync is blocked, and it shows
			// again once the block ends.
			get => SyncHostAppToEltador ? _overwrittenFieldOfView : null;
			private set => SetProperty(ref _overwrittenFieldOfView, value);
		}

		public virtual bool? OverwrittenTwoPointPerspective
		{
			get => SyncHostAppToEltador ? _overwrittenTwoPointPerspective : null;
			private set => SetProperty(ref _overwrittenTwoPointPerspective, value);
		}

		public virtual vec4? OverwrittenOrthographicWindow
		{
			get => SyncHostAppToEltador ? _overwrittenOrthographicWindow : null;
			private set => SetProperty(ref _overwrittenOrthographicWindow, value);
		}

		public void SetCamera(Cad.Views.Camera camera, CameraTransitionFlags transitionFlags)
		{
			var cameraParams = ViewManagement.CameraConverter.ToCameraParams(camera);
			if (SyncHostAppToEltador)
			{
				UpdateCameraSync(cameraParams);
				// Synced cameras are applied instantly, whatever transition flags the caller
				// passed.
				transitionFlags |= CameraTransitionFlags.DisableTransition;
			}
			else
			{
				// Without sync, the host's projection details are dropped, so the renderer keeps
				// its own projection.
				cameraParams = GetPlainCamera(cameraParams);
			}

			_rendererCameraSetter.Set(cameraParams, transitionFlags);
		}

		private static EltadorAPI.CameraParams GetPlainCamera(EltadorAPI.CameraParams cameraParams)
		{
			// Only position and the roll-free orientation are copied; field of view and the
			// two-point flag are not.
			var referenceCamera = new EltadorAPI.CameraParams
			{
				Position = cameraParams.Position,
				Orientation = (quat)Calculator.RemoveRoll((dquat)cameraParams.Orientation)
			};

			if (cameraParams.ProjectionType == EltadorAPI.ProjectionType.Orthographic)
			{
				referenceCamera.OrthoWindow = cameraParams.OrthoWindow;
			}

			return referenceCamera;
		}

		private void UpdateCameraSync(EltadorAPI.CameraParams camera)
		{
			// The aggregation context stays open until the method returns, so it covers the reset
			// and every override set below.
			using var _ = _rendererCameraSetter.OpenCameraAggregationContext();

			// Clearing first stops values from an earlier camera surviving, such as an
			// orthographic window after a switch to perspective.
			ResetCameraSync();

			if (camera.ProjectionType == EltadorAPI.ProjectionType.Orthographic)
			{
				OverwrittenOrthographicWindow = camera.OrthoWindow;
				// For an orthographic camera only the window is recorded, and the two-point flag
				// and field of view stay null.
				return;
			}

			// Only fields flagged active are recorded; inactive ones stay null from the reset.
			if (camera.ActiveFields.HasFlag(EltadorAPI.CameraParams.Fields.TwoPoint))
			{
				OverwrittenTwoPointPerspective = camera.TwoPoint;
			}

			if (camera.ActiveFields.HasFlag(EltadorAPI.CameraParams.Fields.Fov))
			{
				OverwrittenFieldOfView = new FieldOfView(camera);
			}
		}

		public BasicTypes.ProjectionModes? GetOverwrittenProjectionMode()
		{
			if (!SyncHostAppToEltador)
			{
				return null;
			}

			// Two-point takes precedence, then an orthographic window, then perspective; with no
			// overrides stored, the result is PERSPECTIVE.
			if (OverwrittenTwoPointPerspective == true)
			{
				return BasicTypes.ProjectionModes.TWO_POINT;
			}

			return OverwrittenOrthographicWindow.HasValue
				? BasicTypes.ProjectionModes.ORTHOGRAPHIC
				: BasicTypes.ProjectionModes.PERSPECTIVE;
		}
	}
}
