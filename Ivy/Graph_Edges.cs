/*
 * Turns each mesh graph in the input tree into per-edge data trees, one branch per edge, holding
 * the edge's geometry, weight, connected node ids, dihedral angle and bend type. Edges are walked
 * in order of mesh id. Every output tree uses the same path for a given edge, so items at matching
 * paths describe the same edge. All trees are then simplified alike before being set on the
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Ivy
{
    public class Graph_Edges : GH_Component
    {
        public Graph_Edges() : base("Graph Edges", "Edges", "Outputs the relevant information (geometric and numeric) stored in the MeshGraph object edges", "Ivy", "1|Mesh Graph")
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Tree access keeps the input paths, which become the start of every output path.
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Mesh Id", "Id", "The number Id of the corresponding mesh face", GH_ParamAccess.tree);
            pManager.AddCurveParameter("GraphEdge", "gE", "The polyline representing the geometric connection between two nodes", GH_ParamAccess.tree);
            pManager.AddLineParameter("TopoEdge", "tE", "The line representing the geometry of the mesh edge", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Weight", "W", "The weight of the edge if it is set", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Nodes", "N", "The number Id for the nodes connected by the edge", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Angle", "A", "The dihedral angle between the faces separated by the edge", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Bend", "B", "Bend type 1 = Flat; 2 = Convex; 3 = Concave ", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 0. Placeholder variables 
            GH_Structure<MGraphGoo> graphTree = new GH_Structure<MGraphGoo>();

            // 1. Grab data 
            if (!DA.GetDataTree(0, out graphTree)) { return; }

            // 2. prepare the data tree and trees to hold outputs
            GH_Structure<GH_Integer> meshId = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> weights = new GH_Structure<GH_Number>();
            GH_Structure<GH_Curve> nodeEdge = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Line> meshEdge = new GH_Structure<GH_Line>();
            GH_Structure<GH_Integer> meshNodes = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> angles = new GH_Structure<GH_Number>();
            GH_Structure<GH_Integer> bend = new GH_Structure<GH_Integer>();

            // 3. Collect the edge information and add to trees
            foreach (GH_Path path in graphTree.Paths)
            {
                for (int i = 0; i < graphTree.get_Branch(path).Count; i++)
                {
                    // A new MGraph is built from each item's value; its edges and base mesh supply
                    // all the output data.
                    var thisGraph = new MGraph(graphTree.get_DataItem(path, i).Value);
                    // Sorting a new list orders the edges by mesh id without reordering
                    // thisGraph.edges.
                    List<MEdge> allEdges = new List<MEdge>(thisGraph.edges);
                    allEdges.Sort((x, y) => x.meshid.CompareTo(y.meshid));
                    GH_Path basePath = path.AppendElement(i); //basepath for output (original path + graph number in list)

                    foreach (MEdge e in allEdges)
                    {
                        // Each edge gets its own branch; for example, a graph at path {0;1}, item
                        // 2, with edge 17 writes to {0;1;2;17}.
                        GH_Path edgePath = new GH_Path(basePath).AppendElement(e.meshid);
                        nodeEdge.Append(new GH_Curve(e.GetEdgeTraversingCurve(thisGraph.baseMesh)), edgePath);
                        // The edge's mesh id is used as a topology edge index into the base mesh.
                        meshEdge.Append(new GH_Line(thisGraph.baseMesh.TopologyEdges.EdgeLine(e.meshid)), edgePath);
                        meshId.Append(new GH_Integer(e.meshid), edgePath);
                        weights.Append(new GH_Number(e.weight), edgePath);
                        // All node ids of the edge go into the same branch, so this tree can hold
                        // several items per path while the others hold one.
                        meshNodes.AppendRange(e.nodes.Select(x => new GH_Integer(x.meshid)).ToList(), edgePath);
                        angles.Append(new GH_Number(e.angle), edgePath);
                        // Bend is output as the integer value of the edge's bend field.
                        bend.Append(new GH_Integer((int)e.bend), edgePath);

                    }

                }
            }

            // 4. Simplify the paths to remove single item paths
            nodeEdge.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            // Every tree gets the same simplification and was filled with identical paths, so the
            // branches stay aligned; for example, a single graph at {0}, item 0, collapses
            // {0;0;17} to {17}.
            meshEdge.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            meshId.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            weights.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            meshNodes.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            angles.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            bend.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            // Output indices follow the order in RegisterOutputParams, not the order in which the
            // trees were declared.
            DA.SetDataTree(0, meshId);
            DA.SetDataTree(1, nodeEdge);
            DA.SetDataTree(2, meshEdge);
            DA.SetDataTree(3, weights);
            DA.SetDataTree(4, meshNodes);
            DA.SetDataTree(5, angles);
            DA.SetDataTree(6, bend);

        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Edges;

        public override Guid ComponentGuid => new Guid("{39A17862-82B4-4447-A74D-2D93E6BFC3E0}");
    }
}
