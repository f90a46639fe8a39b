/*
 * Builds a module container through the host over a temporary folder with a recording logger, plus
 * helpers that write asset folders on disk and publish assets into the host's asset service. Tests
 * reach services through R, which uses the first container and builds it on first use. Start adds
 * another container over the same folders to check what a restart reads back from disk. AssetTests
 * then covers definition parsing, the local index and queries, name lookup, favourites, new-item
 * dates, source state, mirroring the server library, legacy indexes, paged queries and renderer
 * data caching.
 */
using System.Globalization;
using System.IO.Compression;
using Autofac;
using Eltador.AssetDeployment2;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetDeployment2.Dto.Variants;
using Eltador.Assets;
using Eltador.Assets.Local;
using Eltador.Assets.Placement;
using Eltador.AssetsModernApi;
using Eltador.Content;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Setting;
using Eltador.FileFormats;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.Localization.Dto;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.Stubs.Host;
using Newtonsoft.Json;
using SkiaSharp;
using Xunit;
using AssetSourceType = Eltador.Assets.AssetSourceType;
using CadRef = Eltador.Cad.Assets.AssetReference;

namespace Eltador.Common.Tests;

/// <summary>The module's container as the stand-in host builds it, over test folders; the host's asset service is the catalogue.</summary>
public abstract class AssetHostTest : TempDirTest, IDisposable
{
    protected readonly StandInHost Host = new();
    /// <summary>
    /// Every container built is kept here and disposed before the host.
    /// </summary>
    readonly List<IContainer> _containers = [];
    protected AssetDeploymentService Service => Host.AssetService;
    protected StandInRenderer Renderer => Host.Renderer;

    /// <summary>
    /// Always resolves from the first container; later Start calls never change where R resolves
    /// from.
    /// </summary>
    protected T R<T>() where T : notnull => (_containers.FirstOrDefault() ?? Start()).Resolve<T>();
    protected ObservableSettingsData Settings => R<ISettingsDataProvider>().CurrentSettingsData;

    /// <summary>Builds a container over the same folders, as a new start of the program.</summary>
    protected IContainer Start()
    {
        // Configure runs after the base registrations, so with Autofac's last-registration-wins
        // default a subclass can replace them.
        _containers.Add(Host.Build(b =>
        {
            b.RegisterInstance(new TestDirectories(Dir)).As<IApplicationDirectories>();
            b.RegisterInstance(new RecordingLogger()).As<ILogger>();
            Configure(b);
        }));
        return _containers[^1];
    }

    protected virtual void Configure(ContainerBuilder builder) { }

    /// <summary>An asset folder "{id}" under <paramref name="root"/> with its definition and package.</summary>
    protected Guid WriteAsset(string root, string name, string category = "Chairs", params string[] tags) => WriteAssetIn(root, name, null, category, tags);

    /// <summary>
    /// The folder name defaults to the new id. The definition has revision 3, language en-US and a
    /// one-triangle outline, and is written next to a package named after the id.
    /// </summary>
    protected Guid WriteAssetIn(string root, string name, string? folder, string category, params string[] tags)
    {
        var id = Guid.NewGuid();
        root = Directory.CreateDirectory(Path.Combine(root, folder ?? id.ToString())).FullName;
        File.WriteAllText(Path.Combine(root, "a.asset"), JsonConvert.SerializeObject(new AssetDefinition
        {
            Id = id, Revision = 3, Name = name, Category = category, Tags = tags, Language = "en-US",
            Outline = new AssetOutline { Points = [new(0, 0, 0), new(1, 0, 0), new(0, 1, 0)], TriangleIndices = [0, 1, 2] }
        }));
        File.WriteAllBytes(Path.Combine(root, $"{id}.avm"), Package());
        return id;
    }

    /// <summary>
    /// A one-triangle package with the single material "wood"; the revision is stamped only when
    /// one is given.
    /// </summary>
    protected static byte[] Package(int? revision = null) => AssetPackage.Create([0, 0, 0, 1, 0, 0, 0, 1, 0], [0, 1, 2], ["wood"], revision);

