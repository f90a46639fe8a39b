using System.ComponentModel;
using Avalonia.Threading;
using Eltador.Bim;
using Eltador.Cad;
using Eltador.Collaboration;
using Eltador.Cad.Views;
using Eltador.ComputerStats;
using Eltador.Hmd;
using Eltador.Interop.OSX;
using Eltador.MacInterop;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SiteContext;
using Eltador.Stubs.Host;
using Eltador.SystemInformation;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;
using Xunit;

namespace Eltador.Common.Tests;

public class SystemAndModeTests
{
    readonly StandInSystemInformationProvider _system = new();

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
        _system.OperatingSystem = null;
        Assert.Equal((null, Environment.MachineName), (stats.GetMachineInfo().OsName, stats.GetMachineInfo().MachineName));
    }

    [Theory]
    [InlineData("NVIDIA", "20181001", true, false)]
    [InlineData("NVIDIA", "20171001", false, false)]
    [InlineData("nvidia corp", "20170831", false, true)]
    [InlineData("Advanced Micro Devices (AMD)", "20181130", false, false)]
    [InlineData("Intel", "20100101", true, false)]
    [InlineData("NVIDIA", "n/a", true, false)]
    public void DriverAnalysis_ChecksVendorDateThresholds(string vendor, string date, bool ok, bool critical)
    {
        _system.VideoControllers.Add(Gpu("Unknown", "20000101"));
        _system.VideoControllers.Add(Gpu(vendor, date));
        var analysis = new ComputerStatsInquirer(_system).MakeGraphicsDriverVersionAnalysis();
        Assert.Equal((ok, critical), (analysis.IsOk(), analysis.IsCritical()));
    }

#pragma warning disable CA1416 // the macOS provider runs here over the macOS interop stand-in
    [Fact]
    public void DriverAnalysis_MacAdaptersWithoutVendorFields_AreOk()
    {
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
        state.PropertyChanged += (_, e) => flips += e.PropertyName == nameof(state.LiveUpdatesEnabled) ? 1 : 0;
        state.AreLiveUpdatesRequested = true;
        Assert.False(state.LiveUpdatesEnabled);
        state.AreLiveUpdateChangesPossible = true;
        Assert.True(state.LiveUpdatesEnabled);
        state.AreLiveUpdatesBlockedByCad = true;
        Assert.False(state.LiveUpdatesEnabled);
        state.AreLiveUpdatesBlockedByCad = false;
        state.AddBlockingReason(LiveUpdateBlockingReason.Capturing);
        state.AddBlockingReason(LiveUpdateBlockingReason.VideoExport);
        state.RemoveBlockingReason(LiveUpdateBlockingReason.Capturing);
        Assert.Equal((false, true), (state.LiveUpdatesEnabled, state.IsBlockingReason(LiveUpdateBlockingReason.VideoExport)));
        state.ClearBlockingReasons();
        Assert.Equal((true, 5), (state.LiveUpdatesEnabled, flips));
    }

    sealed class Hmd : ObservableObject, IHmdState
    {
        bool _on;
        public bool IsEnabled { get => _on; set => SetProperty(ref _on, value); }
    }

    sealed class ViewExport : ObservableObject, IViewExportManager
    {
        bool _busy;
        public bool IsExportInProgress { get => _busy; set => SetProperty(ref _busy, value); }
        public bool IsCameraUpdateInProgress => false;
        public Task ExportViewAsync(ICadView view) => Task.CompletedTask;
        public Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view) => throw new NotSupportedException();
    }

    readonly InMemoryCadHost _host = new();
    readonly StandInRenderer _renderer = new();
    readonly LiveUpdatesState _liveUpdates = new();

    RendererActiveDocumentObserver Observer(bool openDocument = true)
    {
        var contexts = new ViewportContextProvider();
        var observer = new RendererActiveDocumentObserver(contexts, _host);
        _renderer.Start();
        if (openDocument) contexts.Context = new(_host.OpenDocument("d"), null);
        Dispatcher.UIThread.RunJobs();
        return observer;
    }

    [Fact]
    public async Task BimMode_SelectsInRendererAndBlocksLiveUpdatesWhileOn()
    {
        var bim = new BimModeState(_renderer, Observer(), _liveUpdates);
        Assert.True(await bim.TrySetEnabledAsync(true));
        Assert.Equal((true, true), (_renderer.SelectionModeEnabled, _liveUpdates.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
        Assert.True(await bim.TrySetEnabledAsync(false));
        Assert.Equal((false, false), (_renderer.SelectionModeEnabled, _liveUpdates.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
        await bim.TrySetEnabledAsync(true);
        _renderer.Stop();
        Assert.Equal((false, false), (bim.IsEnabled, _liveUpdates.IsBlockingReason(LiveUpdateBlockingReason.BimMode)));
    }

    [Fact]
    public async Task BimMode_FailsWithoutDocumentOrRenderer()
    {
        Assert.False(await new BimModeState(_renderer, Observer(openDocument: false), _liveUpdates).TrySetEnabledAsync(true));
        var bim = new BimModeState(_renderer, Observer(), _liveUpdates);
        _renderer.Stop();
        Assert.False(await bim.TrySetEnabledAsync(true));
        Assert.False(_liveUpdates.IsBlockingReason(LiveUpdateBlockingReason.BimMode));
    }

    [Fact]
    public async Task CollaborationMode_UnavailableDuringViewExportOrWithHeadset()
    {
        var (hmd, export) = (new Hmd(), new ViewExport());
        var collaboration = new CollaborationModeState(_renderer, hmd, Observer(), export);
        var raised = 0;
        collaboration.PropertyChanged += (_, e) => raised += e.PropertyName == nameof(collaboration.IsAvailable) ? 1 : 0;
        export.IsExportInProgress = true;
        Assert.False(await collaboration.TrySetEnabledAsync(true));
        (export.IsExportInProgress, hmd.IsEnabled) = (false, true);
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
        var flags = new SiteContextState();
        var mode = new SiteContextModeState(_renderer, Observer(), flags);
        var raised = new List<string?>();
        mode.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        flags.IsImporting = true;
        Assert.False(await mode.TrySetEnabledAsync(true));
        flags.IsImporting = false;
        Assert.True(await mode.TrySetEnabledAsync(true));
        Assert.True(flags.IsEditModeEnabled);
        Assert.True(await mode.TrySetEnabledAsync(false));
        Assert.False(flags.IsEditModeEnabled);
        await mode.TrySetEnabledAsync(true);
        _renderer.Stop();
        Assert.Equal((false, false), (mode.IsEnabled, flags.IsEditModeEnabled));
        Assert.Equal(2, raised.Count(n => n == nameof(mode.IsAvailable)));
    }
}
