// Stand-in for the asset package format and its loader (package file → renderer geometry and materials).
using System.IO.Compression;
using System.Text.Json;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using GlmSharp;

namespace Eltador.FileFormats.AssetFormat
{
    /// <summary>The renderer definition of an asset: its id and the materials its package names.</summary>
    public class Asset
    {
        public Guid Id { get; init; }
        public string[] Materials { get; init; } = [];
    }
}

namespace Eltador.FileFormats.AssetFormat.Serialization
{
    /// <summary>
    /// A package: a zip holding "model.json" (Vertices as x, y, z triples, Indices, Materials by name),
    /// and optionally "Revision.txt".
    /// </summary>
    public class AssetPackage
    {
        public Guid AssetId { get; set; }
        public Guid VariantId { get; set; }
        public float[] Vertices { get; set; } = [];
        public int[] Indices { get; set; } = [];
        public string[] Materials { get; set; } = [];

        public static byte[] Create(float[] vertices, int[] indices, string[] materials, int? revision = null)
        {
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                using (var model = zip.CreateEntry("model.json").Open())
                    JsonSerializer.Serialize(model, new AssetPackage { Vertices = vertices, Indices = indices, Materials = materials });
                if (revision is { } r)
                    using (var writer = new StreamWriter(zip.CreateEntry("Revision.txt").Open())) writer.Write(r);
            }
            return stream.ToArray();
        }
    }

    /// <summary>A material the loader made for a model: its renderer id, name and parameters.</summary>
    public record PackageMaterial(int Id, string Filename, (MaterialParameter Material, TextureParams Texture) Material);

    public class AssetLoader
    {
        public AssetPackage LoadAssetPackage(string path, Guid variantId, Guid parentAssetId)
        {
            using var zip = ZipFile.OpenRead(path);
            using var model = zip.GetEntry("model.json")?.Open() ?? throw new InvalidDataException($"{path} is no asset package.");
            var package = JsonSerializer.Deserialize<AssetPackage>(model)!;
            package.AssetId = parentAssetId;
            package.VariantId = variantId;
            return package;
        }

        /// <summary>
        /// Builds the model geometry and asks <paramref name="materialIds"/> (asset id, the key's source,
        /// material name, customisation → renderer id, existing) for each material; returns the new ones.
        /// </summary>
        public (ModelGeometry Geometry, IEnumerable<PackageMaterial> Materials) CreateModelData(object modelKey, AssetPackage package, Delegate materialIds)
        {
            var geometry = new ModelGeometry();
            for (var i = 0; i + 2 < package.Vertices.Length; i += 3)
                geometry.Vertices.Add(new vec3(package.Vertices, i));
            geometry.Indices.AddRange(package.Indices);
            var source = modelKey.GetType().GetProperty("Source")!.GetValue(modelKey);
            var materials = new List<PackageMaterial>();
            foreach (var name in package.Materials)
            {
                var (id, existing) = ((int, bool))materialIds.DynamicInvoke(package.AssetId, source, name, null)!;
                if (!existing)
                    materials.Add(new PackageMaterial(id, name, (MaterialParameter.Default, TextureParams.Default)));
            }
            return (geometry, materials);
        }
    }
}
