/*
 * Grasshopper component that takes one MGraph and reports three things for each edge in the
 * graph's edges collection: the base-mesh edge index, the angle returned by MEdge.GetEdgeAngle,
 * and that call's bend classification. One loop fills all three outputs, so item i of each list
 * describes the same edge, in the order the graph enumerates its edges. Before the loop, the base
 * mesh's face normals are rebuilt whenever their count differs from the face count.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ivy.Components.Mesh_Info
{
    public class MeshEdgeAngle : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshEdgeAngle class.
        /// </summary>
        public MeshEdgeAngle()
          : base("EdgeAngle", "eAngle", "Extracts the dihedral angle of an edge. Only the edges in the graph are used", "Ivy", "8|Mesh Info")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will be used to calculate the new weight values", GH_ParamAccess.item);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("MeshId", "mId", "The mesh id number for the mesh edge the angle belongs to", GH_ParamAccess.list);
            pManager.AddNumberParameter("Angles", "A", "The list of angles for the edges found in the MeshGraph min angle = 0; max angle = pi", GH_ParamAccess.list);
            pManager.AddNumberParameter("BendType", "B", "The type of the angle 1=Flat, 2=Concave, 3=Convex", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo meshgraph = new MGraphGoo();
            DA.GetData(0, ref meshgraph);
            List<double> angles = new List<double>();
            List<int> edgeIds = new List<int>();
            List<int> bendTypes = new List<int>();

            // A face normal count that differs from the face count means the normal list does not
            // match the faces one to one. RebuildNormals changes meshgraph.Value.baseMesh in
            // place, before any angle is computed from it.
            if (meshgraph.Value.baseMesh.FaceNormals.Count != meshgraph.Value.baseMesh.Faces.Count)
                meshgraph.Value.baseMesh.RebuildNormals();
            foreach (MEdge e in meshgraph.Value.edges)
            {
                MEdge.Bend type = 0;
                // GetEdgeAngle receives the mesh edge index, not the graph edge object. It returns
                // the angle and writes the bend classification into type. The initial value 0 is
                // replaced by that out assignment.
                angles.Add(MEdge.GetEdgeAngle(meshgraph.Value.baseMesh, e.meshid, out type));
                edgeIds.Add(e.meshid);
                // The enum is stored as its integer value, and that integer is what the BendType
                // output lists.
                bendTypes.Add((int)type);
            }

            DA.SetDataList(0, edgeIds);
            DA.SetDataList(1, angles);
            DA.SetDataList(2, bendTypes);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Dihedral_Angle;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{b43dcd2a-414e-4a79-bc65-3744283a513a}"); }
        }
    }
}
