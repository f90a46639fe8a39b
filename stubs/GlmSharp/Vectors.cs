// Stand-in for the GlmSharp math library: the vector and quaternion types and members the module uses.
#pragma warning disable CS8981 // GlmSharp names its types in lower case.
using System.Collections;

namespace GlmSharp
{
    public struct vec2
    {
        public float x, y;
        public vec2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct vec3
    {
        public float x, y, z;
        public vec3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public vec3(float[] values) : this(values, 0) { }
        public vec3(float[] values, int start) : this(values[start], values[start + 1], values[start + 2]) { }
        public vec3(vec4 v) : this(v.x, v.y, v.z) { }
        public float[] ToArray() => [x, y, z];
        public static explicit operator dvec3(vec3 v) => new(v.x, v.y, v.z);
    }

    public struct vec4
    {
        public float x, y, z, w;
        public vec4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct dvec3 : IEnumerable<double>
    {
        public double x, y, z;
        public dvec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public dvec3(dvec4 v) : this(v.x, v.y, v.z) { }
        public double Length => Math.Sqrt(x * x + y * y + z * z);
        /// <summary>The vector divided by its length (NaN components for a zero vector).</summary>
        public dvec3 Normalized { get { var l = Length; return new(x / l, y / l, z / l); } }
        public static double Dot(dvec3 a, dvec3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static dvec3 Cross(dvec3 a, dvec3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public IEnumerator<double> GetEnumerator() { yield return x; yield return y; yield return z; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct dvec4
    {
        public double x, y, z, w;
        public dvec4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct quat
    {
        public float x, y, z, w;
        public quat(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static explicit operator dquat(quat q) => new(q.x, q.y, q.z, q.w);
    }

    public struct dquat
    {
        public double x, y, z, w;
        public dquat(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static explicit operator quat(dquat q) => new((float)q.x, (float)q.y, (float)q.z, (float)q.w);

        /// <summary>The rotation by angle (radians, counterclockwise) about the axis v.</summary>
        public static dquat FromAxisAngle(double angle, dvec3 v)
        {
            var n = v.Normalized; var s = Math.Sin(angle / 2);
            return new(n.x * s, n.y * s, n.z * s, Math.Cos(angle / 2));
        }

        public static dquat operator *(dquat p, dquat q) => new(
            p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y, p.w * q.y + p.y * q.w + p.z * q.x - p.x * q.z,
            p.w * q.z + p.z * q.w + p.x * q.y - p.y * q.x, p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);

        /// <summary>The vector v rotated by the unit quaternion q.</summary>
        public static dvec3 operator *(dquat q, dvec3 v)
        {
            var u = new dvec3(q.x, q.y, q.z);
            var t = dvec3.Cross(u, v); t = new(2 * t.x, 2 * t.y, 2 * t.z);
            var c = dvec3.Cross(u, t);
            return new(v.x + q.w * t.x + c.x, v.y + q.w * t.y + c.y, v.z + q.w * t.z + c.z);
        }
    }
}
