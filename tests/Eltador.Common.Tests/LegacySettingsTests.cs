/*
 * Tests cover reading legacy XML settings. SettingsConverter migrates a document step by step from
 * its Version attribute up to the current layout, and SettingsSanitizer loads referenced files or
 * switches off options whose file is missing. FileSystemSettingsProvider chains both around
 * reading the file, and LegacySettingsImporter maps the result onto current settings. The two
 * constant fragments hold elements that migration steps expect to find.
 */
using System.Text;
using System.Xml.Linq;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Legacy;
using Xunit;
using LegacySettingsData = Eltador.EltadorSettings.Legacy.SettingsData;
using Setting = Eltador.EltadorSettings.Setting;

namespace Eltador.Common.Tests;

public class LegacySettingsTests : TempDirTest
{
    /// <summary>
    /// Needed when no Version attribute is present; the migration test with only StereoMode throws
    /// without them.
    /// </summary>
    private const string Version1_6Elements = "<StereoMode>SideBySide</StereoMode><CameraUpdateMode>LIVE</CameraUpdateMode><PlayerHeight>1.9</PlayerHeight><EnableHmd>false</EnableHmd>";
    /// <summary>
    /// Supplied to every file starting at version 1 or earlier. The version 2 row gives its own
    /// paper model elements instead.
    /// </summary>
    private const string Version1Elements = "<PapermodelModeEnabled>true</PapermodelModeEnabled><PaperModelThickness>2</PaperModelThickness>";

    private string Write(string name, string content)
    {
        File.WriteAllText(P(name), content);
        return P(name);
    }

    [Fact]
    public void OldFile_MigratedReadSanitizedAndImported()
    {
        var icon = Write("icon.png", "ICON");
        // There is no Version attribute, so every migration step runs.
        var file = Write("settings.xml", $"<SettingsData>{Version1_6Elements}<RestmodeConvergenceFrames>60</RestmodeConvergenceFrames>{Version1Elements}"
            + "<EnableChromaticAberration>true</EnableChromaticAberration><MotionBlur>true</MotionBlur><HorizonPlateRotation>50</HorizonPlateRotation>"
            + "<ScreenshotResolution>_4K</ScreenshotResolution><ScreenshotResolutionX>1</ScreenshotResolutionX><ScreenshotResolutionY>1</ScreenshotResolutionY>"
            + $"<CustomIconEnabled>true</CustomIconEnabled><CustomIconFile>{icon}</CustomIconFile><SkyboxFromFile>true</SkyboxFromFile><SkyboxFile>{P("none.hdr")}</SkyboxFile></SettingsData>");
        var reader = new FileSystemSettingsProvider(new SettingsConverter(), new SettingsSanitizer(Fs), Fs);

        // The sanitizer reads the referenced icon file's bytes into CustomIconFileContent.
        Assert.Equal("ICON", Encoding.ASCII.GetString(reader.Read(file).CustomIconFileContent));
        var s = new LegacySettingsImporter(reader).Import(file);

        // Examples: PlayerHeight 1.9 becomes SpectatorHeight, 60 convergence frames become HIGH
        // quality, SideBySide becomes full-width dual rendering, and thickness 2 keeps outline 2
        // with the WHITE style.
        Assert.Equal((1.9f, BasicTypes.RenderQuality.HIGH, BasicTypes.StereoMode.DUAL_RENDERING_FULL_WIDTH, 2f, BasicTypes.RenderingStyle.WHITE),
            (s.Get<Setting.SpectatorHeight>().Value, s.Get<Setting.RenderQuality>().Value, s.Get<Setting.StereoMode>().Value, s.Get<Setting.OutlineThickness>().Value, s.Get<Setting.RenderingStyle>().Value));
        // Rounding to three places absorbs float error in the converted chromatic aberration
        // value.
        Assert.Equal((30f, 100f, 180f), (MathF.Round(s.Get<Setting.ChromaticAberration>().Value, 3), s.Get<Setting.MotionBlur>().Value, s.Get<Setting.HorizonPlateRotation>().Value));
        // _4K together with a 1x1 custom size becomes CUSTOM at 3840 by 2160.
        Assert.Equal((BasicTypes.ScreenshotResolution.CUSTOM, 3840u, 2160u),
            (s.Get<Setting.ScreenshotResolution>().Value, s.Get<Setting.ScreenshotResolutionX>().Value, s.Get<Setting.ScreenshotResolutionY>().Value));
        // The icon file exists, so its option stays on. The skybox file is absent, so its option
        // is switched off. SunPower ends at 80 with no input element.
        Assert.Equal((true, false, 80f), (s.Get<Setting.CustomIconEnabled>().Value, s.Get<Setting.SkyboxFromFile>().Value, s.Get<Setting.SunPower>().Value));
    }

