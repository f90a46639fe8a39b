/*
 * Declares each setting as a SingleValueObject class of its value type, with a DefaultValue
 * override where the default is not the inherited one. Class names carry meaning in two places:
 * RendererSettingsSetter sends the value under the name, and LegacySettingsImporter copies a
 * legacy field only into the class of the same name. Renaming a class therefore changes the
 * renderer key and can break the import. Classes without a legacy field are never set by the
 * import and keep whatever value the current settings hold.
 */
namespace Eltador.EltadorSettings.Setting;

// One class per setting; the class is the key in SettingsData and its name is the renderer key.

// The settings of the legacy settings file: same name, type and default.
public class ShowOnScreenHelp : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class DofFocalPoint : SingleValueObject<float> { public override float DefaultValue => 2; }
public class FieldOfView : SingleValueObject<float> { public override float DefaultValue => 90; }
public class GrassRendering : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class ReplaceRpc : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class CloudDensity : SingleValueObject<float> { public override float DefaultValue => 50; }
public class SunPower : SingleValueObject<float> { public override float DefaultValue => 80; }
public class DofAutofocus : SingleValueObject<bool> { public override bool DefaultValue => true; }
/// <summary>
/// There is no DefaultValue override here, while the legacy field starts at the enum's zero member.
/// StereoMode goes through its converter before sending; MaterialSelection and RenderingStyle have
/// none and go as their enum number, so a member of value 2 is sent as "2".
/// </summary>
public class MaterialSelection : SingleValueObject<BasicTypes.MaterialSelection> { }
public class StereoMode : SingleValueObject<BasicTypes.StereoMode> { }
public class RenderingStyle : SingleValueObject<BasicTypes.RenderingStyle> { }
/// <summary>
/// The class name keeps the legacy field's spelling, which both the import match and the renderer
/// key depend on.
/// </summary>
public class TwoPointPrespectiveEnabled : SingleValueObject<bool> { }
/// <summary>
/// Sent through a PercentageFactorConverter, like ExposureBrightness, MotionBlur,
/// ChromaticAberration, VignetteIntensity and LensflareIntensity; the legacy field has no
/// initializer and starts at 0.
/// </summary>
public class DofStrength : SingleValueObject<float> { }
/// <summary>
/// A string has no converter and is not IFormattable, so it is sent as it is; the empty default is
/// sent as an empty text.
/// </summary>
public class SkyboxFile : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class SkyboxFromFile : SingleValueObject<bool> { }
public class SkyboxUseSunSpot : SingleValueObject<bool> { }
public class SkyboxNormalize : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class SkyboxNormalizeBrightness : SingleValueObject<float> { public override float DefaultValue => 2000; }
public class RenderSoundSources : SingleValueObject<bool> { public override bool DefaultValue => true; }
/// <summary>
/// Sent through IFormattable in invariant culture, so 1920 goes out as "1920".
/// </summary>
public class ScreenshotResolutionX : SingleValueObject<uint> { public override uint DefaultValue => 1920; }
public class ScreenshotResolutionY : SingleValueObject<uint> { public override uint DefaultValue => 1080; }
public class ScreenshotDefaultExtension : SingleValueObject<string> { public override string DefaultValue => "png"; }
public class ScreenshotViewportAspectRatio : SingleValueObject<bool> { }
public class ScreenshotAutoFileNameEnabled : SingleValueObject<bool> { }
public class ScreenshotShowSafeFrameIndicator : SingleValueObject<bool> { }
public class ScreenshotDepthRange : SingleValueObject<float> { public override float DefaultValue => 20f; }
/// <summary>
/// No converter is registered for ScreenshotResolution, so its enum goes out as its number, not as
/// the name FULL_HD.
/// </summary>
public class ScreenshotResolution : SingleValueObject<BasicTypes.ScreenshotResolution> { public override BasicTypes.ScreenshotResolution DefaultValue => BasicTypes.ScreenshotResolution.FULL_HD; }
public class ScreenshotAutoFolder : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class ExportBackgroundMask : SingleValueObject<bool> { }
/// <summary>
/// Both hotkey values are plain ints with no converter, sent as decimal text, so 100 goes out as
/// "100".
/// </summary>
public class ScreenshotHotKey_ModifierKeys : SingleValueObject<int> { public override int DefaultValue => 4; }
public class ScreenshotHotKey_PureKey : SingleValueObject<int> { public override int DefaultValue => 100; }
/// <summary>
/// RecordBitrateMode, FramesPerSecond and PanoramaResolution each have a converter in
/// RendererSettingsSetter, so the renderer gets the converted value, not the enum number.
/// </summary>
public class RecordBitrateMode : SingleValueObject<BasicTypes.BitrateMode> { public override BasicTypes.BitrateMode DefaultValue => BasicTypes.BitrateMode.MAXIMUM; }
public class FramesPerSecond : SingleValueObject<BasicTypes.FramesPerSecond> { public override BasicTypes.FramesPerSecond DefaultValue => BasicTypes.FramesPerSecond._30; }
public class PanoramaResolution : SingleValueObject<BasicTypes.PanoramaResolution> { public override BasicTypes.PanoramaResolution DefaultValue => BasicTypes.PanoramaResolution._4096; }
public class ColorTemperature : SingleValueObject<float> { public override float DefaultValue => 6600; }
/// <summary>
/// A float sent in invariant culture, so 1.5 goes out as "1.5" whatever the user's decimal
/// separator.
/// </summary>
public class MouseSmoothing : SingleValueObject<float> { public override float DefaultValue => 1.5f; }
public class TonemapHighlights : SingleValueObject<float> { }
public class TonemapShadows : SingleValueObject<float> { }
public class BloomIntensity : SingleValueObject<float> { public override float DefaultValue => 15; }
public class AmbientAmount : SingleValueObject<float> { public override float DefaultValue => 50; }
public class LensflareIntensity : SingleValueObject<float> { public override float DefaultValue => 50; }
public class VignetteIntensity : SingleValueObject<float> { public override float DefaultValue => 30; }
public class GodraysDensity : SingleValueObject<float> { public override float DefaultValue => 10; }
public class FogHeight : SingleValueObject<float> { public override float DefaultValue => 70; }
public class OutlineThickness : SingleValueObject<float> { }
public class PolystyrolTransmission : SingleValueObject<float> { public override float DefaultValue => 50; }
public class MotionBlur : SingleValueObject<float> { public override float DefaultValue => 50; }
public class Saturation : SingleValueObject<float> { public override float DefaultValue => 100; }
public class MouseSpeedMultiplier : SingleValueObject<float> { public override float DefaultValue => 1.0f; }
/// <summary>
/// Its default 0.25 goes through the same PercentageFactorConverter as MotionBlur's default 50.
/// </summary>
public class ChromaticAberration : SingleValueObject<float> { public override float DefaultValue => 0.25f; }
public class MoveSpeedMultiplier : SingleValueObject<float> { public override float DefaultValue => 1.0f; }
public class SkyboxRotation : SingleValueObject<float> { }
public class AutoContrast : SingleValueObject<bool> { }
/// <summary>
/// A bool goes out as "1" for true and "0" for false.
/// </summary>
public class SpaceMouseInvert : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class CameraMovementSmoothing : SingleValueObject<float> { }
public class MouseInvertX : SingleValueObject<bool> { }
public class MouseInvertY : SingleValueObject<bool> { }
public class GamepadInvertY : SingleValueObject<bool> { }
public class LightViewAuto : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class LightViewMinimum : SingleValueObject<float> { public override float DefaultValue => 500; }
public class LightViewMaximum : SingleValueObject<float> { public override float DefaultValue => 90000; }
/// <summary>
/// AutoExposure is sent separately from ExposureBrightness; only the brightness goes through a
/// converter.
/// </summary>
public class AutoExposure : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class ExposureBrightness : SingleValueObject<float> { public override float DefaultValue => 50; }
public class CloudCirrusAmount : SingleValueObject<float> { public override float DefaultValue => 50; }
public class CloudVariety : SingleValueObject<float> { public override float DefaultValue => 100; }
public class CloudX : SingleValueObject<float> { public override float DefaultValue => 5000; }
public class CloudY : SingleValueObject<float> { public override float DefaultValue => 5000; }
/// <summary>
/// CloudContrails holds an int like its legacy field, and 2 is sent as "2".
/// </summary>
public class CloudContrails : SingleValueObject<int> { public override int DefaultValue => 2; }
public class StarsMoonPower : SingleValueObject<float> { public override float DefaultValue => 100; }
public class ShadowSharpness : SingleValueObject<float> { public override float DefaultValue => 50; }
public class MoonSize : SingleValueObject<float> { public override float DefaultValue => 100; }
public class SpectatorHeight : SingleValueObject<float> { public override float DefaultValue => 1.68f; }
public class SpectatorWidth : SingleValueObject<float> { public override float DefaultValue => 0.5f; }
/// <summary>
/// LightBrightness has a converter of its own, not the percentage one used for ExposureBrightness.
/// </summary>
public class LightBrightness : SingleValueObject<float> { public override float DefaultValue => 100; }
/// <summary>
/// The default is a file name, sent as that text.
/// </summary>
public class HorizonPlate : SingleValueObject<string> { public override string DefaultValue => "whiteGround.png"; }
public class HorizonPlateRotation : SingleValueObject<float> { }
public class CustomLoadingScreenEnabled : SingleValueObject<bool> { }
public class CustomLoadingScreenFile : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class CustomUiOverlayEnabled : SingleValueObject<bool> { }
public class CustomUiOverlayFile : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
/// <summary>
/// An int with no converter, sent as its decimal text; 7 goes out as "7".
/// </summary>
public class CustomUiOverlayAnchor : SingleValueObject<int> { public override int DefaultValue => 7; }
public class CustomWindowCaptionEnabled : SingleValueObject<bool> { }
public class CustomWindowCaption : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class CustomIconEnabled : SingleValueObject<bool> { }
public class CustomIconFile : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
/// <summary>
/// Goes through RenderQualityConverter; the default HIGH matches the legacy field's initializer.
/// </summary>
public class RenderQuality : SingleValueObject<BasicTypes.RenderQuality> { public override BasicTypes.RenderQuality DefaultValue => BasicTypes.RenderQuality.HIGH; }
public class AutoResolution : SingleValueObject<bool> { public override bool DefaultValue => true; }
public class WhiteBackground : SingleValueObject<bool> { }
public class DisplayHiddenUi : SingleValueObject<bool> { }

// Settings that only the current settings know.
public class ProjectionMode : SingleValueObject<BasicTypes.ProjectionModes> { }
/// <summary>
/// From here on no legacy field shares the name, so LegacySettingsImporter never sets these, and
/// they start from their defaults in the current settings.
/// </summary>
public class ExportViewGeometryWithinSameProject : SingleValueObject<bool> { }
public class OfflineAssetsDirectory : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class LocalAssetsDirectory : SingleValueObject<string> { public override string DefaultValue => string.Empty; }
public class UseOfflineAssets : SingleValueObject<bool> { }
/// <summary>
/// Sent to the renderer like any other bool, as "1" or "0", when its group is applied.
/// </summary>
public class SendPersonalizedUsageData : SingleValueObject<bool> { }
