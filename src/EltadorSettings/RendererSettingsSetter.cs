using System.Globalization;
using Eltador.EltadorSettings.Converter;
using Eltador.RendererApi;

namespace Eltador.EltadorSettings;

/// <summary>
/// Sends the current values of a group of settings to the renderer's settings API as text, keyed by
/// the setting class's name, each through its converter where it has one.
/// </summary>
public class RendererSettingsSetter : IRendererSettingsUpdater
{
	private static readonly Dictionary<Type, Func<object?, object?>> Converters = new();

	static RendererSettingsSetter()
	{
		Add(new RenderQualityConverter<Setting.RenderQuality>());
		Add(new StereoModeConverter<Setting.StereoMode>());
		Add(new BitrateModeConverter<Setting.RecordBitrateMode>());
		Add(new FramesPerSecondConverter.SettingConverter<Setting.FramesPerSecond>());
		Add(new PanoramaResolutionConverter<Setting.PanoramaResolution>());
		Add(new LightBrightnessConverter<Setting.LightBrightness>());
		Add(new PercentageFactorConverter<Setting.ExposureBrightness>());
		Add(new PercentageFactorConverter<Setting.MotionBlur>());
		Add(new PercentageFactorConverter<Setting.ChromaticAberration>());
		Add(new PercentageFactorConverter<Setting.VignetteIntensity>());
		Add(new PercentageFactorConverter<Setting.LensflareIntensity>());
		Add(new PercentageFactorConverter<Setting.DofStrength>());
	}

	private readonly IEltadorInstance _eltadorInstance;
	private readonly ISettingsDataProvider _settingsDataProvider;

	public RendererSettingsSetter(IEltadorInstance eltadorInstance, ISettingsDataProvider settingsDataProvider)
	{
		_eltadorInstance = eltadorInstance;
		_settingsDataProvider = settingsDataProvider;
	}

	/// <summary>
	/// Sends nothing while the renderer does not run.
	/// </summary>
	public void ApplySettings(ISet<Type> settingGroup)
	{
		using var scope = _eltadorInstance.BeginApiScope();
		if (!scope.TryGetSettingsApi(out var settingsApi))
		{
			return;
		}

		foreach (var setting in _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(settingGroup).SettingsData.Values)
		{
			var type = setting.GetType();
			var value = Converters.TryGetValue(type, out var convert) ? convert(setting.Value) : setting.Value;
			settingsApi.SetSettingsValue(type.Name, ToText(value));
		}
	}

	/// <summary>
	/// Numbers in invariant culture, flags as 1 or 0 (as the fly mode is sent), enums as their number.
	/// </summary>
	private static string ToText(object? value) => value switch
	{
		bool flag => flag ? "1" : "0",
		Enum member => member.ToString("D"),
		IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
		_ => value?.ToString() ?? string.Empty,
	};

	private static void Add<TSetting, TValue>(ISingleValueObjectConverter<TSetting, TValue> converter) where TSetting : ISingleValueObject<TValue> =>
		Converters[typeof(TSetting)] = value => converter.Convert((TValue)value!);
}
