/*
 * Tests of the graph-using components and of how MGraph, MNode and MEdge behave: turning a graph
 * back into a mesh, thinning, building flaps on a chosen edge, turning a mesh wired into a graph
 * input into a graph, and node and edge equality. It also checks that Prim and Djikstra give
 * correct trees on a weighted graph. The helpers run a component and take its single graph or
 * flap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Ivy.Componenents.Use_Graph;
using Ivy.Components.Use_Graph;
using IvyGrasshopper;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class OwnClassesJobTests
    {
        /// <summary>
        /// The tree component takes the graph and a start face id.
        /// </summary>
        static MGraph Tree(GH_Component c, MGraph g, int start) => Kit.Out<MGraph>(Kit.Run(c, g, start), 0).Single();

        static Flap MakeFlap(GH_Component c, params object[] inputs) => Kit.Out<Flap>(Kit.Run(c, inputs), 0).Single();

        [Fact]
        public void GraphToMesh_GivesBackTheFaces()
        {
            var grid = Kit.Grid(3, 2);
            var m = Kit.Out<Mesh>(Kit.Run(new MeshFromGraph(), Kit.Graph(grid)), 0).Single();
            Assert.Equal(6, m.Faces.Count);
            Assert.Equal(12, m.Vertices.Count);
            // Faces come back in the grid's order, each centre matching.
            for (int f = 0; f < 6; f++) Assert.Equal(0, m.Faces.GetFaceCenter(f).DistanceTo(grid.Faces.GetFaceCenter(f)), 9);
        }

        [Fact]
        public void ThinMesh_NodeFacesKeepTheirThinVertices()
        {
            var g = Kit.Out<MGraph>(Kit.Run(new MG_Thin(), Kit.Graph(Kit.Grid(3, 3)), 0.5), 0).Single();
            // Item2 of -1 marks a thin-mesh face with no node, so those faces are skipped.
            foreach (var t in g.thinMshCoresp.Where(x => x.Item2 != -1))
                Assert.Equal(g.nodeDict[t.Item2].thinVerts.OrderBy(x => x), MNode.GetVertex4Face(g.thinMsh, t.Item1).OrderBy(x => x));
        }

        [Fact]
        public void SimpleAndCustomFlap_GiveAFlapOnTheChosenEdge()
        {
            var g = Kit.Graph(Kit.Grid(2, 2));
            var ln = g.baseMesh.TopologyEdges.EdgeLine(3);
            var simple = MakeFlap(new SimpleFlap(), g, 0.2, 0.05, false, 3);
            Assert.Equal(new object[] { 3, false, ln.From, ln.To }, new object[] { simple.tEdge, simple.IsDouble, simple.From, simple.To });
            var c = simple.GeoA.Single();
            Assert.Equal(new[] { ln.From, ln.To }, new[] { c.PointAtStart, c.PointAtEnd });

            var a = new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0.1, 0)) };
            // With no direction given, DirA points up the flat grid's normal, Z = 1.
            var single = MakeFlap(new CustomFlap(), g, null, null, a, null, 4);
            // Giving a second side makes the flap double.
            var dbl = MakeFlap(new CustomFlap(), g, new Vector3d(1, 0, 0), new Vector3d(-1, 0, 0), a, a, 4);
            Assert.Equal(new object[] { 4, false, 1.0 }, new object[] { single.tEdge, single.IsDouble, single.DirA.Z });
            Assert.Equal(new object[] { 4, true, -1.0 }, new object[] { dbl.tEdge, dbl.IsDouble, dbl.DirB.X });
        }

        [Theory]
        [InlineData(0.1)]
        [InlineData(-0.1)]
        public void SimpleFlap_StandsOffAlongTheNormalWithTheBevelOnTheFarSide(double bevel)
        {
            var f = MakeFlap(new SimpleFlap(), Kit.Graph(Kit.Grid(2, 2)), 0.2, bevel, true, 3);
            // On a unit-long edge the far side shrinks by the bevel at both ends: 0.1 gives 0.8,
            // and -0.1 widens it to 1.2.
            var far = f.GeoB.Single().DuplicateSegments()[1];
            Assert.Equal(1 - 2 * bevel, far.GetLength(), 9);
            // The far side sits at the stand-off height 0.2 above the flat grid.
            Assert.Equal(0.2, far.PointAtStart.Z, 9);
        }

        [Fact]
        public void MeshWiredIntoAGraphInput_BecomesAGraph()
        {
            // A mesh given where a graph is expected is turned into a graph with one node per
            // face.
            Assert.Equal(Enumerable.Range(0, 6), Kit.Out<int>(Kit.Run(new Graph_Nodes(), Kit.Grid(3, 2)), 0).OrderBy(x => x));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MeshWiredIntoAGraphInput_DisjointOrNonManifoldFails(bool disjoint)
        {
            var m = Kit.Grid(1, 1);
            // A second quad moved 3 along x, so the two pieces share nothing.
            if (disjoint) { var o = Kit.Grid(1, 1); o.Translate(new Vector3d(3, 0, 0)); m.Append(o); }
            // A fin: three faces on the edge 0-1.
            else { m.Vertices.Add(new Point3d(0, 0, 1)); m.Vertices.Add(new Point3d(0, 0, -1)); m.Faces.AddFace(0, 1, 4); m.Faces.AddFace(1, 0, 5); }
            var c = Kit.Run(new MeshFromGraph(), m);
            Assert.Empty(Kit.Out<Mesh>(c, 0));
            // The error sits on the input parameter, where the mesh failed to become a graph.
            Assert.NotEmpty(c.Params.Input[0].RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        // Nodes equal by face id, and edges by their two faces in either order, hash alike, so sets
        // and Distinct find them across copies of a graph.
        [Fact]
        public void NodesAndEdgesEqualByFaceIds_AreFoundAcrossCopies()
        {
            var g = Kit.Graph(Kit.Grid(2, 1));
            var copy = new MGraph(g, true);
            Assert.Contains(copy.nodes[1], new HashSet<MNode>(g.nodes));
            Assert.Equal(g.edges[0], copy.edges[0]);
            Assert.Single(g.edges.Concat(copy.edges).Distinct());
            // An edge built with its faces reversed still hashes and compares equal.
            Assert.Contains(new MEdge(copy.nodes[1], copy.nodes[0]), new HashSet<MEdge>(g.edges));
        }

        [Fact]
        public void Prim_SameMinimumTreeFromEveryStartFace()
        {
            var g = Kit.Weighted(4, 24);
            var trees = new[] { 0, 6, 15 }.Select(s => Tree(new MST_Prim_Component(), g, s).edges.Select(e => e.meshid).OrderBy(x => x).ToList()).ToList();
            Assert.All(trees, t => Assert.Equal(trees[0], t));
            // With distinct weights every face's lightest edge is in the minimum tree.
            Assert.All(g.nodes, n => Assert.Contains(n.edges.OrderBy(e => e.weight).First().meshid, trees[0]));
        }

        [Fact]
        public void Djikstra_KeysAreTheShortestDistancesFromTheStartFace()
        {
            var g = Kit.Weighted(4, 24);
            var t = Tree(new MST_Djikstra_Component(), g, 5);
            // Each node's Key holds its distance from the start face.
            var d = t.nodes.ToDictionary(n => n.meshid, n => n.Key);
            Func<MEdge, double> gap = e => Math.Abs(d[e.nodes[0].meshid] - d[e.nodes[1].meshid]);
            Assert.Equal(0, d[5]);
            // No edge gives a shortcut, and every tree edge is tight.
            Assert.All(g.edges, e => Assert.True(gap(e) <= e.weight + 1e-9));
            Assert.All(t.edges, e => Assert.Equal(e.weight, gap(e), 9));
        }
    }
}
