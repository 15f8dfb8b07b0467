using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
namespace Ivy
{
    /// <summary>
    /// Kruskal-based component that may return several trees. It is limited by a weight interval, a
    /// maximum subgraph size and a maximum node valence, and a Sparse toggle in the context menu
    /// changes its behaviour.
    /// </summary>
    public class MST_Kruskal : GH_Component
    {
        /// <summary>
        /// The Sparse flag is a menu setting, not an input, so it is saved and restored by Write
        /// and Read.
        /// </summary>
        bool sparse;

        /// <summary>
        /// Initializes a new instance of the MST_Kruskal class.
        /// </summary>
        public MST_Kruskal()
          : base("MST Kruskal", "mstK",
              "Compute the minimum spanning tree for the mesh graph using a modified Kruskal's algorithm",
              "Ivy", "3|Primary Segmentation")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary ;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used for MST calculation", GH_ParamAccess.item);
            pManager.AddIntervalParameter("Weight Limit", "W", "Optional domain for the weights to be considered", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Max Size", "S", "Maximum subgraph size based on number of nodes", GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Max Valence", "V", "Maximum node valence", GH_ParamAccess.item, 4);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MSTGraph", "G","The minimum spanning tree/trees MGraph object", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Sparse", Sparse_Clicked, true, sparse);
        }

        private void Sparse_Clicked(Object sender, EventArgs e)
        {

            // The undo record is taken before the flag flips so that undo restores the earlier
            // setting. Both expire calls then force a recompute with the new mode.
            RecordUndoEvent("SparseChange");
            sparse = !sparse;
            ExpirePreview(true);
            ExpireSolution(true);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // When the weight interval is not connected, every non-negative weight is allowed.
            Interval weights = new Interval(0, double.MaxValue);

            MGraphGoo graph = new MGraphGoo();
            int maxsize = 0;
            int maxvalence = 4;
            
            if (!DA.GetData(0, ref graph))return;
            DA.GetData(1, ref weights);
            // A max size of 0 and a max valence of 4 match the input defaults. They stay in force
            // when those inputs fail to read.
            DA.GetData(2, ref maxsize);
            DA.GetData(3, ref maxvalence);

            // perform operations on meshgraph

            MGraph GraphPre = new MGraph(graph.Value, true);
            // The result is a list because edges can be rejected by weight, size or valence, which
            // leaves a forest rather than a single tree.
            List<MGraph> GraphPost = GraphPre.KruskalSparse(weights, sparse, maxsize,maxvalence);

            foreach(MGraph g in GraphPost) g.LeafDistTreeNodes();           

            DA.SetDataList(0, GraphPost.Select(x => new MGraphGoo(x)));



        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Kruskal;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{53c0a189-2345-4163-9b8a-b2eb17b879b0}");

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {

            writer.SetBoolean("Sparse", sparse);

            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The flag is reset before reading so that files saved without the Sparse key load
            // with it off rather than keeping the value held in memory.
            sparse = false;
            reader.TryGetBoolean("Sparse", ref sparse);
            return base.Read(reader);
        }

    }
}
