// Stand-in for the asset deployment web service and its client assembly: DTOs and an in-memory catalogue served on loopback.
using System.Globalization;
using System.Net;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetsModernApi;
using Eltador.WebServices;

namespace Eltador.Localization.Dto
{
    /// <summary>Values keyed by culture name ("en-US").</summary>
    public class Localized<T> : Dictionary<string, T>
    {
    }

    public class LocalizedString : Localized<string>
    {
        /// <summary>The text for the culture, else for its neutral language, else English, else any.</summary>
        public string this[CultureInfo culture] =>
            TryGetValue(culture.Name, out var v) ? v
            : this.FirstOrDefault(p => p.Key.StartsWith(culture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)).Value
              ?? (TryGetValue("en-US", out var en) ? en : Values.FirstOrDefault()) ?? string.Empty;

        public static LocalizedString Of(string culture, string text) => new() { [culture] = text };
    }
}

namespace Eltador.AssetDeployment2.Dto.Variants
{
    using Eltador.Localization.Dto;

    public enum VariantAttributes { NONE = 0, DEFAULT = 1 }

    public class VariantResponse
    {
        public Guid AssetGuid { get; set; }
        public Guid Guid { get; set; }
        public LocalizedString Name { get; set; } = new();
        public LocalizedString Description { get; set; } = new();
        public ICollection<Guid> TagGuids { get; set; } = new List<Guid>();
        public VariantAttributes Attributes { get; set; }
        public int Order { get; set; }
        public string? OutlineUrl { get; set; }
        public string? ThumbnailUrl { get; set; }
    }
}

namespace Eltador.AssetDeployment2.Dto.Assets
{
    using Eltador.AssetDeployment2.Dto.Variants;

    public enum DeploymentState { ONLINE = 0, OFFLINE = 1 }

    public class AssetResponse
    {
        public Guid Guid { get; set; }
        public Guid CategoryGuid { get; set; }
        public ICollection<Guid> AccessGroupGuids { get; set; } = new List<Guid>();
        public Guid? ContentProviderGuid { get; set; }
        public int EditingRevision { get; set; }
        public DeploymentState State { get; set; }
        public string? PackageUrl { get; set; }
        public ICollection<VariantResponse> Variants { get; set; } = new List<VariantResponse>();
    }

    /// <summary>Renderer data of one variant: its asset and where the package is.</summary>
    public record RenderAssetResponse(Guid AssetGuid, Guid VariantGuid, int EditingRevision, string? PackageUrl);
}

namespace Eltador.AssetsModernApi
{
    using Eltador.Localization.Dto;

    public class AssetCategory
    {
        public Guid Guid { get; set; }
        public LocalizedString Name { get; set; } = new();
    }

    public class AssetTag
    {
        public Guid Guid { get; set; }
        public LocalizedString Name { get; set; } = new();
    }
}

namespace Eltador.AssetDeployment2
{
    /// <summary>Search filters of an asset query; null or empty filters match everything.</summary>
    public record AssetSearchRequest(string? SearchTerms, Guid? Category, IReadOnlyCollection<Guid>? Tags, IReadOnlyCollection<Guid>? VariantIds, CultureInfo Language);

    /// <summary>
    /// The asset web service: a catalogue that the host or a test fills. Queries are filtered and paged as
    /// asked; files (packages, thumbnails, outlines, icons) are published on a loopback HTTP listener.
    /// </summary>
    public sealed class AssetDeploymentService : IDisposable
    {
        private readonly Dictionary<string, byte[]> _files = new();
        private HttpListener? _listener;
        private string _prefix = "";

        public List<AssetResponse> Assets { get; } = new();
        public List<AssetCategory> Categories { get; } = new();
        public List<AssetTag> Tags { get; } = new();
        /// <summary>Content providers: guid, legacy id and icon address.</summary>
        public List<(Guid Guid, int LegacyId, Uri? Icon)> ContentProviders { get; } = new();
        public int PageSize { get; set; } = 20;
        public int RequestCount { get; private set; }

        public Task<PaginationResult<AssetResponse>> QueryAssetsAsync(AssetSearchRequest request, PageOptions page, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            RequestCount++;
            var hits = Assets.Where(a =>
                    (request.Category is null || request.Category == Guid.Empty || a.CategoryGuid == request.Category)
                    && (request.VariantIds is not { Count: > 0 } || a.Variants.Any(v => request.VariantIds.Contains(v.Guid)))
                    && (request.Tags is not { Count: > 0 } || a.Variants.Any(v => request.Tags.All(v.TagGuids.Contains)))
                    && (string.IsNullOrEmpty(request.SearchTerms) || a.Variants.Any(v =>
                        v.Name[request.Language].Contains(request.SearchTerms, StringComparison.CurrentCultureIgnoreCase)
                        || v.Description[request.Language].Contains(request.SearchTerms, StringComparison.CurrentCultureIgnoreCase))))
                .ToList();
            var size = page.PageSize > 0 ? page.PageSize : PageSize;
            return Task.FromResult(new PaginationResult<AssetResponse>
            {
                PageSize = size,
                TotalCount = hits.Count,
                Values = hits.Skip(page.Page * size).Take(size).Select(Copy).ToList()
            });
        }

        /// <summary>Publishes bytes at a loopback address and returns it.</summary>
        public string Publish(string name, byte[] content)
        {
            lock (_files)
            {
                if (_listener is null)
                {
                    var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                    port.Start();
                    _prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
                    port.Stop();
                    _listener = new HttpListener();
                    _listener.Prefixes.Add(_prefix);
                    _listener.Start();
                    _ = ServeAsync(_listener);
                }
                _files[name] = content;
                return _prefix + name;
            }
        }

        private async Task ServeAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                byte[]? content;
                lock (_files) _files.TryGetValue(context.Request.Url!.AbsolutePath.TrimStart('/'), out content);
                context.Response.StatusCode = content is null ? 404 : 200;
                if (content is not null) await context.Response.OutputStream.WriteAsync(content);
                context.Response.Close();
            }
        }

        /// <summary>A fresh copy per answer, as a web client deserializes one.</summary>
        private static AssetResponse Copy(AssetResponse a) => new()
        {
            Guid = a.Guid, CategoryGuid = a.CategoryGuid, AccessGroupGuids = a.AccessGroupGuids.ToList(), ContentProviderGuid = a.ContentProviderGuid,
            EditingRevision = a.EditingRevision, State = a.State, PackageUrl = a.PackageUrl,
            Variants = a.Variants.Select(v => new Dto.Variants.VariantResponse
            {
                AssetGuid = v.AssetGuid, Guid = v.Guid, Name = v.Name, Description = v.Description, TagGuids = v.TagGuids.ToList(),
                Attributes = v.Attributes, Order = v.Order, OutlineUrl = v.OutlineUrl, ThumbnailUrl = v.ThumbnailUrl
            }).ToList()
        };

        public void Dispose() => _listener?.Close();
    }
}