    /// <summary>
    /// Each row gives the starting Version attribute, where empty means none, the elements that
    /// step reads, and the expected value of one migrated element. For example, 30 frames give
    /// MEDIUM and 10 give DRAFT.
    /// </summary>
    [Theory]
    [InlineData("", "<CameraLiveUpdate>true</CameraLiveUpdate><RestmodeConvergenceFrames>30</RestmodeConvergenceFrames>" + Version1Elements, "RenderQuality", "MEDIUM")]
    [InlineData("Version='1'", "<RestmodeConvergenceFrames>10</RestmodeConvergenceFrames>" + Version1Elements, "RenderQuality", "DRAFT")]
    [InlineData("Version='1'", "<RestmodeConvergenceFrames>100</RestmodeConvergenceFrames>" + Version1Elements, "RenderQuality", "ULTRA")]
    [InlineData("Version='2'", "<PapermodelModeEnabled>false</PapermodelModeEnabled><PaperModelThickness>2</PaperModelThickness>", "OutlineThickness", "0")]
    [InlineData("Version='3'", "<RenderQuality>LOW</RenderQuality>", "RenderQuality", "DRAFT")]
    [InlineData("Version='8'", "<LuminanceView>false</LuminanceView><PolystyrolMode>true</PolystyrolMode>", "RenderingStyle", "POLYSTYROL")]
    [InlineData("Version='9'", "<ScreenshotResolution>_1080P</ScreenshotResolution>", "ScreenshotResolution", "FULL_HD")]
    [InlineData("Version='10'", "<PanoramaResolution>_1024</PanoramaResolution>", "PanoramaResolution", "_2048")]
    [InlineData("Version='11'", "<ChromaticAberration>0.3</ChromaticAberration>", "ChromaticAberration", "0.3")]
    public void Migration_StepsFromTheFilesVersion(string version, string elements, string name, string expected)
    {
        var migrated = new SettingsConverter().ConvertToDeserializableState(Encoding.UTF8.GetBytes($"<SettingsData {version}>{elements}</SettingsData>"));

        Assert.Equal(expected, XDocument.Load(new MemoryStream(migrated)).Root!.Element(name)!.Value);
    }

    [Fact]
    public void Migration_FailsOnMissingElementAndStampsTheVersionOnSave()
    {
        var converter = new SettingsConverter();
        // A file missing an element that a step reads makes migration throw.
        Assert.Throws<InvalidOperationException>(() => converter.ConvertToDeserializableState(Encoding.UTF8.GetBytes("<SettingsData><StereoMode>Off</StereoMode></SettingsData>")));

        // Saving stamps the current version, 11, over the older 3.
        var saved = converter.ConvertToSerializableState(Encoding.UTF8.GetBytes("<SettingsData Version='3' />"));

        Assert.Equal("11", XDocument.Load(new MemoryStream(saved)).Root!.Attribute("Version")!.Value);
    }

    [Theory]
    [InlineData(true, "", false)]
    [InlineData(true, "missing.png", false)]
    [InlineData(true, "icon.png", true)]
    [InlineData(false, "icon.png", false)]
    public void Sanitizer_LoadsReferencedFileOrSwitchesItOff(bool enabled, string file, bool loaded)
    {
        Write("icon.png", "ICON");
        // An empty name stays empty. Other names become paths under the test directory.
        var data = new LegacySettingsData { CustomUiOverlayEnabled = enabled, CustomUiOverlayFile = file == "" ? "" : P(file) };

        new SettingsSanitizer(Fs).Sanitize(data);

        // Content is loaded only when the option is enabled and the file exists. The option stays
        // on only when the load succeeds.
        Assert.Equal((enabled && loaded, loaded), (data.CustomUiOverlayEnabled, data.CustomUiOverlayFileContent != null));
    }
}
