using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

namespace Ivy
{
    /// <summary>
    /// Grasshopper component that replaces a mesh graph's edge weights with the absolute face angle
    /// of each edge, rescaled to the 0 to 1 range.
    /// </summary>
    public class Face_Angle_Weight : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Face_Angle_Weight class.
        /// </summary>
        public Face_Angle_Weight()
          : base("Face Angle Edge Weight", "FAWeight",
              "Assign a weight value to graph edges based on the angle between the faces connected by an edge. Values will be normalized to the 0...1 interval",
              "Ivy", "2|Weight Graph")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will receive the new weight values", GH_ParamAccess.item);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The the graph with the new edge weights", GH_ParamAccess.item);
        }


        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
           
            MGraphGoo graphGoo = new MGraphGoo();
           
            if (!DA.GetData(0, ref graphGoo)) return;
            // Absolute values make a fold and its mirror weigh the same before scaling, so angles
            // of -0.4, 0.2 and 0.8 give 0.5, 0 and 1. The list follows the order of edges, so
            // AddCustomEdgeWeight relies on that order.
            List< double> weights = MEdge.NormalizeWeights(graphGoo.Value.edges.Select(x => Math.Abs(x.angle)).ToList(), 0, 1);
                
           
            // The weights are applied to this new MGraph rather than to the input value, so the
            // graph held by the upstream component keeps its own weights.
            MGraph updGraph = new MGraph ( graphGoo.Value, true);

            updGraph.AddCustomEdgeWeight(weights);

            DA.SetData(0, new MGraphGoo(updGraph));

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Angle_Edge_Weight;

        public override GH_Exposure Exposure => GH_Exposure.tertiary ; 

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{7c5c3653-c3e1-485d-88f5-683c8d93d2dc}");
    }
}
