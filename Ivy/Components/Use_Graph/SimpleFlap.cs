using System;
using System.Collections.Generic;
using System.Drawing;
using IvyGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
namespace Ivy.Components.Use_Graph
{
    public class SimpleFlap : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the SimpleFlap class.
        /// </summary>
        public SimpleFlap()
          : base("SimpleFlap", "sFlp",
              "Create a standard simple data flap to use for the unroll component",
              "Ivy", "7|Fabrication")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph that will use the flap", GH_ParamAccess.item);
            pManager.AddNumberParameter("Width", "W", "The width of the flap", GH_ParamAccess.item);
            pManager.AddNumberParameter("Bevel", "B", "Bevel of the flap. Negative numbers produce a reverse bevel", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Double", "D", "Double flap for true and simple for false", GH_ParamAccess.item, false);
            pManager.AddIntegerParameter("Mesh edge Index", "mE", "Mesh edge the flap will be used on", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Flap", "F", "The flap object", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo goo = new MGraphGoo();
            double width = 0; double bevel = 0; int ind = 0;
            bool dFlap = false;
            DA.GetData(0, ref goo);
            DA.GetData(1, ref width);
            DA.GetData(2, ref bevel);
            DA.GetData(3, ref dFlap);
            DA.GetData(4, ref ind);

            // The edge index is not range checked, so an index outside the topology edge list
            // fails here.
            Line ln = goo.Value.baseMesh.TopologyEdges.EdgeLine(ind);
            int[] inds = goo.Value.baseMesh.TopologyEdges.GetConnectedFaces(ind);
            Vector3d avV = new Vector3d(0, 0, 0);
            // The flap direction is the mean of the normals of the faces next to the edge, e.g.
            // normals (0,0,1) and (1,0,0) give (0.5,0,0.5), which is not unit length.
            foreach (int face in inds)
            {
                avV += goo.Value.baseMesh.FaceNormals[face];
            }
            // A naked edge has one face and gives that face's normal; an index with no faces would
            // divide by zero and give NaN components.
            avV /= inds.Length;

            var geoList = new List<Curve>();
            geoList.Add(MeshTools.BuildFlap(ln, width, bevel, avV));

            Flap myFlap = new Flap();

            // A double flap reuses the same direction and geometry for both sides.
            if (!dFlap)
                myFlap = new Flap(ln.From, ln.To, avV, geoList, ind);
            else
                myFlap = new Flap(ln.From, ln.To, avV, avV, geoList, geoList, ind);
            DA.SetData(0, new FlapGoo(myFlap));
        }




        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.icon_Simple_Flap;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{E6C83243-70D3-45D6-B5FA-962A23FC14D4}");
    }
}
