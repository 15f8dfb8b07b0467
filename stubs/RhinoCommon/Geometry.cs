// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry value types), written from Ivy's
// callers: intervals, lines, planes, transforms and bounding boxes, computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Interval : IEquatable<Interval>
    {
        private double m_t0, m_t1;

        public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }

        /// <summary>True when t lies between the ends (either order), ends included.</summary>
        public bool IncludesParameter(double t)
        {
            return Math.Min(m_t0, m_t1) <= t && t <= Math.Max(m_t0, m_t1);
        }

        public static bool operator ==(Interval a, Interval b) { return a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1; }
        public static bool operator !=(Interval a, Interval b) { return !(a == b); }

        public bool Equals(Interval other) { return this == other; }
        public override bool Equals(object obj) { return obj is Interval && this == (Interval)obj; }
        public override int GetHashCode() { return m_t0.GetHashCode() ^ (m_t1.GetHashCode() * 397); }
    }

    [Serializable]
    public struct IndexPair
    {
        private int m_i, m_j;

        public IndexPair(int i, int j) { m_i = i; m_j = j; }

        public int I { get { return m_i; } }
        public int J { get { return m_j; } }
    }

    [Serializable]
    public struct Line
    {
        private Point3d m_from, m_to;

        public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }

        public Point3d From { get { return m_from; } }
        public Point3d To { get { return m_to; } }

        public double Length { get { return m_from.DistanceTo(m_to); } }
        public Vector3d Direction { get { return m_to - m_from; } }

        public Point3d PointAt(double t)
        {
            return new Point3d(m_from.X + t * (m_to.X - m_from.X), m_from.Y + t * (m_to.Y - m_from.Y), m_from.Z + t * (m_to.Z - m_from.Z));
        }

        /// <summary>Parameter of the point on the line closest to p (clamped to [0,1] when limited).</summary>
        internal double ClosestParameter(Point3d p, bool limitToFiniteSegment)
        {
            Vector3d d = Direction;
            double dd = d * d;
            double t = dd > 0 ? ((p - m_from) * d) / dd : 0;
            if (limitToFiniteSegment)
            {
                t = Math.Max(0, Math.Min(1, t));
            }
            return t;
        }

        public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
        {
            return PointAt(ClosestParameter(testPoint, limitToFiniteSegment));
        }

        public NurbsCurve ToNurbsCurve()
        {
            return new NurbsCurve(new[] { m_from, m_to });
        }
    }

    public enum PlaneFitResult { Success = 0, Inconclusive = 1, Failure = -1 }

    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        private Point3d m_origin;
        private Vector3d m_xaxis, m_yaxis, m_zaxis;

        /// <summary>Plane through origin with the given normal; the x-axis is any perpendicular.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            m_origin = origin;
            m_zaxis = normal;
            m_zaxis.Unitize();
            m_xaxis = m_zaxis.Perpendicular();
            m_xaxis.Unitize();
            m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis);
            m_yaxis.Unitize();
        }

        /// <summary>Plane from an origin and two directions; the y-direction is made perpendicular to x.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            m_origin = origin;
            m_xaxis = xDirection;
            m_xaxis.Unitize();
            m_yaxis = yDirection - m_xaxis * (yDirection * m_xaxis);
            m_yaxis.Unitize();
            m_zaxis = Vector3d.CrossProduct(m_xaxis, m_yaxis);
            m_zaxis.Unitize();
        }

        public Point3d Origin { get { return m_origin; } }
        internal Vector3d XAxis { get { return m_xaxis; } }
        internal Vector3d YAxis { get { return m_yaxis; } }
        public Vector3d ZAxis { get { return m_zaxis; } }

        public static Plane WorldXY
        {
            get { return new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.XAxis, m_yaxis = Vector3d.YAxis, m_zaxis = Vector3d.ZAxis }; }
        }

        public static Plane Unset
        {
            get { return new Plane { m_origin = Point3d.Unset, m_xaxis = Vector3d.Unset, m_yaxis = Vector3d.Unset, m_zaxis = Vector3d.Unset }; }
        }

        public Point3d PointAt(double u, double v)
        {
            return m_origin + m_xaxis * u + m_yaxis * v;
        }

        public Point3d ClosestPoint(Point3d testPoint)
        {
            Vector3d d = testPoint - m_origin;
            return testPoint - m_zaxis * (d * m_zaxis);
        }

        /// <summary>The point's coordinates in this plane's frame (x, y, height above the plane).</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            Vector3d d = ptSample - m_origin;
            ptPlane = new Point3d(d * m_xaxis, d * m_yaxis, d * m_zaxis);
            return true;
        }

        /// <summary>
        /// Least-squares plane through the points (centroid, normal along the direction of least
        /// spread). maximumDeviation is the largest distance of a point from the plane.
        /// </summary>
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
        {
            plane = Unset;
            maximumDeviation = 0;
            List<Point3d> pts = points == null ? new List<Point3d>() : points.ToList();
            if (pts.Count < 2)
            {
                return PlaneFitResult.Failure;
            }
            double cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y), cz = pts.Average(p => p.Z);
            double[,] m = new double[3, 3];
            foreach (Point3d p in pts)
            {
                double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 3; c++)
                        m[r, c] += d[r] * d[c];
            }
            double[] eig;
            Vector3d[] vec;
            SymmetricEigen(m, out eig, out vec);
            // eigenvalues ascending: vec[0] = normal, vec[2] = main direction
            Point3d centre = new Point3d(cx, cy, cz);
            plane = new Plane(centre, vec[2], vec[1]);
            foreach (Point3d p in pts)
            {
                maximumDeviation = Math.Max(maximumDeviation, Math.Abs((p - centre) * plane.ZAxis));
            }
            double scale = Math.Max(eig[2], 1e-300);
            if (eig[1] <= scale * 1e-20)
            {
                // collinear (or coincident) points: no unique plane
                return PlaneFitResult.Inconclusive;
            }
            return PlaneFitResult.Success;
        }

        // Jacobi rotations on a symmetric 3x3 matrix; eigenvalues sorted ascending with their unit vectors.
        private static void SymmetricEigen(double[,] a, out double[] values, out Vector3d[] vectors)
        {
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off < 1e-30)
                {
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0)
                        {
                            continue;
                        }
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0)
                        {
                            t = 1;
                        }
                        double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
                }
            }
            int[] order = Enumerable.Range(0, 3).OrderBy(i => a[i, i]).ToArray();
            values = order.Select(i => a[i, i]).ToArray();
            vectors = order.Select(i => new Vector3d(v[0, i], v[1, i], v[2, i])).ToArray();
        }

        public static bool operator ==(Plane a, Plane b)
        {
            return a.m_origin == b.m_origin && a.m_xaxis == b.m_xaxis && a.m_yaxis == b.m_yaxis && a.m_zaxis == b.m_zaxis;
        }

        public static bool operator !=(Plane a, Plane b) { return !(a == b); }

        public bool Equals(Plane other) { return this == other; }
        public override bool Equals(object obj) { return obj is Plane && this == (Plane)obj; }
        public override int GetHashCode() { return m_origin.GetHashCode() ^ (m_zaxis.GetHashCode() * 397); }
    }

    /// <summary>4x4 matrix acting on points as M * (x, y, z, 1).</summary>
    [Serializable]
    public struct Transform
    {
        public double M00, M01, M02, M03;
        public double M10, M11, M12, M13;
        public double M20, M21, M22, M23;
        public double M30, M31, M32, M33;

        public double this[int row, int column]
        {
            get
            {
                switch (row * 4 + column)
                {
                    case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
                    case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
                    case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
                    case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
                }
                throw new IndexOutOfRangeException();
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: M00 = value; return; case 1: M01 = value; return; case 2: M02 = value; return; case 3: M03 = value; return;
                    case 4: M10 = value; return; case 5: M11 = value; return; case 6: M12 = value; return; case 7: M13 = value; return;
                    case 8: M20 = value; return; case 9: M21 = value; return; case 10: M22 = value; return; case 11: M23 = value; return;
                    case 12: M30 = value; return; case 13: M31 = value; return; case 14: M32 = value; return; case 15: M33 = value; return;
                }
                throw new IndexOutOfRangeException();
            }
        }

        public static Transform Identity
        {
            get { return new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 }; }
        }

        public static Transform Translation(Vector3d motion)
        {
            Transform t = Identity;
            t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z;
            return t;
        }

        /// <summary>Rotation by angleRadians about the axis through center (right-hand rule).</summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d k = rotationAxis;
            if (!k.Unitize())
            {
                return Identity;
            }
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
            double x = k.X, y = k.Y, z = k.Z;
            Transform r = Identity;
            r.M00 = t * x * x + c; r.M01 = t * x * y - s * z; r.M02 = t * x * z + s * y;
            r.M10 = t * x * y + s * z; r.M11 = t * y * y + c; r.M12 = t * y * z - s * x;
            r.M20 = t * x * z - s * y; r.M21 = t * y * z + s * x; r.M22 = t * z * z + c;
            Vector3d p = new Vector3d(rotationCenter);
            Vector3d rp = r.ApplyToVector(p);
            r.M03 = p.X - rp.X; r.M13 = p.Y - rp.Y; r.M23 = p.Z - rp.Z;
            return r;
        }

        /// <summary>Maps plane0 onto plane1: the point at (u, v, w) in plane0 goes to (u, v, w) in plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return FromFrame(plane1) * ToFrame(plane0);
        }

        /// <summary>Moves every point along the plane's normal onto the plane.</summary>
        public static Transform PlanarProjection(Plane plane)
        {
            Vector3d n = plane.ZAxis;
            Transform t = Identity;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    t[i, j] -= Get(n, i) * Get(n, j);
                }
                t[i, 3] = Get(n, i) * (n * new Vector3d(plane.Origin));
            }
            return t;
        }

        private static double Get(Vector3d v, int i)
        {
            return i == 0 ? v.X : (i == 1 ? v.Y : v.Z);
        }

        // local (u, v, w) -> world
        private static Transform FromFrame(Plane p)
        {
            Transform t = Identity;
            t.M00 = p.XAxis.X; t.M01 = p.YAxis.X; t.M02 = p.ZAxis.X; t.M03 = p.Origin.X;
            t.M10 = p.XAxis.Y; t.M11 = p.YAxis.Y; t.M12 = p.ZAxis.Y; t.M13 = p.Origin.Y;
            t.M20 = p.XAxis.Z; t.M21 = p.YAxis.Z; t.M22 = p.ZAxis.Z; t.M23 = p.Origin.Z;
            return t;
        }

        // world -> local (u, v, w); the plane's axes are orthonormal
        private static Transform ToFrame(Plane p)
        {
            Transform t = Identity;
            Vector3d o = new Vector3d(p.Origin);
            t.M00 = p.XAxis.X; t.M01 = p.XAxis.Y; t.M02 = p.XAxis.Z; t.M03 = -(o * p.XAxis);
            t.M10 = p.YAxis.X; t.M11 = p.YAxis.Y; t.M12 = p.YAxis.Z; t.M13 = -(o * p.YAxis);
            t.M20 = p.ZAxis.X; t.M21 = p.ZAxis.Y; t.M22 = p.ZAxis.Z; t.M23 = -(o * p.ZAxis);
            return t;
        }

        /// <summary>Composition: (a * b) applied to p is a applied to (b applied to p).</summary>
        public static Transform operator *(Transform a, Transform b)
        {
            Transform r = new Transform();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
                }
            }
            return r;
        }

        internal Point3d ApplyToPoint(Point3d p)
        {
            double x = M00 * p.X + M01 * p.Y + M02 * p.Z + M03;
            double y = M10 * p.X + M11 * p.Y + M12 * p.Z + M13;
            double z = M20 * p.X + M21 * p.Y + M22 * p.Z + M23;
            double w = M30 * p.X + M31 * p.Y + M32 * p.Z + M33;
            if (w != 1 && w != 0)
            {
                x /= w; y /= w; z /= w;
            }
            return new Point3d(x, y, z);
        }

        internal Vector3d ApplyToVector(Vector3d v)
        {
            return new Vector3d(M00 * v.X + M01 * v.Y + M02 * v.Z, M10 * v.X + M11 * v.Y + M12 * v.Z, M20 * v.X + M21 * v.Y + M22 * v.Z);
        }
    }

    [Serializable]
    public struct BoundingBox
    {
        private Point3d m_min, m_max;

        internal BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }

        internal BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (Point3d p in points)
            {
                Union(p);
            }
        }

        /// <summary>The invalid box (its minimum above its maximum), neutral for Union.</summary>
        public static BoundingBox Empty { get { return new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0)); } }

        /// <summary>
        /// Unlike RhinoCommon, whose IsValid also requires both corners to be valid points, this
        /// stub only checks that each coordinate of the minimum is at most that of the maximum, so
        /// a box with unset corners can pass.
        /// </summary>
        internal bool IsValid { get { return m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z; } }

        internal void Union(BoundingBox other)
        {
            if (!other.IsValid)
            {
                return;
            }
            if (!IsValid)
            {
                this = other;
                return;
            }
            m_min = new Point3d(Math.Min(m_min.X, other.m_min.X), Math.Min(m_min.Y, other.m_min.Y), Math.Min(m_min.Z, other.m_min.Z));
            m_max = new Point3d(Math.Max(m_max.X, other.m_max.X), Math.Max(m_max.Y, other.m_max.Y), Math.Max(m_max.Z, other.m_max.Z));
        }

        internal void Union(Point3d point)
        {
            Union(new BoundingBox(point, point));
        }
    }
}
