using Autofac;
using Setting = Eltador.EltadorSettings.Setting;
using Eltador.CustomAssetEditor.Settings;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Converter;
using Eltador.EltadorSettings.Setting;
using Eltador.Renderer.Help;
using Eltador.RendererApi;
using Eltador.Stubs.Host;
using Xunit;

namespace Eltador.Common.Tests;

public class SettingsTests : TempDirTest
{
    /// <summary>
    /// Builds a provider rooted in this test's temporary directory, so providers built later in the
    /// same test read what earlier ones saved.
    /// </summary>
    private SettingsDataProvider NewProvider() => new(new TestDirectories(Dir), Fs);

    [Fact]
    public void CurrentSettings_GetSetAndChangeEvents()
    {
        var provider = NewProvider();
        var data = provider.CurrentSettingsData;
        var (changed, loads) = (new List<Type>(), new List<SettingsChangedEventArgs>());
        // Records the type of every setting that reports a change, to check order and that a write
        // of an unchanged value is not counted.
        data.SettingChanged += (_, e) => changed.Add(e.SettingType);
        provider.SettingsDataChanged += (_, e) => loads.Add(e);
        var projection = data.GetSetting<ProjectionMode>();
        var notified = 0;
        // Counts notifications from the setting object itself, which must fire once for the
        // projection change made through its Value property.
        projection.PropertyChanged += (_, _) => notified++;

        Assert.True(data.GetValue<ShowOnScreenHelp, bool>());
        data.SetValue<ShowOnScreenHelp, bool>(false);
        projection.Value.Value = BasicTypes.ProjectionModes.ORTHOGRAPHIC;
        // Writes the value that is already stored, which must raise neither SettingChanged nor a
        // second SettingsDataChanged.
        data.SetValue<ShowOnScreenHelp, bool>(false);

        Assert.False(data.GetValue<ShowOnScreenHelp, bool>());
        Assert.Equal(BasicTypes.ProjectionModes.ORTHOGRAPHIC, data.GetValue<ProjectionMode, BasicTypes.ProjectionModes>());
        // Only two real changes happened, so the second false write is absent and the types appear
        // in the order they were set.
        Assert.Equal([typeof(ShowOnScreenHelp), typeof(ProjectionMode)], changed);
        Assert.Equal(1, notified);
        Assert.All(loads, e => Assert.Equal(SettingsChangeType.User, e.ChangeType));
        // Each of the two real changes raised its own SettingsDataChanged with the User change
        // type.
        Assert.Equal(2, loads.Count);
    }

    [Fact]
    public void LoadSettings_WithScopeTakesOnlyTheScopeAndDefaultsWhatIsMissing()
    {
        var provider = NewProvider();
        // Moves CloudDensity away from its default, so the scoped load must put it back even
        // though the loaded data has no value for it.
        provider.CurrentSettingsData.SetValue<CloudDensity, float>(7);
        SettingsChangedEventArgs? loaded = null;
        provider.SettingsDataChanged += (_, e) => loaded = e;
        var settings = new SettingsData();
        settings.Set(new SunPower { Value = 10 });
        // ShowOnScreenHelp is outside the Visual group, so the load must ignore this value.
        settings.Set(new ShowOnScreenHelp { Value = false });

        provider.LoadSettings(SettingsChangeType.PresetLoad, settings, SettingsGroups.Visual);

        var current = provider.CurrentSettingsData;
        // SunPower comes from the loaded data (10), CloudDensity falls back from 7 to its default
        // of 50, and ShowOnScreenHelp keeps true because the scope excluded it.
        Assert.Equal((10f, 50f, true), (current.GetValue<SunPower, float>(), current.GetValue<CloudDensity, float>(), current.GetValue<ShowOnScreenHelp, bool>()));
        Assert.Equal(SettingsChangeType.PresetLoad, loaded!.ChangeType);
        // ChangedSettings lists only settings whose values actually changed; it is sorted by name
        // here because its order is not asserted.
        Assert.Equal([typeof(CloudDensity), typeof(SunPower)], loaded.ChangedSettings.OrderBy(t => t.Name));
    }

