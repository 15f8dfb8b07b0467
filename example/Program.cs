using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace IvyExample
{
    /// <summary>
    /// Does the host's part for one chain of Ivy's components: reads a mesh from an OBJ file, loads the
    /// components from the assembly that holds IvyInfo, wires Graph from Mesh -> Face Angle Edge Weight ->
    /// MST Prim -> MeshGraph Unroll -> Flat Fabrication as a user would, solves them in order and prints
    /// each output's item count and each component's runtime messages.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Example.exe MESH.obj");
                return 2;
            }
            string path = args[0];
            Mesh mesh;
            try
            {
                mesh = ReadObj(path);
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("Cannot read the mesh from '" + path + "': " + e.Message);
                return 1;
            }
            Console.WriteLine("Mesh " + Path.GetFileName(path) + ": " + mesh.Vertices.Count + " vertices, " + mesh.Faces.Count + " faces");

            // The host finds the plug-in by its GH_AssemblyInfo and creates every component of that assembly.
            var assembly = typeof(Ivy.IvyInfo).Assembly;
            var components = assembly.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToDictionary(c => c.Name);
            Console.WriteLine("Loaded " + components.Count + " components from " + assembly.GetName().Name);

            GH_Component graph = components["Graph from Mesh"], weight = components["Face Angle Edge Weight"],
                tree = components["MST Prim"], unroll = components["MeshGraph Unroll"], fab = components["Flat Fabrication"];
            graph.Params.Input[0].AddVolatileData(new GH_Path(0), 0, mesh);
            weight.Params.Input[0].AddSource(graph.Params.Output[0]);
            tree.Params.Input[0].AddSource(weight.Params.Output[0]);
            tree.Params.Input[1].AddVolatileData(new GH_Path(0), 0, 0);
            unroll.Params.Input[0].AddSource(tree.Params.Output[0]);
            foreach (string name in new[] { "SplitMeshgraphs", "SplitFlatGraphs" })
            {
                fab.Params.Input.First(p => p.Name == name).AddSource(unroll.Params.Output.First(p => p.Name == name));
            }

            foreach (GH_Component c in new[] { graph, weight, tree, unroll, fab })
            {
                c.CollectData();
                c.ComputeData();
                Console.WriteLine(c.Name + ": " + string.Join(", ", c.Params.Output.Select(o => o.Name + " " + o.VolatileData.DataCount)));
                foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                {
                    foreach (string message in c.RuntimeMessages(level))
                    {
                        Console.WriteLine("  " + level + ": " + message);
                    }
                }
            }
            return 0;
        }

        /// <summary>Reads the vertices (v) and faces (f, 3 or 4 corners, 1-based or negative) of an OBJ file.</summary>
        static Mesh ReadObj(string path)
        {
            var mesh = new Mesh();
            foreach (string line in File.ReadLines(path))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                if (parts[0] == "v")
                {
                    double[] xyz = parts.Skip(1).Take(3).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    mesh.Vertices.Add(new Point3d(xyz[0], xyz[1], xyz[2]));
                }
                else if (parts[0] == "f")
                {
                    int[] corners = parts.Skip(1).Select(s => int.Parse(s.Split('/')[0], CultureInfo.InvariantCulture)).Select(i => i < 0 ? mesh.Vertices.Count + i : i - 1).ToArray();
                    if (corners.Length == 3) mesh.Faces.AddFace(corners[0], corners[1], corners[2]);
                    else if (corners.Length == 4) mesh.Faces.AddFace(corners[0], corners[1], corners[2], corners[3]);
                    else throw new FormatException("only triangles and quads are read: " + line);
                }
            }
            if (mesh.Faces.Count == 0) throw new FormatException("no faces");
            return mesh;
        }
    }
}
