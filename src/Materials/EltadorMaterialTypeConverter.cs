/*
 * Maps material categories between the application's EltadorMaterialType and the renderer API's
 * MaterialType, in both directions. The forward mapping loses detail: CARPET and GRASS both become
 * Grass, SELF_ILLUMINATED becomes Default, and any unlisted value falls back to Default. The
 * reverse mapping reads the whole MaterialParameter so it can recover what was lost. A Carpet
 * grass texture gives CARPET, and a Default material with positive emissive strength gives
 * SELF_ILLUMINATED. Everything else goes through a strict switch.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Materials
{
    public static class EltadorMaterialTypeConverter
    {
        public static MaterialType ConvertToRenderingApiMaterialType(EltadorMaterialType matType)
        {
            switch (matType)
            {
                case EltadorMaterialType.CARPET:
                case EltadorMaterialType.GRASS:
                    return MaterialType.Grass;
                case EltadorMaterialType.FOLIAGE:
                    return MaterialType.Fabric;
                case EltadorMaterialType.WATER:
                    return MaterialType.Water;
                case EltadorMaterialType.CLEARCOAT:
                    return MaterialType.ClearCoat;
                case EltadorMaterialType.SELF_ILLUMINATED:
                    return MaterialType.Default;
                case EltadorMaterialType.GLASS:
                    return MaterialType.Glass;
                default:
                    return MaterialType.Default;
            }
        }

        public static EltadorMaterialType ConvertFromRenderingApiMaterial(MaterialParameter mat)
        {
            // This check runs before the material type is read, so any material whose grass
            // texture type is Carpet returns CARPET, whatever its materialType.
            if (mat.grassParams.textureType == GrassTextureType.Carpet)
            {
                return EltadorMaterialType.CARPET;
            }

            // Convert diffuse with brightness into emissive material.
            var renderingApiMaterialType = (MaterialType)(int)mat.materialType;
            // Only Default materials become SELF_ILLUMINATED. An emissive strength of 0 or less
            // keeps them DEFAULT, and other types ignore emissive strength.
            if (renderingApiMaterialType is MaterialType.Default && mat.emissiveStrength > 0)
            {
                return EltadorMaterialType.SELF_ILLUMINATED;
            }

            return ConvertFromRenderingApiMaterialType(renderingApiMaterialType);
        }

        private static EltadorMaterialType ConvertFromRenderingApiMaterialType(MaterialType matType)
        {
            // Unlike the forward direction, which defaults silently, a MaterialType with no arm
            // here throws ArgumentException.
            return matType switch
            {
                MaterialType.Grass => EltadorMaterialType.GRASS,
                MaterialType.Fabric => EltadorMaterialType.FOLIAGE,
                MaterialType.Water => EltadorMaterialType.WATER,
                MaterialType.ClearCoat => EltadorMaterialType.CLEARCOAT,
                MaterialType.Default => EltadorMaterialType.DEFAULT,
                MaterialType.Glass => EltadorMaterialType.GLASS,
                _ => throw new ArgumentException($"{nameof(MaterialType)}.{matType} not mapped.")
            };
        }
    }
}