    [Fact]
    public void LoadDefaults_ResetsTheScope()
    {
        var provider = NewProvider();
        provider.CurrentSettingsData.SetValue<SunPower, float>(10);
        provider.CurrentSettingsData.SetValue<ShowOnScreenHelp, bool>(false);

        provider.LoadDefaults(SettingsGroups.Visual);

        // SunPower is in the Visual group and returns to its default of 80, while ShowOnScreenHelp
        // lies outside the group and keeps false.
        Assert.Equal(80f, provider.CurrentSettingsData.GetValue<SunPower, float>());
        Assert.False(provider.CurrentSettingsData.GetValue<ShowOnScreenHelp, bool>());
    }

    [Fact]
    public void UserProfile_SavedThenReadBack()
    {
        // A directory with no saved profile yields an empty set of values.
        Assert.Empty(NewProvider().RetrieveUserProfileSettings().Values);
        var provider = NewProvider();
        provider.CurrentSettingsData.SetValue<ShowOnScreenHelp, bool>(false);
        provider.CurrentSettingsData.SetValue<ScreenshotResolution, BasicTypes.ScreenshotResolution>(BasicTypes.ScreenshotResolution.CUSTOM);
        provider.CurrentSettingsData.SetValue<CustomWindowCaption, string>("Mine");

        provider.SaveGeneralSettings();

        // A new provider on the same directory must read back what the first one saved.
        var profile = NewProvider().RetrieveUserProfileSettings();
        Assert.False(profile.Get<ShowOnScreenHelp>().Value);
        Assert.Equal(BasicTypes.ScreenshotResolution.CUSTOM, profile.Get<ScreenshotResolution>().Value);
        // SpectatorHeight was never set, yet it reads back as its default of 1.68 once a profile
        // has been saved.
        Assert.Equal(("Mine", 1.68f), (profile.Get<CustomWindowCaption>().Value, profile.Get<SpectatorHeight>().Value));
    }

    [Fact]
    public void RendererSettings_VisualCameraReachesTheRendererConverted()
    {
        var renderer = new StandInRenderer();
        var provider = NewProvider();
        // ExposureBrightness 50 is expected to reach the renderer as "0.5", a factor of 0.01 in
        // this case.
        provider.CurrentSettingsData.SetValue<ExposureBrightness, float>(50);
        provider.CurrentSettingsData.SetValue<DofFocalPoint, float>(2.5f);
        var setter = new RendererSettingsSetter(renderer, provider);
        setter.ApplySettings(SettingsGroups.Visual_Camera);
        // Applying settings before the renderer has started sends nothing.
        Assert.Empty(renderer.Settings);

        renderer.Start();
        setter.ApplySettings(SettingsGroups.Visual_Camera);

        // Once started, the renderer holds exactly one entry per setting in the Visual_Camera
        // group, keyed by the setting type's name.
        Assert.Equal(SettingsGroups.Visual_Camera.Select(t => t.Name).Order(), renderer.Settings.Keys.Order());
        // AutoExposure was never set and arrives as "1", the string form of its default.
        Assert.Equal(("0.5", "2.5", "1"), (renderer.Settings["ExposureBrightness"], renderer.Settings["DofFocalPoint"], renderer.Settings["AutoExposure"]));
    }

    [Fact]
    public void UserProfile_LoadedWhenTheModuleStarts()
    {
        // The first host is disposed before the second is built, so the restarted container has to
        // get the caption and the panel state from the directory, not from memory.
        using (var stand = new StandInHost())
        {
            var c = Joined.Container(stand, Dir);
            c.Resolve<ISettingsDataProvider>().CurrentSettingsData.SetValue<CustomWindowCaption, string>("Mine");
            c.Resolve<HelpPanelState>().IsExpanded = false;
        }

        using var again = new StandInHost();
        var restarted = Joined.Container(again, Dir);
        // HelpPanelState.IsExpanded is restored by the restarted module along with the settings.
        Assert.False(restarted.Resolve<HelpPanelState>().IsExpanded);
        Assert.Equal("Mine", restarted.Resolve<ISettingsDataProvider>().CurrentSettingsData.GetValue<CustomWindowCaption, string>());
    }

