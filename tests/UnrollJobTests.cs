using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Ivy.Componenents.Use_Graph;
using Ivy.Components.Use_Graph;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class UnrollJobTests
    {
        static MGraph Tree(Mesh m) => Kit.Out<MGraph>(Kit.Run(new MST_Prim_Component(), Kit.Graph(m)), 0).Single();
        static List<Point3d> Corners(Mesh m, int f) => MNode.GetVertex4Face(m, f).Select(v => (Point3d)m.Vertices[v]).ToList();

        // Five unit squares around the origin between the spokes x, y, -x, -z, -y: 450 degrees at one vertex.
        static Mesh Saddle()
        {
            var m = new Mesh();
            var d = new[] { new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(-1, 0, 0), new Point3d(0, 0, -1), new Point3d(0, -1, 0) };
            m.Vertices.Add(new Point3d(0, 0, 0));
            foreach (var p in d) m.Vertices.Add(p);
            for (int i = 0; i < 5; i++) m.Vertices.Add(d[i] + d[(i + 1) % 5]);
            for (int i = 0; i < 5; i++) m.Faces.AddFace(0, 1 + i, 6 + i, 1 + (i + 1) % 5);
            return m;
        }

        [Fact]
        public void Unroll_CubeTreeLaysItsSixFacesWholeIntoThePlaneAsOnePart()
        {
            Mesh cube = Kit.Cube();
            MGraph tree = Tree(cube);
            // A curve on a face travels with it: corner 0 to corner 2 of face 3.
            var c3 = Corners(cube, 3);
            tree.nodeDict[3].inNode = new List<Curve> { new LineCurve(c3[0], c3[2]) };
            var u = Kit.Run(new MG_Unroll_First(), tree);

            Mesh flat = Kit.Out<Mesh>(u, 0).Single();
            Assert.Equal(6, flat.Faces.Count);
            Assert.All(Enumerable.Range(0, flat.Vertices.Count), v => Assert.Equal(0, flat.Vertices[v].Z, 6));
            // Whole unit squares, none on another: every face centre is one side from its nearest.
            for (int f = 0; f < 6; f++)
            {
                var p = Corners(flat, f);
                Assert.Equal(1, MeshTools.TriQuadArea(p), 6);
                Assert.All(p, (q, i) => Assert.Equal(1, q.DistanceTo(p[(i + 1) % 4]), 6));
                Point3d c = flat.Faces.GetFaceCenter(f);
                Assert.Equal(1, Enumerable.Range(0, 6).Where(g => g != f).Min(g => flat.Faces.GetFaceCenter(g).DistanceTo(c)), 6);
            }
            Assert.Empty(Kit.Out<int>(u, 3));
            Assert.Single(Kit.Out<MGraph>(u, 1));
            // The flat part: every face once, joined along the 5 folds.
            MGraph sf = Kit.Out<MGraph>(u, 2).Single();
            Assert.Equal(Enumerable.Range(0, 6), sf.nodes.Select(n => n.origMeshid).OrderBy(x => x));
            Assert.Equal(5, sf.edges.Count);
            MNode n3 = sf.nodes.Single(n => n.origMeshid == 3);
            var p3 = n3.GetPoints4Node(sf.baseMesh);
            Assert.Equal(0, n3.inNode.Single().PointAtStart.DistanceTo(p3[0]), 6);
            Assert.Equal(0, n3.inNode.Single().PointAtEnd.DistanceTo(p3[2]), 6);
            Assert.All(sf.nodes.Where(n => n != n3), n => Assert.Empty(n.inNode));
        }

        [Fact]
        public void Unroll_FacesAroundASaddleOverlapAndComeBackInTwoPartsWithTheCutListed()
        {
            var plane = new Plane(new Point3d(5, 0, 0), new Vector3d(1, 1, 1));
            var u = Kit.Run(new MG_Unroll_First(), Tree(Saddle()), 2, plane);

            // The start face comes first, centred on the plane's origin; all faces lie in the plane.
            Mesh flat = Kit.Out<Mesh>(u, 0).Single();
            Assert.Equal(0, flat.Faces.GetFaceCenter(0).DistanceTo(plane.Origin), 6);
            Assert.All(Enumerable.Range(0, flat.Vertices.Count), v => Assert.Equal(0, ((Point3d)flat.Vertices[v] - plane.Origin) * plane.ZAxis, 5));
            // The path's two end faces lie on each other, so one fold of the path is cut.
            var cuts = Kit.Out<int>(u, 3);
            var sm = Kit.Out<MGraph>(u, 1);
            Assert.Single(cuts);
            Assert.Equal(2, sm.Count);
            Assert.Equal(5, sm.Sum(g => g.nodes.Count));
            Assert.Equal(3, sm.Sum(g => g.edges.Count));
            Assert.DoesNotContain(cuts[0], sm.SelectMany(g => g.edges).Select(e => e.meshid));
            Assert.Equal(2, Kit.Out<MGraph>(u, 2).Count);
        }

        [Fact]
        public void Unroll_FlatMeshStaysOnePieceThoughFacesMeetAcrossCuts()
        {
            var u = Kit.Run(new MG_Unroll_First(), Tree(Kit.Grid(3, 3)), 4, new Plane(new Point3d(1, 2, 3), new Vector3d(0.3, -1, 2)));
            Assert.Empty(Kit.Out<int>(u, 3));
            Assert.Equal(9, Kit.Out<MGraph>(u, 2).Single().nodes.Count);
        }

        [Fact]
        public void FlatFab_RunsOnTheUnrollPartsWiredByName()
        {
            var u = Kit.Run(new MG_Unroll_First(), Tree(Saddle()));
            var fab = new FlatFab();
            foreach (var name in new[] { "SplitMeshgraphs", "SplitFlatGraphs" })
                fab.Params.Input.Single(p => p.Name == name).AddSource(u.Params.Output.Single(p => p.Name == name));
            Kit.Run(fab);
            Assert.Empty(Kit.Msgs(fab, GH_RuntimeMessageLevel.Error));
            Assert.Equal(new[] { 0, 1 }, Kit.Tree(fab, 0).Paths.Select(p => p.Indices[0]).Distinct().OrderBy(i => i));
            // The 3 folds left in the parts on both sides, and the 2 cut edges on the side holding their flap.
            Assert.Equal(8, new[] { 1, 2, 3 }.Sum(i => Kit.Out<Curve>(fab, i).Count));
        }

        [Fact]
        public void VisualUnroll_BlendsFromTheShapeToFlatOnTheRootFaceAndKeepsNearFacesFixed()
        {
            Mesh cube = Kit.Cube();
            MGraph tree = Tree(cube);
            // Per original face: how far its corners moved; and how far the corners are off the root plane.
            double[] Moved(MG_Unroll_Viz v)
            {
                MGraph g = Kit.Out<MGraph>(v, 0).Single();
                return g.nodes.OrderBy(n => n.origMeshid).Select(n => n.GetPoints4Node(g.baseMesh).Zip(Corners(cube, n.origMeshid), (a, b) => a.DistanceTo(b)).Max()).ToArray();
            }
            double Off(MG_Unroll_Viz v)
            {
                Plane rp = Kit.Out<Plane>(v, 1).Single();
                Mesh m = Kit.Out<MGraph>(v, 0).Single().baseMesh;
                return Enumerable.Range(0, m.Vertices.Count).Max(i => System.Math.Abs(((Point3d)m.Vertices[i] - rp.Origin) * rp.ZAxis));
            }
            var shape = Kit.Run(new MG_Unroll_Viz(), tree, 0, 0.0);
            var half = Kit.Run(new MG_Unroll_Viz(), tree, 0, 0.5);
            var flat = Kit.Run(new MG_Unroll_Viz(), tree, 0, 1.0);
            Assert.All(Moved(shape), d => Assert.Equal(0, d, 6));
            Assert.Equal(0, Off(flat), 6);
            Assert.Equal(0, Moved(flat)[0], 6);
            Assert.Equal(1, Off(shape), 6);
            // The sides stand at 45 degrees; the top, on a side, is turned 45 more: upright.
            Assert.Equal(1 + System.Math.Sqrt(0.5), Off(half), 5);
            Assert.InRange(Moved(half).Max(), 0.3, Moved(flat).Max() - 0.3);

            // Faces one step from the root stay put with D = 2; the others still unfold.
            var near = tree.nodeDict[0].neighbors.Select(n => n.meshid).ToList();
            double[] moved = Moved(Kit.Run(new MG_Unroll_Viz(), tree, 0, 1.0, 2));
            Assert.All(near.Append(0), f => Assert.Equal(0, moved[f], 6));
            Assert.All(Enumerable.Range(0, 6).Except(near.Append(0)), f => Assert.True(moved[f] > 0.5));
            // D counts steps from the root face, which is 0 steps from itself.
            tree.RootDistTreeNodes();
            Assert.Equal(0, tree.root.rootDist);
            Assert.All(near, f => Assert.Equal(1, tree.nodeDict[f].rootDist));
        }

        [Fact]
        public void Unrolls_RejectAGraphThatIsNotATree()
        {
            MGraph g = Kit.Graph(Kit.Cube());
            foreach (GH_Component c in new GH_Component[] { Kit.Run(new MG_Unroll_First(), g), Kit.Run(new MG_Unroll_Viz(), g) })
            {
                Assert.Equal(new[] { "The Graph needs to be a tree. Have you used a make-tree graph component ?" }, Kit.Msgs(c, GH_RuntimeMessageLevel.Error));
                Assert.Equal(0, Kit.Tree(c, 0).DataCount);
            }
        }

        [Theory]
        [InlineData(-0.1)]
        [InlineData(1.5)]
        public void VisualUnroll_RejectsACoefficientOutside0To1(double coef)
        {
            var v = Kit.Run(new MG_Unroll_Viz(), Tree(Kit.Cube()), 0, coef);
            Assert.Equal(new[] { "The value must be between 0.0 and 1.0" }, Kit.Msgs(v, GH_RuntimeMessageLevel.Error));
            Assert.Equal(0, Kit.Tree(v, 0).DataCount);
        }
    }
}
