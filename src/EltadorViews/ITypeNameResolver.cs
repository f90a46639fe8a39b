/*
 * Resolves a type name and version for an object type to a Type via an out parameter.
 */
using System;

namespace Eltador.EltadorViews
{
    public interface ITypeNameResolver
    {
        bool TryResolve(Type objectType, string typeName, int version, out Type type);
    }
}
