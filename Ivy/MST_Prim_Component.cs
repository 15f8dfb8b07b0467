using System;
using System.Linq;

using Grasshopper.Kernel;

namespace Ivy
{
    /// <summary>
    /// Builds one tree over the graph from a single start face using Prim's routine. Start face
    /// handling matches the Djikstra component.
    /// </summary>
    public class MST_Prim_Component : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MST_Prim_Component class.
        /// </summary>
        public MST_Prim_Component()
          : base("MST Prim", "mstP",
              "Compute the minimum spanning tree for the mesh graph using Prim's algorithm ",
              "Ivy", "3|Primary Segmentation")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary ;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used for MST calculation", GH_ParamAccess.item);
            pManager.AddIntegerParameter("StartFace", "S", "The starting face for the MST algorithm", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MSTGraph", "G", "The minimum spanning tree/trees MGraph object", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo graph = new MGraphGoo();
            int start = 0;
            if (!DA.GetData(0, ref graph)) return;
            // The start face is optional. If it is not connected, start keeps 0, and that is then
            // checked like any other index.
            DA.GetData(1, ref start);

            MGraph graphCopy = new MGraph(graph.Value, true);
            // Check if the start face is valid
            if (!graphCopy.nodes.Any(x => x.meshid == start))
            {

                // Any start index that matches no node's meshid falls back to the first node. Mesh
                // ids can have gaps after splits, so this check tests membership rather than
                // range. A graph with no nodes would throw here.
                start = graphCopy.nodes[0].meshid;
            }
            MGraph tree = graphCopy.Prim(start);
            // The tree is annotated with LeafDistTreeNodes before output, like the other tree
            // outputs.
            tree.LeafDistTreeNodes();
            MGraphGoo result = new MGraphGoo(tree);
            DA.SetData(0, result);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Prim;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{53c0a189-2345-4163-9b8a-b2eb17b900b0}");
    }
}
