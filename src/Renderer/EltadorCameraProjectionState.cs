/*
 * Keeps three projection flags, orthographic, two-point and perspective, in step with the
 * projection-mode setting, with at most one of them true. Camera changes reported by the renderer
 * write their projection mode into that setting, and changes to the setting reach the flags
 * through UpdateProjectionState. Camera reports are ignored while host sync, the HMD, a screenshot
 * capture or a view-export camera update is active. When the settings data is replaced, the
 * handler moves to the setting object of the new data.
 */
using Avalonia.Threading;
using Eltador.BasicTypes;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using System;
using System.IO;

namespace Eltador.Renderer
{
	public class EltadorCameraProjectionState : ObservableObject, IEltadorCameraProjectionState
	{
		private readonly ISettingsDataProvider _settingsProvider;
		private readonly ICameraSyncState _cameraSyncState;
		private readonly IHmdState _hmdState;
		private readonly ScreenshotCaptureState _screenshotCaptureState;
		private readonly Lazy<IViewExportManager> _viewExportManager;

		/// <summary>
		/// The setting object currently subscribed to; it is replaced whenever the settings data
		/// changes.
		/// </summary>
		private ISetting<Setting.ProjectionMode> _projectionSetting;
		private bool _isInOrthographicMode;
		private bool _isInTwoPointMode;
		private bool _isInPerspectiveMode;

		public EltadorCameraProjectionState(
			ISettingsDataProvider settingsProvider,
			IRendererCameraObserver rendererCameraObserver,
			ICameraSyncState cameraSyncState,
			IHmdState hmdState,
			ScreenshotCaptureState screenshotCaptureState,
			Lazy<IViewExportManager> viewExportManager)
		{
			_cameraSyncState = cameraSyncState;
			_hmdState = hmdState;
			_screenshotCaptureState = screenshotCaptureState;
			_viewExportManager = viewExportManager;

			_settingsProvider = settingsProvider;

			rendererCameraObserver.CameraParamsChanged += OnCameraParamsChanged;
			_settingsProvider.SettingsDataChanged += (_, _) => BindToProjectionSettings();

			// Binding has to come first, because UpdateProjectionState reads the bound setting.
			BindToProjectionSettings();
			UpdateProjectionState();
		}

		public bool IsInOrthographicMode
		{
			get => _isInOrthographicMode;
			private set => SetProperty(ref _isInOrthographicMode, value);
		}

		public bool IsInTwoPointMode
		{
			get => _isInTwoPointMode;
			private set => SetProperty(ref _isInTwoPointMode, value);
		}

		public bool IsInPerspectiveMode
		{
			get => _isInPerspectiveMode;
			private set => SetProperty(ref _isInPerspectiveMode, value);
		}

		private void OnCameraParamsChanged(object sender, CameraParamsChangedEventArgs e)
		{
			// to skip camera getter calls in these scenarios
			if (_cameraSyncState.SyncHostAppToEltador ||
				_hmdState.IsEnabled ||
				_screenshotCaptureState.IsRunning ||
				_viewExportManager.Value.IsCameraUpdateInProgress)
			{
				return;
			}

			// An explicit projection mode wins. Without one, an active two-point field picks
			// TWO_POINT or PERSPECTIVE. With neither, the setting is left unchanged.
			if (e.CameraParams.TryGetProjectionMode(out ProjectionModes mode))
			{
				_projectionSetting.Value.Value = mode;
			}
			else
			{
				if (e.CameraParams.ActiveFields.HasFlag(EltadorAPI.CameraParams.Fields.TwoPoint))
				{
					_projectionSetting.Value.Value = e.CameraParams.TwoPoint ? ProjectionModes.TWO_POINT : ProjectionModes.PERSPECTIVE;
				}
			}
		}

		private void BindToProjectionSettings()
		{
			// On the first call from the constructor there is nothing to unsubscribe; later calls
			// detach from the old setting so it no longer drives updates.
			if (_projectionSetting != null)
			{
				_projectionSetting.PropertyChanged -= ProjectionSetting_OnPropertyChanged;
			}

			var settingsData = _settingsProvider.CurrentSettingsData;

			_projectionSetting = settingsData.GetSetting<Setting.ProjectionMode>();

			_projectionSetting.PropertyChanged += ProjectionSetting_OnPropertyChanged;
		}

		private void ProjectionSetting_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			UpdateProjectionState();
		}

		private void UpdateProjectionState()
		{
			SetToProjectionMode(_projectionSetting.Value.Value);
		}

		/// <summary>
		/// For example, TWO_POINT gives orthographic false, two-point true and perspective false; a
		/// mode outside these three leaves all flags false.
		/// </summary>
		public void SetToProjectionMode(ProjectionModes projectionMode)
		{
			IsInOrthographicMode = projectionMode is ProjectionModes.ORTHOGRAPHIC;
			IsInTwoPointMode = projectionMode is ProjectionModes.TWO_POINT;
			IsInPerspectiveMode = projectionMode is ProjectionModes.PERSPECTIVE;
		}

		public BasicTypes.ProjectionModes GetProjectionMode()
		{
			// The checks run in order. If every flag is false, for example after
			// SetToProjectionMode was given another mode, this throws InvalidDataException.
			return this switch
			{
					{ IsInOrthographicMode: true } => BasicTypes.ProjectionModes.ORTHOGRAPHIC,
					{ IsInTwoPointMode: true } => BasicTypes.ProjectionModes.TWO_POINT,
					{ IsInPerspectiveMode: true } => BasicTypes.ProjectionModes.PERSPECTIVE,
					_ => throw new InvalidDataException("The camera projection state has to be either, perspective, two point or orthographic, but is none.")
			};
		}

	}
}