    [Fact]
    public void RendererSettingsHandler_SendsChangesWhileRunningAndAllOnStart()
    {
        using var stand = new StandInHost();
        var c = Joined.Container(stand, Dir);
        var (provider, r) = (c.Resolve<ISettingsDataProvider>(), stand.Renderer);
        r.Start();
        provider.CurrentSettingsData.SetValue<SunPower, float>(5);
        provider.CurrentSettingsData.SetValue<ExposureBrightness, float>(25);
        // While the renderer runs, each single write is forwarded at once, converted: SunPower 5
        // becomes "5" and ExposureBrightness 25 becomes "0.25".
        Assert.Equal(("5", "0.25"), (r.Settings["SunPower"], r.Settings["ExposureBrightness"]));

        var preset = new SettingsData();
        preset.Set(new CloudDensity { Value = 10 });
        provider.LoadSettings(SettingsChangeType.PresetLoad, preset, SettingsGroups.Visual);
        // The scoped preset load also sends settings that the preset lacks and that fell back to
        // their defaults: SunPower "80" and ExposureBrightness "0.5".
        Assert.Equal(("80", "0.5", "10"), (r.Settings["SunPower"], r.Settings["ExposureBrightness"], r.Settings["CloudDensity"]));
        r.Stop();
        r.Start();
        // Restarting the renderer resends every setting, including the non-visual
        // ShowOnScreenHelp, sent as "1".
        Assert.Equal(("10", "1"), (r.Settings["CloudDensity"], r.Settings["ShowOnScreenHelp"]));

        var owned = new StandardSetting<int>(c.Resolve<ISettingsOwner>());
        var notified = 0;
        owned.PropertyChanged += (_, _) => notified++;
        owned.ActiveValue = 3;
        // The container's owner runs the triggers immediately, so one write raises two
        // notifications (SerializedValue and ActiveValue, as the queued test below shows).
        Assert.Equal(2, notified);
    }

    [Fact]
    public void CustomAssetSettings_SavedLoadedValidated()
    {
        var manager = new CustomAssetSettingsManager(Fs, new TestDirectories(Dir));
        Directory.CreateDirectory(P("local"));
        CustomAssetSettings? saved = null;
        manager.SettingsSaved += (_, e) => saved = e.Settings;
        Assert.False(manager.Validate());

        manager.Save(new CustomAssetSettings { ProjectDirectory = Dir, OutputDirectory = P("out") });

        Assert.Equal(P("out"), manager.Load().OutputDirectory);
        Assert.Equal(Dir, saved!.ProjectDirectory);
        Assert.False(manager.Validate());
        Directory.CreateDirectory(P("out"));
        Assert.True(manager.Validate());
        File.WriteAllText(P("local", "CustomAssetEditorSettings.json"), "{broken");
        Assert.Null(manager.Load().ProjectDirectory);
    }

    /// <summary>
    /// Keeps triggers instead of running them, so the test decides when a setting's change
    /// notifications fire.
    /// </summary>
    private sealed class QueuingOwner : ISettingsOwner
    {
        public List<Action> Queued { get; } = [];
        public void QueueTriggers(Action action) => Queued.Add(action);
    }

    [Fact]
    public void StandardSetting_LockKeepsStoredValueAndNotifiesThroughOwner()
    {
        var owner = new QueuingOwner();
        var setting = new StandardSetting<int>(owner, 5);
        var names = new List<string?>();
        setting.PropertyChanged += (_, e) => names.Add(e.PropertyName);

        setting.ActiveValue = 3;
        // Nothing fires until the queued triggers run.
        Assert.Empty(names);
        owner.Queued.ForEach(a => a());
        setting.IsLocked = true;
        setting.ActiveValue = 9;
        // While locked, ActiveValue shows the new value 9 but SerializedValue keeps the stored 3.
        Assert.Equal((9, 3), (setting.ActiveValue, setting.SerializedValue));
        setting.IsLocked = false;
        // Unlocking drops the locked value and ActiveValue returns to the stored 3.
        Assert.Equal(3, setting.ActiveValue);
        Assert.True(setting.SetToDefault());
        Assert.Equal(5, setting.SerializedValue);
        // A setting already at its default reports false, since nothing changed.
        Assert.False(new StandardSetting<int>(owner).SetToDefault());
        // The list holds six names and no entry after the unlock, so the change made by
        // SetToDefault is absent while the queue is not drained again.
        Assert.Equal(["SerializedValue", "ActiveValue", "IsLocked", "ActiveValue", "IsLocked", "ActiveValue"], names);
    }