    /// <summary>A server asset whose package, thumbnails and outlines are published.</summary>
    protected AssetResponse AddServerAsset(string name, int revision = 1, int variants = 1, Guid category = default, Guid? tag = null)
    {
        // The package, each variant's thumbnail and each outline are published first, so their
        // URLs exist before the asset enters the catalogue. Variants are named "{name} {i}" and
        // carry the tag when one is given.
        var asset = new AssetResponse { Guid = Guid.NewGuid(), CategoryGuid = category, EditingRevision = revision };
        asset.PackageUrl = Service.Publish($"p/{asset.Guid}", Package(revision));
        for (var i = 0; i < variants; i++)
        {
            var v = new VariantResponse { AssetGuid = asset.Guid, Guid = Guid.NewGuid(), Name = LocalizedString.Of("en-US", $"{name} {i}"), TagGuids = tag is { } t ? [t] : [] };
            v.ThumbnailUrl = Service.Publish($"t/{v.Guid}", [1, 2]);
            v.OutlineUrl = Service.Publish($"o/{v.Guid}", [3]);
            asset.Variants.Add(v);
        }
        Service.Assets.Add(asset);
        return asset;
    }

    public new void Dispose()
    {
        _containers.ForEach(c => c.Dispose());
        Host.Dispose();
        base.Dispose();
    }
}

public class AssetTests : AssetHostTest
{
    /// <summary>
    /// Wraps property text in braces to make a JSON object.
    /// </summary>
    static string Json(string body) => "{" + body + "}";

