using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using IvyGrasshopper;

namespace Ivy
{
    /// <summary>
    /// Flaps, labels and cut curves of the flat fabrication layout.
    /// </summary>
    public static partial class MeshTools
    {
        /// <summary>
        /// Marks as flapped every interior edge of the original mesh that is not a fold of the
        /// part holding it: the edges between two parts and the tree cuts inside a part. For each
        /// flapped edge one side gets a flap outline laid out flat on the edge's node line (a
        /// double flap gives both sides one), the other side null: the flap of the dictionary
        /// where it holds one for the edge, otherwise a default flap as SimpleFlap would make
        /// it. Every node gets customFlaps, labels and placeHolders, one entry per tEdge, plus its
        /// own label at the end: flapped edges are labelled with their edge id on both sides,
        /// textOffset inside the face from the edge; other edges get "" and Plane.Unset.
        /// </summary>
        public static void FlapsCustom(List<MGraph> parts, Dictionary<int, Flap> flaps, double textOffset, MGraph oriGraph, Plane location, out HashSet<int> flappedEdges)
        {
            Mesh mesh = oriGraph.baseMesh;
            flappedEdges = new HashSet<int>();
            // Face id -> node of the parts; a face lies in one part only.
            Dictionary<int, MNode> placed = new Dictionary<int, MNode>();
            foreach (MGraph part in parts)
            {
                HashSet<int> folds = new HashSet<int>(part.edges.Select(x => x.meshid));
                foreach (MNode node in part.nodes)
                {
                    placed[node.meshid] = node;
                    node.customFlaps = node.tEdges.Select(x => (List<Curve>)null).ToList();
                    foreach (int t in node.tEdges)
                    {
                        // Naked edges are not in the original graph; the callers cut them anyway.
                        if (oriGraph.edgeDict.ContainsKey(t) && !folds.Contains(t))
                        {
                            flappedEdges.Add(t);
                        }
                    }
                }
            }

            foreach (int t in flappedEdges.OrderBy(x => x))
            {
                Flap flap;
                if (flaps == null || !flaps.TryGetValue(t, out flap))
                {
                    flap = DefaultFlap(mesh, t);
                }
                int[] faces = mesh.TopologyEdges.GetConnectedFaces(t);
                // Side A hangs from the face the flap points away from, side B from the other one.
                int sideA = HangingFace(mesh, faces, flap);
                int sideB = faces[0] == sideA ? faces[1] : faces[0];
                PlaceFlap(mesh, placed, sideA, t, flap.From, flap.To, flap.DirA, flap.GeoA);
                if (flap.IsDouble)
                {
                    PlaceFlap(mesh, placed, sideB, t, flap.From, flap.To, flap.DirB, flap.GeoB);
                }
            }

            Vector3d zAxis = location.ZAxis;
            foreach (MNode node in placed.Values)
            {
                node.labels = new List<string>();
                node.placeHolders = new List<Plane>();
                for (int j = 0; j < node.tEdges.Count; j++)
                {
                    if (!flappedEdges.Contains(node.tEdges[j]))
                    {
                        node.labels.Add("");
                        node.placeHolders.Add(Plane.Unset);
                        continue;
                    }
                    Curve line = node.nodeLines[j];
                    Point3d mid = line.PointAtNormalizedLength(0.5);
                    Vector3d inward = Inward(node, line.PointAtStart, line.PointAtEnd);
                    node.labels.Add("E" + node.tEdges[j]);
                    node.placeHolders.Add(TextPlane(mid + inward * textOffset, line.PointAtEnd - line.PointAtStart, inward, zAxis));
                }
                // The node's own label sits on its face centre, along its first side.
                Curve first = node.nodeLines[0];
                node.NodePlane = TextPlane(FlatCentre(node), first.PointAtEnd - first.PointAtStart, Inward(node, first.PointAtStart, first.PointAtEnd), zAxis);
                node.labels.Add("F" + node.meshid);
                node.placeHolders.Add(node.NodePlane);
            }
        }

