/*
 * Tracks the camera movement mode and whether an orthographic projection locks it. When the
 * instance starts, the mode resets to Fly and a camera API subscription feeds later mode changes
 * into ActiveMode. Assigning ActiveMode writes the "sp_fly" setting, 1 for Fly and 0 otherwise.
 */
using System.Runtime.CompilerServices;

using Eltador.RendererApi;

namespace Eltador.Renderer
{
  public class NavigationState : ObservableObject, INavigationState
  {
    private readonly IEltadorInstance _eltadorInstance;
    private EltadorAPI.MovementMode _activeMode;
    private bool _isModeLocked;

    public EltadorAPI.MovementMode ActiveMode
    {
      get => _activeMode;
      set
      {
        // Only a changed value reaches the settings API, so reassigning the current mode makes no
        // API call.
        if (SetProperty(ref _activeMode, value))
        {
          using (var eltadorApiScope = _eltadorInstance.BeginApiScope())
          {
            // Without a settings API the new mode is still stored and announced, just not written
            // to settings.
            if (eltadorApiScope.TryGetSettingsApi(out IEltadorSettingsApi settingsApi))
              settingsApi.SetSettingsValue("sp_fly", (value == EltadorAPI.MovementMode.Fly ? 1 : 0).ToString());
          }
        }
      }
    }

    /// <summary>
    /// Is true while the RenderingTarget Document is in "Orthographic"-projection-type mode.
    /// </summary>
    public bool IsModeLocked
    {
      get => _isModeLocked;
      private set
      {
        SetProperty(ref _isModeLocked, value);
      }
    }

    public NavigationState(IEltadorInstance eltadorInstance, IRendererCameraObserver rendererCameraObserver)
    {
      _eltadorInstance = eltadorInstance;

      _eltadorInstance.AddStartedWeakEventHandler((_, __) =>
      {
        OnMovementModeChanged(EltadorAPI.MovementMode.Fly);
        SubscribeToMovementModeChanges();
      }, this);

      rendererCameraObserver.CameraParamsChanged += OnCameraParamsChanged;
    }

    private void SubscribeToMovementModeChanges()
    {
      using (var eltadorApiScope = _eltadorInstance.BeginApiScope())
      {
        if (eltadorApiScope.TryGetCameraApi(out IEltadorCameraApi cameraApi))
          cameraApi.SubscribeToMovementModeChanged(OnMovementModeChanged, out _);
      }
    }

    private void OnMovementModeChanged(EltadorAPI.MovementMode movementMode)
    {
      // Sets the field instead of going through the setter, so a mode reported by the camera is
      // not written back to the settings.
      _activeMode = movementMode;
      RaisePropertyChanged(nameof(ActiveMode));
    }

    private void OnCameraParamsChanged(object sender, CameraParamsChangedEventArgs e)
    {
      // Camera updates whose field mask lacks the projection type leave IsModeLocked unchanged.
      if((e.CameraParams.ActiveFields & EltadorAPI.CameraParamsChangedField.ProjectionType) != 0)
      {
        IsModeLocked = e.CameraParams.ProjectionType == EltadorAPI.ProjectionType.Orthographic;
      }
    }
  }
}
