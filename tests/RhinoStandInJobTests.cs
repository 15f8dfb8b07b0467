/*
 * Tests that graphs built from meshes get topology, fold angles and bend direction right,
 * including meshes whose faces share only positions or are turned inside out. Angles and Bends
 * read outputs 5 and 6 of Graph Edges, and Shape reduces a graph to its edges' face pairs for
 * comparison.
 */
using System;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    // The mesh topology, normals and angles the graph is built from, run through Graph from Mesh
    // and Graph Edges.
    public class RhinoStandInJobTests
    {
        static double[] Angles(MGraph g) => Kit.Out<double>(Kit.Run(new Graph_Edges(), g), 5).ToArray();

        static MEdge.Bend[] Bends(MGraph g) => Kit.Out<int>(Kit.Run(new Graph_Edges(), g), 6).Select(b => (MEdge.Bend)b).ToArray();

        // Each face with its own copies of its corners (flipped if asked): same positions, no shared vertex indices.
        static Mesh Exploded(Mesh m, bool flip = false)
        {
            var r = new Mesh();
            for (int i = 0; i < m.Faces.Count; i++)
            {
                var f = m.Faces[i];
                var corners = (f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C }).ToList();
                // Reversing the corners flips the face's normal, turning convex folds concave.
                if (flip) corners.Reverse();
                // This face's corners start after all vertices added so far.
                int n = r.Vertices.Count;
                foreach (int v in corners) r.Vertices.Add(m.Vertices[v]);
                if (f.IsQuad) r.Faces.AddFace(n, n + 1, n + 2, n + 3); else r.Faces.AddFace(n, n + 1, n + 2);
            }
            return r;
        }

        /// <summary>
        /// Face ids are sorted within each edge and the edges sorted too, so edge order and
        /// direction do not matter.
        /// </summary>
        static string Shape(MGraph g) => string.Join(";", g.edges.Select(e => string.Join(",", e.nodes.Select(n => n.meshid).OrderBy(i => i))).OrderBy(s => s));

        [Fact]
        public void GraphFromMesh_CubeGivesTwelveConvexRightAngleEdges()
        {
            var g = Kit.Graph(Kit.Cube());
            Assert.Equal(6, g.nodes.Count);
            Assert.Equal(12, g.edges.Count);
            Assert.All(g.nodes, n => Assert.Equal(4, n.neighbors.Count));
            Assert.All(Angles(g), a => Assert.Equal(Math.PI / 2, a, 6));
            Assert.All(Bends(g), b => Assert.Equal(MEdge.Bend.Convex, b));
        }

        [Fact]
        public void GraphFromMesh_InsideOutCubeGivesConcaveEdges()
        {
            var g = Kit.Graph(Exploded(Kit.Cube(), true));
            Assert.All(Angles(g), a => Assert.Equal(Math.PI / 2, a, 6));
            Assert.All(Bends(g), b => Assert.Equal(MEdge.Bend.Concave, b));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GraphFromMesh_FacesSharingOnlyPositionsGiveTheSameGraph(bool cube)
        {
            var mesh = cube ? Kit.Cube() : Kit.Grid(3, 3);
            MGraph joined = Kit.Graph(mesh), loose = Kit.Graph(Exploded(mesh));
            // Same face pairs whether vertices are shared or only coincide.
            Assert.Equal(Shape(joined), Shape(loose));
            Assert.Equal(Bends(joined), Bends(loose));
        }
    }
}
