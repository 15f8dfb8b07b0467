// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry.Mesh), written from Ivy's callers.
// Vertices, faces, normals, colours and the topology (coincident vertices joined, edges with
// their faces) are real; the topology is rebuilt lazily after any change to vertices or faces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>A triangle (C == D) or quad of vertex indices.</summary>
    [Serializable]
    public struct MeshFace
    {
        private int m_a, m_b, m_c, m_d;

        public MeshFace(int a, int b, int c) { m_a = a; m_b = b; m_c = c; m_d = c; }
        public MeshFace(int a, int b, int c, int d) { m_a = a; m_b = b; m_c = c; m_d = d; }

        public int A { get { return m_a; } }
        public int B { get { return m_b; } }
        public int C { get { return m_c; } }
        public int D { get { return m_d; } }

        public bool IsQuad { get { return m_c != m_d; } }

        // The face's corners in order: 3 for a triangle, 4 for a quad.
        internal int[] Corners { get { return IsQuad ? new[] { m_a, m_b, m_c, m_d } : new[] { m_a, m_b, m_c }; } }

        internal MeshFace Flipped { get { return IsQuad ? new MeshFace(m_a, m_d, m_c, m_b) : new MeshFace(m_a, m_c, m_b); } }
    }

    [Serializable]
    public class Mesh : GeometryBase
    {
        internal List<Point3f> m_vertices = new List<Point3f>();
        internal List<MeshFace> m_faces = new List<MeshFace>();
        internal List<Vector3f> m_faceNormals = new List<Vector3f>();
        internal List<Vector3f> m_normals = new List<Vector3f>();
        internal List<Color> m_colors = new List<Color>();

        [NonSerialized] private MeshTopology m_topology;
        [NonSerialized] private MeshVertexList m_vertexList;
        [NonSerialized] private MeshFaceList m_faceList;
        [NonSerialized] private MeshFaceNormalList m_faceNormalList;
        [NonSerialized] private MeshVertexNormalList m_normalList;
        [NonSerialized] private MeshVertexColorList m_colorList;
        [NonSerialized] private MeshTopologyVertexList m_topologyVertexList;
        [NonSerialized] private MeshTopologyEdgeList m_topologyEdgeList;

        public Mesh() { }

        public MeshVertexList Vertices { get { return m_vertexList ?? (m_vertexList = new MeshVertexList(this)); } }
        public MeshFaceList Faces { get { return m_faceList ?? (m_faceList = new MeshFaceList(this)); } }
        public MeshFaceNormalList FaceNormals { get { return m_faceNormalList ?? (m_faceNormalList = new MeshFaceNormalList(this)); } }
        public MeshVertexNormalList Normals { get { return m_normalList ?? (m_normalList = new MeshVertexNormalList(this)); } }
        public MeshVertexColorList VertexColors { get { return m_colorList ?? (m_colorList = new MeshVertexColorList(this)); } }
        public MeshTopologyVertexList TopologyVertices { get { return m_topologyVertexList ?? (m_topologyVertexList = new MeshTopologyVertexList(this)); } }
        public MeshTopologyEdgeList TopologyEdges { get { return m_topologyEdgeList ?? (m_topologyEdgeList = new MeshTopologyEdgeList(this)); } }

        // Called on every change of vertices or faces.
        internal void Changed()
        {
            m_topology = null;
        }

        internal MeshTopology Topology
        {
            get { return m_topology ?? (m_topology = new MeshTopology(this)); }
        }

        /// <summary>Pieces connected through shared (topology) vertices.</summary>
        public int DisjointMeshCount
        {
            get
            {
                MeshTopology top = Topology;
                int[] parent = Enumerable.Range(0, top.VertexCount).ToArray();
                Func<int, int> find = x =>
                {
                    while (parent[x] != x)
                    {
                        x = parent[x] = parent[parent[x]];
                    }
                    return x;
                };
                foreach (MeshFace f in m_faces)
                {
                    int[] t = f.Corners.Select(v => top.VertexToTopo[v]).ToArray();
                    for (int i = 1; i < t.Length; i++)
                    {
                        parent[find(t[i])] = find(t[0]);
                    }
                }
                HashSet<int> used = new HashSet<int>(m_faces.SelectMany(f => f.Corners).Select(v => top.VertexToTopo[v]));
                return used.Select(find).Distinct().Count();
            }
        }

        public bool IsValid
        {
            get
            {
                string log;
                return IsValidWithLog(out log);
            }
        }

        /// <summary>
        /// This stub's checks and log text are its own and cover only vertex positions, face
        /// indices, repeated corners and the counts of normals and colours; Rhino's
        /// Mesh.IsValidWithLog runs a longer set of checks, such as texture coordinate counts, and
        /// writes its own wording.
        /// </summary>
        public bool IsValidWithLog(out string log)
        {
            List<string> problems = new List<string>();
            if (m_vertices.Count < 3)
            {
                problems.Add("Mesh has fewer than 3 vertices.");
            }
            if (m_faces.Count < 1)
            {
                problems.Add("Mesh has no faces.");
            }
            for (int i = 0; i < m_vertices.Count; i++)
            {
                Point3f p = m_vertices[i];
                if (float.IsNaN(p.X) || float.IsNaN(p.Y) || float.IsNaN(p.Z) || float.IsInfinity(p.X) || float.IsInfinity(p.Y) || float.IsInfinity(p.Z))
                {
                    problems.Add(string.Format("Vertex {0} is not a valid point.", i));
                }
            }
            for (int i = 0; i < m_faces.Count; i++)
            {
                int[] c = m_faces[i].Corners;
                if (c.Any(v => v < 0 || v >= m_vertices.Count))
                {
                    problems.Add(string.Format("Face {0} refers to a vertex that does not exist.", i));
                }
                else if (c.Distinct().Count() != c.Length)
                {
                    problems.Add(string.Format("Face {0} repeats a vertex.", i));
                }
            }
            if (m_faceNormals.Count != 0 && m_faceNormals.Count != m_faces.Count)
            {
                problems.Add("Face normal count differs from face count.");
            }
            if (m_normals.Count != 0 && m_normals.Count != m_vertices.Count)
            {
                problems.Add("Vertex normal count differs from vertex count.");
            }
            if (m_colors.Count != 0 && m_colors.Count != m_vertices.Count)
            {
                problems.Add("Vertex colour count differs from vertex count.");
            }
            log = problems.Count == 0 ? "Valid mesh." : string.Join(Environment.NewLine, problems);
            return problems.Count == 0;
        }

        public void RebuildNormals()
        {
            FaceNormals.ComputeFaceNormals();
            Normals.ComputeNormals();
        }

        internal Vector3d FaceNormal(int faceIndex)
        {
            MeshFace f = m_faces[faceIndex];
            Point3d a = m_vertices[f.A], b = m_vertices[f.B], c = m_vertices[f.C], d = m_vertices[f.D];
            Vector3d n = f.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
            if (!n.Unitize())
            {
                n = Vector3d.Zero;
            }
            return n;
        }

        public Mesh DuplicateMesh()
        {
            Mesh copy = new Mesh();
            copy.m_vertices = new List<Point3f>(m_vertices);
            copy.m_faces = new List<MeshFace>(m_faces);
            copy.m_faceNormals = new List<Vector3f>(m_faceNormals);
            copy.m_normals = new List<Vector3f>(m_normals);
            copy.m_colors = new List<Color>(m_colors);
            return copy;
        }

        public override GeometryBase Duplicate()
        {
            return DuplicateMesh();
        }

        public BoundingBox GetBoundingBox(bool accurate)
        {
            return new BoundingBox(m_vertices.Select(v => (Point3d)v));
        }

        public BoundingBox GetBoundingBox(Transform xform)
        {
            return new BoundingBox(m_vertices.Select(v => xform.ApplyToPoint(v)));
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < m_vertices.Count; i++)
            {
                m_vertices[i] = Point3f.From(xform.ApplyToPoint(m_vertices[i]));
            }
            Func<Vector3f, Vector3f> turn = n =>
            {
                Vector3d v = xform.ApplyToVector(n);
                v.Unitize();
                return Vector3f.From(v);
            };
            m_faceNormals = m_faceNormals.Select(turn).ToList();
            m_normals = m_normals.Select(turn).ToList();
            Changed();
            return true;
        }

        internal override void MorphPoints(SpaceMorph morph)
        {
            for (int i = 0; i < m_vertices.Count; i++)
            {
                m_vertices[i] = Point3f.From(morph.MorphPoint(m_vertices[i]));
            }
            Changed();
            if (m_faceNormals.Count > 0 || m_normals.Count > 0)
            {
                RebuildNormals();
            }
        }

        /// <summary>Adds the other mesh's vertices and faces; normals and colours are kept when both meshes have them.</summary>
        public void Append(Mesh other)
        {
            if (other == null)
            {
                return;
            }
            int offset = m_vertices.Count;
            bool faceNormals = m_faceNormals.Count == m_faces.Count && other.m_faceNormals.Count == other.m_faces.Count;
            bool normals = m_normals.Count == m_vertices.Count && other.m_normals.Count == other.m_vertices.Count;
            bool colors = m_colors.Count == m_vertices.Count && other.m_colors.Count == other.m_vertices.Count;
            m_vertices.AddRange(other.m_vertices);
            m_faces.AddRange(other.m_faces.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
            if (faceNormals) m_faceNormals.AddRange(other.m_faceNormals); else m_faceNormals.Clear();
            if (normals) m_normals.AddRange(other.m_normals); else m_normals.Clear();
            if (colors) m_colors.AddRange(other.m_colors); else m_colors.Clear();
            Changed();
        }

        /// <summary>
        /// Joins coincident vertices whose vertex normals differ by less than the angle (all of
        /// them for an angle of pi or more); faces keep their count and order.
        /// </summary>
        public void Weld(double angleToleranceRadians)
        {
            // Unlike Rhino, whose Weld compares the normals of faces across a shared edge and can
            // also split vertices apart by adding new ones, this stub only ever joins vertices at
            // the same position. It compares their averaged vertex normals, so the vertex count
            // can only stay the same or shrink.
            bool hadNormals = m_normals.Count > 0;
            List<Vector3d> vertexNormals = null;
            if (angleToleranceRadians < Math.PI)
            {
                vertexNormals = ComputeVertexNormals();
            }
            int[] map = new int[m_vertices.Count];
            Dictionary<Point3f, List<int>> groups = new Dictionary<Point3f, List<int>>();
            for (int i = 0; i < m_vertices.Count; i++)
            {
                map[i] = i;
                List<int> reps;
                if (!groups.TryGetValue(m_vertices[i], out reps))
                {
                    groups[m_vertices[i]] = reps = new List<int>();
                }
                foreach (int r in reps)
                {
                    if (vertexNormals == null || AngleBetween(vertexNormals[r], vertexNormals[i]) <= angleToleranceRadians)
                    {
                        map[i] = r;
                        break;
                    }
                }
                if (map[i] == i)
                {
                    reps.Add(i);
                }
            }
            MergeVertices(map);
            if (hadNormals)
            {
                Normals.ComputeNormals();
            }
        }

        private static double AngleBetween(Vector3d a, Vector3d b)
        {
            if (a.IsZero || b.IsZero)
            {
                return 0;
            }
            return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / (a.Length * b.Length))));
        }

        // Redirects faces to map[v] and removes the vertices that were mapped away (first index of each cluster kept).
        internal void MergeVertices(int[] map)
        {
            bool[] keep = new bool[m_vertices.Count];
            for (int i = 0; i < map.Length; i++)
            {
                keep[i] = map[i] == i;
            }
            for (int f = 0; f < m_faces.Count; f++)
            {
                MeshFace face = m_faces[f];
                m_faces[f] = new MeshFace(map[face.A], map[face.B], map[face.C], map[face.D]);
            }
            RemoveVertices(keep);
        }

        // Drops the vertices not kept (with their normals and colours) and renumbers the faces.
        private void RemoveVertices(bool[] keep)
        {
            int[] newIndex = new int[m_vertices.Count];
            int next = 0;
            for (int i = 0; i < keep.Length; i++)
            {
                newIndex[i] = keep[i] ? next++ : -1;
            }
            bool normals = m_normals.Count == m_vertices.Count;
            bool colors = m_colors.Count == m_vertices.Count;
            m_vertices = m_vertices.Where((v, i) => keep[i]).ToList();
            if (normals) m_normals = m_normals.Where((v, i) => keep[i]).ToList();
            if (colors) m_colors = m_colors.Where((v, i) => keep[i]).ToList();
            for (int f = 0; f < m_faces.Count; f++)
            {
                MeshFace face = m_faces[f];
                m_faces[f] = new MeshFace(newIndex[face.A], newIndex[face.B], newIndex[face.C], newIndex[face.D]);
            }
            Changed();
        }

        /// <summary>Removes vertices no face refers to.</summary>
        public bool Compact()
        {
            bool[] keep = new bool[m_vertices.Count];
            foreach (MeshFace f in m_faces)
            {
                foreach (int v in f.Corners)
                {
                    if (v >= 0 && v < keep.Length)
                    {
                        keep[v] = true;
                    }
                }
            }
            if (keep.Any(k => !k))
            {
                RemoveVertices(keep);
            }
            if (m_faceNormals.Count > m_faces.Count)
            {
                m_faceNormals.RemoveRange(m_faces.Count, m_faceNormals.Count - m_faces.Count);
            }
            return true;
        }

        /// <summary>
        /// Makes the face windings agree across every edge shared by two faces, piece by piece,
        /// keeping the lowest face of each piece. Returns the number of faces flipped.
        /// </summary>
        public int UnifyNormals()
        {
            MeshTopology top = Topology;
            bool[] visited = new bool[m_faces.Count];
            int flipped = 0;
            for (int start = 0; start < m_faces.Count; start++)
            {
                if (visited[start])
                {
                    continue;
                }
                visited[start] = true;
                Queue<int> queue = new Queue<int>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    foreach (int e in top.FaceEdges[f])
                    {
                        if (e < 0 || top.EdgeFaces[e].Count != 2)
                        {
                            continue;
                        }
                        int g = top.EdgeFaces[e][0] == f ? top.EdgeFaces[e][1] : top.EdgeFaces[e][0];
                        if (visited[g] || g == f)
                        {
                            continue;
                        }
                        IndexPair ends = top.EdgeVertices[e];
                        if (top.RunsForward(f, ends) == top.RunsForward(g, ends))
                        {
                            m_faces[g] = m_faces[g].Flipped;
                            if (m_faceNormals.Count == m_faces.Count)
                            {
                                Vector3f n = m_faceNormals[g];
                                m_faceNormals[g] = new Vector3f(-n.X, -n.Y, -n.Z);
                            }
                            flipped++;
                        }
                        visited[g] = true;
                        queue.Enqueue(g);
                    }
                }
            }
            if (flipped > 0)
            {
                Changed();
            }
            return flipped;
        }

        internal List<Vector3d> ComputeVertexNormals()
        {
            List<Vector3d> sums = m_vertices.Select(v => Vector3d.Zero).ToList();
            for (int f = 0; f < m_faces.Count; f++)
            {
                Vector3d n = FaceNormal(f);
                foreach (int v in m_faces[f].Corners)
                {
                    sums[v] = sums[v] + n;
                }
            }
            for (int i = 0; i < sums.Count; i++)
            {
                Vector3d n = sums[i];
                if (!n.Unitize())
                {
                    n = Vector3d.Zero;
                }
                sums[i] = n;
            }
            return sums;
        }

        /// <summary>
        /// The closed outlines of the mesh seen in the plane: every face projected into the plane,
        /// the union of them taken (Clipper2), and each boundary loop (outer or hole) returned as a
        /// closed polyline lying in the plane.
        /// </summary>
        public Polyline[] GetOutlines(Plane plane)
        {
            double tolerance = RhinoDoc.ActiveDoc == null ? 0.001 : RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            double scale = 1000.0 / (tolerance > 0 ? tolerance : 0.001);
            Dictionary<Point64, Point3d> exact = new Dictionary<Point64, Point3d>();
            Paths64 faces = new Paths64();
            foreach (MeshFace f in m_faces)
            {
                Path64 path = Curve.ToPath(f.Corners.Select(v => plane.ClosestPoint(m_vertices[v])), plane, scale, exact);
                if (Clipper.Area(path) == 0)
                {
                    continue;
                }
                if (!Clipper.IsPositive(path))
                {
                    path.Reverse();
                }
                faces.Add(path);
            }
            Clipper64 clipper = new Clipper64();
            clipper.PreserveCollinear = true;
            clipper.AddSubject(faces);
            Paths64 union = new Paths64();
            clipper.Execute(ClipType.Union, FillRule.NonZero, union);
            List<Polyline> outlines = new List<Polyline>();
            foreach (Path64 loop in union)
            {
                if (loop.Count < 3)
                {
                    continue;
                }
                outlines.Add(new Polyline(Curve.FromPath(loop, plane, scale, exact)));
            }
            return outlines.ToArray();
        }
    }

    // Topology of a mesh: vertices at the same position joined, edges between them with their faces.
    internal class MeshTopology
    {
        public readonly int[] VertexToTopo;
        public readonly List<Point3f> TopoPoints = new List<Point3f>();
        public readonly List<IndexPair> EdgeVertices = new List<IndexPair>();
        public readonly List<List<int>> EdgeFaces = new List<List<int>>();
        public readonly int[][] FaceEdges;
        // The faces around each topology vertex, ascending.
        public readonly List<List<int>> VertexFaces = new List<List<int>>();
        private readonly Mesh m_mesh;

        public int VertexCount { get { return TopoPoints.Count; } }

        public MeshTopology(Mesh mesh)
        {
            m_mesh = mesh;
            VertexToTopo = new int[mesh.m_vertices.Count];
            Dictionary<Point3f, int> byPosition = new Dictionary<Point3f, int>();
            for (int i = 0; i < mesh.m_vertices.Count; i++)
            {
                int t;
                if (!byPosition.TryGetValue(mesh.m_vertices[i], out t))
                {
                    t = TopoPoints.Count;
                    byPosition[mesh.m_vertices[i]] = t;
                    TopoPoints.Add(mesh.m_vertices[i]);
                }
                VertexToTopo[i] = t;
            }
            VertexFaces.AddRange(TopoPoints.Select(p => new List<int>()));
            for (int f = 0; f < mesh.m_faces.Count; f++)
            {
                foreach (int t in mesh.m_faces[f].Corners.Select(v => VertexToTopo[v]).Distinct())
                {
                    VertexFaces[t].Add(f);
                }
            }

            Dictionary<long, int> edgeLookup = new Dictionary<long, int>();
            FaceEdges = new int[mesh.m_faces.Count][];
            for (int f = 0; f < mesh.m_faces.Count; f++)
            {
                int[] corners = mesh.m_faces[f].Corners;
                int[] edges = new int[corners.Length];
                for (int k = 0; k < corners.Length; k++)
                {
                    int a = VertexToTopo[corners[k]], b = VertexToTopo[corners[(k + 1) % corners.Length]];
                    if (a == b)
                    {
                        edges[k] = -1;
                        continue;
                    }
                    int lo = Math.Min(a, b), hi = Math.Max(a, b);
                    long key = ((long)lo << 32) | (uint)hi;
                    int e;
                    if (!edgeLookup.TryGetValue(key, out e))
                    {
                        e = EdgeVertices.Count;
                        edgeLookup[key] = e;
                        EdgeVertices.Add(new IndexPair(lo, hi));
                        EdgeFaces.Add(new List<int>());
                    }
                    if (!EdgeFaces[e].Contains(f))
                    {
                        EdgeFaces[e].Add(f);
                    }
                    edges[k] = e;
                }
                FaceEdges[f] = edges;
            }
        }

        // True when face f walks the edge from ends.I to ends.J.
        public bool RunsForward(int f, IndexPair ends)
        {
            int[] corners = m_mesh.m_faces[f].Corners;
            for (int k = 0; k < corners.Length; k++)
            {
                if (VertexToTopo[corners[k]] == ends.I && VertexToTopo[corners[(k + 1) % corners.Length]] == ends.J)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
