using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using Rhino.Geometry.Intersect;
using IvyGrasshopper;

namespace Ivy
{
    /// <summary>
    /// Mesh helpers used by MGraph and the fabrication components. Also the unrolling of tree
    /// graphs and the flaps, labels and cut curves of the flat fabrication layout.
    /// </summary>
    public static class MeshTools
    {
        /// <summary>
        /// Returns a new mesh with the same faces in the same order, coincident vertices combined
        /// so that adjacent faces share topology edges, and the face windings made consistent.
        /// The input mesh is left untouched.
        /// </summary>
        public static Mesh RebuildMesh(Mesh inmesh)
        {
            Mesh mesh = inmesh.DuplicateMesh();
            // Combining keeps the first vertex of each coincident group and its colour, so the
            // vertex colours stay with their vertices.
            mesh.Vertices.CombineIdentical(true, true);
            // Flips face windings where needed, but never reorders or removes faces.
            mesh.UnifyNormals();
            return mesh;
        }

        /// <summary>
        /// True when the mesh has faces and every topology edge joins one or two faces, so that
        /// it can become a graph.
        /// </summary>
        public static bool ManifoldMesh(Mesh mesh)
        {
            if (mesh.Faces.Count == 0) return false;
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                if (mesh.TopologyEdges.GetConnectedFaces(i).Length > 2) return false;
            }
            return true;
        }

        /// <summary>
        /// Appends face faceIndex of source to target as one new face with its own copies of the
        /// vertices, in the same vertex order.
        /// </summary>
        public static void TransferFace(Mesh source, Mesh target, int faceIndex)
        {
            // A missing face would shift every later face of target, so it is an error.
            if (faceIndex < 0 || faceIndex >= source.Faces.Count)
            {
                throw new ArgumentOutOfRangeException("faceIndex", "The face " + faceIndex + " is not in the source mesh");
            }
            List<int> verts = MNode.GetVertex4Face(source, faceIndex);
            int start = target.Vertices.Count;
            foreach (int v in verts)
            {
                target.Vertices.Add(source.Vertices[v]);
            }
            if (verts.Count == 4)
            {
                target.Faces.AddFace(new MeshFace(start, start + 1, start + 2, start + 3));
            }
            else
            {
                target.Faces.AddFace(new MeshFace(start, start + 1, start + 2));
            }
        }

        /// <summary>
        /// Area of a triangle (3 points) or a quad (4 points, split along the 0-2 diagonal).
        /// </summary>
        public static double TriQuadArea(List<Point3d> pts)
        {
            double area = TriangleArea(pts[0], pts[1], pts[2]);
            if (pts.Count > 3)
            {
                area += TriangleArea(pts[0], pts[2], pts[3]);
            }
            return area;
        }

        private static double TriangleArea(Point3d a, Point3d b, Point3d c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double cx = uy * vz - uz * vy;
            double cy = uz * vx - ux * vz;
            double cz = ux * vy - uy * vx;
            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }

        /// <summary>
        /// Moves the listed vertices of the mesh by move, in place. An index listed twice is
        /// moved twice.
        /// </summary>
        public static void MoveVertexes(Mesh mesh, List<int> vertexIndices, Vector3d move)
        {
            Transform xform = Transform.Translation(move);
            foreach (int i in vertexIndices)
            {
                Point3f p = mesh.Vertices[i];
                p.Transform(xform);
                mesh.Vertices[i] = p;
            }
        }

