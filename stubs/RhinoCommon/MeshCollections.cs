// Stand-in for Rhino's library RhinoCommon (Rhino.Geometry.Collections), written from Ivy's
// callers: the mesh's vertex, face, normal, colour and topology lists, each a view on its mesh.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        private readonly Mesh m_mesh;

        internal MeshVertexList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_vertices.Count; } }

        public Point3f this[int index]
        {
            get { return m_mesh.m_vertices[index]; }
            set
            {
                m_mesh.m_vertices[index] = value;
                m_mesh.Changed();
            }
        }

        public int Add(Point3d vertex)
        {
            m_mesh.m_vertices.Add(Point3f.From(vertex));
            m_mesh.Changed();
            return m_mesh.m_vertices.Count - 1;
        }

        public void AddVertices(IEnumerable<Point3d> vertices)
        {
            m_mesh.m_vertices.AddRange(vertices.Select(Point3f.From));
            m_mesh.Changed();
        }

        /// <summary>
        /// Joins vertices at the same position (and, unless ignored, with the same normal and
        /// colour), keeping the first of each; true when vertices were removed.
        /// </summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            bool normals = !ignoreNormals && m_mesh.m_normals.Count == Count;
            bool colors = !ignoreAdditional && m_mesh.m_colors.Count == Count;
            Dictionary<Tuple<Point3f, Vector3d, int>, int> first = new Dictionary<Tuple<Point3f, Vector3d, int>, int>();
            int[] map = new int[Count];
            for (int i = 0; i < Count; i++)
            {
                Tuple<Point3f, Vector3d, int> key = Tuple.Create(m_mesh.m_vertices[i],
                    normals ? (Vector3d)m_mesh.m_normals[i] : Vector3d.Zero,
                    colors ? m_mesh.m_colors[i].ToArgb() : 0);
                int rep;
                if (!first.TryGetValue(key, out rep))
                {
                    first[key] = rep = i;
                }
                map[i] = rep;
            }
            if (first.Count == Count)
            {
                return false;
            }
            m_mesh.MergeVertices(map);
            return true;
        }

        /// <summary>The faces that use this vertex or a vertex at the same position, ascending.</summary>
        public int[] GetVertexFaces(int vertexIndex)
        {
            MeshTopology top = m_mesh.Topology;
            return top.VertexFaces[top.VertexToTopo[vertexIndex]].ToArray();
        }
    }

    public class MeshFaceList
    {
        private readonly Mesh m_mesh;

        internal MeshFaceList(Mesh mesh) { m_mesh = mesh; }

        /// <summary>Setting a larger count adds empty faces (0,0,0,0); a smaller one drops faces from the end.</summary>
        public int Count
        {
            get { return m_mesh.m_faces.Count; }
            set
            {
                List<MeshFace> faces = m_mesh.m_faces;
                if (value < faces.Count)
                {
                    faces.RemoveRange(value, faces.Count - value);
                    if (m_mesh.m_faceNormals.Count > value)
                    {
                        m_mesh.m_faceNormals.RemoveRange(value, m_mesh.m_faceNormals.Count - value);
                    }
                }
                while (faces.Count < value)
                {
                    faces.Add(new MeshFace(0, 0, 0, 0));
                }
                m_mesh.Changed();
            }
        }

        public int QuadCount { get { return m_mesh.m_faces.Count(f => f.IsQuad); } }

        public MeshFace this[int index] { get { return m_mesh.m_faces[index]; } }

        public int AddFace(MeshFace face)
        {
            m_mesh.m_faces.Add(face);
            m_mesh.Changed();
            return m_mesh.m_faces.Count - 1;
        }

        public int AddFace(int vertex1, int vertex2, int vertex3)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3));
        }

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            return AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
        }

        /// <summary>Removes the faces (and their face normals), then the vertices left unused; returns the number removed.</summary>
        public int DeleteFaces(IEnumerable<int> faceIndexes)
        {
            HashSet<int> remove = new HashSet<int>(faceIndexes.Where(i => i >= 0 && i < Count));
            if (remove.Count == 0)
            {
                return 0;
            }
            bool normals = m_mesh.m_faceNormals.Count == Count;
            m_mesh.m_faces = m_mesh.m_faces.Where((f, i) => !remove.Contains(i)).ToList();
            if (normals)
            {
                m_mesh.m_faceNormals = m_mesh.m_faceNormals.Where((f, i) => !remove.Contains(i)).ToList();
            }
            m_mesh.Changed();
            m_mesh.Compact();
            return remove.Count;
        }

        /// <summary>The average of the face's 3 or 4 corners.</summary>
        public Point3d GetFaceCenter(int faceIndex)
        {
            int[] corners = m_mesh.m_faces[faceIndex].Corners;
            Point3d sum = new Point3d(0, 0, 0);
            foreach (int v in corners)
            {
                sum += m_mesh.m_vertices[v];
            }
            return sum / corners.Length;
        }
    }

    public class MeshFaceNormalList
    {
        private readonly Mesh m_mesh;

        internal MeshFaceNormalList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_faceNormals.Count; } }

        public Vector3f this[int index] { get { return m_mesh.m_faceNormals[index]; } }

        /// <summary>One unit normal per face: (B-A)x(C-A) for a triangle, (C-A)x(D-B) for a quad.</summary>
        public bool ComputeFaceNormals()
        {
            m_mesh.m_faceNormals = Enumerable.Range(0, m_mesh.m_faces.Count).Select(f => Vector3f.From(m_mesh.FaceNormal(f))).ToList();
            return true;
        }

    }

    public class MeshVertexNormalList
    {
        private readonly Mesh m_mesh;

        internal MeshVertexNormalList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_normals.Count; } }

        /// <summary>Each vertex's normal: the unitized sum of the normals of the faces using it.</summary>
        public bool ComputeNormals()
        {
            if (m_mesh.m_faceNormals.Count != m_mesh.m_faces.Count)
            {
                m_mesh.FaceNormals.ComputeFaceNormals();
            }
            m_mesh.m_normals = m_mesh.ComputeVertexNormals().Select(Vector3f.From).ToList();
            return true;
        }

    }

    public class MeshVertexColorList
    {
        private readonly Mesh m_mesh;

        internal MeshVertexColorList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.m_colors.Count; } }

        public Color this[int index] { get { return m_mesh.m_colors[index]; } }

        public int Add(Color color)
        {
            m_mesh.m_colors.Add(color);
            return m_mesh.m_colors.Count - 1;
        }

    }

    /// <summary>One topology vertex per distinct vertex position, numbered in order of first use.</summary>
    public class MeshTopologyVertexList
    {
        private readonly Mesh m_mesh;

        internal MeshTopologyVertexList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.Topology.VertexCount; } }

        public int TopologyVertexIndex(int vertexIndex)
        {
            return m_mesh.Topology.VertexToTopo[vertexIndex];
        }

        /// <summary>The mesh vertices at the topology vertex, ascending.</summary>
        public int[] MeshVertexIndices(int topologyVertexIndex)
        {
            int[] toTopo = m_mesh.Topology.VertexToTopo;
            return Enumerable.Range(0, toTopo.Length).Where(v => toTopo[v] == topologyVertexIndex).ToArray();
        }

        /// <summary>The topology vertices of the face's corners, in the face's order (3 or 4).</summary>
        public int[] IndicesFromFace(int faceIndex)
        {
            MeshTopology top = m_mesh.Topology;
            return m_mesh.m_faces[faceIndex].Corners.Select(v => top.VertexToTopo[v]).ToArray();
        }
    }

    /// <summary>One topology edge per pair of joined topology vertices that a face side runs between.</summary>
    public class MeshTopologyEdgeList
    {
        private readonly Mesh m_mesh;

        internal MeshTopologyEdgeList(Mesh mesh) { m_mesh = mesh; }

        public int Count { get { return m_mesh.Topology.EdgeVertices.Count; } }

        /// <summary>The edge's end topology vertices, I the lower index.</summary>
        public IndexPair GetTopologyVertices(int topologyEdgeIndex)
        {
            return m_mesh.Topology.EdgeVertices[topologyEdgeIndex];
        }

        /// <summary>The line from topology vertex I to J.</summary>
        public Line EdgeLine(int topologyEdgeIndex)
        {
            MeshTopology top = m_mesh.Topology;
            IndexPair ends = top.EdgeVertices[topologyEdgeIndex];
            return new Line(top.TopoPoints[ends.I], top.TopoPoints[ends.J]);
        }

        public int[] GetConnectedFaces(int topologyEdgeIndex)
        {
            return m_mesh.Topology.EdgeFaces[topologyEdgeIndex].ToArray();
        }

        /// <summary>The face's edges in its own side order: A-B, B-C, then C-A (triangle) or C-D, D-A (quad).</summary>
        public int[] GetEdgesForFace(int faceIndex)
        {
            return (int[])m_mesh.Topology.FaceEdges[faceIndex].Clone();
        }
    }
}
