/*
 * Tests FlatFab and FlatFab_Multi by turning a cube's graph into a flat net and checking the cut
 * curves, fold curves, labels and label planes they output. Net passes the graph through
 * MST_Prim_Component and MG_Unroll_First to get a part list and its flat counterpart. Geometry is
 * checked by sampling curves and testing where the points lie against the flat outline or the face
 * contours in the world XY plane. Flap components are run first and their output is fed to
 * FlatFab, and FlatFab_Multi is compared with FlatFab on the same parts placed in a tree.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Ivy.Componenents.Use_Graph;
using Ivy.Components.Use_Graph;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class FabricationJobTests
    {
        // A cube's graph through MST Prim and MeshGraph Unroll: { Sm, Sf }.
        static List<MGraph>[] Net(MGraph g)
        {
            // The single graph from Prim's output 0 is unrolled; outputs 1 and 2 of the unroll
            // become the pair's entries 0 and 1.
            var u = Kit.Run(new MG_Unroll_First(), Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), g), 0).Single());
            return new[] { Kit.Out<MGraph>(u, 1), Kit.Out<MGraph>(u, 2) };
        }

        static GH_Structure<MGraphGoo> AsTree(List<MGraph> parts)
        {
            var t = new GH_Structure<MGraphGoo>();
            // Every part goes on branch {0}, so FlatFab_Multi sees them as one group.
            foreach (var p in parts) t.Append(new MGraphGoo(p), new GH_Path(0));
            return t;
        }

        /// <summary>
        /// 21 points spaced evenly by length, ends included: k/20 for k = 0 to 20.
        /// </summary>
        static IEnumerable<Point3d> Pts(Curve c) => Enumerable.Range(0, 21).Select(k => c.PointAtNormalizedLength(k / 20.0));
        /// <summary>
        /// Tested in the world XY plane with tolerance 1e-6, so points on the region's boundary
        /// come back as Coincident.
        /// </summary>
        static PointContainment At(Curve region, Point3d p) => region.Contains(p, Plane.WorldXY, 1e-6);
        /// <summary>
        /// Expects the flat mesh to have exactly one outline; Single throws otherwise.
        /// </summary>
        static Curve Outline(MGraph flat) => flat.baseMesh.GetOutlines(Plane.WorldXY).Single().ToNurbsCurve();
        // How far the curve gets from the outline.
        static double Reach(Curve outline, Curve c) =>
            Pts(c).Max(p => outline.DuplicateSegments().Min(s => new Line(s.PointAtStart, s.PointAtEnd).ClosestPoint(p, true).DistanceTo(p)));
        /// <summary>
        /// The distinct first path indices of output 0, one for each part that has cut curves.
        /// </summary>
        static int[] Parts(GH_Component c) => Kit.Tree(c, 0).Paths.Select(p => p.Indices[0]).Distinct().ToArray();

        [Fact]
        public void FlatFab_CubeNetCutsAlongItsOutlineFoldsOutAndLabelsEveryFace()
        {
            var net = Net(Kit.Graph(Kit.Cube()));
            var fab = Kit.Run(new FlatFab(), net[0], net[1]);
            var part = net[0].Single();
            // One part, so all output is on path index 0.
            Assert.Equal(new[] { 0 }, Parts(fab));
            // 7 cut edges: on one side the plain line on the outline, on the other a default flap
            // from end to end of it outside.
            Curve outline = Outline(net[1].Single());
            var cuts = Kit.Out<Curve>(fab, 0);
            Assert.All(cuts, c => Assert.Equal(PointContainment.Coincident, At(outline, c.PointAtStart)));
            Assert.Equal(7, cuts.Count(c => At(outline, c.PointAtNormalizedLength(0.5)) == PointContainment.Coincident));
            Assert.Equal(7, cuts.Count(c => At(outline, c.PointAtNormalizedLength(0.5)) == PointContainment.Outside));
            // The 5 tree edges fold out on both sides, each flap on its edge.
            Assert.Equal(new[] { 0, 17, 0 }, new[] { 1, 2, 3 }.Select(i => Kit.Out<Curve>(fab, i).Count));
            // Each face's own label, and each cut edge's on both its sides, placed inside the face.
            var labels = Kit.Out<string>(fab, 4);
            // Each face of the part has one label, "F" followed by its mesh id.
            Assert.Equal(part.nodes.Select(n => "F" + n.meshid).OrderBy(x => x), labels.Where(l => l[0] == 'F').OrderBy(x => x));
            // Each of the 7 cut edges appears as an "E" label exactly twice, once for each side.
            Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 2 }, labels.Where(l => l[0] == 'E').GroupBy(l => l).Select(x => x.Count()));
            // 6 face labels plus 7 cut edges times 2 sides gives 20 planes.
            Assert.Equal(20, Kit.Out<Plane>(fab, 5).Count);
            foreach (var n in part.nodes)
                Assert.All(Kit.Tree(fab, 5).get_Branch(new GH_Path(0, n.meshid)).Cast<GH_Plane>(), p => Assert.Equal(PointContainment.Inside, At(n.contour, p.Value.Origin)));
        }

        [Fact]
        public void FlatFab_DoubleSimpleFlapsOnEveryCutAreCutButKeptOutOfTheOtherFaces()
        {
            var g = Kit.Graph(Kit.Cube());
            var net = Net(g);
            var part = net[0].Single();
            // Wide flaps with a reverse bevel reach over the neighbouring faces at the net's inner corners.
            var flaps = g.edges.Select(e => e.meshid).Except(part.edges.Select(e => e.meshid))
                .Select(t => Kit.Tree(Kit.Run(new SimpleFlap(), g, 0.4, -0.3, true, t), 0).AllData(false).Single()).ToList();
            var fab = Kit.Run(new FlatFab(), net[0], net[1], flaps);
            Curve outline = Outline(net[1].Single());
            var cuts = Kit.Out<Curve>(fab, 0);
            // With a flap on every cut edge, no cut runs along the outline, so every midpoint lies
            // outside it.
            Assert.All(cuts, c => Assert.Equal(PointContainment.Outside, At(outline, c.PointAtNormalizedLength(0.5))));
            // The farthest sampled cut point lies 0.4 to 0.5 from the outline.
            Assert.InRange(cuts.Max(c => Reach(outline, c)), 0.4, 0.5);
            // No sampled cut point lies inside any face, which is how the test shows the
            // overlapping flaps are kept out of the other faces.
            Assert.All(cuts.SelectMany(Pts), p => Assert.All(part.nodes, n => Assert.NotEqual(PointContainment.Inside, At(n.contour, p))));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void FlatFab_CustomFlapHangsFromTheFaceItsDirectionLeavesFoldingOntoTheOther(int onto)
        {
            var g = Kit.Graph(Kit.Cube());
            var net = Net(g);
            // The first cube edge that is not in the spanning tree, so it is a cut edge.
            int t = g.edges.Select(e => e.meshid).Except(net[0].Single().edges.Select(e => e.meshid)).First();
            // The two faces on that edge; onto selects which of them the flap is drawn toward.
            int[] faces = g.baseMesh.TopologyEdges.GetConnectedFaces(t);
            Line ln = g.baseMesh.TopologyEdges.EdgeLine(t);
            // Drawn folded onto that face, the way the direction points.
            Vector3d into = g.baseMesh.Faces.GetFaceCenter(faces[onto]) - ln.PointAt(0.5);
            // An open polyline from the edge start out along the direction and back to the edge
            // end.
            var geo = new List<Curve> { new PolylineCurve(new[] { ln.From, ln.From + into, ln.To + into, ln.To }) };
            var flap = Kit.Tree(Kit.Run(new CustomFlap(), g, into, null, geo, null, t), 0).AllData(false).ToList();
            var fab = Kit.Run(new FlatFab(), net[0], net[1], flap);
            Curve outline = Outline(net[1].Single());
            // Default flaps reach 0.2, this one 0.5.
            int[] wide = faces.Select(f => Kit.Tree(fab, 0).get_Branch(new GH_Path(0, f)).Cast<GH_Curve>().Count(c => Reach(outline, c.Value) > 0.4)).ToArray();
            // With onto = 0, the one wide curve is on faces[1], the face the direction leaves;
            // onto = 1 swaps them.
            Assert.Equal(new[] { onto, 1 - onto }, wide);
        }

        [Fact]
        public void FlatFab_AnEdgeBetweenTwoPartsIsCutNotFolded()
        {
            var net = Net(Kit.Graph(Kit.Cube()));
            var part = net[0].Single();
            // Splitting at the first tree edge gives two parts, so that edge becomes a cut.
            var fab = Kit.Run(new FlatFab(), part.SplitTreeAtEdge(part.edges[0]), net[1]);
            Assert.Equal(new[] { 0, 1 }, Parts(fab));
            // 7 + 1 = 8 cut edges, each with a line and a flap, gives 16 curves.
            Assert.Equal(16, Kit.Out<Curve>(fab, 0).Count);
            Assert.Equal(16, Kit.Out<Curve>(fab, 2).Count);
        }

        [Fact]
        public void FlatFabMulti_GivesFlatFabsLinesForTheSamePartsAsATree()
        {
            var net = Net(Kit.Graph(Kit.Cube()));
            var fab = Kit.Run(new FlatFab(), net[0], net[1]);
            var multi = Kit.Run(new FlatFab_Multi(), AsTree(net[0]), AsTree(net[1]));
            // Curves are compared by their sampled points, so order and curve type don't matter.
            for (int i = 0; i < 4; i++)
                Assert.Equal(Kit.Out<Curve>(fab, i).Select(Key).OrderBy(x => x), Kit.Out<Curve>(multi, i).Select(Key).OrderBy(x => x));
            Assert.Equal(Kit.Out<string>(fab, 4).OrderBy(x => x), Kit.Out<string>(multi, 4).OrderBy(x => x));
        }

        // A branch with no parts is an error, not a crash.
        [Fact]
        public void FlatFabMulti_ABranchWithNoPartsIsAnError()
        {
            var net = Net(Kit.Graph(Kit.Cube()));
            var sm = AsTree(net[0]);
            var sf = AsTree(net[1]);
            // Adds an empty branch {1} to both trees.
            sm.EnsurePath(new GH_Path(1));
            sf.EnsurePath(new GH_Path(1));
            var multi = Kit.Run(new FlatFab_Multi(), sm, sf);
            Assert.Equal(new[] { "Each branch needs at least one part" }, Kit.Msgs(multi, GH_RuntimeMessageLevel.Error));
        }

        /// <summary>
        /// Keeps X and Y rounded to 5 decimals, so tiny float differences don't break a match; Z is
        /// ignored.
        /// </summary>
        static string Key(Curve c) => string.Join(";", Pts(c).Select(p => string.Format("{0:F5},{1:F5}", p.X, p.Y)));

        [Fact]
        public void FlatFabs_RejectPartsOfTwoOriginalGraphs()
        {
            var a = Net(Kit.Graph(Kit.Cube()));
            var b = Net(Kit.Graph(Kit.Cube()));
            // Parts from two separately built cubes in one list, which both components must refuse
            // with a single error.
            var sm = a[0].Concat(b[0]).ToList();
            var sf = a[1].Concat(b[1]).ToList();
            var fab = Kit.Run(new FlatFab(), sm, sf);
            var multi = Kit.Run(new FlatFab_Multi(), AsTree(sm), AsTree(sf));
            Assert.All(new GH_Component[] { fab, multi }, c => Assert.Contains("same original graph", Kit.Msgs(c, GH_RuntimeMessageLevel.Error).Single()));
        }
    }
}
