/*
 * Static helpers for transforms and 2D segment tests. Two methods blend a transform with the
 * identity by a coefficient, one entry by entry and one by slerping rotation quaternions.
 * OnSegment, Orientation and SegmentIntersect use X and Y alone, and together they decide whether
 * two segments cross.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Numerics;

namespace Ivy
{
    public static class Tools
    {


        /// <summary>
        /// Each of the 16 entries is blended linearly: coefficient 0 gives the identity, 1 gives
        /// finalT, and 0.5 turns a translation of 10 into 5.
        /// </summary>
        public static Transform TransformInterpolation(Transform finalT, double coeficient)

        {
            Transform interpol = new Transform();
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    interpol[y, x] = (1 - coeficient) * Transform.Identity[y, x] + coeficient * finalT[y, x];
                }
            }
            return interpol;
		}

		/// <summary>
		/// Only the rotation part of f reaches the quaternion, and all values pass through float.
		/// The result is that rotation slerped from the identity by c, with no translation, so c =
		/// 0 gives the identity.
		/// </summary>
		public static Transform TransformInterpolationQuat(Transform f, double c)
		{
			Quaternion toQ = Quaternion.CreateFromRotationMatrix(new Matrix4x4(
						 (float)f.M00, (float)f.M01, (float)f.M02, (float)f.M03,
						 (float)f.M10, (float)f.M11, (float)f.M12, (float)f.M13,
						 (float)f.M20, (float)f.M21, (float)f.M22, (float)f.M23,
						 (float)f.M30, (float)f.M31, (float)f.M32, (float)f.M33));
			Quaternion slProduct = Quaternion.Slerp(Quaternion.Identity, toQ, (float)c);
			Matrix4x4 matrix = Matrix4x4.Transform(Matrix4x4.Identity, slProduct);
			Transform tResult = new Transform();
			// System.Numerics entries are numbered from 1, so M11 goes to M00 and so on, copied in
			// the same layout in which f was read.
			tResult.M00 = matrix.M11;
			tResult.M01 = matrix.M12;
			tResult.M02 = matrix.M13;
			tResult.M03 = matrix.M14;
			tResult.M10 = matrix.M21;
			tResult.M11 = matrix.M22;
			tResult.M12 = matrix.M23;
			tResult.M13 = matrix.M24;
			tResult.M20 = matrix.M31;
			tResult.M21 = matrix.M32;
			tResult.M22 = matrix.M33;
			tResult.M23 = matrix.M34;
			tResult.M30 = matrix.M41;
			tResult.M31 = matrix.M42;
			tResult.M32 = matrix.M43;
			tResult.M33 = matrix.M44;
			return tResult;
		}

		/* Check if point p2 lies within the extent of segment p1p3 */
		public static Boolean OnSegment(Point3d p1, Point3d p2, Point3d p3)
        {
            // This is only a bounding-box test in X and Y; SegmentIntersect calls it once the
            // three points are known to be collinear.
            if (p2.X <= Math.Max(p1.X, p3.X) && p2.X >= Math.Min(p1.X, p3.X) &&
                p2.Y <= Math.Max(p1.Y, p3.Y) && p2.Y >= Math.Min(p1.Y, p3.Y))
                return true;

            return false;
        }


        /// <summary>
        /// Gives the sign of the 2D cross product: 0 for collinear, 1 for a clockwise turn, 2 for
        /// counterclockwise. For a=(0,0), b=(1,0), c=(1,1), val = 0*0 - 1*1 = -1, which gives 2.
        /// </summary>
        public static int Orientation(Point3d a, Point3d b, Point3d c)
        {
            double val = (b.Y - a.Y) * (c.X - b.X) - (c.Y - b.Y) * (b.X - a.X);
            if (val == 0) return 0;

            return (val > 0) ? 1 : 2;
        }


        public static Boolean SegmentIntersect(Point3d s1, Point3d e1, Point3d s2, Point3d e2)
        {
            // Parameters within 0.0001 of either end are rejected, so segments that meet only at
            // an endpoint do not count. When s2 equals e1, o1 and o4 are 0 while o2 and o3 are
            // not, so the general case runs and LineLine gives a = 1, b = 0.
            double treshold = 0.0001;
            int o1 = Orientation(s1, e1, s2);
            int o2 = Orientation(s1, e1, e2);
            int o3 = Orientation(s2, e2, s1);
            int o4 = Orientation(s2, e2, e1);
            // General case
            if (o1 != o2 && o3 != o4)
            {
                double a, b = 0.0;
                Intersection.LineLine(new Line(s1, e1), new Line(s2, e2), out a, out b);
                if (a > treshold && a < 1 - treshold && b > treshold && b < 1 - treshold)
                    return true;
                else
                    return false;
            }

            // Special Cases
            // p1, q1 and p2 are colinear and p2 lies on segment p1q1
            if (o1 == 0 && OnSegment(s1, s2, e1)) return true;
            // p1, q1 and q2 are colinear and q2 lies on segment s1q1
            if (o2 == 0 && OnSegment(s1, e2, e1)) return true;
            // p2, q2 and p1 are colinear and p1 lies on segment s2q2
            if (o3 == 0 && OnSegment(s2, s1, e2)) return true;
            // p2, q2 and q1 are colinear and q1 lies on segment s2q2
            if (o4 == 0 && OnSegment(s2, e1, e2)) return true;

            return false; // Doesn't fall in any of the above cases
        }




        public static Boolean TestUse()
        {
            return true;
		}
	}
}
