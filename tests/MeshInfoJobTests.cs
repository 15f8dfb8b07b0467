using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Ivy.Components.Mesh_Info;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class MeshInfoJobTests
    {
        // Three unit quads along x, normals up: flat, rising at 45 degrees, flat one higher; a
        // valley at x = 1 and a ridge at x = 2.
        static Mesh Step()
        {
            var m = new Mesh();
            for (int y = 0; y <= 1; y++)
                for (int x = 0; x <= 3; x++) m.Vertices.Add(new Point3d(x, y, x >= 2 ? 1 : 0));
            for (int x = 0; x < 3; x++) m.Faces.AddFace(x, x + 1, x + 5, x + 4);
            return m;
        }

        static double EdgeX(MGraph g, int meshid) => g.baseMesh.TopologyEdges.EdgeLine(meshid).From.X;

        // A valley at x = 1 and ridges at x = 2 and 3, each folding 45 degrees, have the same angle;
        // a tilted plane folds nowhere.
        [Fact]
        public void EdgeAngle_ValleyIsConcaveRidgeConvexOfTheSameAngle()
        {
            var g = Kit.Graph(GraphAndWeightJobTests.Strip(new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 0, 1, 1, 0 }));
            var c = Kit.Run(new MeshEdgeAngle(), g);
            var ids = Kit.Out<int>(c, 0);
            Assert.Equal(g.edges.Select(e => e.meshid), ids);
            Assert.All(Kit.Out<double>(c, 1), a => Assert.Equal(Math.PI / 4, a, 6));
            Assert.Equal(ids.Select(i => EdgeX(g, i) == 1 ? 2.0 : 3.0), Kit.Out<double>(c, 2));

            var plane = Kit.Grid(4, 3);
            var shear = Transform.Identity;
            shear[2, 0] = 0.3;
            shear[2, 1] = 0.2;
            plane.Transform(shear);
            Assert.All(Kit.Out<double>(Kit.Run(new MeshEdgeAngle(), plane), 1), a => Assert.Equal(0, a, 6));
        }

        // Centre to edge midpoint to centre: 0.5 on the flat face plus sqrt(0.5) on the slope,
        // not the straight sqrt(1.25) between the centres.
        [Fact]
        public void EdgeTraversal_RunsThroughTheEdgeMidpoint()
        {
            var g = Kit.Graph(Step());
            var c = Kit.Run(new MeshEdgeTraversalDistance(), g);
            Assert.Equal(g.edges.Select(e => e.meshid), Kit.Out<int>(c, 0));
            Assert.All(Kit.Out<double>(c, 1), d => Assert.Equal(0.5 + Math.Sqrt(0.5), d, 6));
        }

        // A spanning tree of a 3x3 grid uses 8 of its 12 interior edges; the other 4 are cut.
        [Fact]
        public void EdgeTypes_SplitsInteriorEdgesIntoTreeAndCutEdges()
        {
            var tree = Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), Kit.Graph(Kit.Grid(3, 3)), 4), 0).Single();
            var c = Kit.Run(new MeshEdgeTypes(), tree);
            var graphEdges = Kit.Out<int>(c, 0);
            var cut = Kit.Out<int>(c, 1);
            Assert.Equal(tree.edges.Select(e => e.meshid).OrderBy(i => i), graphEdges.OrderBy(i => i));
            Assert.Equal(4, cut.Count);
            var mesh = tree.baseMesh;
            var interior = Enumerable.Range(0, mesh.TopologyEdges.Count).Where(i => mesh.TopologyEdges.GetConnectedFaces(i).Length == 2);
            Assert.Equal(interior, graphEdges.Concat(cut).OrderBy(i => i));
        }

        static GH_Structure<T> Tree<T>(params (int[] path, T[] items)[] branches) where T : IGH_Goo
        {
            var t = new GH_Structure<T>();
            foreach (var b in branches) t.AppendRange(b.items, new GH_Path(b.path));
            return t;
        }

        static (int[], GH_Integer[]) Seeds(int[] path, params int[] v) => (path, v.Select(x => new GH_Integer(x)).ToArray());

        static (int[], MGraphGoo[]) Graphs(int[] path, params Mesh[] m) => (path, m.Select(x => new MGraphGoo(Kit.Graph(x))).ToArray());

        // Peeled from corner vertex 0 of a 4x4 grid, face (x, y) lies in layer max(x, y): the
        // 12 edges between the L-shaped layers are returned as positions in the graph's edges.
        [Fact]
        public void OrangePeel_OneGraphAndASeedList_GivesTheEdgesBetweenLayers()
        {
            var g = Kit.Graph(Kit.Grid(4, 4));
            var c = Kit.Run(new OrangePeelEdgesGrouped(), g, new[] { 0 });
            Func<MNode, int> layer = n => Math.Max(n.meshid % 4, n.meshid / 4);
            var expected = Enumerable.Range(0, g.edges.Count).Where(i => layer(g.edges[i].nodes[0]) != layer(g.edges[i].nodes[1]));
            Assert.Equal(12, expected.Count());
            Assert.Equal(expected, Kit.Out<int>(c, 0));
        }

        // A list of two strips of 4 faces: the first peeled from a corner (every edge crosses a
        // layer), the second from its whole bottom row (one layer, no edge).
        [Fact]
        public void OrangePeel_AListOfGraphsTakesTheSeedBranchesOfItsIndex()
        {
            var c = Kit.Run(new OrangePeelEdgesGrouped(), Tree(Graphs(new[] { 0 }, Kit.Grid(4, 1), Kit.Grid(4, 1))),
                Tree(Seeds(new[] { 0, 0 }, 0), Seeds(new[] { 1, 0 }, 0, 1, 2, 3, 4)));
            Assert.Equal("", string.Join(";", Kit.Msgs(c, GH_RuntimeMessageLevel.Error)));
            var tree = Kit.Tree(c, 0);
            Assert.Equal(3, tree.get_Branch(new GH_Path(0)).Count);
            Assert.True(tree.get_Branch(new GH_Path(1)) == null || tree.get_Branch(new GH_Path(1)).Count == 0);
        }

        public static TheoryData<GH_Structure<MGraphGoo>, GH_Structure<GH_Integer>, string> Mismatches => new TheoryData<GH_Structure<MGraphGoo>, GH_Structure<GH_Integer>, string>
        {
            // A list of graphs needs {n;a} seed paths, and one for each graph.
            { Tree(Graphs(new[] { 0 }, Kit.Grid(2, 1), Kit.Grid(2, 1))), Tree(Seeds(new[] { 0 }, 0), Seeds(new[] { 1 }, 0)), "single list" },
            { Tree(Graphs(new[] { 0 }, Kit.Grid(2, 1), Kit.Grid(2, 1))), Tree(Seeds(new[] { 0, 0 }, 0), Seeds(new[] { 2, 0 }, 0)), "single list" },
            // One graph needs {a} seed paths.
            { Tree(Graphs(new[] { 0 }, Kit.Grid(2, 1))), Tree(Seeds(new[] { 0, 0 }, 0), Seeds(new[] { 1, 0 }, 0)), "single MeshGraph" },
            // A tree of graphs needs {p;z;0} seed paths for each graph z of branch p.
            { Tree(Graphs(new[] { 0 }, Kit.Grid(2, 1)), Graphs(new[] { 1 }, Kit.Grid(2, 1))), Tree(Seeds(new[] { 0, 0, 0 }, 0), Seeds(new[] { 1, 1, 0 }, 0)), "tree of" },
        };

        [Theory]
        [MemberData(nameof(Mismatches))]
        public void OrangePeel_SeedPathsThatDoNotMatchTheGraphsAreAnError(GH_Structure<MGraphGoo> graphs, GH_Structure<GH_Integer> seeds, string message)
        {
            var c = Kit.Run(new OrangePeelEdgesGrouped(), graphs, seeds);
            Assert.Contains(Kit.Msgs(c, GH_RuntimeMessageLevel.Error), m => m.Contains(message));
            Assert.Equal(0, Kit.Tree(c, 0).DataCount);
        }
    }
}
