using Xunit;
using Autofac;
using Autofac.Core;
using Autofac.Core.Lifetime;
using Avalonia.Threading;
using Eltador.AssetsModernApi;
using Eltador.Bim;
using Eltador.Cad;
using Eltador.Collaboration;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.SiteContext;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;
using Eltador.Stubs.Host;

namespace Eltador.Common.Tests;

public class StartTests : TempDirTest
{
    readonly StandInHost _host = new();

    IContainer Build() => Joined.Container(_host, Dir);

    [Fact]
    public void Every_registered_service_resolves_and_singletons_are_single()
    {
        using var container = Build();
        var failures = new List<string>();
        foreach (var registration in container.ComponentRegistry.Registrations)
            foreach (var service in registration.Services.OfType<IServiceWithType>())
            {
                // Open generic services cannot be resolved on their own, so they are skipped.
                if (service.ServiceType.ContainsGenericParameters) continue;
                try
                {
                    var first = container.ResolveService((Service)service);
                    // For shared registrations, a second resolve must return the same instance as
                    // the first.
                    if (registration.Sharing == InstanceSharing.Shared && !ReferenceEquals(first, container.ResolveService((Service)service)))
                        failures.Add($"{service}: not single");
                }
                catch (Exception e) { failures.Add($"{service}: {e.GetBaseException().Message}"); }
            }
        // Failures are collected so that one run reports every broken service at once.
        Assert.Empty(failures);
        // One shared instance has to serve all three query and cache interfaces.
        Assert.Same(container.Resolve<IAssetQueryExecutor>(), container.Resolve<ICategoryQueryExecutor>());
        Assert.Same(container.Resolve<IAssetQueryExecutor>(), container.Resolve<IOfflineAssetMemoryCache>());
    }

    static readonly (GuiMode Mode, Type State)[] Modes =
    [
        (GuiMode.Bim, typeof(BimModeState)), (GuiMode.Collaboration, typeof(CollaborationModeState)),
        (GuiMode.VideoEditor, typeof(VideoEditorModeState)), (GuiMode.ViewManagement, typeof(ViewManagementModeState)),
        (GuiMode.AssetLibrary, typeof(AssetLibraryModeState)), (GuiMode.SiteContext, typeof(SiteContextModeState)),
    ];

    InMemoryCadDocument? _document;

    (IContainer, IApplicationState) Started()
    {
        var container = Build();
        var app = container.Resolve<IApplicationState>();
        _document = Joined.Show(_host);
        return (container, app);
    }

    [Fact]
    public async Task Enters_each_mode_with_the_previous_one_disabled_first()
    {
        var (container, app) = Started();
        using var _ = container;
        IApplicationModeState? previous = null;
        // When a change starts, the state entered before must already be disabled.
        app.GuiModeChanging += (_, e) => Assert.False(previous?.IsEnabled ?? false, $"{e.OldMode} still on");
        foreach (var (mode, type) in Modes)
        {
            var state = (IApplicationModeState)container.Resolve(type);
            Assert.True(await app.TryEnterGuiModeAsync(mode), mode.ToString());
            Assert.Equal((mode, true), (app.GuiMode, state.IsEnabled));
            previous = state;
        }
        // Returning to Default disables the last mode entered and enables nothing new.
        Assert.True(await app.TryEnterGuiModeAsync(GuiMode.Default));
        Assert.Equal((GuiMode.Default, false), (app.GuiMode, previous!.IsEnabled));
    }

    [Fact]
    public async Task A_veto_keeps_the_old_mode_enabled()
    {
        var (container, app) = Started();
        using var _ = container;
        await app.TryEnterGuiModeAsync(GuiMode.Bim);
        // Added after Bim is entered, so only the next switch is vetoed.
        app.GuiModeChanging += (_, e) => e.AddShouldCancelTask(Task.FromResult(true));
        Assert.False(await app.TryEnterGuiModeAsync(GuiMode.ViewManagement));
        Assert.Equal((GuiMode.Bim, true, false), (app.GuiMode, container.Resolve<BimModeState>().IsEnabled, container.Resolve<ViewManagementModeState>().IsEnabled));
    }

