// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry.Intersect), written from Ivy's callers:
// line/line and curve/curve intersections of the polyline curves, computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry.Intersect
{
    /// <summary>One intersection: a point, or an overlap running from PointA to PointA2 on curve A.</summary>
    internal class IntersectionEvent
    {
        internal IntersectionEvent(bool overlap, Point3d pointA, Point3d pointA2)
        {
            IsOverlap = overlap;
            PointA = pointA;
            PointA2 = pointA2;
        }

        public bool IsOverlap { get; private set; }
        public bool IsPoint { get { return !IsOverlap; } }
        public Point3d PointA { get; private set; }
        public Point3d PointA2 { get; private set; }
    }

    public class CurveIntersections
    {
        private readonly List<IntersectionEvent> m_events;

        internal CurveIntersections(List<IntersectionEvent> events) { m_events = events; }

        public int Count { get { return m_events.Count; } }

        internal IntersectionEvent this[int index] { get { return m_events[index]; } }
    }

    public static class Intersection
    {
        /// <summary>
        /// Parameters of the closest points of the two infinite lines; false when they are parallel.
        /// </summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
            double den = uu * vv - uv * uv;
            if (uu == 0 || vv == 0 || Math.Abs(den) <= 1e-14 * uu * vv)
            {
                a = 0;
                b = 0;
                return false;
            }
            a = (uv * vw - vv * uw) / den;
            b = (uu * vw - uv * uw) / den;
            return true;
        }

        /// <summary>
        /// Intersections of two curves, segment by segment: crossing or touching points, each
        /// counted once, and overlapping stretches, one per overlapping pair of segments. A
        /// tolerance of 0 or less uses a tight one scaled to the curves' size.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            List<Point3d> pa = curveA.m_points, pb = curveB.m_points;
            double size = pa.Concat(pb).Select(p => Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z)))).DefaultIfEmpty(0).Max();
            double tol = tolerance > 0 ? tolerance : 1e-9 * Math.Max(1, size);

            List<IntersectionEvent> overlaps = new List<IntersectionEvent>();
            List<Point3d> points = new List<Point3d>();
            for (int i = 1; i < pa.Count; i++)
            {
                Line la = new Line(pa[i - 1], pa[i]);
                for (int j = 1; j < pb.Count; j++)
                {
                    Line lb = new Line(pb[j - 1], pb[j]);
                    SegmentSegment(la, lb, tol, points, overlaps);
                }
            }

            // Each overlapping pair of segments is one event; a point counts once, and not where
            // it lies on an overlap (the shared corners of consecutive segments).
            List<IntersectionEvent> events = new List<IntersectionEvent>(overlaps);
            foreach (Point3d p in points)
            {
                bool onOverlap = overlaps.Any(o => new Line(o.PointA, o.PointA2).ClosestPoint(p, true).DistanceTo(p) <= tol);
                bool known = events.Any(e => e.IsPoint && e.PointA.DistanceTo(p) <= tol);
                if (!onOverlap && !known)
                {
                    events.Add(new IntersectionEvent(false, p, p));
                }
            }
            return new CurveIntersections(events);
        }

        private static void SegmentSegment(Line la, Line lb, double tol, List<Point3d> points, List<IntersectionEvent> overlaps)
        {
            double lenA = la.Length, lenB = lb.Length;
            if (lenA <= tol || lenB <= tol)
            {
                return;
            }
            Vector3d da = la.Direction / lenA, db = lb.Direction / lenB;
            bool parallel = Vector3d.CrossProduct(da, db).Length * Math.Min(lenA, lenB) <= tol;
            if (parallel)
            {
                // Collinear within tolerance: the shared stretch is an overlap, or a touching point.
                if (la.ClosestPoint(lb.From, false).DistanceTo(lb.From) > tol)
                {
                    return;
                }
                double t0 = (lb.From - la.From) * da, t1 = (lb.To - la.From) * da;
                double lo = Math.Max(0, Math.Min(t0, t1)), hi = Math.Min(lenA, Math.Max(t0, t1));
                if (hi - lo > tol)
                {
                    overlaps.Add(new IntersectionEvent(true, la.From + da * lo, la.From + da * hi));
                }
                else if (hi - lo >= -tol)
                {
                    points.Add(la.From + da * ((lo + hi) / 2));
                }
                return;
            }
            double a, b;
            if (!LineLine(la, lb, out a, out b))
            {
                return;
            }
            double ea = tol / lenA, eb = tol / lenB;
            if (a < -ea || a > 1 + ea || b < -eb || b > 1 + eb)
            {
                return;
            }
            Point3d pa = la.PointAt(Math.Max(0, Math.Min(1, a)));
            Point3d pb = lb.PointAt(Math.Max(0, Math.Min(1, b)));
            if (pa.DistanceTo(pb) <= tol)
            {
                points.Add(pa);
            }
        }
    }
}
