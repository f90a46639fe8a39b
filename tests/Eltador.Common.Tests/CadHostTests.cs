/*
 * Checks the in-memory CAD host against the export and renderer services built on it: export
 * progress reporting, world conversion and delta caching in the world info provider, the
 * active-document observer, renderer material ids, stable host names and document validity. The
 * helpers build entities and views, and each view gets its own fresh host. Observer changes are
 * queued on the Avalonia UI dispatcher, so the tests drain it with RunJobs before asserting. That
 * is why the dispatcher is created once, before any test runs.
 */
using Avalonia.Threading;
using Eltador.Cad;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Progress;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using Xunit;
using ProgressInfo = Eltador.Progress.ProgressInfo;

namespace Eltador.Common.Tests;

public class CadHostTests
{
    // Dispatcher.UIThread is made lazily without a lock; made here first, an AvaloniaObject made meanwhile in another class cannot replace it.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void MakeUiDispatcher() => _ = Dispatcher.UIThread;

    static ExportId Id(int key) => new(key);

    /// <summary>
    /// A parent of 0 means no parent and becomes default. The material id is the negated entity id,
    /// so E(2, 1) is entity 2 under entity 1 with material -2.
    /// </summary>
    static FlatWorldEntity E(int id, int parent = 0) => new(Id(id), parent == 0 ? default : Id(parent), Id(-id));

    /// <summary>
    /// Every call opens a new host, document "d" and view "v". The "Exporting v" title asserted
    /// below comes from this view name.
    /// </summary>
    static InMemoryCadView View(params FlatWorldEntity[] entities)
    {
        var host = new InMemoryCadHost();
        var view = host.AddView(host.OpenDocument("d"), "v");
        view.Entities.AddRange(entities);
        return view;
    }

