/*
 * Grasshopper component that takes one MGraph and, for each edge in its edges collection, outputs
 * two values: the base-mesh edge index, and the result of that edge's GetEdgeTraversingDistance
 * measured on the graph's baseMesh. The same loop fills both lists, so index i of MeshId and index
 * i of Distance belong to the same edge, in the graph's enumeration order. Unlike the edge angle
 * component, this one passes the base mesh on as it is, without rebuilding face normals first.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;

namespace Ivy.Components.Mesh_Info
{
    public class MeshEdgeTraversalDistance : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshEdgeTraversalDistance class.
        /// </summary>
        public MeshEdgeTraversalDistance()
          : base("EdgeTraversal", "eTrav", "Calculates the traversal distance for an edge of the graph. Here it is the lenght of the polyline connecting the face centers and edge midpoint", "Ivy", "8|Mesh Info")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will receive the new weight values", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("MeshId", "mId", "The mesh id number for the mesh edge the angle belongs to", GH_ParamAccess.list);
            pManager.AddNumberParameter("Distance", "D", "The list of distances between the face centers", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo meshgraph = new MGraphGoo();

            DA.GetData(0, ref meshgraph);
            List<double> distances = new List<double>();
            List<int> edgeIds = new List<int>();

            // An empty edges collection produces two empty output lists rather than an error.
            foreach (MEdge e in meshgraph.Value.edges)
            {
                // The edge computes its own distance, using the base mesh passed in here.
                distances.Add(e.GetEdgeTraversingDistance(meshgraph.Value.baseMesh));
                edgeIds.Add(e.meshid);
            }

            DA.SetDataList(0, edgeIds);
            DA.SetDataList(1, distances);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Edge_Traversal;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{58ACE8B0-3561-414B-99AE-03DCE6F7F172}"); }
        }
    }
}
