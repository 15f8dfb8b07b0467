using System;
using System.Linq;
using System.Collections.Generic;

using Grasshopper.Kernel;

namespace Ivy
{
    /// <summary>
    /// Splits a tree into subgraphs according to whether edge weights fall in the interval, keeping
    /// at least MinFaces nodes in each subgraph.
    /// </summary>
    public class Weight_Split_Component : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Weight_Split_Component class.
        /// </summary>
        public Weight_Split_Component()
          : base("Weight Split Graph", "WSplit",
              "Splits a mesh graph in subgraphs based on whether edge weight falls in the supplied interval",
              "Ivy", "4|Secondary Segmentation")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used to perform graph split", GH_ParamAccess.item);
            pManager.AddIntervalParameter("Interval", "I", "Edges weights inside this interval will be selected", GH_ParamAccess.item);
            pManager.AddIntegerParameter("MinFaces", "M", "The minimum number of faces(nodes) to keep in one subgraph", GH_ParamAccess.item, 20);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "SubGraphs", "S", "The produced graph objects", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo goo = new MGraphGoo();
            Rhino.Geometry.Interval weights = new Rhino.Geometry.Interval(0, 1);
            int minfaces = 20;
            if (!DA.GetData(0, ref goo)) return;
            // If no interval is supplied, the default of 0 to 1 is used.
            DA.GetData(1, ref weights);
            // MinFaces has a default of 20, so this read normally succeeds. A failed read stops
            // the solve rather than using the local value.
            if (!DA.GetData(2, ref minfaces)) return;
            MGraph GraphPre = new MGraph(goo.Value,true);
            // SplitByWeight needs a tree, so any other graph is rejected with an error and nothing
            // is output.
            if(!GraphPre.IsTree())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Graph needs to be a tree - run first an MST algorithm before passing it to this component");
                return ;
            }

            List<MGraphGoo> GraphPost = GraphPre.SplitByWeight(weights,minfaces).Select(x => new MGraphGoo(x)).ToList();

            DA.SetDataList(0, GraphPost);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Split_Graph;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{15231ca9-0d77-41b9-a613-89a62c37d124}");
    }
}