        /// <summary>
        /// Returns a new mesh where every vertex closer than the tolerance to a lower vertex is
        /// replaced in the faces by the lowest vertex of its group. The tolerance is compared with
        /// squared distances. Vertices are neither removed nor renumbered, and the faces keep their
        /// count and order, so recorded vertex and face indices stay valid.
        /// </summary>
        public static Mesh CollapseVertices(Mesh mesh, double tolerance)
        {
            int count = mesh.Vertices.Count;
            int[] keep = new int[count];
            // Only kept vertices go into the grid. The cell size is the plain distance, so any
            // vertex within the tolerance lies in one of the 27 cells around a point.
            double cell = Math.Sqrt(tolerance);
            var grid = new Dictionary<Tuple<long, long, long>, List<int>>();
            for (int i = 0; i < count; i++)
            {
                Point3d p = mesh.Vertices[i];
                long gx = (long)Math.Floor(p.X / cell), gy = (long)Math.Floor(p.Y / cell), gz = (long)Math.Floor(p.Z / cell);
                keep[i] = i;
                for (long x = gx - 1; x <= gx + 1; x++)
                {
                    for (long y = gy - 1; y <= gy + 1; y++)
                    {
                        for (long z = gz - 1; z <= gz + 1; z++)
                        {
                            List<int> inCell;
                            if (!grid.TryGetValue(Tuple.Create(x, y, z), out inCell)) continue;
                            foreach (int j in inCell)
                            {
                                if (j < keep[i] && p.DistanceToSquared(mesh.Vertices[j]) < tolerance)
                                {
                                    keep[i] = j;
                                }
                            }
                        }
                    }
                }
                if (keep[i] == i)
                {
                    var key = Tuple.Create(gx, gy, gz);
                    if (!grid.ContainsKey(key)) grid[key] = new List<int>();
                    grid[key].Add(i);
                }
            }

            Mesh collapsed = new Mesh();
            for (int i = 0; i < count; i++)
            {
                collapsed.Vertices.Add(mesh.Vertices[i]);
            }
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                MeshFace face = mesh.Faces[f];
                // A triangle has C == D, so it stays a triangle.
                collapsed.Faces.AddFace(new MeshFace(keep[face.A], keep[face.B], keep[face.C], keep[face.D]));
            }
            return collapsed;
        }

        /// <summary>
        /// Average of the centre points of the outlines; each centre is the mean of the outline's
        /// corners, counting the closing point of a closed outline once.
        /// </summary>
        public static Point3d AverageCenterPoints(IEnumerable<Polyline> outlines)
        {
            Point3d sum = new Point3d(0, 0, 0);
            int n = 0;
            foreach (Polyline pl in outlines)
            {
                int corners = pl.Count;
                if (corners > 1 && pl[0].DistanceTo(pl[corners - 1]) == 0) corners--;
                Point3d center = new Point3d(0, 0, 0);
                for (int i = 0; i < corners; i++)
                {
                    center += pl[i];
                }
                sum += center / corners;
                n++;
            }
            return sum / n;
        }

        /// <summary>
        /// Open flap outline from ln.From to ln.To. The flap lies in the plane of the edge and the
        /// side vector and reaches width away from the edge towards the side vector. Its far
        /// corners are moved bevel along the edge towards each other (a negative bevel moves them
        /// apart).
        /// </summary>
        public static Curve BuildFlap(Line ln, double width, double bevel, Vector3d direction)
        {
            Vector3d along = new Vector3d(ln.To.X - ln.From.X, ln.To.Y - ln.From.Y, ln.To.Z - ln.From.Z);
            along.Unitize();
            // Only the part of the side vector across the edge sets the flap direction.
            double dot = direction.X * along.X + direction.Y * along.Y + direction.Z * along.Z;
            Vector3d across = direction + along * -dot;
            across.Unitize();

            Point3d a = ln.From;
            a.Transform(Transform.Translation(across * width + along * bevel));
            Point3d b = ln.To;
            b.Transform(Transform.Translation(across * width + along * -bevel));
            return new PolylineCurve(new List<Point3d> { ln.From, a, b, ln.To });
        }

        #region unroll

        /// <summary>
        /// Lays the faces of a tree graph flat into plane. The root face is moved rigidly onto the
        /// plane (its centre on the plane's origin, its first side along the plane's X axis, its
        /// normal along the plane's normal); every other face is turned about the edge it shares
        /// with its parent into its parent's plane, composed from the root. The result has one face
        /// per node, root first, each in its original vertex order; a face shares the vertices of
        /// the edge joining it to its parent and has its own copies of the others, so faces of
        /// different branches may overlap. oldnodes[k] is the node (original face) of flat face k,
        /// contoursList[k] the node's inNode curves moved with the face.
        /// </summary>
        public static Mesh UnrollTree(MGraph graph, Plane plane, int rootFace, out List<int> oldnodes, out List<List<Curve>> contoursList)
        {
            Mesh mesh = graph.baseMesh;
            List<Point3d> rootPts = graph.nodes.Single(x => x.meshid == rootFace).GetPoints4Node(mesh);
            Vector3d normal = FaceFitNormal(mesh, rootFace);
            Vector3d xDir = rootPts[1] - rootPts[0];
            // The first side is laid across the normal, which only matters for a non-planar root.
            xDir = xDir - normal * (xDir * normal);
            Plane rootPlane = new Plane(mesh.Faces.GetFaceCenter(rootFace), xDir, Vector3d.CrossProduct(normal, xDir));
            // The projection only takes out what a non-planar face sticks out of the plane.
            Transform toPlane = Transform.PlanarProjection(plane) * Transform.PlaneToPlane(rootPlane, plane);
            // Every hinge unfolds completely, whatever the nodes' root distances are.
            return FoldTree(graph, rootFace, 1.0, int.MinValue, toPlane, out oldnodes, out contoursList);
        }

        /// <summary>
        /// Unfolds a tree graph partly, in place in 3D: the root face stays where it is and every
        /// hinge is turned by coef times the angle that would lay the child into its parent's plane
        /// (0 = the original shape, 1 = flat on the root face's plane), composed from the root.
        /// Hinges into faces whose rootDist is below rootDistance are not turned, so those faces
        /// keep their places. The outputs are laid out as in UnrollTree.
        /// </summary>
        public static Mesh UnrollTree_Viz(MGraph graph, int rootFace, double coef, int rootDistance, out List<int> faceCorrespondence, out List<List<Curve>> inNodeCurves)
        {
            return FoldTree(graph, rootFace, coef, rootDistance, Transform.Identity, out faceCorrespondence, out inNodeCurves);
        }

        /// <summary>
        /// Walks the tree breadth-first from rootFace; each face gets its parent's transform times
        /// the turn of their shared edge by coef times the full unfold angle (no turn when the
        /// face's rootDist is below rootDistance), and rootXform is applied last to every face.
        /// </summary>
        private static Mesh FoldTree(MGraph graph, int rootFace, double coef, int rootDistance, Transform rootXform, out List<int> faceIds, out List<List<Curve>> curves)
        {
            Mesh mesh = graph.baseMesh;
            Mesh folded = new Mesh();
            faceIds = new List<int>();
            curves = new List<List<Curve>>();

            List<MNode> order = new List<MNode> { graph.nodes.Single(x => x.meshid == rootFace) };
            List<int> parentOf = new List<int> { -1 };
            List<MEdge> hingeOf = new List<MEdge> { null };
            List<Transform> xforms = new List<Transform> { rootXform };
            // Topology vertex of the base mesh -> vertex of the folded mesh, per face in order.
            List<Dictionary<int, int>> vertexMaps = new List<Dictionary<int, int>>();
            HashSet<int> reached = new HashSet<int> { rootFace };

            for (int k = 0; k < order.Count; k++)
            {
                MNode node = order[k];
                Transform xform = xforms[k];
                int[] hingeVerts = new int[0];
                if (k > 0)
                {
                    IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(hingeOf[k].meshid);
                    hingeVerts = new int[] { pair.I, pair.J };
                }

                // The face keeps its vertex order; the two ends of its hinge are its parent's
                // vertices, the other corners are its own.
                Dictionary<int, int> map = new Dictionary<int, int>();
                List<int> corners = new List<int>();
                foreach (int v in MNode.GetVertex4Face(mesh, node.meshid))
                {
                    int tv = mesh.TopologyVertices.TopologyVertexIndex(v);
                    int index;
                    if (!(hingeVerts.Contains(tv) && vertexMaps[parentOf[k]].TryGetValue(tv, out index)))
                    {
                        Point3d p = mesh.Vertices[v];
                        p.Transform(xform);
                        index = folded.Vertices.Count;
                        folded.Vertices.Add(p);
                    }
                    map[tv] = index;
                    corners.Add(index);
                }
                vertexMaps.Add(map);
                if (corners.Count == 4)
                {
                    folded.Faces.AddFace(new MeshFace(corners[0], corners[1], corners[2], corners[3]));
                }
                else
                {
                    folded.Faces.AddFace(new MeshFace(corners[0], corners[1], corners[2]));
                }
                faceIds.Add(node.meshid);

                List<Curve> moved = new List<Curve>();
                if (node.inNode != null)
                {
                    foreach (Curve c in node.inNode)
                    {
                        Curve copy = c.DuplicateCurve();
                        copy.Transform(xform);
                        moved.Add(copy);
                    }
                }
                curves.Add(moved);

                for (int i = 0; i < node.edges.Count; i++)
                {
                    MNode child = node.neighbors[i];
                    if (!reached.Add(child.meshid)) continue;
                    MEdge edge = node.edges[i];
                    Transform childXform = xform;
                    if (child.rootDist >= rootDistance)
                    {
                        Line hinge = mesh.TopologyEdges.EdgeLine(edge.meshid);
                        Vector3d axis = hinge.To - hinge.From;
                        axis.Unitize();
                        // Turning the child's normal onto its parent's about the shared edge lays
                        // the child into its parent's plane, on the other side of the edge. The
                        // shorter way round is the unfolding one.
                        double angle = Vector3d.VectorAngle(FaceFitNormal(mesh, child.meshid), FaceFitNormal(mesh, node.meshid), new Plane(hinge.From, axis));
                        if (angle > Math.PI) angle -= 2 * Math.PI;
                        childXform = xform * Transform.Rotation(coef * angle, axis, hinge.From);
                    }
                    order.Add(child);
                    parentOf.Add(k);
                    hingeOf.Add(edge);
                    xforms.Add(childXform);
                }
            }
            return folded;
        }

        /// <summary>
        /// Unit normal of the face's best-fit plane, turned to the side of the face's own normal.
        /// </summary>
        private static Vector3d FaceFitNormal(Mesh mesh, int face)
        {
            Vector3d faceNormal = new Vector3d(mesh.FaceNormals[face]);
            Plane fit;
            double deviation;
            if (Plane.FitPlaneToPoints(MNode.GetVertex4Face(mesh, face).Select(x => (Point3d)mesh.Vertices[x]), out fit, out deviation) != PlaneFitResult.Success)
            {
                faceNormal.Unitize();
                return faceNormal;
            }
            Vector3d normal = fit.ZAxis;
            normal.Unitize();
            if (normal * faceNormal < 0)
            {
                normal = -normal;
            }
            return normal;
        }

        #endregion

        #region flaps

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
            Vector3d meanNormal = new Vector3d(0, 0, 0);
            int[] faces = mesh.TopologyEdges.GetConnectedFaces(t);
            foreach (int face in faces)
            {
                meanNormal += mesh.FaceNormals[face];
            }
            meanNormal /= faces.Length;
            double width = ln.Length / 5;
            return new Flap(ln.From, ln.To, meanNormal, new List<Curve> { BuildFlap(ln, width, width, meanNormal) }, t);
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

        #endregion
    }
}
