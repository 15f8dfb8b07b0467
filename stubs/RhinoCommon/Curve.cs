// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry curves), written from Ivy's callers.
// Ivy only makes curves from lines and polylines, so every curve here is a polyline: a list of
// points. Lengths, segments, joins, boolean intersections and areas are computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace Rhino.Geometry
{
    [Serializable]
    public abstract class GeometryBase
    {
        public virtual GeometryBase Duplicate()
        {
            return (GeometryBase)MemberwiseClone();
        }

        public virtual GeometryBase DuplicateShallow()
        {
            return Duplicate();
        }

        public abstract bool Transform(Transform xform);

        public bool Translate(Vector3d translationVector)
        {
            return Transform(Rhino.Geometry.Transform.Translation(translationVector));
        }

        internal abstract void MorphPoints(SpaceMorph morph);
    }

    /// <summary>Deforms space point by point; Morph moves every control point of a geometry.</summary>
    public abstract class SpaceMorph
    {
        internal abstract Point3d MorphPoint(Point3d point);

        public bool Morph(GeometryBase geometry)
        {
            if (geometry == null)
            {
                return false;
            }
            geometry.MorphPoints(this);
            return true;
        }
    }

    [Serializable]
    public abstract class Curve : GeometryBase
    {
        // The curve's polyline points, in order; a closed curve repeats its first point at the end.
        internal List<Point3d> m_points;

        internal Curve(IEnumerable<Point3d> points)
        {
            m_points = points.ToList();
        }

        internal static double DefaultTolerance
        {
            get { return RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance; }
        }

        public Point3d PointAtStart { get { return m_points.Count == 0 ? Point3d.Unset : m_points[0]; } }
        public Point3d PointAtEnd { get { return m_points.Count == 0 ? Point3d.Unset : m_points[m_points.Count - 1]; } }

        public bool IsClosed
        {
            get { return m_points.Count > 3 && PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance; }
        }

        public double GetLength()
        {
            double length = 0;
            for (int i = 1; i < m_points.Count; i++)
            {
                length += m_points[i - 1].DistanceTo(m_points[i]);
            }
            return length;
        }

        /// <summary>The point at the given fraction (0..1) of the curve's length.</summary>
        public Point3d PointAtNormalizedLength(double length)
        {
            double target = GetLength() * length;
            double walked = 0;
            for (int i = 1; i < m_points.Count; i++)
            {
                double seg = m_points[i - 1].DistanceTo(m_points[i]);
                if (walked + seg >= target && seg > 0)
                {
                    return new Line(m_points[i - 1], m_points[i]).PointAt((target - walked) / seg);
                }
                walked += seg;
            }
            return PointAtEnd;
        }

        public Curve[] DuplicateSegments()
        {
            List<Curve> segments = new List<Curve>();
            for (int i = 1; i < m_points.Count; i++)
            {
                segments.Add(new LineCurve(m_points[i - 1], m_points[i]));
            }
            return segments.ToArray();
        }

        public bool Reverse()
        {
            m_points.Reverse();
            return true;
        }

        public Curve DuplicateCurve()
        {
            return (Curve)Duplicate();
        }

        public override GeometryBase Duplicate()
        {
            Curve copy = (Curve)MemberwiseClone();
            copy.m_points = new List<Point3d>(m_points);
            return copy;
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i] = xform.ApplyToPoint(m_points[i]);
            }
            return true;
        }

        internal override void MorphPoints(SpaceMorph morph)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i] = morph.MorphPoint(m_points[i]);
            }
        }

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            return JoinCurves(inputCurves, 0.0);
        }

        /// <summary>
        /// Joins curves end to end where ends lie within joinTolerance, reversing curves where
        /// needed. A tolerance of 0 or less joins ends that coincide up to rounding.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            double tol = joinTolerance > 0 ? joinTolerance : 1e-8;
            List<List<Point3d>> open = inputCurves.Where(c => c != null && c.m_points.Count > 0).Select(c => new List<Point3d>(c.m_points)).ToList();
            List<Curve> result = new List<Curve>();
            while (open.Count > 0)
            {
                List<Point3d> chain = open[0];
                open.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol))
                {
                    grown = false;
                    for (int k = 0; k < open.Count; k++)
                    {
                        List<Point3d> next = open[k];
                        Point3d end = chain[chain.Count - 1], start = chain[0];
                        if (end.DistanceTo(next[0]) <= tol)
                        {
                            chain.AddRange(next.Skip(1));
                        }
                        else if (end.DistanceTo(next[next.Count - 1]) <= tol)
                        {
                            next.Reverse();
                            chain.AddRange(next.Skip(1));
                        }
                        else if (start.DistanceTo(next[next.Count - 1]) <= tol)
                        {
                            chain.InsertRange(0, next.Take(next.Count - 1));
                        }
                        else if (start.DistanceTo(next[0]) <= tol)
                        {
                            next.Reverse();
                            chain.InsertRange(0, next.Take(next.Count - 1));
                        }
                        else
                        {
                            continue;
                        }
                        open.RemoveAt(k);
                        grown = true;
                        break;
                    }
                }
                if (chain.Count > 3 && chain[0].DistanceTo(chain[chain.Count - 1]) <= tol)
                {
                    chain[chain.Count - 1] = chain[0];
                }
                result.Add(chain.Count == 2 ? (Curve)new LineCurve(chain[0], chain[1]) : new PolylineCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>
        /// The regions inside both closed planar curves, worked out in the plane of curve A with
        /// Clipper2 (coordinates scaled so that one unit is a small fraction of the tolerance).
        /// </summary>
        public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB, double tolerance)
        {
            if (curveA == null || curveB == null || !curveA.IsClosed || !curveB.IsClosed)
            {
                return new Curve[0];
            }
            Plane plane;
            double deviation;
            if (Plane.FitPlaneToPoints(curveA.m_points, out plane, out deviation) != PlaneFitResult.Success)
            {
                return new Curve[0];
            }
            double scale = 1000.0 / (tolerance > 0 ? tolerance : 0.001);
            Dictionary<Point64, Point3d> exact = new Dictionary<Point64, Point3d>();
            Paths64 a = new Paths64 { ToPath(curveA.m_points, plane, scale, exact) };
            Paths64 b = new Paths64 { ToPath(curveB.m_points, plane, scale, exact) };
            Paths64 solution = Clipper.Intersect(a, b, FillRule.NonZero);
            return solution.Where(p => p.Count > 2).Select(p => (Curve)new PolylineCurve(FromPath(p, plane, scale, exact))).ToArray();
        }

        /// <summary>
        /// The regions inside any of the closed planar curves, worked out in the plane of the
        /// first one with Clipper2; each boundary loop (outer or hole) is one closed curve.
        /// </summary>
        public static Curve[] CreateBooleanUnion(IEnumerable<Curve> curves, double tolerance)
        {
            List<Curve> closed = curves.Where(c => c != null && c.IsClosed).ToList();
            Plane plane;
            double deviation;
            if (closed.Count == 0 || Plane.FitPlaneToPoints(closed[0].m_points, out plane, out deviation) != PlaneFitResult.Success)
            {
                return new Curve[0];
            }
            double scale = 1000.0 / (tolerance > 0 ? tolerance : 0.001);
            Dictionary<Point64, Point3d> exact = new Dictionary<Point64, Point3d>();
            Paths64 subject = new Paths64();
            foreach (Curve c in closed)
            {
                Path64 path = ToPath(c.m_points, plane, scale, exact);
                // Every region counts once whichever way its curve runs.
                if (!Clipper.IsPositive(path))
                {
                    path.Reverse();
                }
                subject.Add(path);
            }
            Paths64 solution = Clipper.Union(subject, FillRule.NonZero);
            return solution.Where(p => p.Count > 2).Select(p => (Curve)new PolylineCurve(FromPath(p, plane, scale, exact))).ToArray();
        }

        /// <summary>
        /// Where the point lies against this closed curve, both seen in the plane: Inside,
        /// Outside, or Coincident within tolerance of the curve; Unset for an open curve.
        /// </summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
            {
                return PointContainment.Unset;
            }
            Point3d p;
            plane.RemapToPlaneSpace(testPoint, out p);
            p = new Point3d(p.X, p.Y, 0);
            List<Point3d> q = m_points.Select(x =>
            {
                Point3d local;
                plane.RemapToPlaneSpace(x, out local);
                return new Point3d(local.X, local.Y, 0);
            }).ToList();
            bool inside = false;
            for (int i = 1; i < q.Count; i++)
            {
                if (new Line(q[i - 1], q[i]).ClosestPoint(p, true).DistanceTo(p) <= tolerance)
                {
                    return PointContainment.Coincident;
                }
                // Even-odd count of the sides crossing the ray from the point towards +x.
                if ((q[i - 1].Y > p.Y) != (q[i].Y > p.Y))
                {
                    double x = q[i - 1].X + (p.Y - q[i - 1].Y) * (q[i].X - q[i - 1].X) / (q[i].Y - q[i - 1].Y);
                    if (x > p.X)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>
        /// The pieces of this curve between the points where the cutter crosses or touches it
        /// (overlapping stretches are cut at both ends); empty when it meets the cutter nowhere
        /// but at the curve's ends. A closed curve gives its last and first pieces as one.
        /// </summary>
        public Curve[] Split(Curve cutter, double tolerance, double angleToleranceRadians)
        {
            double tol = tolerance > 0 ? tolerance : 1e-8;
            Rhino.Geometry.Intersect.CurveIntersections events = Rhino.Geometry.Intersect.Intersection.CurveCurve(this, cutter, tolerance, tolerance);
            // Cut places as (segment index + fraction along it), snapped to a corner within tol.
            List<double> cuts = new List<double>();
            for (int e = 0; e < events.Count; e++)
            {
                foreach (Point3d hit in new[] { events[e].PointA, events[e].PointA2 })
                {
                    int best = 0;
                    double bestGap = double.MaxValue, bestAt = 0;
                    for (int i = 1; i < m_points.Count; i++)
                    {
                        Line seg = new Line(m_points[i - 1], m_points[i]);
                        double len = seg.Length;
                        double f = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((hit - seg.From) * seg.Direction) / (len * len)));
                        double gap = seg.PointAt(f).DistanceTo(hit);
                        if (gap < bestGap)
                        {
                            bestGap = gap;
                            best = i - 1;
                            bestAt = f * len <= tol ? 0 : (1 - f) * len <= tol ? 1 : f;
                        }
                    }
                    double at = best + bestAt;
                    if (at > 0 && at < m_points.Count - 1 && !cuts.Any(c => PointAtIndex(c).DistanceTo(PointAtIndex(at)) <= tol))
                    {
                        cuts.Add(at);
                    }
                }
            }
            if (cuts.Count == 0)
            {
                return new Curve[0];
            }
            cuts.Sort();

            List<List<Point3d>> pieces = new List<List<Point3d>>();
            List<Point3d> current = new List<Point3d> { m_points[0] };
            int corner = 0;
            foreach (double at in cuts)
            {
                while (corner + 1 <= at)
                {
                    corner++;
                    if (current[current.Count - 1] != m_points[corner]) current.Add(m_points[corner]);
                }
                Point3d q = PointAtIndex(at);
                if (current[current.Count - 1] != q) current.Add(q);
                pieces.Add(current);
                current = new List<Point3d> { q };
            }
            while (corner + 1 < m_points.Count)
            {
                corner++;
                if (current[current.Count - 1] != m_points[corner]) current.Add(m_points[corner]);
            }
            pieces.Add(current);
            if (IsClosed && pieces.Count > 1)
            {
                pieces[pieces.Count - 1].AddRange(pieces[0].Skip(1));
                pieces.RemoveAt(0);
            }
            return pieces.Where(x => x.Count > 1).Select(x => x.Count == 2 ? (Curve)new LineCurve(x[0], x[1]) : new PolylineCurve(x)).ToArray();
        }

        // The point at a polyline place given as segment index + fraction along the segment.
        private Point3d PointAtIndex(double at)
        {
            int i = Math.Min((int)Math.Floor(at), m_points.Count - 2);
            return new Line(m_points[i], m_points[i + 1]).PointAt(at - i);
        }

        // The points in the plane's coordinates, scaled and rounded; exact remembers each rounded
        // point's source so that results can hand back the input points unchanged.
        internal static Path64 ToPath(IEnumerable<Point3d> points, Plane plane, double scale, Dictionary<Point64, Point3d> exact)
        {
            Path64 path = new Path64();
            foreach (Point3d p in points)
            {
                Point3d local;
                plane.RemapToPlaneSpace(p, out local);
                Point64 q = new Point64((long)Math.Round(local.X * scale), (long)Math.Round(local.Y * scale));
                exact[q] = p;
                path.Add(q);
            }
            if (path.Count > 1 && path[0] == path[path.Count - 1])
            {
                path.RemoveAt(path.Count - 1);
            }
            return path;
        }

        // A closed list of points in the plane (first point repeated at the end).
        internal static List<Point3d> FromPath(Path64 path, Plane plane, double scale, Dictionary<Point64, Point3d> exact)
        {
            List<Point3d> points = path.Select(q =>
            {
                Point3d p;
                return exact.TryGetValue(q, out p) ? p : plane.PointAt(q.X / scale, q.Y / scale);
            }).ToList();
            points.Add(points[0]);
            return points;
        }
    }

    public enum PointContainment { Unset, Inside, Outside, Coincident }

    [Serializable]
    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) : base(new[] { from, to }) { }

        public LineCurve(Line line) : this(line.From, line.To) { }
    }

    [Serializable]
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    [Serializable]
    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    }

    [Serializable]
    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

        public NurbsCurve ToNurbsCurve()
        {
            return Count < 2 ? null : new NurbsCurve(this);
        }
    }

    public class AreaMassProperties
    {
        private AreaMassProperties(double area) { Area = area; }

        public double Area { get; private set; }

        /// <summary>The enclosed area of a closed planar curve (Newell's vector area); null for an open curve.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed)
            {
                return null;
            }
            List<Point3d> p = closedPlanarCurve.m_points;
            Point3d o = p[0];
            Vector3d sum = Vector3d.Zero;
            for (int i = 1; i < p.Count - 1; i++)
            {
                sum = sum + Vector3d.CrossProduct(p[i] - o, p[i + 1] - o);
            }
            return new AreaMassProperties(sum.Length / 2);
        }
    }
}
