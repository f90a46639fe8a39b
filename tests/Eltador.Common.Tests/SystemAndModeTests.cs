using Autofac;
using Eltador.Bim;
using Eltador.Collaboration;
using Eltador.ComputerStats;
using Eltador.Hmd;
using Eltador.Interop.OSX;
using Eltador.MacInterop;
using Eltador.RendererApi;
using Eltador.SiteContext;
using Eltador.Stubs.Host;
using Eltador.SystemInformation;
using Eltador.WorldTransfer;
using Xunit;

namespace Eltador.Common.Tests;

public class SystemAndModeTests : IDisposable
{
    /// <summary>
    /// Tests fill OperatingSystem, Processors and VideoControllers on this provider before they
    /// construct a ComputerStatsInquirer over it.
    /// </summary>
    readonly StandInSystemInformationProvider _system = new();

    /// <summary>
    /// Only vendor, driver date and description vary; VideoProcessor is fixed to an empty string.
    /// </summary>
    static VideoControllerInformation Gpu(string? vendor, string? date, string? description = "GPU") =>
        new() { AdapterCompatibility = vendor, Description = description, VideoProcessor = "", DriverDate = date };

    [Fact]
    public void ComputerStats_ReportsMachineCpuAndGpuFromSystemInformation()
    {
        _system.OperatingSystem = new() { Name = "Linux|extra", Version = "6.1", TotalVisibleMemorySizeKb = 16_777_216 };
        _system.Processors.Add(new() { Name = "CPU", Manufacturer = "Maker", NumberOfCores = 8 });
        _system.VideoControllers.Add(Gpu("NVIDIA", "20200101000000.000000-000"));
        var stats = new ComputerStatsInquirer(_system);
        var machine = stats.GetMachineInfo();
        Assert.Equal(("Linux|extra", "6.1", 16_384UL, Environment.UserName), (machine.OsName, machine.OsVersion, machine.TotalVisibleMemorySizeMb, machine.UserName));
        var cpu = Assert.Single(stats.GetCpuInfo());
        Assert.Equal(("CPU", 0U, 8U), (cpu.Name, cpu.MaxClockSpeed, cpu.NumberOfCores));
        Assert.Equal("NVIDIA", Assert.Single(stats.GetVideoProcessorInfo()).AdapterCompatibility);
        // With no operating system record, OsName becomes null, but MachineName is still taken
        // from Environment.
        _system.OperatingSystem = null;
        Assert.Equal((null, Environment.MachineName), (stats.GetMachineInfo().OsName, stats.GetMachineInfo().MachineName));
    }

    /// <summary>
    /// Each row gives a vendor, a driver date, the expected IsOk and the expected IsCritical.
    /// Lowercase "nvidia corp" is still judged critical, and an unparsable date such as "n/a"
    /// counts as OK.
    /// </summary>
    [Theory]
    [InlineData("NVIDIA", "20181001", true, false)]
    [InlineData("NVIDIA", "20171001", false, false)]
    [InlineData("nvidia corp", "20170831", false, true)]
    [InlineData("Advanced Micro Devices (AMD)", "20181130", false, false)]
    [InlineData("Intel", "20100101", true, false)]
    [InlineData("NVIDIA", "n/a", true, false)]
    public void DriverAnalysis_ChecksVendorDateThresholds(string vendor, string date, bool ok, bool critical)
    {
        // In every row the expected result depends only on the second adapter, so this old
        // "Unknown" entry must not change the outcome.
        _system.VideoControllers.Add(Gpu("Unknown", "20000101"));
        _system.VideoControllers.Add(Gpu(vendor, date));
        var analysis = new ComputerStatsInquirer(_system).MakeGraphicsDriverVersionAnalysis();
        Assert.Equal((ok, critical), (analysis.IsOk(), analysis.IsCritical()));
    }

#pragma warning disable CA1416 // the macOS provider runs here over the macOS interop stand-in
    [Fact]
    public void DriverAnalysis_MacAdaptersWithoutVendorFields_AreOk()
    {
        // 8UL << 30 is 8,589,934,592 bytes (8 GiB). Metal.Devices is static, so it is cleared
        // before the asserts; otherwise a failing assertion would leave the device behind for
        // other tests.
        Metal.Devices.Add(new("Apple M2", 8UL << 30));
        var analysis = new ComputerStatsInquirer(new MacOsSystemInformationProvider()).MakeGraphicsDriverVersionAnalysis();
        Metal.Devices.Clear();
        Assert.Equal((ComputerStats.AdapterType.Apple, true, false), (analysis.AdapterType, analysis.IsOk(), analysis.IsCritical()));
    }
#pragma warning restore CA1416

