/*
 * Converts GlmSharp 4x4 matrices between float and double element by element, keeping each element
 * at its row and column. Widening to double is exact; narrowing back to float rounds each element
 * and can lose precision or overflow to infinity for large values.
 */
using GlmSharp;

namespace Eltador.ExtensionMethods;

public static class MatrixExtensions
{
    public static dmat4 ToDoubleMat4(this mat4 m) => new()
    {
        m00 = m.m00, m01 = m.m01, m02 = m.m02, m03 = m.m03,
        m10 = m.m10, m11 = m.m11, m12 = m.m12, m13 = m.m13,
        m20 = m.m20, m21 = m.m21, m22 = m.m22, m23 = m.m23,
        m30 = m.m30, m31 = m.m31, m32 = m.m32, m33 = m.m33
    };

    /// <summary>
    /// Narrows each element to float.
    /// </summary>
    public static mat4 ToFloatMat4(this dmat4 m) => new()
    {
        m00 = (float)m.m00, m01 = (float)m.m01, m02 = (float)m.m02, m03 = (float)m.m03,
        m10 = (float)m.m10, m11 = (float)m.m11, m12 = (float)m.m12, m13 = (float)m.m13,
        m20 = (float)m.m20, m21 = (float)m.m21, m22 = (float)m.m22, m23 = (float)m.m23,
        m30 = (float)m.m30, m31 = (float)m.m31, m32 = (float)m.m32, m33 = (float)m.m33
    };
}
