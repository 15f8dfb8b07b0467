// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry points and vectors), written from Ivy's
// callers: the members Ivy and its own helper classes call, with RhinoCommon's names and meaning.
using System;

namespace Rhino.Geometry
{
    /// <summary>
    /// Internal in this stub, unlike RhinoCommon, where RhinoMath is a public class with many more
    /// members.
    /// </summary>
    internal static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321E+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
    }

    [Serializable]
    public struct Point3d : IEquatable<Point3d>
    {
        private double m_x, m_y, m_z;

        public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public Point3d(Point3d point) { m_x = point.m_x; m_y = point.m_y; m_z = point.m_z; }
        public Point3d(Point3f point) { m_x = point.X; m_y = point.Y; m_z = point.Z; }

        /// <summary>
        /// Get-only here, while RhinoCommon's Point3d lets X, Y and Z be set; in this stub a point
        /// changes only through Transform or by building a new one.
        /// </summary>
        public double X { get { return m_x; } }
        public double Y { get { return m_y; } }
        public double Z { get { return m_z; } }

        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public static Point3d Unset { get { return new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); } }

        public double DistanceTo(Point3d other) { return Math.Sqrt(DistanceToSquared(other)); }

        public double DistanceToSquared(Point3d other)
        {
            double dx = other.m_x - m_x, dy = other.m_y - m_y, dz = other.m_z - m_z;
            return dx * dx + dy * dy + dz * dz;
        }

        public void Transform(Transform xform) { this = xform.ApplyToPoint(this); }

        public static Point3d operator +(Point3d a, Point3d b) { return new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z); }
        public static Point3d operator +(Point3d a, Vector3d v) { return new Point3d(a.m_x + v.X, a.m_y + v.Y, a.m_z + v.Z); }
        public static Point3d operator -(Point3d a, Vector3d v) { return new Point3d(a.m_x - v.X, a.m_y - v.Y, a.m_z - v.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }
        public static Point3d operator *(Point3d a, double t) { return new Point3d(a.m_x * t, a.m_y * t, a.m_z * t); }
        public static Point3d operator /(Point3d a, double t) { return new Point3d(a.m_x / t, a.m_y / t, a.m_z / t); }
        public static bool operator ==(Point3d a, Point3d b) { return a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }

        public static implicit operator Point3d(Point3f point) { return new Point3d(point); }

        public bool Equals(Point3d other) { return this == other; }
        public override bool Equals(object obj) { return obj is Point3d && this == (Point3d)obj; }
        public override int GetHashCode() { return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919); }
    }

    [Serializable]
    public struct Point3f : IEquatable<Point3f>
    {
        private float m_x, m_y, m_z;

        public Point3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

        public float X { get { return m_x; } }
        public float Y { get { return m_y; } }
        public float Z { get { return m_z; } }

        internal static Point3f From(Point3d point) { return new Point3f((float)point.X, (float)point.Y, (float)point.Z); }

        public void Transform(Transform xform) { this = From(xform.ApplyToPoint(new Point3d(this))); }

        public static Vector3f operator -(Point3f a, Point3f b) { return new Vector3f(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }

        public bool Equals(Point3f other) { return m_x == other.m_x && m_y == other.m_y && m_z == other.m_z; }
        public override bool Equals(object obj) { return obj is Point3f && Equals((Point3f)obj); }
        public override int GetHashCode() { return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919); }
    }

    [Serializable]
    public struct Vector3f
    {
        private float m_x, m_y, m_z;

        public Vector3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

        public float X { get { return m_x; } }
        public float Y { get { return m_y; } }
        public float Z { get { return m_z; } }

        internal static Vector3f From(Vector3d v) { return new Vector3f((float)v.X, (float)v.Y, (float)v.Z); }
    }

    [Serializable]
    public struct Vector3d : IEquatable<Vector3d>
    {
        private double m_x, m_y, m_z;

        public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public Vector3d(Vector3f vector) { m_x = vector.X; m_y = vector.Y; m_z = vector.Z; }
        public Vector3d(Point3d point) { m_x = point.X; m_y = point.Y; m_z = point.Z; }

        /// <summary>
        /// Get-only in this stub, unlike RhinoCommon's Vector3d, whose X, Y and Z have setters.
        /// </summary>
        public double X { get { return m_x; } }
        public double Y { get { return m_y; } }
        public double Z { get { return m_z; } }

        public static Vector3d Zero { get { return new Vector3d(0, 0, 0); } }
        internal static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        internal static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        internal static Vector3d Unset { get { return new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue); } }

        public double Length { get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); } }
        internal bool IsZero { get { return m_x == 0 && m_y == 0 && m_z == 0; } }

        /// <summary>Scales the vector to length 1; false (vector unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            double len = Length;
            if (!(len > 0) || double.IsInfinity(len))
            {
                return false;
            }
            m_x /= len; m_y /= len; m_z /= len;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.m_y * b.m_z - a.m_z * b.m_y, a.m_z * b.m_x - a.m_x * b.m_z, a.m_x * b.m_y - a.m_y * b.m_x);
        }

        internal static double Multiply(Vector3d a, Vector3d b) { return a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z; }

        /// <summary>
        /// The angle from a to b measured counter-clockwise about the plane's normal, both vectors
        /// projected into the plane; in [0, 2pi). Unset when a projection has no length.
        /// </summary>
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis;
            double bx = b * plane.XAxis, by = b * plane.YAxis;
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0))
            {
                return RhinoMath.UnsetValue;
            }
            double angle = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }
            if (angle >= 2 * Math.PI)
            {
                angle -= 2 * Math.PI;
            }
            return angle;
        }

        internal Vector3d Perpendicular()
        {
            // Cross with the world axis least aligned with this vector.
            double ax = Math.Abs(m_x), ay = Math.Abs(m_y), az = Math.Abs(m_z);
            Vector3d other = ax <= ay && ax <= az ? XAxis : (ay <= az ? YAxis : ZAxis);
            return CrossProduct(other, this);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z); }
        public static Vector3d operator -(Vector3d a) { return new Vector3d(-a.m_x, -a.m_y, -a.m_z); }
        public static Vector3d operator *(Vector3d a, double t) { return new Vector3d(a.m_x * t, a.m_y * t, a.m_z * t); }
        public static double operator *(Vector3d a, Vector3d b) { return Multiply(a, b); }
        public static Vector3d operator /(Vector3d a, double t) { return new Vector3d(a.m_x / t, a.m_y / t, a.m_z / t); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }

        public static implicit operator Vector3d(Vector3f vector) { return new Vector3d(vector); }

        public bool Equals(Vector3d other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3d && this == (Vector3d)obj; }
        public override int GetHashCode() { return m_x.GetHashCode() ^ (m_y.GetHashCode() * 397) ^ (m_z.GetHashCode() * 7919); }
    }
}
