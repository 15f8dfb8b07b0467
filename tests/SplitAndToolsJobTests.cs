using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Ivy.Componenents.Use_Graph;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class SplitAndToolsJobTests
    {
        // A grid's graph with every edge weighing 1, so path costs count faces.
        static MGraph Unit(int nx, int ny)
        {
            var g = Kit.Graph(Kit.Grid(nx, ny));
            g.edges.ForEach(e => e.weight = 1);
            return g;
        }

        static string Faces(IEnumerable<MGraph> parts) =>
            string.Join("|", parts.Select(p => string.Join(",", p.nodes.Select(n => n.meshid).OrderBy(i => i))).OrderBy(s => s));

        // Each K-Means segment holds only the edges between its own faces and is rooted at its
        // seed, so Prim from the seed spans it.
        static void OwnFacesOnly(GH_Component c)
        {
            var parts = Kit.Out<MGraph>(c, 0);
            var seeds = Kit.Out<int>(c, 1);
            for (int i = 0; i < parts.Count; i++)
            {
                Assert.Equal(seeds[i], parts[i].root.meshid);
                Assert.All(parts[i].edges, e => Assert.All(e.nodes, n => Assert.Contains(n, parts[i].nodes)));
                var tree = Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), parts[i], seeds[i]), 0).Single();
                Assert.True(tree.IsTree() && tree.nodes.Count == parts[i].nodes.Count);
            }
        }

        static string Errors(GH_Component c) => string.Join(";", Kit.Msgs(c, GH_RuntimeMessageLevel.Error));

        // A strip of 6 faces (a tree) whose edge between faces 1 and 2 weighs 1, the rest 0.
        [Theory]
        [InlineData(0.5, 2, "0,1|2,3,4,5")]
        [InlineData(0.5, 3, "0,1,2,3,4,5")]
        [InlineData(0.0, 3, "0,1,2|3,4,5")]
        [InlineData(0.0, 1, "0|1|2|3|4|5")]
        public void WeightSplit_CutsEdgesInTheIntervalKeepingMinFaces(double from, int minFaces, string parts)
        {
            var g = Kit.Graph(Kit.Grid(6, 1));
            var w = g.edges.Select(e => e.nodes.Min(n => n.meshid) == 1 ? 1.0 : 0.0).ToList();
            var weighted = Kit.Out<MGraph>(Kit.Run(new Custom_Edge_Weight_Component(), g, w), 0).Single();
            var c = Kit.Run(new Weight_Split_Component(), weighted, new Interval(from, 1), minFaces);
            Assert.Equal(parts, Faces(Kit.Out<MGraph>(c, 0)));
            Assert.All(Kit.Out<MGraph>(c, 0), p => Assert.True(p.IsTree()));
        }

        // A 2x2 grid's graph is a cycle; each of these components needs a tree.
        [Theory]
        [InlineData(typeof(Weight_Split_Component), GH_RuntimeMessageLevel.Error)]
        [InlineData(typeof(GetDeepestNodes), GH_RuntimeMessageLevel.Warning)]
        [InlineData(typeof(MG_Crease), GH_RuntimeMessageLevel.Error)]
        [InlineData(typeof(MG_Structure), GH_RuntimeMessageLevel.Error)]
        public void TreeComponents_RejectAGraphWithACycle(Type type, GH_RuntimeMessageLevel level)
        {
            var c = Kit.Run((GH_Component)Activator.CreateInstance(type), Kit.Graph(Kit.Grid(2, 2)), type == typeof(Weight_Split_Component) ? (object)new Interval(0, 1) : null);
            Assert.Contains(Kit.Msgs(c, level), m => m.Contains("needs to be a tree"));
            Assert.Equal(0, Kit.Tree(c, 0).DataCount);
        }

        // A strip of 10 unit faces seeded at faces 1 and 4: the reset splits at the midpoint
        // (faces 0-2 against 3-9); one step moves each seed to its cluster's centre (1 and 6)
        // and the split to 0-3 against 4-9, computed in parallel or not.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KMeans_ResetWithSeedsThenStepsToTheCentres(bool parallel)
        {
            var c = new KMeansStep();
            if (!parallel)
            {
                var menu = new ToolStripDropDown();
                c.AppendAdditionalMenuItems(menu);
                menu.Items.OfType<ToolStripMenuItem>().Single(x => x.Text == "Parallel Calculation").PerformClick();
            }
            Kit.Run(c, true, Unit(10, 1), null, new[] { 1, 4 });
            Assert.Equal("", Errors(c));
            Assert.Equal("0,1,2|3,4,5,6,7,8,9", Faces(Kit.Out<MGraph>(c, 0)));
            Assert.Equal(new[] { 1, 4 }, Kit.Out<int>(c, 1).OrderBy(i => i));
            OwnFacesOnly(c);
            Kit.Run(c, false);
            Assert.Equal("0,1,2,3|4,5,6,7,8,9", Faces(Kit.Out<MGraph>(c, 0)));
            Assert.Equal(new[] { 1, 6 }, Kit.Out<int>(c, 1).OrderBy(i => i));
            OwnFacesOnly(c);
            Kit.Run(c, false);
            OwnFacesOnly(c);
        }

        [Fact]
        public async Task KMeans_PiecesAndSeedsTogetherErrButPadWithRandomSeeds_NeitherWarns()
        {
            var c = Kit.Run(new KMeansStep(), true, Unit(10, 1), 3, new[] { 1, 4 });
            Assert.Contains("both", Errors(c));
            var parts = Kit.Out<MGraph>(c, 0);
            Assert.Equal(3, parts.Count);
            Assert.Equal(Enumerable.Range(0, 10), parts.SelectMany(p => p.nodes.Select(n => n.meshid)).OrderBy(i => i));
            Assert.Contains(1, Kit.Out<int>(c, 1));
            Assert.Contains(4, Kit.Out<int>(c, 1));
            // The random seeds never repeat a given one: on 3 faces with seeds 0 and 1, P = 3 adds 2.
            for (int i = 0; i < 10; i++)
                Assert.Equal(new[] { 0, 1, 2 }, Kit.Out<int>(Kit.Run(new KMeansStep(), true, Unit(3, 1), 3, new[] { 0, 1 }), 1).OrderBy(x => x));
            // More pieces than faces: every face is a seed.
            var all = Task.Run(() => Kit.Out<int>(Kit.Run(new KMeansStep(), true, Unit(3, 1), 5), 1));
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.Equal(new[] { 0, 1, 2 }, (await all).OrderBy(x => x));

            var none = Kit.Run(new KMeansStep(), true, Unit(10, 1));
            Assert.Contains(Kit.Msgs(none, GH_RuntimeMessageLevel.Warning), m => m.Contains("either a number of seeds"));
            Assert.Equal(0, Kit.Tree(none, 0).DataCount);
        }

        // On a 4x4 grid MaxSize 6 fills seed 0's cluster before face 15 comes up, so face 15 is
        // handed to the other cluster: a segment without its seed's face is rooted at its first
        // face, after the reset and after a step.
        [Fact]
        public void KMeans_ASegmentThatLostItsSeedsFaceIsRootedAtItsFirstFace()
        {
            var c = Kit.Run(new KMeansStep(), true, Kit.Weighted(4, 11), null, new[] { 0, 15 }, 6);
            Assert.DoesNotContain(Kit.Out<MGraph>(c, 0)[Kit.Out<int>(c, 1).IndexOf(15)].nodes, n => n.meshid == 15);
            for (int step = 0; step < 2; step++)
            {
                Assert.Equal("", Errors(c));
                var parts = Kit.Out<MGraph>(c, 0);
                var seeds = Kit.Out<int>(c, 1);
                Assert.Equal(2, parts.Count);
                for (int i = 0; i < 2; i++)
                {
                    var own = parts[i].nodes.Exists(n => n.meshid == seeds[i]) ? seeds[i] : parts[i].nodes[0].meshid;
                    Assert.Equal(own, parts[i].root.meshid);
                    Assert.All(parts[i].edges, e => Assert.All(e.nodes, n => Assert.Contains(n, parts[i].nodes)));
                }
                Kit.Run(c, false);
            }
        }

        // On a 4x3 grid of unit edges a cheapest path crosses Manhattan distance + 1 faces, from
        // the end back to the start; a new start on the same component is taken up.
        [Fact]
        public void ShortestPaths_FromAStartToSeveralEndsCrossManhattanDistancePlusOneFaces()
        {
            var c = Kit.Run(new Shortest_Path_Component(), Unit(4, 3), 5, new[] { 11, 0, 8, 5 });
            var paths = Kit.Out<MGraph>(c, 0);
            Assert.Equal(new[] { 4, 3, 3, 1 }, paths.Select(p => p.nodes.Count));
            Assert.Equal(new[] { 11, 0, 8, 5 }, paths.Select(p => p.nodes.First().meshid));
            Assert.All(paths, p => Assert.Equal(5, p.nodes.Last().meshid));
            Assert.All(paths, p => Assert.Equal(p.nodes.Count - 1, p.edges.Count));
            Kit.Run(c, null, 0, new[] { 11 });
            Assert.Equal(6, Kit.Out<MGraph>(c, 0).Single().nodes.Count);
        }

        // The leaves are peeled first and never come back, so a strip of 5 gives only its middle.
        [Fact]
        public void DeepestNodes_AreTheMiddleOfAStrip()
        {
            Assert.Equal(new[] { 2 }, Kit.Out<int>(Kit.Run(new GetDeepestNodes(), Kit.Graph(Kit.Grid(5, 1))), 0));
            Assert.Equal(new[] { 3, 4 }, Kit.Out<int>(Kit.Run(new GetDeepestNodes(), Kit.Graph(Kit.Grid(8, 1))), 0).OrderBy(i => i));
        }

        // A strip of 3 faces rooted at face 0, end height 0, root height 1, coefficient 0.5:
        // the face centres rise 1, 0.25 and 0, the two tree edges' midpoints to the mean of
        // their faces, 0.625 and 0.125.
        [Fact]
        public void CreaseMesh_RaisesFaceCentresAndTreeEdgesByTheirHeights()
        {
            var c = Kit.Run(new MG_Crease(), Kit.Graph(Kit.Grid(3, 1)), 0.0, 1.0, 0.5);
            var m = Kit.Out<Mesh>(c, 0).Single();
            // Each face becomes a fan of triangles, two for each tree edge: 5 + 6 + 5.
            Assert.Equal(16, m.Faces.Count);
            Assert.Equal(new[] { 0, 0.125, 0.25, 0.625, 1 },
                Enumerable.Range(0, m.Vertices.Count).Select(i => Math.Round(m.Vertices[i].Z, 6)).Distinct().OrderBy(z => z));
            // Left unconnected, the coefficient is 0.5.
            var d = Kit.Out<Mesh>(Kit.Run(new MG_Crease(), Kit.Graph(Kit.Grid(3, 1)), 0.0, 1.0), 0).Single();
            Assert.Equal(Enumerable.Range(0, m.Vertices.Count).Select(i => m.Vertices[i].Z), Enumerable.Range(0, d.Vertices.Count).Select(i => d.Vertices[i].Z));
        }

        // A strip of 5 faces through MST Prim from face 2, end height 0.1, root height 0.9,
        // coefficient 0.5: the post at each face is 0.9 at the root, 0.1 at the tips and
        // 0.1 + 0.8 * 0.5 * 0.5 between.
        [Fact]
        public void GraphStructure_OneBranchPerFaceRisingByItsHeight()
        {
            var prim = Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), Kit.Graph(Kit.Grid(5, 1)), 2), 0).Single();
            var tree = Kit.Tree(Kit.Run(new MG_Structure(), prim, 0.1, 0.9, 0.5), 0);
            Assert.Equal(new[] { "{0}", "{1}", "{2}", "{3}", "{4}" }, tree.Paths.Select(p => p.ToString()));
            Assert.Equal(new[] { 2, 3, 3, 3, 2 }, tree.Paths.Select(p => tree.get_Branch(p).Count));
            Assert.Equal(new[] { 0.1, 0.3, 0.9, 0.3, 0.1 }, tree.Paths.Select(p => Math.Round(((GH_Curve)tree.get_Branch(p)[0]).Value.GetLength(), 6)));
        }

        [Theory]
        [InlineData(0.0, 0)]
        [InlineData(1.5, 0)]
        [InlineData(1.0, 3)]
        public void ThinMesh_TakesACoefficientInZeroToOne(double coef, int faces)
        {
            var c = Kit.Run(new MG_Thin(), Kit.Graph(Kit.Grid(3, 1)), coef);
            Assert.Equal(faces == 0, Errors(c).Contains("between 0.0 and 1.0"));
            Assert.Equal(faces, Kit.Out<Mesh>(c, 1).Sum(m => m.Faces.Count));
        }

        // A strip of 3 faces thinned by half, twice: MoveThinMesh lifts the first copy's root face
        // by 0.2 and lowers its counterpart in the second by 0.2, once; an edge's offset moves the
        // edge side of its strips and leaves their face side.
        [Fact]
        public void ThinMeshMoves_OffsetTheRootsCounterpartOnceAndAStripsEdgeSide()
        {
            var first = Kit.Graph(Kit.Grid(3, 1));
            var second = Kit.Graph(Kit.Grid(3, 1));
            first.PopulateThinMesh(0.5);
            second.PopulateThinMesh(0.5);
            MGraph.MoveThinMesh(new List<MGraph> { first }, new List<MGraph> { second }, 0.2);
            Assert.Equal(0.2, first.root.tMesh.Vertices[0].Z, 6);
            Assert.Equal(-0.2, second.nodes[0].tMesh.Vertices[0].Z, 6);

            var strip = first.edges[0];
            Func<Mesh, double[]> z = t => Enumerable.Range(0, 4).Select(v => Math.Round(t.Vertices[v].Z, 6)).ToArray();
            var before = strip.tMesh.Select(z).ToList();
            strip.OffsetThinEdgeMesh(new Vector3d(0, 0, 1));
            for (int i = 0; i < strip.tMesh.Count; i++)
                Assert.Equal(before[i].Select((h, v) => v < 2 ? h + 1 : h), z(strip.tMesh[i]));
        }

        // The same strip: each face's thin mesh takes its strips (2, 3 and 2 faces) and goes into
        // the thin graph once, and the first face of each is marked with its source face.
        [Fact]
        public void MakeGraphFromThinMesh_TakesEachFaceOnceMarkingItsFirstFace()
        {
            var g = Kit.Graph(Kit.Grid(3, 1));
            g.PopulateThinMesh(0.5);
            var thin = g.MakeGraphFromThinMesh(out var nodeMesh);
            Assert.Equal(new[] { 2, 3, 2 }, nodeMesh.Select(m => m.Faces.Count));
            Assert.Equal(new[] { 0, -1, 1, -1, -1, 2, -1 }, thin.nodes.Select(n => n.tMeshOrigId));
        }

        static MGraph Thin(MGraph g) => Kit.Out<MGraph>(Kit.Run(new MG_Thin(), g, 0.5), 0).Single();

        // The rows 0-2, 3-5, 6-8 of a 3x3 grid woven with its columns 0-6, 1-7, 2-8, each thinned
        // by half, offset 0.2: every face sits 0.2 above or below the grid, a row and a column
        // on opposite sides where they cross, and a part whose faces all sit on one side has its
        // strips lifted with them.
        [Fact]
        public void Weave_PutsTheTwoListsOnOppositeSides()
        {
            var g = Kit.Graph(Kit.Grid(3, 3));
            Func<int, int, MGraph> path = (a, b) => Thin(Kit.Out<MGraph>(Kit.Run(new Shortest_Path_Component(), g, a, new[] { b }), 0).Single());
            var rows = new[] { path(0, 2), path(3, 5), path(6, 8) };
            var columns = new[] { path(0, 6), path(1, 7), path(2, 8) };
            var c = Kit.Run(new MG_Weave(), rows, columns, 0.2);
            Assert.Equal("", Errors(c));
            var z = new Dictionary<int, double>();
            var parts = rows.Concat(columns).ToList();
            var woven = Kit.Out<Mesh>(c, 2).Concat(Kit.Out<Mesh>(c, 3)).ToList();
            for (int i = 0; i < 6; i++)
            {
                var m = woven[i];
                var sides = Enumerable.Range(0, 3).Select(f => Math.Round(m.Faces.GetFaceCenter(f).Z, 6)).ToList();
                Assert.All(sides, h => Assert.Equal(0.2, Math.Abs(h)));
                for (int f = 0; f < 3; f++)
                {
                    int face = parts[i].nodes[f].meshid;
                    if (z.ContainsKey(face)) Assert.Equal(-z[face], sides[f]);
                    else z[face] = sides[f];
                }
                if (sides.Distinct().Count() == 1)
                    Assert.All(Enumerable.Range(0, m.Faces.Count).SelectMany(f => MNode.GetVertex4Face(m, f)), v => Assert.NotEqual(0, Math.Round(m.Vertices[v].Z, 6)));
            }
        }

        [Fact]
        public void Weave_RejectsMixedOriginalsAndPartsNotThinned()
        {
            var g = Kit.Graph(Kit.Grid(4, 1));
            var mixed = Kit.Run(new MG_Weave(), new[] { Thin(g), Thin(Kit.Graph(Kit.Grid(4, 1))) }, new[] { Thin(g) }, 0.1);
            Assert.Contains("same original graph", Errors(mixed));
            var plain = Kit.Run(new MG_Weave(), new[] { Thin(g) }, new[] { g }, 0.1);
            Assert.Contains("Run first the Thin Mesh", Errors(plain));
        }
    }
}
