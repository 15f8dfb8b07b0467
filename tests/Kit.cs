using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;

// Mono's WinForms (the component menus) opens its display from whichever thread first makes a
// control; tests made in parallel threads then fail or crash it, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ivy.Tests
{
    /// <summary>Test meshes, and the host's part: feeding a component, solving it, reading its outputs.</summary>
    static class Kit
    {
        /// <summary>Unit cube of 6 quads on 8 shared vertices, wound so that the normals point out.</summary>
        public static Mesh Cube()
        {
            var m = new Mesh();
            for (int i = 0; i < 8; i++) m.Vertices.Add(new Point3d(i & 1, (i >> 1) & 1, (i >> 2) & 1));
            m.Faces.AddFace(0, 2, 3, 1); m.Faces.AddFace(4, 5, 7, 6); m.Faces.AddFace(0, 1, 5, 4);
            m.Faces.AddFace(2, 6, 7, 3); m.Faces.AddFace(0, 4, 6, 2); m.Faces.AddFace(1, 3, 7, 5);
            return m;
        }

        /// <summary>Flat grid of nx by ny unit quads in XY; face y * nx + x.</summary>
        public static Mesh Grid(int nx, int ny)
        {
            var m = new Mesh();
            for (int y = 0; y <= ny; y++)
                for (int x = 0; x <= nx; x++) m.Vertices.Add(new Point3d(x, y, 0));
            for (int y = 0; y < ny; y++)
                for (int x = 0; x < nx; x++)
                {
                    int a = y * (nx + 1) + x;
                    m.Faces.AddFace(a, a + 1, a + nx + 2, a + nx + 1);
                }
            return m;
        }

        /// <summary>
        /// Feeds input i with inputs[i] (null keeps what it has; a tree stays a tree; a list goes to
        /// branch {0}; anything else is one item), then collects and solves as the host does.
        /// </summary>
        public static T Run<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] == null) continue;
                IGH_Param p = component.Params.Input[i];
                p.ClearData();
                if (inputs[i] is IGH_Structure tree) p.AddVolatileDataTree(tree);
                else if (inputs[i] is IEnumerable list && !(inputs[i] is string)) p.AddVolatileDataList(new GH_Path(0), list);
                else p.AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            component.CollectData();
            component.ComputeData();
            return component;
        }

        public static IGH_Structure Tree(GH_Component component, int output) => component.Params.Output[output].VolatileData;

        /// <summary>All items of an output, goo unwrapped to its value.</summary>
        public static List<T> Out<T>(GH_Component component, int output) =>
            Tree(component, output).AllData(false).Select(g => g == null ? default(T) : (T)Value(g)).ToList();

        static object Value(IGH_Goo goo) => goo.GetType().GetProperty("Value").GetValue(goo);

        public static IList<string> Msgs(GH_Component component, GH_RuntimeMessageLevel level) => component.RuntimeMessages(level);

        public static MGraph Graph(Mesh mesh) => Out<MGraph>(Run(new GraphFromMesh(), mesh), 0).Single();

        /// <summary>Graph of an n by n grid whose edge weights i*7 mod m Custom Edge Weight spreads over 0..1.</summary>
        public static MGraph Weighted(int n, int m)
        {
            var g = Graph(Grid(n, n));
            var w = Enumerable.Range(0, g.edges.Count).Select(i => (double)(i * 7 % m)).ToList();
            return Out<MGraph>(Run(new Custom_Edge_Weight_Component(), g, w), 0).Single();
        }
    }
}