    [Fact]
    public async Task A_target_that_fails_to_enable_keeps_the_old_mode_enabled()
    {
        var (container, app) = Started();
        using var _ = container;
        var views = container.Resolve<ViewManagementModeState>();
        await app.TryEnterGuiModeAsync(GuiMode.ViewManagement);
        // The CAD program blocks live updates just as view management was left, so the asset library refuses.
        views.PropertyChanged += (_, e) => ((LiveUpdatesState)container.Resolve<ILiveUpdatesState>()).AreLiveUpdatesBlockedByCad |= e.PropertyName == nameof(views.IsEnabled);
        // The switch fails, so the application stays in view management and that mode is enabled
        // again.
        Assert.False(await app.TryEnterGuiModeAsync(GuiMode.AssetLibrary));
        Assert.Equal((GuiMode.ViewManagement, true), (app.GuiMode, views.IsEnabled));
    }

    [Fact]
    public async Task Availability_changes_are_reported_and_a_closed_document_resets_to_default()
    {
        var (container, app) = Started();
        using var _ = container;
        var changed = new List<GuiMode>();
        app.GuiModeAvailabilityChanged += (_, e) => changed.Add(e.Mode);
        container.Resolve<SiteContextState>().IsImporting = true;
        // Starting an import makes site context unavailable, and the change is reported for that
        // mode.
        Assert.Contains(GuiMode.SiteContext, changed);
        Assert.False(app.CanEnterGuiMode(GuiMode.SiteContext));

        await app.TryEnterGuiModeAsync(GuiMode.ViewManagement);
        _host.Cad.CloseDocument(_document!);
        // Closing the document resets the mode only after the queued UI-thread jobs have run.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(GuiMode.Default, app.GuiMode);
    }

    [Theory]
    [InlineData(GuiMode.AssetLibrary, GuiMode.Default)]
    [InlineData(GuiMode.ViewManagement, GuiMode.ViewManagement)]
    public async Task Live_updates_blocked_by_the_cad_reset_only_the_asset_library_mode(GuiMode mode, GuiMode after)
    {
        var (container, app) = Started();
        using var _ = container;
        Assert.True(await app.TryEnterGuiModeAsync(mode));
        ((LiveUpdatesState)container.Resolve<ILiveUpdatesState>()).AreLiveUpdatesBlockedByCad = true;
        // Only the asset library mode reacts to the CAD blocking live updates; view management
        // stays entered.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(after, app.GuiMode);
    }

    [Fact]
    public async Task The_selection_mode_is_entered_with_the_last_selection()
    {
        var (container, app) = Started();
        using var _ = container;
        // Raises a selection of entity 3, 4 on the renderer, which the selection mode must pick
        // up.
        _host.Renderer.RaiseEntitySelectionStatusChange(3, 4, default, SelectionStatusChange.Select, default);
        var (success, entities) = await app.TryEnterSelectionGuiModeAsync(GuiMode.Bim);
        Assert.Equal((true, GuiMode.Bim), (success, app.GuiMode));
        Assert.NotNull(entities);
    }

    [Fact]
    public void The_example_runs_to_its_end()
    {
        var output = new StringWriter();
        var console = Console.Out;
        // Captures the example's console output, and the finally block restores the real writer
        // even if the run throws.
        Console.SetOut(output);
        try
        {
            // Loads the example assembly by name and calls its entry point with no arguments,
            // expecting exit code 0.
            var exitCode = System.Reflection.Assembly.Load("Eltador.Example").EntryPoint!.Invoke(null, [Array.Empty<string>()]);
            Assert.Equal(0, exitCode);
        }
        finally { Console.SetOut(console); }
        Assert.Contains("Enter ViewManagement: done", output.ToString());
    }
}
