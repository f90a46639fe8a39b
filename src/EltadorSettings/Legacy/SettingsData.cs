/*
 * Holds the legacy settings file's values as public fields with their defaults.
 * LegacySettingsImporter reads the fields by reflection and matches each by its name to a setting
 * class, so renaming a field drops it from the import. DefaultSettings is one instance built with
 * these defaults.
 */
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Legacy
{
	public class SettingsData
	{
		public static SettingsData DefaultSettings { get; } = new SettingsData();

		/// <summary>
		/// Field initializers run with this constructor, so each new instance starts with every
		/// default below; fields without an initializer start at false, zero, null or the enum's
		/// zero member.
		/// </summary>
		public SettingsData()
		{
		}

		#region Public members

		public bool ShowOnScreenHelp = true;

		public float DofFocalPoint = 2;

		public float FieldOfView = 90;

		public bool GrassRendering = true;

		public bool ReplaceRpc = true;

		public float CloudDensity = 50;

		public float SunPower = 80;

		public bool DofAutofocus = true;

		/// <summary>
		/// MaterialSelection, StereoMode and RenderingStyle have no initializer, so each starts at
		/// its enum's zero member.
		/// </summary>
		public MaterialSelection MaterialSelection;

		public StereoMode StereoMode;

		public RenderingStyle RenderingStyle;

		/// <summary>
		/// The importer looks up this exact name, so the spelling must stay as it is to reach the
		/// setting class of the same name.
		/// </summary>
		public bool TwoPointPrespectiveEnabled;

		public float DofStrength;

		public string SkyboxFile = string.Empty;

		/// <summary>
		/// No setting class bears this name, so the importer skips it, and the same goes for
		/// CustomLoadingScreenFileContent, CustomUiOverlayFileContent and CustomIconFileContent.
		/// Without an initializer it starts null.
		/// </summary>
		public byte[] SkyboxFileContent;

		public bool SkyboxFromFile;

		public bool SkyboxUseSunSpot;

		public bool SkyboxNormalize = true;

		public float SkyboxNormalizeBrightness = 2000;

		public bool RenderSoundSources = true;

		public uint ScreenshotResolutionX = 1920;

		public uint ScreenshotResolutionY = 1080;

		public string ScreenshotDefaultExtension = "png";

		public bool ScreenshotViewportAspectRatio;

		public bool ScreenshotAutoFileNameEnabled;

		public bool ScreenshotShowSafeFrameIndicator;

		public float ScreenshotDepthRange = 20f;

		public ScreenshotResolution ScreenshotResolution = ScreenshotResolution.FULL_HD;

		public string ScreenshotAutoFolder = string.Empty;

		public bool ExportBackgroundMask;

		/// <summary>
		/// ScreenshotHotKey_ModifierKeys and ScreenshotHotKey_PureKey are kept as int, the same
		/// type as their setting classes.
		/// </summary>
		public int ScreenshotHotKey_ModifierKeys = 4;

		public int ScreenshotHotKey_PureKey = 100;

		public BitrateMode RecordBitrateMode = BitrateMode.MAXIMUM;

		public FramesPerSecond FramesPerSecond = FramesPerSecond._30;


		public PanoramaResolution PanoramaResolution = PanoramaResolution._4096;

		public float ColorTemperature = 6600;

		public float MouseSmoothing = 1.5f;

		public float TonemapHighlights;

		public float TonemapShadows;

		public float BloomIntensity = 15;

		public float AmbientAmount = 50;

		public float LensflareIntensity = 50;

		public float VignetteIntensity = 30;

		public float GodraysDensity = 10;

		public float FogHeight = 70;

		public float OutlineThickness;

		public float PolystyrolTransmission = 50;

		public float MotionBlur = 50;

		public float Saturation = 100;

		public float MouseSpeedMultiplier = 1.0f;

		public float ChromaticAberration = 0.25f;

		public float MoveSpeedMultiplier = 1.0f;

		public float SkyboxRotation;

		public bool AutoContrast;

		public bool SpaceMouseInvert = true;

		public float CameraMovementSmoothing;

		public bool MouseInvertX;

		public bool MouseInvertY;

		public bool GamepadInvertY;

		public bool LightViewAuto = true;

		public float LightViewMinimum = 500;

		public float LightViewMaximum = 90000;

		public bool AutoExposure = true;

		public float ExposureBrightness = 50;

		public float CloudCirrusAmount = 50;

		public float CloudVariety = 100;

		public float CloudX = 5000;

		public float CloudY = 5000;

		/// <summary>
		/// An int, unlike the float cloud values around it; the CloudContrails setting is an int
		/// too.
		/// </summary>
		public int CloudContrails = 2;

		public float StarsMoonPower = 100;

		public float ShadowSharpness = 50;

		public float MoonSize = 100;

		public float SpectatorHeight = 1.68f;

		public float SpectatorWidth = 0.5f;

		public float LightBrightness = 100;

		/// <summary>
		/// Unlike SkyboxFile and the Custom*File fields, this defaults to a file name, not empty.
		/// </summary>
		public string HorizonPlate = "whiteGround.png";

		public float HorizonPlateRotation;

		public bool CustomLoadingScreenEnabled;

		public string CustomLoadingScreenFile = string.Empty;

		public byte[] CustomLoadingScreenFileContent;

		public bool CustomUiOverlayEnabled;

		public string CustomUiOverlayFile = string.Empty;

		public byte[] CustomUiOverlayFileContent;

		public int CustomUiOverlayAnchor = 7;

		public bool CustomWindowCaptionEnabled;

		public string CustomWindowCaption = string.Empty;

		public bool CustomIconEnabled;

		public string CustomIconFile = string.Empty;

		public byte[] CustomIconFileContent;

		public RenderQuality RenderQuality = RenderQuality.HIGH;

		public bool AutoResolution = true;

		public bool WhiteBackground;

		public bool DisplayHiddenUi;

		#endregion
	}
}
