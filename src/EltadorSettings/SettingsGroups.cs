using Eltador.EltadorSettings.Setting;

namespace Eltador.EltadorSettings;

/// <summary>
/// Scopes of settings that are loaded, saved or sent together.
/// </summary>
public static class SettingsGroups
{
	/// <summary>
	/// The visual settings of the camera (exposure, depth of field, lens effects), applied on each
	/// view export.
	/// </summary>
	public static ISet<Type> Visual_Camera { get; } = new HashSet<Type>
	{
		typeof(AutoExposure), typeof(ExposureBrightness), typeof(DofAutofocus), typeof(DofFocalPoint), typeof(DofStrength),
		typeof(MotionBlur), typeof(ChromaticAberration), typeof(VignetteIntensity), typeof(LensflareIntensity),
	};

	/// <summary>
	/// The settings that make up a visual preset, how the rendered image looks: sun, sky, clouds,
	/// atmosphere, light, materials, post effects and the camera's.
	/// </summary>
	public static ISet<Type> Visual { get; } = new HashSet<Type>(Visual_Camera)
	{
		typeof(SunPower), typeof(ShadowSharpness), typeof(StarsMoonPower), typeof(MoonSize),
		typeof(SkyboxFile), typeof(SkyboxFromFile), typeof(SkyboxUseSunSpot), typeof(SkyboxNormalize), typeof(SkyboxNormalizeBrightness),
		typeof(SkyboxRotation), typeof(HorizonPlate), typeof(HorizonPlateRotation),
		typeof(CloudDensity), typeof(CloudCirrusAmount), typeof(CloudVariety), typeof(CloudX), typeof(CloudY), typeof(CloudContrails),
		typeof(FogHeight), typeof(GodraysDensity),
		typeof(AmbientAmount), typeof(LightBrightness), typeof(ColorTemperature), typeof(LightViewAuto), typeof(LightViewMinimum), typeof(LightViewMaximum),
		typeof(MaterialSelection), typeof(RenderingStyle), typeof(GrassRendering), typeof(ReplaceRpc), typeof(PolystyrolTransmission),
		typeof(OutlineThickness), typeof(WhiteBackground),
		typeof(BloomIntensity), typeof(Saturation), typeof(TonemapHighlights), typeof(TonemapShadows), typeof(AutoContrast),
	};
}
