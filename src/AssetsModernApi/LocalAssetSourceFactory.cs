using System.Diagnostics.CodeAnalysis;
using static Eltador.AssetsModernApi.AssetDownloader;
using AssetQueryResult = Eltador.IPagedQueryResult<Eltador.AssetDeployment2.Dto.Assets.AssetResponse>;
using Eltador.AssetDeployment2;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetDeployment2.Dto.Variants;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.Localization.Dto;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Creates local asset sources usable with local-assets (or an any other caller).
/// </summary>
internal sealed class LocalAssetSourceFactory : ILocalAssetSourceFactory
{
    private readonly ILanguagesProvider _languagesProvider;
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ISettingsDataProvider _settingsDataProvider;

    public LocalAssetSourceFactory(
        ILanguagesProvider languagesProvider,
        IFileSystemProvider fileSystemProvider,
        ISettingsDataProvider settingsDataProvider)
    {
        _languagesProvider = languagesProvider;
        _fileSystemProvider = fileSystemProvider;
        _settingsDataProvider = settingsDataProvider;
    }

    [SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly",
        Justification =
            "As the definition of this interface comes from a third-party nuget we cannot change it. Solution: Awaiting the task as we always did.")]
    public async Task<LocalAssetSource> FromQueryAsync(Task<AssetQueryResult> queryTask,
        CancellationToken cancellationToken = default)
    {
        // The query task is awaited before any page is requested, because Count is only known from
        // the completed result.
        var query = await queryTask.ConfigureAwait(false);

        // Every index from 0 to Count-1 is fetched at once and Task.WhenAll keeps index order, so
        // results line up with the query; a Count of 0 yields an empty source.
        var results = await Task.WhenAll(Enumerable.Range(0, query.Count)
            .Select(i => query.GetDataAsync(i, cancellationToken))).ConfigureAwait(false);

        return FromAssetResponses(results);
    }

    /// <inheritdoc />
    public LocalAssetSource FromEmptyResult()
    {
        return FromAssetResponses(Enumerable.Empty<AssetResponse>());
    }

    /// <inheritdoc />
    public LocalAssetSource FromOfflineAssets()
    {
        var location = _settingsDataProvider.CurrentSettingsData.GetValue<OfflineAssetsDirectory, string>();

        // Both the gzip index and QueryGroups.json must exist under the configured directory;
        // either missing makes this method throw.
        var assets = LoadMetadata(Path.Combine(location, MetadataIndex));

        var groups = JsonConvert.DeserializeObject<QueryGroupData>(_fileSystemProvider.ReadAllText(Path.Combine(location, QueryGroupsIndex)));

        // Offline variants carry no usable URLs, so outline and thumbnail paths are rebuilt from
        // the variant Guid, e.g. Outlines/{guid}.json and Thumbnails/{guid}.jpg under the offline
        // directory.
        foreach (var asset in assets)
        {
            foreach (var variant in asset.Variants)
            {
                variant.OutlineUrl = Path.Combine(location, AssetOutlineDirectory, $"{variant.Guid}.json");
                variant.ThumbnailUrl = Path.Combine(location, ThumbnailDirectory, $"{variant.Guid}.jpg");
            }
        }

        return new LocalAssetSource(assets, groups.Categories, groups.Tags, location, _languagesProvider);
    }

    public AssetResponse[] LoadMetadata(string path)
    {
        using var gzipStream = new GZipStream(_fileSystemProvider.OpenRead(path), CompressionMode.Decompress);
        using var streamReader = new StreamReader(gzipStream);
        using var reader = new JsonTextReader(streamReader);

        // The whole token is read once so that it can be tried as the versioned object and, on
        // failure, as the legacy array without reopening the file.
        var token = JToken.ReadFrom(reader);

        try
        {
            // Versioned format (introduced with 3.5): Contains both the format and the asset version itself in the token.
            OfflineMetadataIndex index = token.ToObject<OfflineMetadataIndex>();

            // Only format version 2 is accepted; any other version throws here and then falls
            // through to the legacy attempt below.
            if (index.Version != OfflineMetadataIndexFormat)
            {
                throw new IOException(
                    $"Asset index is unsupported. Expected version {OfflineMetadataIndexFormat}, but found version {index.Version}.");
            }

            // Deserializing such a large amount of objects in parallel is a lot faster.
            return (from j in index.Items.AsParallel() select j.ToObject<AssetResponse>()).ToArray();
        }
        catch (Exception e)
        {
            // When both formats fail, the AggregateException carries both errors so the versioned
            // failure is not hidden by the legacy one.
            try
            {
                // Fall back to the unversioned legacy format (3.4).
                var upgradedAssets = from m in token.ToObject<OfflineAssetMetadata_3_4[]>().AsParallel()
                    select UpgradeLegacyMetadata(m);

                return upgradedAssets.ToArray();
            }
            catch (Exception innerEx)
            {
                throw new AggregateException($"Could not load asset index in either an versioned or unversioned form", e, innerEx);
            }
        }
    }

    /// <summary> Metadata version 3.4, deserialized from original gzip as of version 3.4 </summary>
    [Serializable]
    private class OfflineAssetMetadata_3_4
    {
        public int RendererDataRevision { get; set; }
        public Guid Guid { get; set; }
        public Guid CategoryGuid { get; set; }
        public Guid? ContentProviderGuid { get; set; }
        public ICollection<Guid> TagGuids { get; set; }
        public ICollection<Guid> AccessGroupGuids { get; set; }
        public LocalizedString Name { get; set; }
        public LocalizedString Description { get; set; }
        public string State { get; set; }
        public int Revision { get; set; }
        public Version ReleasedEltadorVersion { get; set; }
        public string ThumbnailUrl { get; set; }
        public string OutlineUrl { get; set; }
    }

    /// <summary> Upgrades metadata of type <see cref="OfflineAssetMetadata_3_4"/> to the current version 3.5 </summary>
    private static AssetResponse UpgradeLegacyMetadata(OfflineAssetMetadata_3_4 m) => new()
    {
        CategoryGuid = m.CategoryGuid,
        Guid = m.Guid,
        AccessGroupGuids = m.AccessGroupGuids,
        ContentProviderGuid = m.ContentProviderGuid,
        EditingRevision = m.RendererDataRevision,
        State = DeploymentState.OFFLINE,
        PackageUrl = null, // We actually don't need that anymore since we do not download the asset model from the server.
        Variants = new VariantResponse[]
        {
            new(){
                // Legacy assets had exactly one variant, so the variant reuses the asset Guid as
                // its own identifier.
                AssetGuid = m.Guid,
                Guid = m.Guid,
                Name = m.Name,
                Description = m.Description,
                TagGuids = m.TagGuids,
                Attributes = VariantAttributes.NONE,
                Order = 0,
                OutlineUrl = null, // These will be injected later
                ThumbnailUrl = null  // Same
            }
        }
    };

    /// <summary>
    /// Returns true for Guid-named subdirectories, for a top-level JSON array, or for a Version
    /// property other than 2; an empty file or any other shape returns false.
    /// </summary>
    public bool IsLegacyAssetDirectory(string directory)
    {
        // Checks if any formats that we don't support are found. This is the case if the directory contains:
        // - Sub-directories with guid names inside (36 characters in right format)
        // - A gzip-manifest that is not the latest gzip-json-manifest format we can deserialize
        if (_fileSystemProvider.GetDirectories(directory).Any(p => Guid.TryParse(Path.GetFileName(p), out _)))
            return true;


        // the new metadata has two versions:
        // - legacy metadata index -> just an array of json objects (do not have a version)
        // - versioned metadata -> contains an version property
        using var jsonReader = new JsonTextReader(new StreamReader(new GZipStream(_fileSystemProvider.OpenRead(Path.Combine(directory, MetadataIndex)), CompressionMode.Decompress)));

        var hasToken = jsonReader.Read();

        if (!hasToken)
            return false;

        switch (jsonReader.TokenType)
        {
            case JsonToken.StartArray:
                return true;
            case JsonToken.StartObject:
                hasToken = jsonReader.Read();
                if (!hasToken)
                    return false;
                // Only a first property named exactly "Version" counts as versioned; an object
                // starting with another property is not treated as legacy.
                if (jsonReader.TokenType != JsonToken.PropertyName || (string)jsonReader.Value != "Version")
                    return false;

                var indexVersion = jsonReader.ReadAsInt32();
                return indexVersion != OfflineMetadataIndexFormat;
            default:
                return false;
        }
    }

    /// <summary>
    /// Converts the <see cref="AssetResponse">AssetResponses</see> into a <see cref="LocalAssetSource"/>.
    /// </summary>
    /// <param name="assetResponses">The asset responses using the format of the old web service.</param>
    /// <returns>A local asset source.</returns>
    private LocalAssetSource FromAssetResponses(IEnumerable<AssetResponse> assetResponses)
    {
        return new LocalAssetSource(assetResponses, _languagesProvider);
    }
}
