/*
 * Tracks whether the asset library source configuration may be changed and announces source
 * changes. CanChangeAssetLibrarySourceConfiguration combines a placement flag with the state of a
 * renderer interaction controller. Both are fed in after construction by the two nested link
 * classes, whose constructors write this instance's private fields and subscribe to the
 * controllers' events. Setting changes become LibrarySourceConfigurationChanged events for the
 * affected source type, and each relevant input change raises PropertyChanged for the property
 * that depends on it.
 */
using Eltador.Assets.Local;
using Eltador.Assets.Placement;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.RendererAssetLibrary;
using System;
using System.ComponentModel;

namespace Eltador.Assets
{
  public class AssetLibrarySourceState : ObservableObject, IAssetLibrarySourceState
  {
    public event EventHandler<AssetSourceEventArgs>? LibrarySourceConfigurationChanged;

    /// <summary>
    /// True only when no CAD placement is running and a linked controller has no pending changes,
    /// no active transformation tool, no single-asset placement, and a distribution state other
    /// than Generating or PendingDistribution. Before LinkToRendererAssetInteractionController has
    /// been constructed the field is null, the property pattern fails and the result is false.
    /// </summary>
    public bool CanChangeAssetLibrarySourceConfiguration =>
      !_isCadAssetPlacementInProgress
      && _rendererAssetInteractionController is { HasPendingChanges: false, IsTransformationToolActive: false, IsPlacingSingleAsset: false } controller
      && controller.AssetDistributionState
        is not AssetDistributionState.Generating
        and not AssetDistributionState.PendingDistribution;

    /// <summary>
    /// The setting is read first, and &amp;&amp; short-circuits, so the lazy offline index is only
    /// created once the setting is true.
    /// </summary>
    public bool UseLegacyOfflineAssets => _settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>()
      && _legacyOfflineAssetIndex.Value.IsActive;

    /// <summary>
    /// Constructing this class is its whole effect: it stores the controller in the given state
    /// object and subscribes to the controller's PropertyChanged.
    /// </summary>
    public class LinkToRendererAssetInteractionController
    {
      public LinkToRendererAssetInteractionController(
        AssetLibrarySourceState assetLibrarySourceState,
        IRendererAssetInteractionController rendererAssetInteractionController)
      {
        assetLibrarySourceState._rendererAssetInteractionController = rendererAssetInteractionController;
        rendererAssetInteractionController.PropertyChanged += assetLibrarySourceState.RendererAssetInteractionController_PropertyChanged;
      }
    }

    public sealed class LinkToAssetPlacementController
    {
      public LinkToAssetPlacementController(
        AssetLibrarySourceState assetLibrarySourceState,
        IAssetPlacementController assetPlacementController)
      {
        // A placement start blocks source changes until an end event clears the flag.
        assetPlacementController.AssetPlacementStarted += (_, _) =>
        {
          assetLibrarySourceState._isCadAssetPlacementInProgress = true;
          assetLibrarySourceState.RaisePropertyChanged(nameof(CanChangeAssetLibrarySourceConfiguration));
        };
        assetPlacementController.AssetPlacementEnded += (_, e) =>
        {
          assetLibrarySourceState._isCadAssetPlacementInProgress = !e.HasLeftPlacementMode; // if mode is retained, the asset of the next command is not known yet
          assetLibrarySourceState.RaisePropertyChanged(nameof(CanChangeAssetLibrarySourceConfiguration));
        };
      }
    }

    public AssetLibrarySourceState(
      ISettingsDataProvider settingsDataProvider,
      Lazy<OfflineAssetIndex> offlineAssetIndex)
    {
      _settingsDataProvider = settingsDataProvider;
      _settingsDataProvider.CurrentSettingsData.SettingChanged += CurrentSettingsData_SettingChanged;
      _legacyOfflineAssetIndex = offlineAssetIndex;
    }

    /// <summary>
    /// Only the four properties read by CanChangeAssetLibrarySourceConfiguration trigger a
    /// re-notification; other property names fall through the switch.
    /// </summary>
    private void RendererAssetInteractionController_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case nameof(IRendererAssetInteractionController.HasPendingChanges):
        case nameof(IRendererAssetInteractionController.IsTransformationToolActive):
        case nameof(IRendererAssetInteractionController.IsPlacingSingleAsset):
        case nameof(IRendererAssetInteractionController.AssetDistributionState):
          RaisePropertyChanged(nameof(CanChangeAssetLibrarySourceConfiguration));
          break;
      }
    }

    /// <summary>
    /// The two offline-asset settings map to REMOTE and also affect UseLegacyOfflineAssets, the
    /// local directory maps to LOCAL, and other settings raise nothing.
    /// </summary>
    private void CurrentSettingsData_SettingChanged(object? sender, SettingChangedEventArgs e)
    {
      if (e.SettingType == typeof(OfflineAssetsDirectory)
        || e.SettingType == typeof(UseOfflineAssets))
      {
        RaiseLibrarySourceConfigurationChanged(AssetSourceType.REMOTE);
        RaisePropertyChanged(nameof(UseLegacyOfflineAssets));
      }
      else if (e.SettingType == typeof(LocalAssetsDirectory))
      {
        RaiseLibrarySourceConfigurationChanged(AssetSourceType.LOCAL);
      }
    }

    private void RaiseLibrarySourceConfigurationChanged(AssetSourceType assetSourceType)
      => LibrarySourceConfigurationChanged?.Invoke(this, new AssetSourceEventArgs(assetSourceType));

    private readonly ISettingsDataProvider _settingsDataProvider;
    private readonly Lazy<OfflineAssetIndex> _legacyOfflineAssetIndex;
    private IRendererAssetInteractionController? _rendererAssetInteractionController;
    private bool _isCadAssetPlacementInProgress;
  }
}
