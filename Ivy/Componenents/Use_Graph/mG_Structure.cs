/*
 * Grasshopper component that turns a tree-shaped MeshGraph into a data tree of curves. The curve
 * heights run from a root value to an end value, scaled by a per-step coefficient. SolveInstance
 * rejects graphs that are not trees and applies SetHeights to a new MGraph built from the input.
 * It then sends the tree returned by BuildStructure(0.0) straight to the single output.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Ivy;
using Grasshopper.Kernel.Data;

namespace Ivy.Componenents.Use_Graph
{
    public class MG_Structure : GH_Component
    {
        public MG_Structure()
          : base("GraphStructure", "GrphStruct",
              "Create a set of lines that approximate the graph and have different offsets from the base mesh according to the number of steps from the root",
              "Ivy", "9|Other Tools")
        {

        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            #region Input
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object used to create creases.The graph base mesh will be use. The Graph needs to be a TREE", GH_ParamAccess.item);
            pManager.AddNumberParameter("EndHeight", "e", "The height of the crease at the tips of the tree graph. Value can be negative", GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter("RootHeight", "r", "The height of the crease at the root of the tree graph. Value can be negative", GH_ParamAccess.item, 0.0);
            // When unconnected this input yields 0.0, so the 0.5 initial value in SolveInstance is
            // replaced by this default.
            pManager.AddNumberParameter("Coefficient", "c", "A multiplication coefficient for the height for each step along the graph. Should be positive and smaller than 1.00 for height decrease towards the tips of the graph", GH_ParamAccess.item, 0.0);
            #endregion
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Tree access matches the SetDataTree call that fills this output.
            pManager.AddCurveParameter("Structure", "S", "The structure of lines constructed from the graph and mesh", GH_ParamAccess.tree);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo g = new MGraphGoo();
            double endHeight = 0.0;
            double rootHeight = 0.0;
            double coeff = 0.5;

            // Only the graph is required; the three numbers fall back to their registered
            // defaults.
            if (!DA.GetData(0, ref g)) { return; }
            DA.GetData(1, ref endHeight);
            DA.GetData(2, ref rootHeight);
            DA.GetData(3, ref coeff);
            // The tree check runs on the incoming graph before any new MGraph is built; a non-tree
            // stops the solve with an error and no output.
            if (!g.Value.IsTree())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Graph needs to be a tree. Have you used a make tree graph component ?");
                return;
            }
            // SetHeights is applied to this new instance, not to g.Value.
            MGraph editG = new MGraph(g.Value,true);
            // Arguments go in end, root, coefficient order, which matches inputs 1, 2 and 3 rather
            // than the root-first wording of the description.
            editG.SetHeights(endHeight, rootHeight, coeff);
            DA.SetDataTree(0, editG.BuildStructure(0.0));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Graph_Structure;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{7c1b6370-a47d-4a9e-8ada-b3f1d5eae39c}"); }
        }
    }
}