    [Fact]
    public void ValidatedAndWrappingSettings_DropInvalidWritesAndPassThrough()
    {
        var store = 1;
        // The wrapper reads and writes the local variable store through the two delegates, so the
        // test can watch what the validated setting passes on.
        var wrapped = new WrappingSettingProperty<int>(v => store = v, () => store);
        var validated = new ValidatedCurrentSingleSetting<int>(wrapped, v => v > 0);

        validated.ActiveValue = -4;
        // -4 fails the predicate, so the write is dropped and store keeps 1.
        Assert.Equal(1, store);
        validated.ActiveValue = 6;
        Assert.Equal((6, 6), (store, validated.ActiveValue));
        Assert.False(validated.SetToDefault());
        // A validated wrapper supports no locking and offers no default to return to.
        Assert.Throws<NotSupportedException>(() => validated.IsLocked = true);
    }

    /// <summary>
    /// Each case pairs a converter's output with what the renderer expects: FactorConverter(0.5)
    /// turns 50 into 25, the percentage converter turns 50 into 0.5, and FULL_HD ignores the width,
    /// height and aspect passed in. With CUSTOM and an aspect, the width sets the size (1920 at
    /// 16/9 gives 1080) and is held between 256 and 8192: 100 at 4.0 becomes 256 by 64, and 9000 at
    /// 1.0 becomes 8192 by 8192. With no aspect, width and height pass through as given.
    /// </summary>
    public static TheoryData<object, object> ConverterCases => new()
    {
        { new RenderQualityConverter<Setting.RenderQuality>().Convert(BasicTypes.RenderQuality.HIGH), "2" },
        { new StereoModeConverter<Setting.StereoMode>().Convert(BasicTypes.StereoMode.DUAL_RENDERING_FULL_WIDTH), "2" },
        { new FramesPerSecondConverter.SettingConverter<Setting.FramesPerSecond>().Convert(BasicTypes.FramesPerSecond._60), "60" },
        { new PanoramaResolutionConverter<Setting.PanoramaResolution>().Convert(BasicTypes.PanoramaResolution._8192), "8192" },
        { new FactorConverter<SunPower>(0.5f).Convert(50), 25f },
        { new PercentageFactorConverter<Saturation>().Convert(50), 0.5f },
        { new LightBrightnessConverter<LightBrightness>().Convert(50), 0.0625 },
        { SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.FULL_HD, 5, 5, 2.0), Tuple.Create(1920u, 1080u) },
        { SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.CUSTOM, 1920, 5, 16 / 9.0), Tuple.Create(1920u, 1080u) },
        { SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.CUSTOM, 100, 5, 4.0), Tuple.Create(256u, 64u) },
        { SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.CUSTOM, 9000, 5, 1.0), Tuple.Create(8192u, 8192u) },
        { SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.CUSTOM, 700, 500, null), Tuple.Create(700u, 500u) },
    };

    [Theory, MemberData(nameof(ConverterCases))]
    public void Converters_GiveTheRendererValue(object converted, object expected) => Assert.Equal(expected, converted);

    [Fact]
    public void Converters_RejectValuesTheRendererLacks()
    {
        Assert.Null(SettingsResolutionConverter.ConvertResolution(BasicTypes.ScreenshotResolution.WINDOW, 1, 1, null));
        // Casting 7 to the enum yields a value no case covers, and the converter throws instead of
        // sending it on.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PanoramaResolutionConverter<Setting.PanoramaResolution>().Convert((BasicTypes.PanoramaResolution)7));
    }
}
