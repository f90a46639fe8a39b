/*
 * Downloads the whole asset library into a target directory for offline use. It queries assets,
 * categories, tags and content provider icon URIs at the same time, then processes up to six
 * assets at once. For each asset it fetches renderer data, thumbnails and outlines when the stored
 * revision differs from the current one or the file is missing. Asset metadata, with its URLs
 * removed, is streamed into a gzip-compressed JSON index as each asset finishes. Previous
 * revisions come from the old index, or else from a revision entry inside each renderer data
 * archive. Finally, zip files of assets no longer listed are deleted.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using Autofac;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetDeployment2.Dto.Variants;
using Eltador.Assets;
using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Eltador.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.AssetsModernApi;

public class AssetDownloader
{
	/// <summary>
	/// Serialized as a whole into QueryGroups.json, next to the metadata index.
	/// </summary>
	public struct QueryGroupData
	{
		public ICollection<AssetCategory> Categories { get; init; }
		public ICollection<AssetTag> Tags { get; init; }
	}
	
	/// <summary>
	/// Caps how many assets the Parallel.For loop processes at the same time.
	/// </summary>
	private const int MaxConcurrentAssetDownloads = 6;
	/// <summary>
	/// Written as the Version property at the head of the metadata index.
	/// </summary>
	public const int OfflineMetadataIndexFormat = 2;
	public const string QueryGroupsIndex = "QueryGroups.json";
	public const string MetadataIndex = "index.json.gzip";
	public const string ThumbnailDirectory = "Thumbnails";
	public const string AssetOutlineDirectory = "Outlines";
	public const string RendererDataDirectory = "RendererData";
	public const string ContentProviderDirectory = "ContentProviders";
	/// <summary>
	/// Entry inside each renderer data zip whose text is parsed as an integer revision when the old
	/// index gives no revision.
	/// </summary>
	public const string AssetRevisionArchiveEntryName = "Revision.txt";
	
	private readonly IAssetQueryExecutor _assetQueryExecutor;
	private readonly IFileSystemProvider _fileSystemProvider;
	private readonly IContentProviderProvider _contentProviderProvider;
	private readonly IHttpProvider _httpProvider;
	private readonly ILanguagesProvider _languagesProvider;
	private readonly ILocalAssetSourceFactory _localAssetSourceFactory;
	private readonly ILogger _logger;

	public AssetDownloader(
		IAssetQueryExecutor assetQueryExecutor,
		IFileSystemProvider fileSystemProvider,
		IContentProviderProvider contentProviderProvider,
		IHttpProvider httpProvider,
		ILanguagesProvider languagesProvider,
		ILocalAssetSourceFactory localAssetSourceFactory,
		ILogger logger)
	{
		_assetQueryExecutor = assetQueryExecutor;
		_fileSystemProvider = fileSystemProvider;
		_contentProviderProvider = contentProviderProvider;
		_httpProvider = httpProvider;
		_languagesProvider = languagesProvider;
		_localAssetSourceFactory = localAssetSourceFactory;
		_logger = logger;
	}
	
	/// <summary>
	/// Returns the GUIDs of all listed assets minus the failed ones, together with the failed set.
	/// Progress is reported once per asset, whether it succeeded or failed. Cancellation surfaces
	/// as OperationCanceledException, never as a logged failure.
	/// </summary>
	public async Task<AssetLoadingResult> DownloadAllAssetsAsync(
		string targetDirectory,
		IProgress<(int Completed, int Total)> progress,
		CancellationToken cancellationToken = default)
	{
		var thumbnailDir = Path.Combine(targetDirectory, ThumbnailDirectory);
		var outlineDir = Path.Combine(targetDirectory, AssetOutlineDirectory);
		var rendererDataDir = Path.Combine(targetDirectory, RendererDataDirectory);
		var contentProviderDir = Path.Combine(targetDirectory, ContentProviderDirectory);

		// Clear output directory, but keep .zip downloads
		await Task.Run(() =>
		{
			_fileSystemProvider.CreateDirectory(targetDirectory);
			
			// Clear thumbnail/outline files of previous downloads
			foreach (var directory in _fileSystemProvider.GetDirectories(targetDirectory))
			{
				// Only directories named by a GUID are removed, so the four fixed subdirectories
				// survive. Zips under RendererData are kept, which lets unchanged assets skip
				// their download.
				if (Guid.TryParse(Path.GetFileName(directory), out _))
				{
					_fileSystemProvider.DeleteDirectory(directory, recursive: true);
				}
			}
			
			_fileSystemProvider.CreateDirectory(thumbnailDir);
			_fileSystemProvider.CreateDirectory(outlineDir);
			_fileSystemProvider.CreateDirectory(rendererDataDir);
			_fileSystemProvider.CreateDirectory(contentProviderDir);
		}).ConfigureAwait(false);
		
		// Reads the old index on a background thread while the remote queries run.
		var currentAssetRevisionsTask = Task.Run(() => ReadCurrentAssetRevisions(targetDirectory));

		JsonTextWriter? assetIndexWriter = null;
		try
		{
			var assetQueryTask = _assetQueryExecutor.QueryAllAssetsAsync(cancellationToken);
			var categoriesQueryTask = _assetQueryExecutor.QueryCategoriesAsync(cancellationToken: cancellationToken);
			var tagsQueryTask = _assetQueryExecutor.QueryTagsAsync(cancellationToken: cancellationToken);
			var contentProviderIconUrisTask = _contentProviderProvider.CacheContentProviderIconUrisAsync(cancellationToken);
			// Awaiting the revision read here ensures the old index.json.gzip has been fully read
			// before the create call below overwrites it.
			await Task.WhenAll(assetQueryTask, categoriesQueryTask, tagsQueryTask, contentProviderIconUrisTask, currentAssetRevisionsTask).ConfigureAwait(false);

			// Opens the index and writes the object header up to the start of Items. Items are
			// appended per asset, and the finally block closes the array and the object.
			assetIndexWriter = await Task.Run(() =>
			{
				var jsonWriter = new JsonTextWriter(new StreamWriter(new GZipStream(_fileSystemProvider.Create(Path.Combine(targetDirectory, MetadataIndex)), CompressionLevel.Optimal)));
				jsonWriter.WriteStartObject();
				jsonWriter.WritePropertyName(nameof(OfflineMetadataIndex.Version));
				jsonWriter.WriteValue(OfflineMetadataIndexFormat);
				jsonWriter.WritePropertyName(nameof(OfflineMetadataIndex.Items));
				jsonWriter.WriteStartArray();

				return jsonWriter;
			}).ConfigureAwait(false);

			await _fileSystemProvider.WriteAllTextAsync(Path.Combine(targetDirectory, QueryGroupsIndex), JsonConvert.SerializeObject(
				new QueryGroupData { Categories = categoriesQueryTask.Result, Tags = tagsQueryTask.Result })).ConfigureAwait(false);
			
			var queryResult = assetQueryTask.Result;
			var assetsTask = queryResult.GetAllDataAsync(cancellationToken);

			int downloaded = 0;
			var failed = new ConcurrentBag<Guid>();
			var parallelOptions = new ParallelOptions
			{
				MaxDegreeOfParallelism = MaxConcurrentAssetDownloads,
				CancellationToken = cancellationToken,
			};
			// Tasks are created cold, so only providers that some asset references are fetched,
			// and each one at most once. An asset whose provider GUID is missing from this
			// dictionary throws on lookup and is counted as failed.
			var providerIconDownloadTasks = contentProviderIconUrisTask.Result.ToDictionary(g => g, g => new Task(() =>
			{
				GetProviderIcon(g, contentProviderDir, cancellationToken);
			}));
			
			// Wrapped in Task.Run because the loop body blocks on GetResult calls.
			await Task.Run(() => Parallel.For(0, queryResult.Count, parallelOptions, index =>
			{
				var asset = queryResult.GetDataAsync(index, cancellationToken).GetAwaiter().GetResult();
				var dataFilePath = Path.Combine(rendererDataDir, $"{asset.Guid}.zip");
				// Example: asset A has the single variant V, and RendererData/V.zip exists but
				// A.zip does not. V.zip is renamed to A.zip, so the revision check and the skip
				// test both see the existing archive.
				if (asset.Variants.Count == 1 && !_fileSystemProvider.Exists(dataFilePath))
				{
					// If there is only one variant, we don't need to save the asset and variant GUIDs separately,
					// so move the variant file over to the asset
					var variantDataFilePath = Path.Combine(rendererDataDir, $"{asset.Variants.First().Guid}.zip");
					if (_fileSystemProvider.Exists(variantDataFilePath))
					{
						_fileSystemProvider.Move(variantDataFilePath, dataFilePath);
					}
				}

				bool updateRendererData;
				// The revisions map is null when there was no old index or it could not be read.
				if ((currentAssetRevisionsTask.Result is { } revisions && revisions.TryGetValue(asset.Guid, out var assetRevision)))
				{
					// If the currently installed asset library was downloaded by this code
					updateRendererData = assetRevision != asset.EditingRevision;
				}
				else
				{
					// Otherwise fall back to the revision stored inside the renderer data archive
					updateRendererData = ReadCurrentRendererDataRevision(dataFilePath) != asset.EditingRevision;
				}

				try
				{
					Task? contentProviderIconTask = null;

					if (asset.ContentProviderGuid.GetValueOrDefault() != Guid.Empty)
					{
						contentProviderIconTask = providerIconDownloadTasks[asset.ContentProviderGuid!.Value];
						// The status check under the lock lets exactly one thread start the shared
						// task, because calling Start twice would throw.
						lock (contentProviderIconTask)
						{
							if (contentProviderIconTask.Status == TaskStatus.Created)
							{
								contentProviderIconTask.Start();
							}
						}
					}
					
					// Keyed by destination path. All requests for the asset are issued before any
					// is awaited, so they run concurrently.
					var responses = new Dictionary<string, Task<HttpResponseMessage>>();

					// A revision change forces the package, thumbnails and outlines to be
					// refetched, not only missing files.
					if (updateRendererData || !_fileSystemProvider.Exists(dataFilePath))
					{
						responses[dataFilePath] = _httpProvider.GetAsync(new Uri(asset.PackageUrl), cancellationToken);
					}

					foreach (var variant in asset.Variants)
					{
						string thumbnailFilePath = Path.Combine(thumbnailDir, $"{variant.Guid}.jpg");
						if (updateRendererData || !_fileSystemProvider.Exists(thumbnailFilePath))
						{
							responses[thumbnailFilePath] = _httpProvider.GetAsync(new Uri(variant.ThumbnailUrl), cancellationToken);
						}
						
						string outlineFilePath = Path.Combine(outlineDir, $"{variant.Guid}.json");
						if (updateRendererData || !_fileSystemProvider.Exists(outlineFilePath))
						{
							responses[outlineFilePath] = _httpProvider.GetAsync(new Uri(variant.OutlineUrl), cancellationToken);
						}
					}

					if (contentProviderIconTask is not null)
					{
						// GetResult rethrows a failed icon download, so this asset is marked
						// failed even if its own files were fine.
						contentProviderIconTask.GetAwaiter().GetResult();
					}

					// The first write that fails throws, leaving later responses unwritten and the
					// asset out of the index.
					foreach (var (path, responseTask) in responses)
					{
						WriteResponse(path, responseTask);
					}
					
					// Remove URL fields, since these should not be saved in the index
					asset.PackageUrl = null;
					foreach (var variant in asset.Variants)
					{
						variant.ThumbnailUrl = null;
						variant.OutlineUrl = null;
					}
					// JsonTextWriter is shared by all loop iterations. Items therefore appear in
					// completion order, not query order.
					lock (assetIndexWriter)
					{
						new JsonSerializer().Serialize(assetIndexWriter, asset);
					}
				}
				catch (Exception e) when (e is not OperationCanceledException)
				{
					// Cancellation is excluded from this catch, so it escapes and stops the
					// parallel loop instead of marking assets failed.
					failed.Add(asset.Guid);
					_logger.LogException(e, $"Failed to download data for {asset.Guid} (\"{asset.Variants.FirstOrDefault()?.Name[_languagesProvider.ActiveLanguage]}\")");
				}

				// Interlocked gives each completed asset a distinct count from 1 to Count.
				progress.Report((Interlocked.Increment(ref downloaded), queryResult.Count));
			})).ConfigureAwait(false);

			var failedAssetGuids = new HashSet<Guid>(failed);

			// The full asset list is used only to decide which zip files are stale.
			var assets = await assetsTask.ConfigureAwait(false);
			var allAssetGuids = new HashSet<Guid>(assets.Select(a => a.Guid));
			
			try
			{
				foreach (var dataFile in _fileSystemProvider.EnumerateFiles(rendererDataDir, "*.zip", SearchOption.TopDirectoryOnly))
				{
					// Files whose name is not a GUID are left alone. A failure while cleaning up
					// is only logged and does not fail the download.
					if (Guid.TryParse(Path.GetFileNameWithoutExtension(dataFile), out var guid) && !allAssetGuids.Contains(guid))
					{
						_fileSystemProvider.Delete(dataFile);
					}
				}
			}
			catch (Exception e)
			{
				_logger.LogException(e, "Could not clean up old asset zip files");
			}

			// Example: 10 assets with 2 failures yields 8 loaded GUIDs and a failed set of 2.
			return new AssetLoadingResult(allAssetGuids.Except(failedAssetGuids).ToArray(), failedAssetGuids);
		}
		catch (Exception e) when (e is not OperationCanceledException)
		{
			// If cancellation was requested, any other error is replaced by
			// OperationCanceledException, so callers see a cancellation.
			cancellationToken.ThrowIfCancellationRequested();
			throw;
		}
		finally
		{
			// Runs even after a failure, so the JSON is terminated and the gzip stream is flushed
			// and closed.
			if (assetIndexWriter is not null)
			{
				await Task.Run(() =>
				{
					try
					{
						assetIndexWriter.WriteEndArray();
						assetIndexWriter.WriteEndObject();
					}
					finally
					{
						assetIndexWriter.Close();
					}
				}).ConfigureAwait(false);
			}
		}
	}
	
	/// <summary>
	/// URIs with the avares scheme point at embedded Avalonia resources and are not downloaded. The
	/// icon is saved under the provider GUID with no file extension.
	/// </summary>
	private void GetProviderIcon(Guid providerGuid, string contentProviderDir, CancellationToken cancellationToken)
	{
		var iconUri = _contentProviderProvider.GetProviderIconUri(providerGuid);
		if (iconUri is not null && iconUri.Scheme != "avares")
		{
			WriteResponse(Path.Combine(contentProviderDir, providerGuid.ToString()), _httpProvider.GetAsync(iconUri, cancellationToken));
		}
	}
	
	/// <summary>
	/// Blocks until the response arrives and treats a non-success status as an error. Any failure
	/// other than cancellation is rethrown as an IOException naming the target path.
	/// </summary>
	private void WriteResponse(string path, Task<HttpResponseMessage> task)
	{
		try
		{
			using var response = task.GetAwaiter().GetResult();
			response.EnsureSuccessStatusCode();
			_fileSystemProvider.WriteAllBytes(path, response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
		}
		catch (Exception e) when (e is not OperationCanceledException)
		{
			throw new IOException($"Could not generate {path}", e);
		}
	}
	
	/// <summary>
	/// Maps each asset GUID to the EditingRevision recorded in the old index. A missing index or
	/// any read error, including duplicate GUIDs breaking ToDictionary, yields null.
	/// </summary>
	private IReadOnlyDictionary<Guid, int>? ReadCurrentAssetRevisions(string targetDirectory)
	{
		try
		{
			var indexPath = Path.Combine(targetDirectory, MetadataIndex);
			if (_fileSystemProvider.Exists(indexPath))
			{
				return _localAssetSourceFactory.LoadMetadata(indexPath).ToDictionary(m => m.Guid, m => m.EditingRevision);
			}
		}
		catch
		{
			// Don't care
		}

		return null;
	}

	/// <summary>
	/// Returns -1 when the archive is missing, lacks the revision entry or holds unparsable text.
	/// The caller compares that value with EditingRevision.
	/// </summary>
	private int ReadCurrentRendererDataRevision(string path)
	{
		try
		{
			if (!_fileSystemProvider.Exists(path))
			{
				return -1;
			}

			using var zipFile = new ZipArchive(_fileSystemProvider.OpenRead(path), ZipArchiveMode.Read);
			using var revisionStream = new StreamReader(zipFile.GetEntry(AssetRevisionArchiveEntryName)!.Open());
			return int.Parse(revisionStream.ReadToEnd());
		}
		catch
		{
			// Don't care
		}

		return -1;
	}
	
	/// <summary>
	/// Shape of the metadata index. Its property names are used by the streaming writer, and Items
	/// stays as raw JObjects.
	/// </summary>
	public readonly struct OfflineMetadataIndex
	{
		public int Version { get; init; }
		public JObject[] Items { get; init; }
	}
}
