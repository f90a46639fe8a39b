/*
 * Moves the renderer to a CAD view: it exports geometry when needed, sets the camera, sun and
 * linked visual preset, and records the view as the exported one. Only one export runs at a time;
 * a lock guards this, and IsExportInProgress publishes it. Camera changes go through an
 * aggregation context, and a scope object keeps IsCameraUpdateInProgress true until the renderer
 * reports the transition result. Errors inside the export steps are logged, not thrown. The two
 * public methods differ only in whether they wait for that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.ViewManagement;

public class ViewExportManager : ObservableObject, IViewExportManager
{
	/// <summary>
	/// Marks one pending camera transition. Only the first scope registered and the last one
	/// removed raise the change notice, so overlapping exports notify on the edges alone, for
	/// example when the count goes 0 to 1 and 1 to 0.
	/// </summary>
	private sealed class CameraTransitionScope : IDisposable
	{
		private readonly ViewExportManager _owner;

		public CameraTransitionScope(ViewExportManager owner)
		{
			_owner = owner;
			lock (_owner._lock)
			{
				_owner._cameraUpdateScopes.Add(this);
				if (_owner._cameraUpdateScopes.Count == 1)
				{
					_owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
				}
			}
		}

		public void Dispose()
		{
			lock (_owner._lock)
			{
				// Remove returns false on a second Dispose, so disposing twice neither changes the
				// count nor raises a duplicate notice.
				if (_owner._cameraUpdateScopes.Remove(this) && _owner._cameraUpdateScopes.Count == 0)
				{
					_owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
				}
			}
		}
	}

	private readonly ICadRenderingSync _cadRenderingSync;

	private readonly Func<ICadRenderingSession?> _getCadRenderingSession;

	private readonly IEltadorViewDataManager _eltadorViewDataManager;

	private readonly VisualSettingsManager _visualSettingsManager;

	private readonly IExportedViewProvider _exportedViewProvider;

	private readonly INavigationState _navigationState;

	private readonly SunSettingsUpdater _sunSettingsUpdater;

	private readonly IRendererCameraSetter _rendererCameraSetter;

	private readonly ViewExportHelper _viewExportHelper;

	private readonly IEltadorCameraProjectionState _eltadorCameraProjectionState;

	private readonly Lazy<IRendererSettingsUpdater> _rendererSettingsUpdater;

	private readonly ILogger _logger;

	private bool _isExportInProgress;

	private readonly IRendererCameraSetter _cameraSetter;

	private readonly object _lock = new object();

	private readonly List<CameraTransitionScope> _cameraUpdateScopes = new List<CameraTransitionScope>();

	public bool IsExportInProgress
	{
		get
		{
			return _isExportInProgress;
		}
		private set
		{
			SetProperty(ref _isExportInProgress, value);
		}
	}

	public bool IsCameraUpdateInProgress => _cameraUpdateScopes.Any();

	public ViewExportManager(ICadRenderingSync cadRenderingSync, Func<ICadRenderingSession?> getCadRenderingSession, IEltadorViewDataManager eltadorViewDataManager, VisualSettingsManager visualSettingsManager, IExportedViewProvider exportedViewProvider, INavigationState navigationState, IRendererCameraSetter cameraSetter, SunSettingsUpdater sunSettingsUpdater, IRendererCameraSetter rendererCameraSetter, ViewExportHelper viewExportHelper, IEltadorCameraProjectionState eltadorCameraProjectionState, Lazy<IRendererSettingsUpdater> rendererSettingsUpdater, ILogger logger)
	{
		_cameraSetter = cameraSetter;
		_cadRenderingSync = cadRenderingSync;
		_getCadRenderingSession = getCadRenderingSession;
		_eltadorViewDataManager = eltadorViewDataManager;
		_visualSettingsManager = visualSettingsManager;
		_exportedViewProvider = exportedViewProvider;
		_navigationState = navigationState;
		_sunSettingsUpdater = sunSettingsUpdater;
		_rendererCameraSetter = rendererCameraSetter;
		_viewExportHelper = viewExportHelper;
		_eltadorCameraProjectionState = eltadorCameraProjectionState;
		_rendererSettingsUpdater = rendererSettingsUpdater;
		_logger = logger;
	}

	public async Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view)
	{
		return await ExportViewAsync(view, awaitCameraTransition: true);
	}

	public async Task ExportViewAsync(ICadView view)
	{
		await ExportViewAsync(view, awaitCameraTransition: false);
	}

	private async Task<SetCameraResult> ExportViewAsync(ICadView view, bool awaitCameraTransition)
	{
		// The check and the set happen under one lock, so two concurrent calls can't both start.
		// The losing call throws before the try, so it doesn't clear the flag held by the running
		// export.
		lock (_lock)
		{
			if (IsExportInProgress)
			{
				throw new InvalidOperationException("ExportViewAsync cannot be called while an export is already in progress.");
			}
			IsExportInProgress = true;
		}
		// Stays Queued when the caller doesn't wait for the transition, or when an error is
		// caught.
		SetCameraResult cameraTransitionResult = SetCameraResult.Queued;
		CameraTransitionScope cameraTransitionScope = null;
		try
		{
			await _cadRenderingSync.PreselectViewForNextStartAsync(view);
			_navigationState.ActiveMode = EltadorAPI.MovementMode.Walking;
			// Camera sets below go through this context. Its CameraResultTask is awaited only
			// after the context has been disposed in the finally.
			ICameraAggregationContext cameraContext = _cameraSetter.OpenCameraAggregationContext();
			try
			{
				cameraTransitionScope = new CameraTransitionScope(this);
				Camera camera;
				ViewSunPosition? sunPosition;
				bool hasSunPosition;
				// When the helper reports that geometry must be exported, the session exports the
				// view before its camera is applied. Otherwise only the camera and sun are
				// applied, and the session is told which view is shown.
				if (_viewExportHelper.IsGeometryExportRequired(view.Document, _exportedViewProvider.ExportedDocument))
				{
					await _getCadRenderingSession()!.ExportViewAsync(view);
					camera = await view.GetCameraAsync();
					hasSunPosition = _eltadorViewDataManager.TryGetSunPosition(view, out sunPosition);
					// The returned task isn't awaited here; callers that wait use
					// cameraContext.CameraResultTask instead.
					SetFullCameraAsync(camera);
				}
				else
				{
					camera = await view.GetCameraAsync();
					hasSunPosition = _eltadorViewDataManager.TryGetSunPosition(view, out sunPosition);
					// Without stored sun data for the view, the CAD view's own sun position and
					// location are sent instead.
					if (!hasSunPosition)
					{
						Cad.Views.SunPosition cadSunPosition = await view.GetSunPositionAsync();
						_sunSettingsUpdater.SendSunAndLocation(SunPositionConverter.ToSunAndLocationSettings(cadSunPosition), true);
					}
					SetFullCameraAsync(camera);
					await _getCadRenderingSession()!.SetReportedViewAsync(view);
				}
				if (hasSunPosition)
				{
					EltadorAPI.TimeData timeData = ViewSunPositionConverter.ToTimeData(sunPosition);
					_sunSettingsUpdater.SendTimeData(timeData, true);
				}
				await ApplyLinkedPresetAsync(view);
				// An orthogonal camera is sent a second time, after the preset has been applied,
				// when the renderer is in orthographic mode.
				if (camera is OrthogonalCamera && _eltadorCameraProjectionState.IsInOrthographicMode)
				{
					SetFullCameraAsync(camera);
				}
			}
			finally
			{
				cameraContext.Dispose();
			}
			// When waiting, the scope is disposed once the result arrives. Otherwise a
			// continuation disposes it later, so IsCameraUpdateInProgress can still be true after
			// this method returns.
			if (awaitCameraTransition)
			{
				cameraTransitionResult = await cameraContext.CameraResultTask;
				cameraTransitionScope.Dispose();
			}
			else
			{
				// ContinueWith with no options also runs when the task faults or is cancelled, so
				// the scope is released in every outcome.
				cameraContext.CameraResultTask.ContinueWith(delegate
				{
					cameraTransitionScope.Dispose();
				});
			}
			// This is reached only if every step succeeded; on failure the previous exported view
			// is kept.
			_exportedViewProvider.ExportedView = view;
		}
		catch (Exception exception)
		{
			_logger.LogException(exception);
			// The scope is disposed only if it was created. A second Dispose on a scope already
			// handed to the continuation does nothing, since Remove then returns false.
			cameraTransitionScope?.Dispose();
		}
		finally
		{
			// Cleared on every path, including after a logged error, so a later export can start.
			IsExportInProgress = false;
		}
		return cameraTransitionResult;
	}

	private Task<SetCameraResult> SetFullCameraAsync(Camera camera)
	{
		// Removes the reverb, photo capture, link and video capture fields from the converted
		// parameters, then requests a default transition with reverb applied.
		EltadorAPI.CameraParams parameters = CameraConverter.ToCameraParams(camera).WithoutFields(EltadorAPI.CameraFlags.Reverb | EltadorAPI.CameraFlags.PhotoCapture | EltadorAPI.CameraFlags.DisableLink | EltadorAPI.CameraFlags.VideoCapture);
		CameraTransitionFlags flags = CameraTransitionFlags.Default | CameraTransitionFlags.ApplyReverb;
		return _rendererCameraSetter.SetAsync(parameters, flags);
	}

	private async Task ApplyLinkedPresetAsync(ICadView view)
	{
		if (_eltadorViewDataManager.TryGetLinkedSettingsName(view, out var settingsName))
		{
			await _visualSettingsManager.SetActivePresetByNameAsync(settingsName);
		}
		// Visual camera settings are pushed whether or not a linked preset exists. The Lazy
		// resolves the updater on first use.
		_rendererSettingsUpdater.Value.ApplySettings(SettingsGroups.Visual_Camera);
	}
}