    [Fact]
    public async Task ExportProgress_ShowsHostReportsAboveBaseWithoutCompletingInjectedInfo()
    {
        var progress = new ExportProgress();
        var info = new ProgressInfo();
        var values = new List<int>();
        // Records only changes of Value, so the asserted list is the exact sequence of progress
        // values the injected info showed.
        info.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(info.Value)) values.Add(info.Value); };
        progress.InitializeProgressInfo(info, 20);
        await new WorldInfoProvider(progress).GetWorldInfoAsync(View());
        // 20 is the base passed to InitializeProgressInfo and 99 is the highest value host reports
        // reach. The info never reaches 100 and Completed stays false.
        Assert.Equal([20, 99], values);
        Assert.Equal(("Exporting v", false), (info.Title, info.Completed));
    }

    [Fact]
    public async Task ExportProgress_FinishDetachesInjectedInfoEvenWhenExportThrows()
    {
        var progress = new ExportProgress();
        var info = new ProgressInfo();
        // Any property change throws, so the first export fails inside its progress update. The
        // second export succeeds only if finishing that first export detached this info; if it
        // were still attached, the handler would throw again.
        info.PropertyChanged += (_, _) => throw new InvalidOperationException();
        progress.InitializeProgressInfo(info, 0);
        var provider = new WorldInfoProvider(progress);
        var view = View(E(1));
        await Assert.ThrowsAsync<InvalidOperationException>(() => provider.GetWorldInfoAsync(view));
        Assert.Single((await provider.GetWorldInfoAsync(view)).World.Root.Children);
    }

    [Fact]
    public async Task WorldInfoProvider_FirstExportConvertsSnapshot()
    {
        // Entity 2 is a child of entity 1, so the converted root holds one top-level entity with
        // one nested child.
        var view = View(E(1), E(2, 1));
        view.Materials[Id(-1)] = new("red");
        var world = await new WorldInfoProvider(new ExportProgress()).GetWorldInfoAsync(view);
        var top = Assert.Single(world.World.Root.Children);
        Assert.Equal((Id(1), Id(-1), Id(2)), (top.Id, top.MaterialId, Assert.Single(top.Children).Id));
        Assert.Equal("red", world.Materials[Id(-1)].Name);
    }

    [Theory]
    [InlineData(false, false, new[] { 9, 2 })]
    [InlineData(true, false, new[] { 2 })]
    [InlineData(false, true, new[] { 2 })]
    public async Task WorldInfoProvider_AppliesDeltaOfSameViewOntoCachedWorld(bool otherView, bool clear, int[] expected)
    {
        var view = View(E(1));
        var provider = new WorldInfoProvider(new ExportProgress());
        // The handle ties the cached world to one view's exported snapshot. Exporting a separate
        // view with equal content still counts as another view.
        var handle = await (otherView ? View(E(1)) : view).ExportWorldAsync(new ExportProgress());
        provider.SetCachedLastWorld(handle, new(new() { Children = [new() { Id = Id(1) }, new() { Id = Id(9) }] }, []));
        if (clear)
            provider.ClearCachedLastWorld();
        // The change is made after the snapshot, so it reaches the provider only as a delta or
        // through a full re-export.
        view.Entities[0] = E(2);
        var world = await provider.GetWorldInfoAsync(view);
        Assert.Equal(expected.Select(Id), world.World.Root.Children.Select(c => c.Id));
    }

    [Fact]
    public void ActiveDocumentObserver_FollowsViewportContextAccessAndClosing()
    {
        var host = new InMemoryCadHost();
        var contexts = new ViewportContextProvider();
        // The provider only learns the current context through this handler. Without it, the
        // observer would never see a source.
        host.ViewportContextChanged += (_, _) => contexts.Context = host.ViewportContext!;
        var observer = new RendererActiveDocumentObserver(contexts, host);
        var names = new List<string?>();
        observer.PropertyChanged += (_, e) => names.Add(e.PropertyName);
        var (a, b) = (host.OpenDocument("a"), host.OpenDocument("b"));
        host.ViewportContext = new(a, null);
        // Changes reach the observer only after UI jobs run, so Source is still null directly
        // after the context is set.
        Assert.Null(observer.Source);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((a, true), (observer.Source, observer.IsSourceAccessible));
        host.ViewportContext = new(b, null);
        host.SetAccessible(false, a);
        host.CloseDocument(a);
        Dispatcher.UIThread.RunJobs();
        // Five notifications so far: Source and IsSourceAccessible for a, then Source,
        // IsSourceAccessible and a further IsSourceAccessible after switching to b while a became
        // inaccessible and closed.
        Assert.Equal((b, 5), (observer.Source, names.Count));
        host.SetAccessible(false, b);
        Dispatcher.UIThread.RunJobs();
        Assert.False(observer.IsSourceAccessible);
        host.CloseDocument(b);
        Dispatcher.UIThread.RunJobs();
        // Once the source document is closed, accessibility becomes null rather than false, and
        // Source changes once more.
        Assert.Null(observer.IsSourceAccessible);
        Assert.Equal(["Source", "IsSourceAccessible", "Source", "IsSourceAccessible", "IsSourceAccessible", "IsSourceAccessible", "Source", "IsSourceAccessible"], names);
    }

    [Fact]
    public void MaterialCollection_GivesEachMaterialOneRendererIdAndSendsDefault()
    {
        var materials = new EltadorMaterialCollection();
        var added = new List<(ExportId, int)>();
        materials.MaterialAdded += (_, e) => added.Add((e.MaterialId, e.EltadorId));
        // Ids are handed out from 1 in first-seen order, and a repeated material keeps its id.
        // MaterialAdded fires only for new materials, as the next assert shows.
        Assert.Equal([1, 2, 1], new[] { 1, 2, 1 }.Select(k => materials.GetId(Id(k))));
        Assert.Equal([(Id(1), 1), (Id(2), 2)], added);
        var renderer = new StandInRenderer();
        materials.SendDefaultMaterials(renderer);
        var sent = renderer.Materials[materials.GetId(default)].Material;
        Assert.Equal((1f, 0f), (sent.roughness, sent.specular));
    }

    [Fact]
    public void MaterialCollection_IdsWithoutValueRegisterNothing()
    {
        var materials = new EltadorMaterialCollection();
        materials.Clear();
        var added = 0;
        materials.MaterialAdded += (_, _) => added++;
        // After Clear, NoMaterial maps to -1 and the default material to 1 without raising
        // MaterialAdded. UseParentMaterial has no renderer id and is rejected.
        Assert.Equal((-1, 1), (materials.GetId(ExportId.NoMaterial), materials.GetId(default)));
        Assert.Throws<ArgumentException>(() => materials.GetId(ExportId.UseParentMaterial));
        Assert.Equal(0, added);
    }

    [Fact]
    public void MaterialCollection_ClearForgetsIdsAndDrawsDefaultFirst()
    {
        var materials = new EltadorMaterialCollection();
        materials.GetId(Id(1));
        var added = new List<int>();
        materials.MaterialAdded += (_, e) => added.Add(e.EltadorId);
        materials.Clear();
        Assert.False(materials.HasId(Id(1), out _));
        // Clear keeps 1 for the default material, so Id(1) gets 2 afterwards, and only that id is
        // reported as added.
        Assert.Equal((1, 2), (materials.GetId(default), materials.GetId(Id(1))));
        Assert.Equal([2], added);
    }

    [Theory]
    [InlineData(HostCad.Archicad, "ArchiCad")]
    [InlineData(HostCad.UnityEngine, null)]
    public void StableHostNames_AreFixedAndUnknownHostsThrow(HostCad host, string? expected)
    {
        if (expected is null)
            Assert.Throws<ArgumentOutOfRangeException>(() => host.ToStableHostName());
        else
            Assert.Equal(expected, host.ToStableHostName());
    }

    [Theory]
    [InlineData(false, true, true, true, true)]
    [InlineData(false, true, false, true, false)]
    [InlineData(true, true, true, false, false)]
    [InlineData(false, false, true, false, false)]
    public void Document_IsValidWhenOpenAndAccessible(bool closed, bool accessible, bool embedded, bool valid, bool validWithData)
    {
        var host = new InMemoryCadHost();
        var document = host.OpenDocument("d", embedded);
        if (closed)
            host.CloseDocument(document);
        host.SetAccessible(accessible, document);
        Assert.Equal((valid, validWithData), (document.IsValid(), document.IsValidAndSupportsEmbeddedData()));
    }
}
