using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Writes view data as JSON with its type name and version beside it; reading resolves the
    /// stored type name and version to the type to read, and refuses data it cannot resolve.
    /// </summary>
    public class EltadorViewsSerializer : IEltadorViewsSerializer
    {
        private readonly ITypeNameResolver _typeNameResolver;

        public EltadorViewsSerializer(ITypeNameResolver typeNameResolver)
        {
            _typeNameResolver = typeNameResolver;
        }

        public string Serialize(EltadorViewData viewData)
        {
            return new JObject
            {
                ["TypeName"] = viewData.TypeName,
                ["Version"] = viewData.Version,
                ["Data"] = JObject.FromObject(viewData)
            }.ToString(Formatting.None);
        }

        public EltadorViewData Deserialize(string data)
        {
            var json = JObject.Parse(data);
            var typeName = (string)json["TypeName"];
            var version = (int)json["Version"];
            if (!_typeNameResolver.TryResolve(typeof(EltadorViewData), typeName, version, out var type))
                throw new NotSupportedException($"No view data type for '{typeName}' version {version}.");
            var viewData = (EltadorViewData)json["Data"].ToObject(type);
            viewData.Version = version;
            return viewData;
        }
    }

    /// <summary>
    /// Resolves the types of the external repository first, then this module's view data of its
    /// current or an older version. The type must be assignable to the requested one.
    /// </summary>
    public class TypeNameResolver : ITypeNameResolver
    {
        private readonly IExternalTypeRepositoryProvider _externalTypeRepositoryProvider;

        public TypeNameResolver(IExternalTypeRepositoryProvider externalTypeRepositoryProvider)
        {
            _externalTypeRepositoryProvider = externalTypeRepositoryProvider;
        }

        public bool TryResolve(Type objectType, string typeName, int version, out Type type)
        {
            if (!_externalTypeRepositoryProvider.GetRepository().TryGetType(typeName, version, out type)
                && typeName == EltadorViewData.DataTypeName && version is >= 1 and <= EltadorViewData.CurrentVersion)
                type = typeof(EltadorViewData);
            if (type != null && objectType.IsAssignableFrom(type))
                return true;
            type = null;
            return false;
        }
    }

    /// <summary>
    /// Types that other assemblies register for stored type names and versions.
    /// </summary>
    public class TypeRepository
    {
        private readonly IReadOnlyDictionary<(string TypeName, int Version), Type> _types;

        public TypeRepository(IReadOnlyDictionary<(string TypeName, int Version), Type> types)
        {
            _types = types;
        }

        public bool TryGetType(string typeName, int version, out Type type) => _types.TryGetValue((typeName, version), out type);
    }

    /// <summary>
    /// No external types: hands out an empty repository.
    /// </summary>
    public class DummyExternalTypeRepositoryProvider : IExternalTypeRepositoryProvider
    {
        public TypeRepository GetRepository() => new TypeRepository(new Dictionary<(string, int), Type>());
    }
}
