/*
 * Unpacks MeshGraph objects into parallel data trees of per-node values. Each graph in the input
 * tree sits at a branch path p and item index j, and is read node by node. Each node's values go
 * to the branch p;j;meshid, so one node shares a single address across the id, point, weight,
 * depth, edge and neighbor trees. The node objects themselves go into one list per graph at p;j.
 * Each tree is simplified and then set on outputs 0 to 6, in the order the outputs were
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Voronoi;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Ivy
    {
    public class Graph_Nodes : GH_Component
        {
        public Graph_Nodes()
          : base("Graph Nodes", "Nodes",
              "Outputs the relevant information (geometric and numeric) stored in the MeshGraph object nodes",
              "Ivy", "1|Mesh Graph")
            {
            }
		public override GH_Exposure Exposure
			{
			get
				{
				return GH_Exposure.tertiary;
				}
			}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object",GH_ParamAccess.tree);
            }
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
            pManager.AddIntegerParameter("Mesh Id","Id","The number Id of the corresponding mesh face",GH_ParamAccess.tree);
            pManager.AddPointParameter("Point","P","The point representing the geometric location for the node",GH_ParamAccess.tree);
            pManager.AddNumberParameter("Weight", "W", "The weight of the node (mesh faces) if it is set.", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Edges","E","The number Id for the edges connecting to the node",GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Neighbors","N","The number Id for the nodes connected to the node by graph edges",GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Depth","D","The depth of the node in the Tree graph. The number of steps from the closest leaf",GH_ParamAccess.tree);
            pManager.AddGenericParameter("NodeObject","N","The node data object. Just for debugging for now",GH_ParamAccess.tree);
            }

		protected override void SolveInstance(IGH_DataAccess DA)
		{
            GH_Structure<MGraphGoo> graphTree = new GH_Structure<MGraphGoo>();
            if (!DA.GetDataTree(0,out graphTree)) return;

            GH_Structure<GH_Integer> neighborIdTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Number> weightTree = new GH_Structure<GH_Number>();
            GH_Structure<GH_Point> nodePointTree = new GH_Structure<GH_Point>();
            GH_Structure<GH_Integer> meshIdTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Integer> edgeTree = new GH_Structure<GH_Integer>();
            GH_Structure<GH_Integer> depthTree = new GH_Structure<GH_Integer>();
            GH_Structure<MNodeGoo> nodeTree = new GH_Structure<MNodeGoo>();

            foreach (GH_Path path in graphTree.Paths)
            {
                for (int j = 0; j < graphTree.get_Branch(path).Count; j++)
                {
                    // Graphs are handled one item at a time, so a branch holding several graphs
                    // gives sibling paths that differ only in j.
                    MGraph g = new MGraph(graphTree.get_DataItem(path, j).Value);
                    List<MNode> Nodes = new List<MNode>(g.nodes);
                    GH_Path dataPath = path.AppendElement(j);
                    nodeTree.AppendRange(Nodes.Select(x => new MNodeGoo(x)), dataPath);
                    foreach (MNode node in Nodes)
                    {
                        // For example, a graph at input path {0}, index 2, with a node whose
                        // meshid is 15, gets the address {0;2;15}. The meshid thus serves both as
                        // a path element and, below, as a face index.
                        GH_Path nodeAdr = new GH_Path(dataPath).AppendElement(node.meshid);

                        // The point is the center of the base mesh face whose index equals the
                        // node's meshid, so meshid has to be a valid face index of baseMesh.
                        nodePointTree.Append(new GH_Point(g.baseMesh.Faces.GetFaceCenter(node.meshid)), nodeAdr);
                        //Get the data from the node and store it in the tree

                        meshIdTree.Append(new GH_Integer(node.meshid), nodeAdr);
                        weightTree.Append(new GH_Number(node.weight), nodeAdr);
                        // The Depth output carries the node's leafDist field.
                        depthTree.Append(new GH_Integer(node.leafDist), nodeAdr);
                        // Edges and neighbors contribute one integer per item: the meshid of that
                        // edge or neighbor. These branches therefore hold lists, while the other
                        // per-node branches hold one item each.
                        edgeTree.AppendRange(node.edges.Select(x => new GH_Integer(x.meshid)).ToList(), nodeAdr);
                        neighborIdTree.AppendRange(node.neighbors.Select(x => new GH_Integer(x.meshid)).ToList(), nodeAdr);
                    }
                }
            }
            // Simplifying strips path elements that all branches of a tree share. Each tree is
            // simplified on its own, and nodeTree is one level shallower than the others, so the
            // final paths of the outputs need not match.
            nodePointTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            meshIdTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            weightTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            depthTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            edgeTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            edgeTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            neighborIdTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);
            nodeTree.Simplify(GH_SimplificationMode.CollapseAllOverlaps);

            DA.SetDataTree(0, meshIdTree);
            DA.SetDataTree(1, nodePointTree);
            DA.SetDataTree(2, weightTree);
            DA.SetDataTree(3, edgeTree);
            DA.SetDataTree(4, neighborIdTree);
            DA.SetDataTree(5, depthTree);
            DA.SetDataTree(6, nodeTree);
        }

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.icon_Nodes;
			}
		}

		public override Guid ComponentGuid
		{
			get { return new Guid("{3A2CA8B8-3484-425E-B105-1D2BCC4A628A}"); }
		}
    }
}
