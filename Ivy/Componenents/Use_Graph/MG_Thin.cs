/*
 * Grasshopper component that takes a MeshGraph and a width coefficient, builds a thinner mesh from
 * the graph's connections, and outputs three things: the graph with that mesh attached, the mesh
 * itself, and a second graph built on the mesh. SolveInstance works on a new MGraph made from the
 * input. It calls ScrubThinMesh, PopulateThinPoints and MakeThinMesh_Simple in that order, then
 * stores the mesh and its correspondence list on that graph before calling MakeThinGraph.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Ivy.Componenents.Use_Graph
{
    public class MG_Thin : GH_Component
    {
        public MG_Thin()
          : base("ThinMesh", "Thin",
              "Create a thiner mesh based on the connections in the MeshGraph",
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
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object used to create the thin mesh.", GH_ParamAccess.item);
            // The 0.5 default is what GetData returns when nothing is connected to this input.
            pManager.AddNumberParameter("Coefficient", "c", "A multiplication coefficient for the width of the initial mesh in the MeshGraph. Needs to be between 0.0 and 1.0", GH_ParamAccess.item, 0.5);
            #endregion
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "OrigGraph", "OG", "The MeshGraph object with the added (non visible) thin mesh", GH_ParamAccess.item);
            pManager.AddMeshParameter("Mesh", "Nm", "The mesh", GH_ParamAccess.item);
            pManager.AddParameter(new MGraphParameter(), "ThinGraph", "TG", "The MeshGraph object based on the thin mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo thisG = new MGraphGoo();
            double coeff = 0.5;
            List<double> offsets = new List<double>();

            // Without a graph the component stops here and sets no outputs.
            if (!DA.GetData(0, ref thisG)) { return; }
            DA.GetData(1, ref coeff);

            // Only values in (0, 1] pass: 0.0 and negatives are rejected, while 1.0 is accepted.
            if (coeff <= 0.0 || coeff > 1.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The coefficient needs to be between 0.0 and 1.0");
                return;

            }
            // The thin mesh fields set below are assigned on this new instance rather than on
            // thisG.Value.
            MGraph newthinG = new MGraph(thisG.Value, true);
            newthinG.ScrubThinMesh();
            newthinG.PopulateThinPoints(coeff);


            // Besides the mesh, meshCorresp comes back as a list of int pairs, which is stored
            // next to the mesh on the graph.
            Mesh thinMsh = newthinG.MakeThinMesh_Simple(out List<Tuple<int, int>> meshCorresp);
            // Normals are unified before vertex and face normals are computed, so both computed
            // sets follow the unified face orientation.
            thinMsh.UnifyNormals();
            thinMsh.Normals.ComputeNormals();
            thinMsh.FaceNormals.ComputeFaceNormals();
            // The graph keeps its own duplicate, so the mesh sent to output 1 is a separate object
            // from the one stored in newthinG.
            newthinG.thinMsh = thinMsh.DuplicateMesh();
            newthinG.thinMshCoresp = meshCorresp;

            // Called only after thinMsh and thinMshCoresp are assigned on newthinG.
            MGraph thinG = newthinG.MakeThinGraph();


            DA.SetData(0, new MGraphGoo(newthinG));
            DA.SetData(1, thinMsh);
            DA.SetData(2, thinG);

        }


        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_MG_thin;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{CF2A8387-5180-4635-B17A-B81E581F9DFB}"); }
        }
    }
}