        /// <summary>
        /// Joins the outline curves of a flat part into closed curves and unites, again and again,
        /// the closed curves that cross or share a stretch until none does. Curves lying inside
        /// others without touching them (holes) stay on their own.
        /// </summary>
        public static List<Curve> ItterativeUnion(List<Curve> curves)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> joined = Curve.JoinCurves(curves, tol).ToList();
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < joined.Count && !merged; i++)
                {
                    for (int j = i + 1; j < joined.Count && !merged; j++)
                    {
                        if (!joined[i].IsClosed || !joined[j].IsClosed) continue;
                        if (Intersection.CurveCurve(joined[i], joined[j], tol, tol).Count == 0) continue;
                        // Curves that only touch at points give two regions and are left apart.
                        Curve[] union = Curve.CreateBooleanUnion(new List<Curve> { joined[i], joined[j] }, tol);
                        if (union != null && union.Length == 1)
                        {
                            joined[i] = union[0];
                            joined.RemoveAt(j);
                            merged = true;
                        }
                    }
                }
            }
            return joined;
        }

        /// <summary>
        /// The pieces of the flap curves that lie outside the regions bounded by the closed
        /// cutters, worked out in plane. A point counts as inside when an odd number of cutters
        /// hold it, so a curve inside another bounds a hole. Pieces on a cutter are dropped, and
        /// the kept pieces of one flap curve are joined again where they meet.
        /// </summary>
        public static List<Curve> CurveCut(List<Curve> flapCurves, List<Curve> cutters, Plane plane)
        {
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            List<Curve> result = new List<Curve>();
            foreach (Curve flapCurve in flapCurves)
            {
                List<Curve> pieces = new List<Curve> { flapCurve };
                foreach (Curve cutter in cutters)
                {
                    List<Curve> next = new List<Curve>();
                    foreach (Curve piece in pieces)
                    {
                        Curve[] split = piece.Split(cutter, tol, Math.PI / 180);
                        if (split == null || split.Length == 0)
                        {
                            next.Add(piece);
                        }
                        else
                        {
                            next.AddRange(split);
                        }
                    }
                    pieces = next;
                }

                List<Curve> outside = new List<Curve>();
                foreach (Curve piece in pieces)
                {
                    Point3d mid = piece.PointAtNormalizedLength(0.5);
                    int inside = 0;
                    bool onCutter = false;
                    foreach (Curve cutter in cutters)
                    {
                        PointContainment pc = cutter.Contains(mid, plane, tol);
                        if (pc == PointContainment.Inside) inside++;
                        if (pc == PointContainment.Coincident) onCutter = true;
                    }
                    if (inside % 2 == 0 && !onCutter)
                    {
                        outside.Add(piece);
                    }
                }
                result.AddRange(Curve.JoinCurves(outside, tol));
            }
            return result;
        }

        /// <summary>
        /// The flap SimpleFlap would make on the edge, single-sided: one fifth of the edge length
        /// wide, its far corners moved in by as much, pointing along the mean of the face normals.
        /// </summary>
        private static Flap DefaultFlap(Mesh mesh, int t)
        {
            Line ln = mesh.TopologyEdges.EdgeLine(t);
            Vector3d avV = new Vector3d(0, 0, 0);
            int[] faces = mesh.TopologyEdges.GetConnectedFaces(t);
            foreach (int face in faces)
            {
                avV += mesh.FaceNormals[face];
            }
            avV /= faces.Length;
            double width = ln.Length / 5;
            return new Flap(ln.From, ln.To, avV, new List<Curve> { BuildFlap(ln, width, width, avV) }, t);
        }

        /// <summary>
        /// The face that side A of the flap hangs from: the one of the edge's two faces that the
        /// flap points away from (the other one is where it folds onto). The direction is
        /// DirA, or where that leans to neither face the way the geometry reaches across the edge;
        /// when neither tells, the first face of the edge.
        /// </summary>
        private static int HangingFace(Mesh mesh, int[] faces, Flap flap)
        {
            Vector3d along = flap.To - flap.From;
            along.Unitize();
            Vector3d u0 = FaceInward(mesh, faces[0], flap.From, along);
            Vector3d u1 = FaceInward(mesh, faces[1], flap.From, along);
            foreach (Vector3d dir in new[] { Across(flap.DirA, along), GeometrySide(flap.GeoA, flap.From, along) })
            {
                double lean = dir * u0 - dir * u1;
                if (Math.Abs(lean) > 1e-6)
                {
                    return lean < 0 ? faces[0] : faces[1];
                }
            }
            return faces[0];
        }

        /// <summary>
        /// Lays the geometry of one flap side onto the node of the face, if that face is in a
        /// part: the geometry's frame (edge start, along the edge, across to where the geometry
        /// reaches) goes onto the flat edge (the same end, along it, out of the face) and the
        /// geometry is flattened into the layout. Empty geometry leaves the side null.
        /// </summary>
        private static void PlaceFlap(Mesh mesh, Dictionary<int, MNode> placed, int face, int t, Point3d from, Point3d to, Vector3d dir, List<Curve> geo)
        {
            MNode node;
            if (!placed.TryGetValue(face, out node) || geo == null || geo.Count == 0) return;
            int j = node.tEdges.IndexOf(t);

            Point3d flatFrom, flatTo;
            FlatEnds(mesh, node, j, out flatFrom, out flatTo);
            Line edge = mesh.TopologyEdges.EdgeLine(t);
            // The flap's own ends may run the other way round than the mesh edge.
            if (from.DistanceTo(edge.From) > from.DistanceTo(edge.To))
            {
                Point3d swap = flatFrom;
                flatFrom = flatTo;
                flatTo = swap;
            }

            Vector3d along = to - from;
            along.Unitize();
            Vector3d across = GeometrySide(geo, from, along);
            if (across.Length == 0) across = Across(dir, along);
            if (across.Length == 0) across = FaceInward(mesh, face, from, along) * -1;
            Vector3d outward = Inward(node, flatFrom, flatTo) * -1;

            Plane geoPlane = new Plane(from, along, across);
            Plane flatPlane = new Plane(flatFrom, flatTo - flatFrom, outward);
            Transform xform = Transform.PlanarProjection(flatPlane) * Transform.PlaneToPlane(geoPlane, flatPlane);
            List<Curve> laid = new List<Curve>();
            foreach (Curve c in geo)
            {
                Curve copy = c.DuplicateCurve();
                copy.Transform(xform);
                laid.Add(copy);
            }
            node.customFlaps[j] = laid;
        }

        /// <summary>
        /// The ends of the flat node line j in the order of the mesh edge's From and To, found by
        /// the end it shares with another side of the face, in 3D and flat alike.
        /// </summary>
        private static void FlatEnds(Mesh mesh, MNode node, int j, out Point3d flatFrom, out Point3d flatTo)
        {
            Line edge = mesh.TopologyEdges.EdgeLine(node.tEdges[j]);
            Curve line = node.nodeLines[j];
            flatFrom = line.PointAtStart;
            flatTo = line.PointAtEnd;
            double tol = edge.Length * 1e-6;
            for (int k = 0; k < node.tEdges.Count; k++)
            {
                if (k == j) continue;
                Line other = mesh.TopologyEdges.EdgeLine(node.tEdges[k]);
                double gapFrom = EndGap(edge.From, other.From, other.To);
                double gapTo = EndGap(edge.To, other.From, other.To);
                if (Math.Min(gapFrom, gapTo) > tol || Math.Abs(gapFrom - gapTo) <= tol) continue;

                Curve otherLine = node.nodeLines[k];
                bool endShared = EndGap(line.PointAtEnd, otherLine.PointAtStart, otherLine.PointAtEnd) < EndGap(line.PointAtStart, otherLine.PointAtStart, otherLine.PointAtEnd);
                Point3d shared = endShared ? line.PointAtEnd : line.PointAtStart;
                Point3d free = endShared ? line.PointAtStart : line.PointAtEnd;
                flatFrom = gapFrom < gapTo ? shared : free;
                flatTo = gapFrom < gapTo ? free : shared;
                return;
            }
        }

        private static double EndGap(Point3d p, Point3d a, Point3d b)
        {
            return Math.Min(p.DistanceTo(a), p.DistanceTo(b));
        }

        /// <summary>
        /// Unit vector across the edge from its start towards the centre of the face.
        /// </summary>
        private static Vector3d FaceInward(Mesh mesh, int face, Point3d from, Vector3d along)
        {
            return Across(mesh.Faces.GetFaceCenter(face) - from, along);
        }

        /// <summary>
        /// Unit vector, in the flat layout, across the node line from a to b towards the node's
        /// face centre.
        /// </summary>
        private static Vector3d Inward(MNode node, Point3d a, Point3d b)
        {
            Vector3d along = b - a;
            along.Unitize();
            return Across(FlatCentre(node) - a, along);
        }

        /// <summary>
        /// Mean of the corners of the node's flat face.
        /// </summary>
        private static Point3d FlatCentre(MNode node)
        {
            Point3d sum = new Point3d(0, 0, 0);
            foreach (Curve line in node.nodeLines)
            {
                sum += line.PointAtStart + line.PointAtEnd;
            }
            return sum / (2 * node.nodeLines.Count);
        }

        /// <summary>
        /// The unit part of v across the unit direction along; zero when v runs along it.
        /// </summary>
        private static Vector3d Across(Vector3d v, Vector3d along)
        {
            Vector3d across = v - along * (v * along);
            if (across.Length <= 1e-9 * Math.Max(1, v.Length)) return Vector3d.Zero;
            across.Unitize();
            return across;
        }

        /// <summary>
        /// Unit direction across the edge line to the point of the geometry farthest from it;
        /// zero when the geometry lies on the line.
        /// </summary>
        private static Vector3d GeometrySide(List<Curve> geo, Point3d from, Vector3d along)
        {
            Vector3d best = Vector3d.Zero;
            if (geo == null) return best;
            foreach (Curve c in geo)
            {
                for (int k = 0; k <= 16; k++)
                {
                    Vector3d v = c.PointAtNormalizedLength(k / 16.0) - from;
                    v = v - along * (v * along);
                    if (v.Length > best.Length) best = v;
                }
            }
            return Across(best, along);
        }

        /// <summary>
        /// Text plane at origin with its y-axis towards up (in the layout) and its x-axis along
        /// the side, turned so that the text reads from the layout plane's normal side.
        /// </summary>
        private static Plane TextPlane(Point3d origin, Vector3d side, Vector3d up, Vector3d normal)
        {
            if (Vector3d.CrossProduct(side, up) * normal < 0) side = side * -1;
            return new Plane(origin, side, up);
        }
    }
}
