/*
 * Grasshopper component that runs the Kruskal method of a new MGraph built from the input graph,
 * using an optional weight interval. It outputs each resulting tree as a MeshGraph item after
 * calling LeafDistTreeNodes on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Voronoi;

using Rhino.Geometry;

namespace Ivy
    {
    public class MST_Kruskal_old : GH_Component
        {
        bool sparse;
        public MST_Kruskal_old()
          : base("MST Kruskal_old", "mstKO",
              "Compute the minimum spanning tree for the mesh graph using a modified Kruskal's algorithm",
              "Ivy", "3|Primary Segmentation")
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
            pManager.AddParameter(new MGraphParameter(),"MeshGraph","G","The MGraph object used for MST calculation",GH_ParamAccess.item);
            pManager.AddIntervalParameter("Weight Limit","W","Optional domain for the weights to be considered",GH_ParamAccess.item);
            Params.Input[1].Optional = true;
            }
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
            {
            pManager.AddParameter(new MGraphParameter(), "MSTGraph", "G", "The minimum spanning tree/trees MGraph object", GH_ParamAccess.list);
            }

		protected override void SolveInstance(IGH_DataAccess DA)
            {
            // Without a Weight Limit input, GetData leaves this default of 0 to double.MaxValue in
            // place.
            Rhino.Geometry.Interval w = new Interval(0,double.MaxValue);
            MGraphGoo graphGoo = new MGraphGoo();
            if (!DA.GetData(0, ref graphGoo)) return;
            DA.GetData(1, ref w);
            MGraph g = new MGraph(graphGoo.Value,true);
            List<MGraph> trees = g.Kruskal(w);
            foreach (MGraph tree in trees)
            {
                // LeafDistTreeNodes runs on every tree before output, so downstream components
                // receive the trees after that call. Graph Nodes reports each node's leafDist as
                // Depth.
                tree.LeafDistTreeNodes();
            }
            // Every tree that Kruskal returns is output, so a result with several trees gives
            // several MeshGraph items.
            DA.SetDataList(0, trees.Select(x => new MGraphGoo(x)));
            }
        protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return Properties.Resources.icon_Kruskal;
			}
		}
		public override Guid ComponentGuid
			{
			get { return new Guid("{53c0a189-2345-4163-9b8a-b2eb17b879c9}"); }
			}
        }
    }
