/*
 * Grasshopper component that sorts the base mesh's edges by how the MGraph uses them.
 * MGraph.EdgeTypeLists fills three index lists in a single call, and the first two go to the
 * GraphEdges and CutEdges outputs. One input and two outputs are registered, so data indices 0 and
 * 1 in SolveInstance follow the registration order.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace Ivy.Components.Mesh_Info
{
    public class MeshEdgeTypes : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshEdgeTypes class.
        /// </summary>
        public MeshEdgeTypes()
          : base("EdgeTypes", "mEt", "Extracts the edges of the base mesh for the graph based on their use in the graph. Graph Edge or Cut Edge" , "Ivy", "8|Mesh Info")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will be used to extract edges", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("GraphEdges", "gE", "Mesh edges used in the MeshGraph as edges", GH_ParamAccess.list);
            pManager.AddIntegerParameter("CutEdges", "cE", "Mesh edges not used in the graph", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo meshgraph = new MGraphGoo();
            DA.GetData(0, ref meshgraph);
            List<int> graphEdges = new List<int>();
            List<int> cutEdges = new List<int>();
            List<int> nakedEdges = new List<int>();
            // All three arguments are out parameters, so EdgeTypeLists must assign every one of
            // them. The empty lists created above are therefore replaced by the lists it builds,
            // and the call needs all three variables to be supplied.
            meshgraph.Value.EdgeTypeLists(out graphEdges, out cutEdges, out nakedEdges);
            DA.SetDataList(0, graphEdges);
            DA.SetDataList(1, cutEdges);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Edge_Types;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{1C24A34E-4895-4D2D-B4CB-E0B4A9DB238F}"); }
        }
    }
}