    [Fact]
    public void LiveUpdates_EnabledOnlyWhenRequestedPossibleUnblockedAndWithoutReason()
    {
        var state = new LiveUpdatesState();
        var flips = 0;
        // Counts only LiveUpdatesEnabled notifications, so the final 5 shows the event is raised
        // only when the value actually changes.
        state.PropertyChanged += (_, e) => flips += e.PropertyName == nameof(state.LiveUpdatesEnabled) ? 1 : 0;
        // A request alone is not enough; changes must also be possible.
        state.AreLiveUpdatesRequested = true;
        Assert.False(state.LiveUpdatesEnabled);
        state.AreLiveUpdateChangesPossible = true;
        Assert.True(state.LiveUpdatesEnabled);
        state.AreLiveUpdatesBlockedByCad = true;
        Assert.False(state.LiveUpdatesEnabled);
        state.AreLiveUpdatesBlockedByCad = false;
        // Enabled flips false again here (the 4th flip); adding a second reason and removing one
        // reason leave it false and raise nothing.
        state.AddBlockingReason(LiveUpdateBlockingReason.Capturing);
        state.AddBlockingReason(LiveUpdateBlockingReason.VideoExport);
        state.RemoveBlockingReason(LiveUpdateBlockingReason.Capturing);
        Assert.Equal((false, true), (state.LiveUpdatesEnabled, state.IsBlockingReason(LiveUpdateBlockingReason.VideoExport)));
        state.ClearBlockingReasons();
        // The five flips are: on at 75, off at 77, on at 79, off at 80 and on at 84.
        Assert.Equal((true, 5), (state.LiveUpdatesEnabled, flips));
    }

    readonly StandInHost _stand = new();
    StandInRenderer _renderer => _stand.Renderer;

    public void Dispose() => _stand.Dispose();

    [Fact]
    public async Task BimMode_SelectsInRendererAndBlocksLiveUpdatesWhileOn()
    {
        var c = Joined.Container(_stand);
        var (bim, live) = (c.Resolve<BimModeState>(), c.Resolve<ILiveUpdatesState>());
        Joined.Show(_stand);
        // Enabling BIM mode turns on renderer selection mode and adds the BimMode blocking reason;
        // disabling removes both.
        Assert.True(await bim.TrySetEnabledAsync(true));
        Assert.Equal((true, true), (_renderer.SelectionModeEnabled, live.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
        Assert.True(await bim.TrySetEnabledAsync(false));
        Assert.Equal((false, false), (_renderer.SelectionModeEnabled, live.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
        await bim.TrySetEnabledAsync(true);
        // Stopping the renderer must switch BIM mode off and drop its blocking reason without a
        // call to TrySetEnabledAsync.
        _renderer.Stop();
        Assert.Equal((false, false), (bim.IsEnabled, live.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
    }

    [Fact]
    public async Task BimMode_FailsWithoutDocumentOrRenderer()
    {
        var c = Joined.Container(_stand);
        var bim = c.Resolve<BimModeState>();
        // The renderer runs but no document has been shown yet, so enabling fails.
        _renderer.Start();
        Assert.False(await bim.TrySetEnabledAsync(true));
        Joined.Show(_stand);
        _renderer.Stop();
        // Now a document was shown but the renderer is stopped, so enabling fails again and no
        // blocking reason is left.
        Assert.False(await bim.TrySetEnabledAsync(true));
        Assert.False(c.Resolve<ILiveUpdatesState>().IsBlockingReason(LiveUpdateBlockingReason.BimMode));
    }

    [Fact]
    public async Task CollaborationMode_UnavailableDuringViewExportOrWithHeadset()
    {
        var c = Joined.Container(_stand);
        var (collaboration, hmd) = (c.Resolve<CollaborationModeState>(), c.Resolve<IHmdState>());
        Joined.Show(_stand);
        var raised = 0;
        // Counts only IsAvailable notifications.
        collaboration.PropertyChanged += (_, e) => raised += e.PropertyName == nameof(collaboration.IsAvailable) ? 1 : 0;
        // Reads IsAvailable at the moment the export starts.
        Assert.False(await Joined.DuringViewExport(c, () => collaboration.IsAvailable));
        hmd.IsEnabled = true;
        // The 3 counts the drop when the export starts, the return when it ends, and the drop when
        // the headset is enabled.
        Assert.Equal((false, 3), (collaboration.IsAvailable, raised));
        hmd.IsEnabled = false;
        Assert.True(await collaboration.TrySetEnabledAsync(true));
        Assert.True(_renderer.SelectionModeEnabled);
        Assert.True(await collaboration.TrySetEnabledAsync(false));
        Assert.False(_renderer.SelectionModeEnabled);
    }

    [Fact]
    public async Task SiteContextMode_IsEditModeAndUnavailableWhileImporting()
    {
        var c = Joined.Container(_stand);
        var (mode, flags) = (c.Resolve<SiteContextModeState>(), c.Resolve<SiteContextState>());
        Joined.Show(_stand);
        var raised = new List<string?>();
        mode.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        // While the importing flag is set, enabling the mode is refused.
        flags.IsImporting = true;
        Assert.False(await mode.TrySetEnabledAsync(true));
        flags.IsImporting = false;
        Assert.True(await mode.TrySetEnabledAsync(true));
        // Enabling the mode sets the shared edit-mode flag, and disabling it clears the flag.
        Assert.True(flags.IsEditModeEnabled);
        Assert.True(await mode.TrySetEnabledAsync(false));
        Assert.False(flags.IsEditModeEnabled);
        await mode.TrySetEnabledAsync(true);
        // Stopping the renderer resets both the mode and the edit-mode flag.
        _renderer.Stop();
        Assert.Equal((false, false), (mode.IsEnabled, flags.IsEditModeEnabled));
        // Exactly two IsAvailable notifications are expected over the whole sequence.
        Assert.Equal(2, raised.Count(n => n == nameof(mode.IsAvailable)));
    }
}
