/*
 * Tests for the components that list a graph's faces and edges and that set edge and node weights,
 * each checked on a small built mesh against values worked out by hand. Strip makes a row of quads
 * whose column positions and heights fix every face size and fold angle. The helpers take the
 * first graph a component outputs, round weights to three places so thirds can be written as
 * 0.333, and read one branch of an output tree by its path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class GraphAndWeightJobTests
    {
        // One row of unit-deep quads, up +z: column i at x[i], height z[i] (0 when z is null).
        internal static Mesh Strip(double[] x, double[] z = null)
        {
            var m = new Mesh();
            // Two vertices per column, y = 0 first, so column i owns vertices 2i and 2i+1; z, when
            // given, must be at least as long as x.
            for (int i = 0; i < x.Length; i++)
                for (int y = 0; y < 2; y++) m.Vertices.Add(new Point3d(x[i], y, z == null ? 0 : z[i]));
            // Face i goes round columns i and i+1 as 2i, 2i+2, 2i+3, 2i+1. With x = {0, 1, 2} that
            // gives faces (0,2,3,1) and (2,4,5,3), counterclockwise seen from above while x
            // increases.
            for (int i = 0; i + 1 < x.Length; i++) m.Faces.AddFace(2 * i, 2 * i + 2, 2 * i + 3, 2 * i + 1);
            return m;
        }

        /// <summary>
        /// Null rather than an exception when output 0 is empty, so a failed run shows as a missing
        /// graph.
        /// </summary>
        static MGraph Solve(GH_Component c, params object[] inputs) => Kit.Out<MGraph>(Kit.Run(c, inputs), 0).SingleOrDefault();
        static double[] Edges(MGraph g) => g.edges.Select(e => Math.Round(e.weight, 3)).ToArray();
        static double[] Nodes(MGraph g) => g.nodes.Select(n => Math.Round(n.weight, 3)).ToArray();
        /// <summary>
        /// The branch is sorted, so the order a component lists values in does not matter.
        /// </summary>
        static int[] Branch(GH_Component c, int output, params int[] path) =>
            Kit.Tree(c, output).get_Branch(new GH_Path(path)).Cast<GH_Integer>().Select(x => x.Value).OrderBy(x => x).ToArray();

        [Fact]
        public void GraphNodes_OneBranchPerFaceOfEachGraph()
        {
            // A 3 by 1 grid's spanning tree is a path of three faces, which gives the tree depths
            // checked below.
            var path = Solve(new MST_Kruskal_old(), Kit.Graph(Kit.Grid(3, 1)));
            var c = Kit.Run(new Graph_Nodes(), new List<MGraph> { Kit.Graph(Kit.Cube()), path });
            // Paths are {graph index; face id}: six faces for the cube, then three for the path.
            Assert.Equal("{0;0} {0;1} {0;2} {0;3} {0;4} {0;5} {1;0} {1;1} {1;2}", string.Join(" ", Kit.Tree(c, 0).Paths));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 0, 1, 2 }, Kit.Out<int>(c, 0));
            // The six cube face centres, then the path's first face at the centre of the grid's
            // first unit square.
            Assert.Equal(new[] { new Point3d(0.5, 0.5, 0), new Point3d(0.5, 0.5, 1), new Point3d(0.5, 0, 0.5), new Point3d(0.5, 1, 0.5),
                new Point3d(0, 0.5, 0.5), new Point3d(1, 0.5, 0.5), new Point3d(0.5, 0.5, 0) }, Kit.Out<Point3d>(c, 1).Take(7));
            Assert.Equal(9, Kit.Out<double>(c, 2).Count);
            Assert.Equal(new[] { 0, 1, 2, 3 }, Branch(c, 3, 0, 0));
            // Cube face 0 borders every face except face 1, its opposite; the path's middle face
            // borders only 0 and 2.
            Assert.Equal(new[] { 2, 3, 4, 5 }, Branch(c, 4, 0, 0));
            Assert.Equal(new[] { 0, 2 }, Branch(c, 4, 1, 1));
            // Depth is the distance to the nearest leaf, known only on trees.
            Assert.Equal(new[] { -1, -1, -1, -1, -1, -1, 0, 1, 0 }, Kit.Out<int>(c, 5));
            Assert.Equal(9, Kit.Out<MNode>(c, 6).Count);
        }

        [Fact]
        public void GraphEdges_OneBranchPerEdgeWithItsCurveFacesAndFold()
        {
            // Weights 0..11 in edge order, so after scaling edge i weighs i/11.
            var cube = Solve(new Custom_Edge_Weight_Component(), Kit.Graph(Kit.Cube()), Enumerable.Range(0, 12).Select(i => (double)i));
            // Heights 0, 0, 0, 1: the first two faces lie flat and the third rises, so one edge is
            // flat and the other folds into a valley.
            var valley = Kit.Graph(Strip(new double[] { 0, 1, 2, 3 }, new double[] { 0, 0, 0, 1 }));
            var c = Kit.Run(new Graph_Edges(), new List<MGraph> { cube, valley });
            // Valley branches are keyed by mesh edge id, not by list place.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => "{0;" + i + "}").Concat(valley.edges.Select(e => "{1;" + e.meshid + "}")), Kit.Tree(c, 0).Paths.Select(p => p.ToString()));
            // Face centre, edge midpoint, face centre.
            Assert.All(Kit.Out<Curve>(c, 1).Take(12), x => Assert.Equal(1, x.GetLength(), 9));
            Assert.Equal(cube.edges.Select(e => cube.baseMesh.TopologyEdges.EdgeLine(e.meshid)), Kit.Out<Line>(c, 2).Take(12));
            // The valley was given no weights, so both its edges stay at 0.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => i / 11.0).Concat(new double[] { 0, 0 }), Kit.Out<double>(c, 3));
            Assert.Equal(new[] { 0, 1 }, Branch(c, 4, 1, valley.edges[0].meshid));
            Assert.All(Kit.Out<double>(c, 5).Take(12), a => Assert.Equal(Math.PI / 2, a, 9));
            Assert.Equal(Enumerable.Repeat((int)MEdge.Bend.Convex, 12).Concat(new[] { (int)MEdge.Bend.Flat, (int)MEdge.Bend.Concave }), Kit.Out<int>(c, 6));
        }

        [Fact]
        public void ColorWeight_MeanBrightnessOfTheEdgeEndsAndAnErrorForTooFewColours()
        {
            var colours = new[] { Color.Blue, Color.Red, Color.White, Color.Black, Color.Blue };
            var m = Kit.Grid(4, 1);
            for (int i = 0; i < m.Vertices.Count; i++) m.VertexColors.Add(colours[(int)m.Vertices[i].X]);
            // Each inner edge of the grid has both ends at one x, so its weight is that colour's
            // brightness: red 0.5, white 1, black 0.
            Assert.Equal(new[] { 0.5, 1, 0 }, Edges(Solve(new Color_Weight(), Kit.Graph(m))));

            m = Kit.Grid(4, 1);
            // Nine colours for the grid's ten vertices.
            for (int i = 0; i < 9; i++) m.VertexColors.Add(Color.White);
            var c = Kit.Run(new Color_Weight(), Kit.Graph(m));
            Assert.Equal(new[] { "Not enough color info in the base mesh" }, Kit.Msgs(c, GH_RuntimeMessageLevel.Error));
            // After the error nothing is output.
            Assert.Equal(0, Kit.Tree(c, 0).DataCount);

            // Three quads on four vertices each, grey by x: the edge at x = 2 reads the grey of the
            // vertices at its ends, not of those whose list places match its topology vertices.
            m = new Mesh();
            for (int f = 0; f < 3; f++)
            {
                foreach (var p in new[] { new Point3d(f, 0, 0), new Point3d(f + 1, 0, 0), new Point3d(f + 1, 1, 0), new Point3d(f, 1, 0) })
                {
                    m.Vertices.Add(p);
                    // Grey 85·x gives brightness x / 3, so a vertex at x = 2 reads 170 / 255 =
                    // 2/3.
                    m.VertexColors.Add(Color.FromArgb((int)p.X * 85, (int)p.X * 85, (int)p.X * 85));
                }
                m.Faces.AddFace(4 * f, 4 * f + 1, 4 * f + 2, 4 * f + 3);
            }
            // The edge whose lower face id is 1 lies between faces 1 and 2 at x = 2, whose corners
            // are duplicated per face.
            Assert.Equal(2 / 3.0, Kit.Graph(m).edges.Single(e => e.nodes.Min(n => n.meshid) == 1).GetEdgeBrightness(m), 6);
        }

        // Values go on a copy in list order, scaled to 0..1; a count other than the graph's warns
        // and leaves the rest as they were.
        [Theory]
        [InlineData(false, new[] { 10.0, 30, 20, 40 }, new[] { 0, 0.667, 0.333, 1 }, null)]
        [InlineData(false, new[] { 5.0, 1, 3 }, new[] { 1, 0, 0.5, 0 }, "edges (4)")]
        [InlineData(true, new[] { 2.0, 6, 4, 8, 0 }, new[] { 0.25, 0.75, 0.5, 1 }, "nodes (4)")]
        public void CustomWeights_ScaledInListOrderAndACountMismatchWarns(bool faces, double[] w, double[] expected, string warning)
        {
            var input = Kit.Graph(Kit.Grid(2, 2));
            // Node weights when faces is true, otherwise edge weights, on the same 2 by 2 grid of
            // four faces and four inner edges.
            var c = Kit.Run(faces ? (GH_Component)new Face_Size_Node_Weight_Component() : new Custom_Edge_Weight_Component(), input, w);
            var g = Kit.Out<MGraph>(c, 0).Single();
            // Worked: {10, 30, 20, 40} scales as (w - 10) / 30. {5, 1, 3} scales as (w - 1) / 4
            // and the fourth edge keeps 0. The fifth node value 0 still sets the range, so the
            // first four become w / 8.
            Assert.Equal(expected, faces ? Nodes(g) : Edges(g));
            // The input graph keeps its zero weights.
            Assert.Equal(new double[] { 0, 0, 0, 0 }, faces ? Nodes(input) : Edges(input));
            var warnings = Kit.Msgs(c, GH_RuntimeMessageLevel.Warning);
            if (warning == null) Assert.Empty(warnings);
            else Assert.Contains(warning, Assert.Single(warnings));
        }

        [Fact]
        public void GeometryWeights_FollowFoldAngleCentreDistanceAndFaceSize()
        {
            // Ridges of 0, 45 and atan(2) - 45 degrees.
            var ridge = Kit.Graph(Strip(new double[] { 0, 1, 2, 3, 4 }, new double[] { 0, 0, 0, -1, -3 }));
            // Folds of 0, 45 and about 18.43 degrees, scaled by the largest, give 0, 1 and 18.43 /
            // 45 ≈ 0.41.
            Assert.Equal(new[] { 0, 1, 0.41 }, Edges(Solve(new Face_Angle_Weight(), ridge)).Select(x => Math.Round(x, 2)));
            // Faces 3, 1, 2 and 4 wide: centre-edge-centre distances 2, 1.5, 3; the largest face weighs 0.
            var sizes = Kit.Graph(Strip(new double[] { 0, 3, 4, 6, 10 }));
            // The distances 2, 1.5 and 3 scale as (d - 1.5) / 1.5.
            Assert.Equal(new[] { 0.333, 0, 1 }, Edges(Solve(new MDistance_Weight(), sizes)));
            // Sizes 3, 1, 2, 4 map to 1 - (s - 1) / 3, so the smallest face weighs 1.
            Assert.Equal(new[] { 0.333, 1, 0.667, 0 }, Nodes(Solve(new Face_Size_Node_WeightComponent(), sizes)));
        }

        // Every fold of a cube is 90 degrees: equal inputs all weigh 0, and Prim still spans the cube.
        [Fact]
        public void FaceAngleWeight_EqualFoldsWeighZeroAndPrimSpansTheCube()
        {
            var g = Solve(new Face_Angle_Weight(), Kit.Graph(Kit.Cube()));
            // Twelve zeros.
            Assert.Equal(new double[12], Edges(g));
            // Prim starts from face 0; a zero-weight graph must still give all six faces in one
            // tree.
            var tree = Solve(new MST_Prim_Component(), g, 0);
            Assert.True(tree.IsTree() && tree.nodes.Count == 6);
        }

        [Fact]
        public void FaceSizeWeight_ErrorForAGraphReadBackWithoutItsMesh()
        {
            var archive = new GH_Archive();
            // Only the graph is written to the archive, so the copy read back has no base mesh.
            new MGraphGoo(Kit.Graph(Kit.Grid(2, 1))).Write(archive.CreateTopLevelNode("G"));
            var read = new MGraphGoo();
            Assert.True(read.Read(archive.GetRootNode));
            var c = Kit.Run(new Face_Size_Node_WeightComponent(), read);
            Assert.Equal(new[] { "The mesh graph object does not have a base mesh" }, Kit.Msgs(c, GH_RuntimeMessageLevel.Error));
            // After the error nothing is output.
            Assert.Equal(0, Kit.Tree(c, 0).DataCount);
        }
    }
}
