/*
 * Converts between PlaceholderTransformation's flat float arrays and GlmSharp 4x4 matrices. The
 * arrays hold nine rotation/scale values and three translation values. Rotation/scale and
 * translation are kept apart, and the two directions use the same order: the three groups of three
 * and the translation map to the matrix's first three columns and its fourth column.
 */
using System.Linq;
using GlmSharp;

namespace Eltador.RendererApi
{
    public static class EltadorApiExtensions
    {
        public static dmat4 ToMatrix(this PlaceholderTransformation placeholderTransformation)
        {
            // The vec3 constructors read three floats starting at offsets 0, 3 and 6. Each group
            // is built in single precision and then widened to double.
            return new dmat4(
                (dvec3)new vec3(placeholderTransformation.RotationScale),
                (dvec3)new vec3(placeholderTransformation.RotationScale, 3),
                (dvec3)new vec3(placeholderTransformation.RotationScale, 6),
                (dvec3)new vec3(placeholderTransformation.Translation));
        }

        public static PlaceholderTransformation ToPlaceholderTransformation(this dmat4 transformation)
        {
            // The dmat3 takes the upper-left 3x3 of the matrix, and Column3 supplies the
            // translation. Casting to float loses double precision.
            var rotationScale = new dmat3(transformation);
            var translation = new dvec3(transformation.Column3);

            return new PlaceholderTransformation
            {
                RotationScale = rotationScale.Select(d => (float)d).ToArray(),
                Translation = translation.Select(d => (float)d).ToArray()
            };
        }

        /// <summary>
        /// The float overload needs no casts, because the mat3 and vec3 arrays are already float.
        /// </summary>
        public static PlaceholderTransformation ToPlaceholderTransformation(this mat4 transformation)
        {
            var rotationScale = new mat3(transformation);
            var translation = new vec3(transformation.Column3);

            return new PlaceholderTransformation
            {
                RotationScale = rotationScale.ToArray(),
                Translation = translation.ToArray()
            };
        }
    }
}
