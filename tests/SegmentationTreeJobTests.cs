using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class SegmentationTreeJobTests
    {
        const string Comb = "0-1,0-3,1-2,3-4,3-6,4-5,6-7,7-8", Rows = "0-1,1-2 | 3-4,4-5 | 6-7,7-8";

        // The 3x3 grid's graph. Edges along a row weigh 0; edges between rows 0.5, 0.75 and 1 in
        // columns 0, 1 and 2; face i weighs i / 8.
        static MGraph Grid()
        {
            var g = Kit.Graph(Kit.Grid(3, 3));
            var w = g.edges.Select(e => e.nodes[0].meshid / 3 == e.nodes[1].meshid / 3 ? 0 : 0.5 + 0.25 * (e.nodes[0].meshid % 3));
            g = Kit.Out<MGraph>(Kit.Run(new Custom_Edge_Weight_Component(), g, w.ToList()), 0).Single();
            return Kit.Out<MGraph>(Kit.Run(new Face_Size_Node_Weight_Component(), g, Enumerable.Range(0, 9).Select(i => (double)i)), 0).Single();
        }

        // Each output graph as its edges "a-b" (faces a < b), or as its root face when it has none.
        static string Forest(GH_Component c) => string.Join(" | ", Kit.Out<MGraph>(c, 0).Select(g => g.edges.Count == 0 ? g.root.meshid.ToString() :
            string.Join(",", g.edges.Select(e => string.Join("-", e.nodes.Select(n => n.meshid).OrderBy(x => x))).OrderBy(x => x))).OrderBy(x => x));

        // "Sparse" on, as a file saved with it reads back.
        static GH_Component Sparse(GH_Component c, bool on)
        {
            var archive = new GH_Archive();
            archive.CreateTopLevelNode("c").SetBoolean("Sparse", on);
            c.Read(archive.GetRootNode);
            return c;
        }

        // Rows join first; the lightest edges between rows are in column 0.
        [Theory]
        [InlineData(false, 0, 0, 4, Comb)]
        [InlineData(false, 0.4, 0, 4, Rows)]
        [InlineData(false, 0, 6, 4, "0-1,0-3,1-2,3-4,4-5 | 6-7,7-8")]
        [InlineData(false, 0, 0, 2, "0-1,0-3,1-2,3-4,4-5,5-8,6-7,7-8")]
        [InlineData(true, 0, 0, 4, Rows)]
        public void MstKruskal_SpanningForestUnderWeightLimitSizeValenceAndSparse(bool sparse, double limit, int size, int valence, string forest)
        {
            var c = Kit.Run(Sparse(new MST_Kruskal(), sparse), Grid(), limit == 0 ? null : (object)new Interval(0, limit), size, valence);
            Assert.Equal(forest, Forest(c));
            Assert.All(Kit.Out<MGraph>(c, 0), g => Assert.True(g.IsTree()));
        }

        // A valley then a ridge: their shared face joins only one of them within 0..1.
        [Theory]
        [InlineData(typeof(MST_Kruskal_old), false, 0, Comb)]
        [InlineData(typeof(MST_Kruskal_old), false, 0.4, Rows)]
        [InlineData(typeof(MST_Convexity), false, 0, Comb)]
        [InlineData(typeof(MST_Convexity), true, 0, "0-1,1-2")]
        [InlineData(typeof(MST_Convexity), true, 1, "0-1 | 2")]
        public void MstKruskalOldAndConcavity_SpanningForests(Type type, bool fold, double limit, string forest)
        {
            var g = fold ? Kit.Graph(GraphAndWeightJobTests.Strip(new double[] { 0, 1, 2, 3 }, new double[] { 0, 0, 1, 1 })) : Grid();
            Assert.Equal(forest, Forest(Kit.Run((GH_Component)Activator.CreateInstance(type), g, limit == 0 ? null : (object)new Interval(0, limit))));
        }

        // Each root in turn claims the unclaimed face behind its lightest edge (or its lightest
        // neighbour face); sparse refuses a face sharing more than two vertices with claimed ones.
        [Theory]
        [InlineData(typeof(Multi_Root_MST_concavity), false, "0-1,0-3,1-2,2-5 | 4-7,6-7,7-8")]
        [InlineData(typeof(Multi_Root_MST_concavity), true, "0-1,1-2 | 6-7,7-8")]
        [InlineData(typeof(Multi_Root_MST_node), false, "0-1,0-3,1-2,3-6 | 4-5,4-7,5-8")]
        public void MultiRootMst_OneTreePerRoot(Type type, bool sparse, string forest)
        {
            var c = Kit.Run(Sparse((GH_Component)Activator.CreateInstance(type), sparse), Grid(), new[] { 0, 8 });
            Assert.Equal(forest, Forest(c));
            Assert.Equal(new[] { 0, 8 }, Kit.Out<MGraph>(c, 0).Select(g => g.root.meshid));
        }

        [Theory]
        [InlineData(typeof(Multi_Root_MST_concavity))]
        [InlineData(typeof(Multi_Root_MST_node))]
        public void MultiRootMst_WarnsForDuplicateAndMissingRootsFailsWithoutAnyAndDefaultsToTheFirstFace(Type type)
        {
            var c = Kit.Run((GH_Component)Activator.CreateInstance(type), Grid(), new[] { 8, 0, 8, 99 });
            Assert.Equal(new[] { "The root list has duplicates. They will be removed", "there is no node in the mesh graph derived from mesh face number 99" },
                Kit.Msgs(c, GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new[] { 0, 8 }, Kit.Out<MGraph>(c, 0).Select(g => g.root.meshid));

            c = Kit.Run((GH_Component)Activator.CreateInstance(type), Grid(), new[] { 99, 9 });
            Assert.Equal(new[] { "No provided root index could be found in the mesh graph. Try again!!!" }, Kit.Msgs(c, GH_RuntimeMessageLevel.Error));
            Assert.Equal(0, Kit.Tree(c, 0).DataCount);

            var all = Kit.Out<MGraph>(Kit.Run((GH_Component)Activator.CreateInstance(type), Grid()), 0).Single();
            Assert.Equal(0, all.root.meshid);
            Assert.True(all.IsTree() && all.nodes.Count == 9);
        }

        // The piece of faces 3, 7 and 11 that MST Kruskal (Max Size 4) cuts from a 4x3 grid: its
        // start and end faces are face ids, not positions in its node list.
        [Fact]
        public void OnAPieceOfAForest_PrimDfsAndShortestPathsTakeFaceIds()
        {
            var g = Kit.Graph(Kit.Grid(4, 3));
            g = Kit.Out<MGraph>(Kit.Run(new Custom_Edge_Weight_Component(), g, Enumerable.Range(0, 17).Select(i => (double)(7 * i % 17)).ToList()), 0).Single();
            var piece = Kit.Out<MGraph>(Kit.Run(new MST_Kruskal(), g, null, 4), 0).Single(p => p.nodes.Any(n => n.meshid == 11));
            Assert.Equal(new[] { 3, 7, 11 }, piece.nodes.Select(n => n.meshid).OrderBy(i => i));
            foreach (var c in new GH_Component[] { new MST_Prim_Component(), new DFS_Weighted() })
            {
                var tree = Kit.Out<MGraph>(Kit.Run(c, piece, 11), 0).Single();
                Assert.Equal((11, 3, 2), (tree.root.meshid, tree.nodes.Count, tree.edges.Count));
            }
            var path = Kit.Out<MGraph>(Kit.Run(new Shortest_Path_Component(), piece, 11, new[] { 3 }), 0).Single();
            Assert.Equal(new[] { 3, 7, 11 }, path.nodes.Select(n => n.meshid));
        }

        // Depth first, heaviest edge first; a face already waiting keeps its first parent.
        [Theory]
        [InlineData(4, 4, "0-1,1-2,1-4,3-4,4-5,4-7,6-7,7-8")]
        [InlineData(99, 0, "0-1,0-3,2-5,3-4,3-6,5-8,6-7,7-8")]
        public void DfsEdgeWeight_TreeFromTheStartFaceOrTheFirstWithARemark(int start, int root, string forest)
        {
            var c = Kit.Run(new DFS_Weighted(), Grid(), start);
            Assert.Equal(forest, Forest(c));
            Assert.Equal(root, Kit.Out<MGraph>(c, 0).Single().root.meshid);
            Assert.Equal(start == root ? 0 : 1, Kit.Msgs(c, GH_RuntimeMessageLevel.Remark).Count(m => m == "Start face not present in the graph. Using first node in the graph"));
        }

        // A mesh of two separate strips, of 3 and 2 faces: MST Prim spans each strip, and ends
        // instead of looking for the other strip from the start face for ever.
        [Fact]
        public async Task MstPrim_OnTwoSeparatePartsSpansEachPart()
        {
            var m = Kit.Grid(3, 1);
            var other = Kit.Grid(2, 1);
            other.Translate(new Vector3d(0, 5, 0));
            m.Append(other);
            var run = Task.Run(() => Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), Kit.Graph(m), 0), 0).Single());
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
            var tree = await run;
            Assert.Equal(5, tree.nodes.Count);
            Assert.Equal(new[] { "0-1", "1-2", "3-4" }, tree.edges.Select(e => string.Join("-", e.nodes.Select(n => n.meshid).OrderBy(x => x))).OrderBy(x => x));
        }

        // A strip of 5 faces whose edges weigh 0.1, 0.1, 0.9 and 0.5: Kruskal under 0.3 gives the
        // piece 0-2, kept at 2 faces or more, and face 3 is joined on through its edge into one
        // tree; face 4 touches no kept piece and stays out.
        [Fact]
        public void PartitionByWeight_JoinsASmallPieceOnThroughItsEdge()
        {
            var g = Kit.Graph(Kit.Grid(5, 1));
            double[] w = { 0.1, 0.1, 0.9, 0.5 };
            g.edges.ForEach(e => e.weight = w[e.nodes.Min(n => n.meshid)]);
            var part = g.PartitionByWeight(new Interval(0, 0.3), 2).Single();
            Assert.Equal(new[] { 0, 1, 2, 3 }, part.nodes.Select(n => n.meshid).OrderBy(x => x));
            Assert.True(part.IsTree());
        }
    }
}
