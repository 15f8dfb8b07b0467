/*
 * Tests of what the host sees: context menu toggles, storing a toggle's state through a GH_Archive
 * write and read, and MGraphGoo's byte round trip. Item builds a fresh menu on every call, so each
 * lookup shows the component's current setting rather than an earlier menu's state. Writes and
 * reads go through archives built in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Xunit;

namespace Ivy.Tests
{
    public class GrasshopperStandInJobTests
    {
        // The component menu as the host builds it, and its item with that text (the trailing
        // space of Color_Weight's unchecked label ignored).
        static ToolStripMenuItem Item(GH_Component c, string text)
        {
            var menu = new ToolStripDropDown();
            c.AppendAdditionalMenuItems(menu);
            // Single fails the test if no item or several items carry the text.
            return menu.Items.OfType<ToolStripMenuItem>().Single(x => x.Text.TrimEnd() == text);
        }

        [Theory]
        [InlineData(typeof(MST_Kruskal), "Sparse")]
        [InlineData(typeof(Multi_Root_MST_concavity), "Sparse")]
        [InlineData(typeof(KMeansStep), "Parallel Calculation")]
        [InlineData(typeof(Color_Weight), "Enhanced preview")]
        public void MenuItem_ClickFlipsTheSettingTheMenuShows(Type type, string text)
        {
            var c = (GH_Component)Activator.CreateInstance(type);
            bool before = Item(c, text).Checked;
            Item(c, text).PerformClick();
            Assert.Equal(!before, Item(c, text).Checked);
            // A second click must restore the first state, so the toggle has no third state.
            Item(c, text).PerformClick();
            Assert.Equal(before, Item(c, text).Checked);
        }

        [Theory]
        [InlineData(typeof(MST_Kruskal), "Sparse")]
        [InlineData(typeof(Multi_Root_MST_concavity), "Sparse")]
        [InlineData(typeof(KMeansStep), "Parallel Calculation")]
        public void WriteRead_KeepsTheMenuStateAndAFileWithoutTheKeyReadsOff(Type type, string text)
        {
            var c = (GH_Component)Activator.CreateInstance(type);
            // The setting is turned on before writing.
            if (!Item(c, text).Checked) Item(c, text).PerformClick();
            var archive = new GH_Archive();
            Assert.True(c.Write(archive.CreateTopLevelNode("Component")));
            var read = (GH_Component)Activator.CreateInstance(type);
            // The reader starts with the setting off, so only Read can turn it on.
            if (Item(read, text).Checked) Item(read, text).PerformClick();
            Assert.True(read.Read(archive.GetRootNode));
            Assert.True(Item(read, text).Checked);

            var empty = new GH_Archive();
            // A node without the setting's key must read back as off, not keep the current value.
            empty.CreateTopLevelNode("Component");
            Assert.True(read.Read(empty.GetRootNode));
            Assert.False(Item(read, text).Checked);
        }

        [Fact]
        public void MGraphGoo_WriteRead_RoundTripsNodesAndEdges()
        {
            var g = Kit.Graph(Kit.Cube());
            var archive = new GH_Archive();
            Assert.True(new MGraphGoo(g).Write(archive.CreateTopLevelNode("MGraph")));
            var read = new MGraphGoo();
            Assert.True(read.Read(archive.GetRootNode));
            // The read graph holds new objects, so ids and weights are compared, not references.
            Assert.Equal(g.nodes.Select(n => n.meshid), read.Value.nodes.Select(n => n.meshid));
            Assert.Equal(g.edges.Select(e => (e.meshid, e.nodes[0].meshid, e.nodes[1].meshid, e.weight)),
                read.Value.edges.Select(e => (e.meshid, e.nodes[0].meshid, e.nodes[1].meshid, e.weight)));
            Assert.Equal(g.root.meshid, read.Value.root.meshid);

            // Stored bytes that hold anything but a graph's types are refused, not read as no graph.
            var bytes = new MemoryStream();
            // A valid BinaryFormatter stream that holds a Version, not a graph.
            new BinaryFormatter().Serialize(bytes, new Version(1, 2));
            var other = new GH_Archive();
            other.CreateTopLevelNode("MGraph").SetByteArray("MGraph", bytes.ToArray());
            Assert.Throws<SerializationException>(() => new MGraphGoo().Read(other.GetRootNode));
        }
    }
}
