using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace Ivy.Tests
{
    public class PluginJobTests
    {
        // The host finds the plug-in through its GH_AssemblyInfo and creates every component of
        // that assembly; each shows its placeholder icon under the Ivy tab with its own Guid.
        [Fact]
        public void Load_FindsIvyInfoAndEveryComponentWithIconAndOwnGuid()
        {
            Assembly ivy = typeof(GraphFromMesh).Assembly;
            var info = (GH_AssemblyInfo)Activator.CreateInstance(ivy.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Assert.Equal("Ivy", info.Name);
            Assert.Equal(new Size(24, 24), info.Icon.Size);

            var components = ivy.GetTypes().Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();
            Assert.Equal(38, components.Count);
            PropertyInfo icon = typeof(GH_DocumentObject).GetProperty("Icon", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.All(components, c =>
            {
                Assert.Equal("Ivy", c.Category);
                Assert.NotNull(icon.GetValue(c));
                Assert.NotEmpty(c.Params.Output);
            });
            Assert.Equal(38, components.Select(c => c.ComponentGuid).Distinct().Count());
        }

        // The graph previews its base mesh shaded, its mesh as wires and one curve per graph edge.
        [Fact]
        public void Preview_DrawsTheBaseMeshAndOneCurvePerEdge()
        {
            var goo = new MGraphGoo(Kit.Graph(Kit.Cube()));
            var pipeline = new DisplayPipeline();
            goo.DrawViewportMeshes(new GH_PreviewMeshArgs(pipeline));
            goo.DrawViewportWires(new GH_PreviewWireArgs(pipeline, Color.Black, 1));
            Assert.Equal(2, pipeline.Drawn.OfType<Mesh>().Count());
            Assert.Equal(12, pipeline.Drawn.OfType<Curve>().Count());
        }

        // A graph wired into a mesh input casts out to the mesh of its faces.
        [Fact]
        public void MGraphParameter_AGraphWiredIntoAMeshInputGivesItsMesh()
        {
            var graph = new GraphFromMesh();
            graph.Params.Input[0].AddSource(Kit.Run(new MST_Prim_Component(), Kit.Graph(Kit.Grid(2, 2)), 0).Params.Output[0]);
            Assert.Equal(4, Kit.Out<MGraph>(Kit.Run(graph), 0).Single().nodes.Count);
        }
    }
}
