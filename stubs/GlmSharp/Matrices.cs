// Stand-in for the GlmSharp math library: the matrix types and members the module uses (fields mCR: column C, row R).
using System.Collections;
using System.Runtime.InteropServices;

namespace GlmSharp
{
    public struct mat3
    {
        public float m00, m01, m02, m10, m11, m12, m20, m21, m22;
        /// <summary>The upper-left 3x3 block.</summary>
        public mat3(mat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02;
            m10 = m.m10; m11 = m.m11; m12 = m.m12;
            m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        /// <summary>Column-major.</summary>
        public float[] ToArray() => [m00, m01, m02, m10, m11, m12, m20, m21, m22];
    }

    public struct mat4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public vec4 Column3 => new(m30, m31, m32, m33);
    }

    public struct dmat3 : IEnumerable<double>
    {
        public double m00, m01, m02, m10, m11, m12, m20, m21, m22;
        /// <summary>The upper-left 3x3 block.</summary>
        public dmat3(dmat4 m)
        {
            m00 = m.m00; m01 = m.m01; m02 = m.m02;
            m10 = m.m10; m11 = m.m11; m12 = m.m12;
            m20 = m.m20; m21 = m.m21; m22 = m.m22;
        }
        /// <summary>Column-major.</summary>
        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)[m00, m01, m02, m10, m11, m12, m20, m21, m22]).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct dmat4 : IEquatable<dmat4>
    {
        public double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        /// <summary>Columns c0..c3 fill the upper 3x4 block; the bottom row is (0, 0, 0, 1).</summary>
        public dmat4(dvec3 c0, dvec3 c1, dvec3 c2, dvec3 c3)
        {
            this = default;
            (m00, m01, m02) = (c0.x, c0.y, c0.z);
            (m10, m11, m12) = (c1.x, c1.y, c1.z);
            (m20, m21, m22) = (c2.x, c2.y, c2.z);
            (m30, m31, m32, m33) = (c3.x, c3.y, c3.z, 1);
        }

        public static dmat4 Identity => new() { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
        public dvec4 Column3 => new(m30, m31, m32, m33);

        // The sixteen fields in declaration (column-major) order.
        private static Span<double> All(ref dmat4 m) => MemoryMarshal.CreateSpan(ref m.m00, 16);

        public static dmat4 operator /(dmat4 m, double s)
        {
            foreach (ref var v in All(ref m)) v /= s;
            return m;
        }

        public static bool operator ==(dmat4 a, dmat4 b) => All(ref a).SequenceEqual(All(ref b));
        public static bool operator !=(dmat4 a, dmat4 b) => !(a == b);
        public bool Equals(dmat4 other) => this == other;
        public override bool Equals(object? obj) => obj is dmat4 m && this == m;

        /// <summary>
        /// The hash comes from System.HashCode, whose seed is chosen anew in each process, so the
        /// same matrix hashes differently from one run to the next. GlmSharp instead combines the
        /// field hashes with fixed arithmetic, which gives the same value in every run.
        /// </summary>
        public override int GetHashCode()
        {
            var m = this;
            var h = new HashCode();
            foreach (var v in All(ref m)) h.Add(v);
            return h.ToHashCode();
        }
    }
}
