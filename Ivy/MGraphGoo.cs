/*
 * Wraps an MGraph so Grasshopper can pass, cast, preview, transform and store it as geometry.
 * Geometry queries, transforms and previews all work through the graph's baseMesh, and give empty
 * or null results when there is no graph or no base mesh. Casting builds a new graph from a
 * single-piece mesh that MeshTools.ManifoldMesh accepts, and hands the graph back either as itself
 * or as a mesh. Write stores the whole graph as one binary-formatted byte array under MGraphKey,
 * and Read restores it through GraphBinder, which limits the types the formatter may build.
 */
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Rhino.Geometry.Collections;
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ivy
{
    public class MGraphGoo : GH_GeometricGoo<MGraph>, IGH_PreviewData
    {
        /// <summary>
        /// Display settings shared by every MGraphGoo, so changing one changes all previews; the
        /// drawing methods below read graphMeshColor.
        /// </summary>
        public static Color graphWireColorSelected = Color.Turquoise;
        public static Color graphWireColor = Color.IndianRed;
        public static Color graphMeshColorSelected = Color.LightSlateGray;
        public static Color graphMeshColor = Color.LightCoral;
        public static int graphWireCrvSelected = 2;
        public static int graphWireCrv = 1;
        public static double graphMeshTransSelected = 0.85;
        public static double graphMeshTrans = 0.95;
        public static int graphPointSelected = 2;
        public static int graphPoint = 2;
        public static int graphRoot = 7;
        public static Color grapRootColorSelected = Color.OrangeRed;
        /// <summary>
        /// Write stores the graph bytes under this key and Read looks for the same key; data stored
        /// under any other key reads back as a null graph.
        /// </summary>
        private const string MGraphKey = "MGraph";

        /// <summary>
        /// A default goo holds an empty MGraph rather than null.
        /// </summary>
        public MGraphGoo()

        {
            Value = new MGraph();
        }


        /// <summary>
        /// A null argument is replaced by an empty MGraph, so this constructor never leaves Value
        /// null.
        /// </summary>
        public MGraphGoo(MGraph mgraph)

        {
            if (mgraph == null)
            {
                mgraph = new MGraph();
            }
            Value = mgraph;
        }


        /// <summary>
        /// Scripts receive a new MGraph built from Value rather than Value itself.
        /// </summary>
        public override object ScriptVariable()
        {
            return new MGraph(Value, true);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return DuplicateMGraphGoo();
        }


        /// <summary>
        /// Value.Duplicate() supplies the copy; a null Value becomes an empty graph, so the
        /// duplicate never holds null.
        /// </summary>
        public MGraphGoo DuplicateMGraphGoo()
        {
            return new MGraphGoo(Value == null ? new MGraph() : Value.Duplicate());
        }




        public override bool IsValid
        {
            get
            {
                if (Value == null)
                {
                    return false;
                }
                return Value.IsValid;
            }
        }




        public override string IsValidWhyNot
        {
            get
            {
                if (Value == null)
                {
                    return "No internal MGraph object";
                }
                return Value.IsValidWhyNot;
            }
        }




        public override string ToString()
        {
            return Value == null ? "Null MGraph" : Value.ToString();
        }




        public override string TypeName
        {
            get
            {
                return "MGraph";
            }
        }




        public override string TypeDescription
        {
            get
            {
                return "An object that encodes the graph associated with a certain mesh (the graph may not reflect the attributes of the mesh)";
            }
        }




        /// <summary>
        /// The box comes from the base mesh alone, computed accurately; a graph without a base mesh
        /// reports BoundingBox.Empty.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                return Value == null ? BoundingBox.Empty : Value.baseMesh == null ? BoundingBox.Empty : Value.baseMesh.GetBoundingBox(true);
            }
        }




        /// <summary>
        /// Same source as Boundingbox, with the transform applied while measuring; the mesh itself
        /// is not changed.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            return Value == null ? BoundingBox.Empty : Value.baseMesh == null ? BoundingBox.Empty : Value.baseMesh.GetBoundingBox(xform);
        }




        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(MGraph)))
            {
                // The target is the same object as Value, not a copy, so changes made through it
                // reach this goo's graph.
                target = Value == null ? default(Q) : (Q)(object)Value;
                return true;
            }

            // Success is reported even when target is left null because the graph or its base mesh
            // is missing.
            if (typeof(Q).IsAssignableFrom(typeof(GH_Mesh)))
            {
                if (Value == null)
                {
                    target = default(Q);
                }
                else if (Value.baseMesh == null)
                {
                    target = default(Q);
                }
                else
                {
                    // Wraps a shallow duplicate of the mesh that Value.ToMesh() returns.
                    GH_Mesh result = new GH_Mesh(Value.ToMesh().DuplicateShallow() as Mesh);
                    target = (Q)(object)result;
                }
                return true;
            }

            target = default(Q);
            return false;
        }




        /// <summary>
        /// Null and unrecognised sources are refused; meshes become a new graph only under the
        /// checks below.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }

            if (typeof(MGraph).IsAssignableFrom(source.GetType()))
            {
                Value = (MGraph)source;
                return true;
            }

            if (typeof(Mesh).IsAssignableFrom(source.GetType()))
            {
                Mesh mesh = (Mesh)source;
                // A mesh of several disconnected pieces is refused; for example, two separate
                // boxes in one Mesh give a DisjointMeshCount of 2.
                if (mesh.DisjointMeshCount > 1)
                {
                    return false;
                }

                // Only a mesh that MeshTools.ManifoldMesh accepts becomes a graph.
                if (MeshTools.ManifoldMesh(mesh))
                {
                    Value = new MGraph(mesh, 1);
                    return true;
                }
                return false;
            }

            // The same rules apply to a mesh already wrapped in a GH_Mesh, read through its Value.
            if (typeof(GH_Mesh).IsAssignableFrom(source.GetType()))
            {
                GH_Mesh mesh = (GH_Mesh)source;
                if (mesh.Value.DisjointMeshCount > 1)
                {
                    return false;
                }

                if (MeshTools.ManifoldMesh(mesh.Value))
                {
                    Value = new MGraph(mesh.Value, 1);
                    return true;
                }
                return false;
            }
            return false;
        }




        public override IGH_GeometricGoo Transform(Transform xform)
        {
            if (Value == null)
            {
                return null;
            }

            if (Value.baseMesh == null)
            {
                return null;
            }
            // The base mesh is duplicated before it is moved, so this goo keeps its graph and
            // mesh. The new goo gets a graph built from Value, and its baseMesh is then replaced
            // by the moved copy.
            Mesh newmesh = Value.baseMesh.DuplicateMesh();
            newmesh.Transform(xform);
            return new MGraphGoo(new MGraph(Value, true)) { Value = { baseMesh = newmesh } };
        }




        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {

            if (Value == null)
            {
                return null;
            }

            if (Value.baseMesh == null)
            {
                return null;
            }
            // These are the same steps as Transform, with the space morph applied to the mesh
            // copy.
            Mesh newmesh = Value.baseMesh.DuplicateMesh();
            xmorph.Morph(newmesh);
            return new MGraphGoo(new MGraph(Value,true)) { Value = { baseMesh = newmesh} };
        }




        /// <summary>
        /// Preview clipping uses the same base-mesh box, so a graph with no base mesh gives an
        /// empty box.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get
            {
                return Boundingbox;
            }
        }




        /// <summary>
        /// Shades the base mesh in graphMeshColor with transparency 0.9; the graph edges are drawn
        /// only in DrawViewportWires.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (Value == null)
            {
                return;
            }

            if (Value.baseMesh != null)
            {

                args.Pipeline.DrawMeshShaded(Value.baseMesh, new DisplayMaterial(graphMeshColor, 0.9));
            }
        }




        public void DrawViewportWires(GH_PreviewWireArgs args)
        {

            if (Value == null)
            {
                return;
            }

            if (Value.baseMesh != null)
            {
                // The mesh wires come from Value.ToMesh(), while the edge curves below are traced
                // over baseMesh.
                args.Pipeline.DrawMeshWires(Value.ToMesh(), graphMeshColor, args.Thickness);
            }

            if(Value.edges != null && Value.edges.Count > 0)
            {
                // Each graph edge becomes one curve from GetEdgeTraversingCurve on the base mesh,
                // drawn in the preview's own colour and thickness.
                var edgesPlines = Value.edges.Select(x => x.GetEdgeTraversingCurve(Value.baseMesh)).ToArray();
                for(int i = 0; i < edgesPlines.Length; i++)
                {
                    args.Pipeline.DrawCurve(edgesPlines[i], args.Color, args.Thickness);
                }

            }
        }




        /// <summary>
        /// The whole graph goes through BinaryFormatter into one byte array. Fields marked
        /// NonSerialized, such as MNode.neighbors, are not stored and read back as null.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream memstream = new MemoryStream();
            formatter.Serialize(memstream, Value);
            writer.SetByteArray(MGraphKey, memstream.ToArray());
            return true;
        }




        public override bool Read(GH_IReader reader)
        {
            // A missing key is not an error: the goo is left with a null Value and reading still
            // succeeds.
            if (!reader.ItemExists(MGraphKey))
            {
                Value = null;
                return true;
            }
            MemoryStream memstream = new MemoryStream(reader.GetByteArray(MGraphKey));
            // GraphBinder checks every type named in the stream before the formatter builds it.
            BinaryFormatter formatter = new BinaryFormatter { Binder = new GraphBinder() };
            // Setting Position to zero makes Deserialize read from the first byte.
            memstream.Position = 0;
            // The 'as' cast leaves Value null when the stream's root object is not an MGraph.
            Value = formatter.Deserialize(memstream) as MGraph;
            return true;
        }

        /// <summary>
        /// Lets the formatter make only the types that a stored graph holds: this assembly's, the
        /// geometry library's, plain values, and the system's collections and comparers of them.
        /// </summary>
        private sealed class GraphBinder : SerializationBinder
        {
            /// <summary>
            /// These names are compared with Type.FullName. The generic entries are open
            /// definitions such as List`1, and Allowed checks their type arguments separately.
            /// </summary>
            private static readonly HashSet<string> SystemTypes = new HashSet<string> {
                "System.String", "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
                "System.Collections.Generic.HashSet`1", "System.Collections.Generic.KeyValuePair`2", "System.Tuple`2",
                "System.Collections.Generic.GenericEqualityComparer`1", "System.Drawing.Color" };

            /// <summary>
            /// Resolves the type from the stream's assembly and type names. It throws
            /// SerializationException, which stops Deserialize, when the type cannot be found or is
            /// not allowed.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !Allowed(type))
                {
                    throw new SerializationException("A stored graph holds no " + typeName);
                }
                return type;
            }

            /// <summary>
            /// A closed generic passes only if its definition and every argument pass. For example,
            /// Dictionary&lt;int, List&lt;string&gt;&gt; passes because Dictionary`2 and List`1 are
            /// listed, int is primitive and String is listed.
            /// </summary>
            private static bool Allowed(Type type)
            {
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    return Allowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
                }
                return type.Assembly == typeof(MGraph).Assembly || type.Assembly == typeof(Mesh).Assembly
                    || type.IsPrimitive || type.IsEnum || SystemTypes.Contains(type.FullName);
            }
        }
    }
}
