/*
 * Grasshopper component that reads one MeshGraph and stops with a warning unless IsTree reports a
 * tree. Otherwise it builds a new MGraph from that graph and outputs the mesh face ids of the
 * nodes that MiddleTreeNodes returns for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using Rhino.Geometry;


namespace Ivy
    {
    public class GetDeepestNodes : GH_Component
        {
        public GetDeepestNodes()
          : base("Get deepest nodes", "DeepestN",
              "Retrieves the deepest nodes in a tree graph. Here the deepest node/nodes are considered the ones that have the longest traceable route to a leaf(edge node)",
              "Ivy", "9|Other Tools")
            {
            }
		public override GH_Exposure Exposure
			{
			get
				{
				return GH_Exposure.secondary;
				}
			}
		
		protected override void RegisterInputParams(GH_InputParamManager pManager)
            {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object. The Graph needs to be a TREE", GH_ParamAccess.item);
            }

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
            pManager.AddIntegerParameter("NodeList", "N", "List of node(mesh face) id's that belong to the deepest nodes in the tree graph", GH_ParamAccess.list);
            }

		protected override void SolveInstance(IGH_DataAccess DA)
            {
            MGraphGoo graphGoo = new MGraphGoo();
            // When no graph arrives, the solve ends here and the output stays empty.
            if (!DA.GetData(0, ref graphGoo)) return;
            // The tree test runs on the input value itself, before any new MGraph is built. A
            // non-tree input produces only the warning and no output.
            if (!graphGoo.Value.IsTree())
                {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The Graph needs to be a tree. Have you used a make tree graph component ?");
                return;
                }
            MGraph g = new MGraph(graphGoo.Value,true);
            List<MNode> midNodes = g.MiddleTreeNodes();
            // Only each node's meshid leaves the component, in the order in which MiddleTreeNodes
            // lists the nodes.
            DA.SetDataList(0, midNodes.Select(x=>x.meshid).ToList());
            }

		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.icon_Get_Innermost_Nodes;
			}
		}

		public override Guid ComponentGuid
			{
			get { return new Guid("{2a6f6c09-1ea1-4f19-9284-8a12e2acb781}"); }
			}
        }
    }