    [Fact]
    public void Parser_ReadsFullDefinitionWithPreviewAndHeadOnly()
    {
        var parser = R<AssetDefinitionParser>();
        using var bitmap = new SKBitmap(2, 1);
        bitmap.SetPixel(1, 0, SKColors.Red);
        var json = JsonConvert.SerializeObject(new AssetDefinition { Id = Guid.NewGuid(), Revision = 2, Name = "Oak", Category = "Trees", Tags = ["green"], PreviewImage = bitmap });
        // The preview bitmap survives a JSON round trip; the red pixel at (1, 0) is read back.
        var full = parser.ParseDefinition(json)!;
        Assert.Equal(("Oak", SKColors.Red), (full.Name, full.PreviewImage!.GetPixel(1, 0)));
        var (id, head) = parser.ParseHeadOnly(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)));
        // The head-only read gives the id, category and tags without the rest, and marks this
        // serialised definition as an Eltador asset.
        Assert.Equal((full.Id, "Trees", "green", true), (id, head.CategoryReference, head.Tags!.Single(), head.IsEltadorAsset));
    }

    [Theory]
    [InlineData(3, "en-US", true)]
    [InlineData(4, "en-US", false)]
    [InlineData(3, "de-DE", false)]
    public void Definition_IsUpToDateForRevisionAndLanguage(int revision, string language, bool upToDate)
        => Assert.Equal(upToDate, new AssetDefinition { Revision = 3, Language = "en-US" }.IsUpToDate(revision, new CultureInfo(language)));

    [Fact]
    public void Definition_InTheDocumentedUnderscoreFormIsUpToDateForItsCulture()
        => Assert.True(new AssetDefinition { Revision = 3, Language = "de_DE" }.IsUpToDate(3, new CultureInfo("de-DE")));

    [Theory]
    [InlineData("\"description\":\"x\",", true)]
    [InlineData("\"Unknown\":1,", false)]
    public void ParseHeadOnly_SkipsKnownPropertiesInAnyCaseAndRejectsOthers(string extra, bool accepted)
    {
        // A known property in lower case is skipped and the head parses, while an unknown property
        // throws ArgumentException.
        var json = Json(extra + $"\"Id\":\"{Guid.NewGuid()}\",\"Name\":\"a\",\"Category\":\"c\",\"Tags\":[],\"Revision\":0");
        var parse = () => R<AssetDefinitionParser>().ParseHeadOnly(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)));
        if (accepted) Assert.False(parse().definitionHead.IsEltadorAsset);
        else Assert.Throws<ArgumentException>(() => parse());
    }

    [Fact]
    public async Task LocalIndex_LoadsDefinitionsThroughTheResolverAndFollowsNewFiles()
    {
        var id = WriteAsset(P("mine"), "Chair");
        Directory.CreateDirectory(P("mine", "new"));
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        var loader = R<IAssetComponentResolver>().ResolveAssetDefinitionLoader(AssetSourceType.LOCAL);
        // The resolver's local loader reads the definition from disk by id.
        Assert.Equal("Chair", (await loader.GetDefinitionAsync(id)).Name);
        var index = R<LocalAssetIndex>();
        Assert.True(index.IsActive);
        var changed = new TaskCompletionSource<AssetChangedEventArgs>();
        index.AssetChanged += (_, e) => changed.TrySetResult(e);
        // Written into the existing "new" folder after indexing starts, so only the file watcher
        // can report it; the event must arrive within 10 s.
        var added = WriteAssetIn(P("mine"), "Table", "new", "Tables");
        Assert.Equal(added, (await changed.Task.WaitAsync(TimeSpan.FromSeconds(10))).AssetId);
        Assert.Equal(P("mine", "new"), await index.GetAssetDataPathAsync(added));
    }

    [Fact]
    public async Task LocalIndex_AnswersQueriesByNameCategoryAndTags()
    {
        WriteAsset(P("mine"), "Red chair", "Chairs", "red");
        WriteAsset(P("mine"), "Blue chair", "Chairs", "blue");
        WriteAsset(P("mine"), "Red table", "Tables", "red");
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        var query = R<IAssetComponentResolver>().ResolveAssetDefinitionQueryProvider(AssetSourceType.LOCAL);
        // "chair" matches two names, but the tag "RED" in upper case still matches "red", leaving
        // only Red chair.
        var result = await query.QueryAsync(new AssetQuery("chair", null, ["RED"]));
        Assert.Equal(1, result.TotalHits);
        var all = await query.QueryAllAsync();
        // Query-all counts hits per category: two chairs and one table.
        Assert.Equal([("Chairs", 2), ("Tables", 1)], all.CategoryHits!.Select(h => (h.Name, h.Count)).OrderBy(h => h.Name));
    }

    [Fact]
    public void Resolver_ServesOnlyTheLocalSource()
        => Assert.Throws<NotImplementedException>(() => R<IAssetComponentResolver>().ResolveAssetFileProvider(AssetSourceType.REMOTE));

    [Fact]
    public async Task NameProvider_NamesServerAssetsFromTheCatalogueAndLocalOnesFromDisk()
    {
        var server = AddServerAsset("Sofa", variants: 2);
        var local = WriteAsset(P("mine"), "Lamp");
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        // Only the first server variant is requested, yet both variant names come back, along with
        // the local name read from disk.
        var names = await R<IAssetNameProvider>().TryGetNamesAsync([
            new CadRef { Id = server.Variants.First().Guid, AssetSource = Cad.Assets.AssetSourceType.REMOTE },
            new CadRef { Id = local, AssetSource = Cad.Assets.AssetSourceType.LOCAL }], default);
        Assert.Equal(["Lamp", "Sofa 0", "Sofa 1"], names.Values.Order());
    }

    [Fact]
    public async Task NameProvider_ReadsServerAssetsFromDiskInLegacyOfflineMode()
    {
        var id = WriteAsset(P("offline"), "Bench");
        Settings.SetValue<OfflineAssetsDirectory, string>(P("offline"));
        Settings.SetValue<UseOfflineAssets, bool>(true);
        var names = await R<IAssetNameProvider>().TryGetNamesAsync([new CadRef { Id = id, AssetSource = Cad.Assets.AssetSourceType.REMOTE }], default);
        Assert.Equal("Bench", names.Single().Value);
        // In legacy offline mode a remote reference is named from the offline folder with no
        // request to the service.
        Assert.Equal(0, Service.RequestCount);
    }

    [Fact]
    public async Task LocalSource_IsTheUsersFolderNotTheOfflineOne()
    {
        var mine = new[] { WriteAsset(P("mine"), "Bench"), WriteAsset(P("mine"), "Cabinet") };
        WriteAsset(P("offline"), "Sofa");
        WriteAsset(P("offline"), "Desk");
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        Settings.SetValue<OfflineAssetsDirectory, string>(P("offline"));
        var names = await R<IAssetNameProvider>().TryGetNamesAsync(mine.Select(id => new CadRef { Id = id, AssetSource = Cad.Assets.AssetSourceType.LOCAL }), default);
        Assert.Equal(["Bench", "Cabinet"], names.Values.Order());
        var query = await R<IAssetComponentResolver>().ResolveAssetDefinitionQueryProvider(AssetSourceType.LOCAL).QueryAllAsync();
        // Offline-folder assets never appear in the local source, in names or in queries.
        Assert.Equal(mine.Order(), query.ResultItems.Select(i => i.Identifier).Order());
    }

    [Fact]
    public void Favorites_AreStoredAndReadBack()
    {
        var favorites = R<IFavoritesManager>();
        var (id, events) = (Guid.NewGuid(), new List<Guid>());
        favorites.VariantFavoriteStateChanged += (_, e) => events.Add(e.VariantId);
        // Adding an id twice returns false the second time and raises no second event. The
        // expected events are one for the add and one for the remove.
        Assert.Equal((true, false), (favorites.AddFavorite(id), favorites.AddFavorite(id)));
        Directory.CreateDirectory(P("local"));
        favorites.StoreFavorites();
        // Storing needs the local folder; a new container reads the favourites back.
        Assert.Equal([id], Start().Resolve<IFavoritesManager>().GetIdentifiers());
        Assert.True(favorites.RemoveFavorite(id));
        Assert.Equal([id, id], events);
    }

    [Theory]
    [InlineData(6, true)]
    [InlineData(7, false)]
    public void NewItems_AreNewForSevenDays(int daysAgo, bool isNew)
    {
        var id = Guid.NewGuid();
        Directory.CreateDirectory(P("local"));
        // Dates are read from assetVariantDates.json; 6 days ago still counts as new, 7 days ago
        // does not.
        File.WriteAllText(P("local", "assetVariantDates.json"), JsonConvert.SerializeObject(new Dictionary<Guid, DateTime> { [id] = DateTime.Today.AddDays(-daysAgo) }));
        Assert.Equal(isNew, R<INewContentItemManager>().IsNew(ContentType.Asset, id));
    }

    [Fact]
    public void NewItems_FirstRunMarksAllOldThenNewOnesAreNewAndKept()
    {
        var manager = R<INewContentItemManager>();
        var (old, fresh) = (Guid.NewGuid(), Guid.NewGuid());
        // The first registration of a type marks its items as already seen; items that appear in a
        // later registration count as new.
        manager.RegisterNewItems(ContentType.Material, [old]);
        manager.RegisterNewItems(ContentType.Material, [old, fresh]);
        Assert.Equal([fresh], manager.GetNewItems(ContentType.Material));
        var again = Start().Resolve<INewContentItemManager>();
        // New items persist across a restart and are tracked per content type.
        Assert.Equal((true, false), (again.IsNew(ContentType.Material, fresh), again.IsNew(ContentType.Asset, fresh)));
    }

    [Fact]
    public void SourceState_MayChangeOnlyWhenIdle()
    {
        var state = R<IAssetLibrarySourceState>();
        Assert.True(state.CanChangeAssetLibrarySourceConfiguration);
        var (interaction, placement) = (R<StandInRendererAssetInteractionController>(), R<StandInAssetPlacementController>());
        // Generating a distribution blocks source changes.
        interaction.AssetDistributionState = AssetDistributionState.Generating;
        Assert.False(state.CanChangeAssetLibrarySourceConfiguration);
        interaction.AssetDistributionState = default;
        placement.BeginAssetPlacement(new AssetPlacementEventArgs(new AssetDefinition(), AssetSourceType.REMOTE, new GenericPlacementMode(), ""));
        Assert.False(state.CanChangeAssetLibrarySourceConfiguration);
        // Placement ends but the placement mode is still active, so changes stay blocked until the
        // mode is left.
        placement.EndAssetPlacement(false, hasLeftPlacementMode: false);
        Assert.False(state.CanChangeAssetLibrarySourceConfiguration);
        placement.EndAssetPlacement(false, hasLeftPlacementMode: true);
        Assert.True(state.CanChangeAssetLibrarySourceConfiguration);
    }

    [Fact]
    public void SourceState_RaisesSourceChangesForTheSettingsOfEachSource()
    {
        var state = R<IAssetLibrarySourceState>();
        var sources = new List<AssetSourceType>();
        state.LibrarySourceConfigurationChanged += (_, e) => sources.Add(e.AssetSource);
        Settings.SetValue<LocalAssetsDirectory, string>(P("mine"));
        Settings.SetValue<UseOfflineAssets, bool>(true);
        Settings.SetValue<OfflineAssetsDirectory, string>(P("offline"));
        // The local folder raises LOCAL; both the offline switch and the offline folder raise
        // REMOTE.
        Assert.Equal([AssetSourceType.LOCAL, AssetSourceType.REMOTE, AssetSourceType.REMOTE], sources);
        // Legacy offline assets count as in use only once the configured offline folder exists.
        Assert.False(state.UseLegacyOfflineAssets);
        Directory.CreateDirectory(P("offline2"));
        Settings.SetValue<OfflineAssetsDirectory, string>(P("offline2"));
        Assert.True(state.UseLegacyOfflineAssets);
    }

    [Fact]
    public async Task Downloader_MirrorsTheLibraryAndItReadsBackAsLocalSource()
    {
        var tag = new AssetTag { Guid = Guid.NewGuid(), Name = LocalizedString.Of("en-US", "red") };
        Service.Tags.Add(tag);
        Service.Categories.Add(new AssetCategory { Guid = Guid.NewGuid(), Name = LocalizedString.Of("en-US", "Seats") });
        var (a, b) = (AddServerAsset("Chair", variants: 2, tag: tag.Guid), AddServerAsset("Table", revision: 4));
        b.ContentProviderGuid = Guid.NewGuid();
        Service.ContentProviders.Add((b.ContentProviderGuid.Value, 1, new Uri(Service.Publish("logo", [9]))));
        var progress = new List<(int, int)>();
        // SyncProgress locks around List.Add so reports from several threads do not corrupt the
        // list.
        var result = await R<AssetDownloader>().DownloadAllAssetsAsync(P("mirror"), new SyncProgress(progress.Add));
        Assert.Equal(new[] { a.Guid, b.Guid }.Order(), result.LoadedAssetIds.Order());
        // Progress reaches two completed of two assets.
        Assert.Equal((2, 2), progress.Max());
        Assert.True(File.Exists(P("mirror", "RendererData", $"{b.Guid}.zip")) && File.Exists(P("mirror", "ContentProviders", b.ContentProviderGuid.ToString()!)));
        Settings.SetValue<OfflineAssetsDirectory, string>(P("mirror"));
        var source = R<ILocalAssetSourceFactory>().FromOfflineAssets();
        // The mirror reads back as an offline source with tags and categories, and thumbnails
        // point to local files.
        Assert.Equal((2, "red", "Seats"), (source.Assets.Count, source.Tags.Single().Name[CultureInfo.GetCultureInfo("en-US")], source.Categories.Single().Name["en-US"]));
        var variant = source.Assets.Single(x => x.Guid == a.Guid).Variants.First();
        Assert.Equal(P("mirror", "Thumbnails", $"{variant.Guid}.jpg"), variant.ThumbnailUrl);
        Assert.False(R<ILocalAssetSourceFactory>().IsLegacyAssetDirectory(P("mirror")));
    }

    [Fact]
    public async Task Downloader_ReportsAssetsWhoseFilesFailAndKeepsTheRest()
    {
        var (good, bad) = (AddServerAsset("Good"), AddServerAsset("Bad"));
        // A broken thumbnail URL fails only that asset; the metadata index lists just the assets
        // that loaded.
        bad.Variants.First().ThumbnailUrl += "-missing";
        var result = await R<AssetDownloader>().DownloadAllAssetsAsync(P("mirror"), new SyncProgress(_ => { }));
        Assert.Equal((good.Guid, bad.Guid), (result.LoadedAssetIds.Single(), result.FailedAssetIds.Single()));
        Assert.Equal([good.Guid], R<ILocalAssetSourceFactory>().LoadMetadata(P("mirror", AssetDownloader.MetadataIndex)).Select(m => m.Guid));
    }

    [Fact]
    public void SourceFactory_ReadsTheLegacy34Index()
    {
        var id = Guid.NewGuid();
        Directory.CreateDirectory(P("old"));
        // A gzip-compressed index in the old format with RendererDataRevision and no variants.
        using (var gzip = new StreamWriter(new GZipStream(File.Create(P("old", "index.json.gzip")), CompressionLevel.Fastest)))
            gzip.Write(JsonConvert.SerializeObject(new[] { new { Guid = id, RendererDataRevision = 5, Name = LocalizedString.Of("en-US", "Old chair") } }));
        var factory = R<ILocalAssetSourceFactory>();
        var asset = factory.LoadMetadata(P("old", "index.json.gzip")).Single();
        // The revision is mapped to EditingRevision, and one variant is made that shares the
        // asset's guid and name.
        Assert.Equal((id, 5, id, "Old chair"), (asset.Guid, asset.EditingRevision, asset.Variants.Single().Guid, asset.Variants.Single().Name["en-US"]));
        Assert.True(factory.IsLegacyAssetDirectory(P("old")));
    }

    [Fact]
    public async Task QueryExecutor_PagesFiltersAndKeepsAllAssetsUntilInvalidated()
    {
        // Pages of two force three requests for five assets.
        Service.PageSize = 2;
        var (seats, tag) = (Guid.NewGuid(), Guid.NewGuid());
        // Assets 0–2 are in "seats" and the even ones carry the tag, so assets 0 and 2 match both
        // filters.
        for (var i = 0; i < 5; i++) AddServerAsset($"Chair {i}", category: i < 3 ? seats : default, tag: i % 2 == 0 ? tag : null);
        var executor = R<IAssetQueryExecutor>();
        var all = await executor.QueryAllAssetsAsync();
        Assert.Equal(5, (await all.GetAllDataAsync()).Length);
        Assert.Equal(2, (await executor.QueryAsync("chair", seats, [tag], null!)).Count);
        AddServerAsset("Sofa");
        // A new server asset stays invisible until the memory cache is invalidated.
        Assert.Equal(5, (await executor.QueryAllAssetsAsync()).Count);
        R<IOfflineAssetMemoryCache>().Invalidate();
        Assert.Equal(6, (await executor.QueryAllAssetsAsync()).Count);
    }

    [Fact]
    public async Task RendererData_CachesServerPackagesAndMapsVariantsToAssets()
    {
        var asset = AddServerAsset("Lamp", variants: 2);
        var (v0, v1, unknown) = (asset.Variants.First().Guid, asset.Variants.Last().Guid, Guid.NewGuid());
        var provider = R<IAssetRendererDataProvider>();
        var result = await provider.DownloadAssetsToCacheAsync([v0, v1, unknown]);
        // Both variants map to their asset and the unknown id is reported as failed.
        Assert.Equal((asset.Guid, asset.Guid, unknown), (result.Succeeded[v0], result.Succeeded[v1], result.Failed.Single()));
        var key = new AssetModelKey(v1, AssetSourceType.REMOTE, null);
        Assert.Equal(asset.Guid, provider.FindAssetId(key));
        Assert.Equal(["wood"], R<IAssetRendererDefinitionProvider>().GetAssetRendererDefinition(asset.Guid, AssetSourceType.REMOTE).Materials);
        // The renderer definition lists the package material "wood", and the package is cached on
        // disk under the model key.
        Assert.True(File.Exists(provider.GetPathToCachedAssetRendererData(key)));
    }

    sealed class SyncProgress(Action<(int, int)> report) : IProgress<(int Completed, int Total)>
    {
        /// <summary>
        /// Locks so concurrent reports add to the list one at a time.
        /// </summary>
        public void Report((int Completed, int Total) value) { lock (this) report(value); }
    }
}
