using System;
using System.Collections.Generic;
using System.Drawing;
using IvyGrasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
namespace Ivy.Components.Use_Graph
{
    public class CustomFlap : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the CustomFlap class.
        /// </summary>
        public CustomFlap()
          : base("CustomFlap", "cFlp",
              "Create a custom data flap to use for the unroll component",
              "Ivy", "7|Fabrication")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {

            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph that will use the flap", GH_ParamAccess.item);

            pManager.AddVectorParameter("Direction A", "Da", "The direction the flap (side A) will be pointing on the original (not unrolled) mesh (optional)", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction B", "Db", "The direction the flap (side B) will be pointing on the original (not unrolled) mesh (optional)", GH_ParamAccess.item);

            pManager.AddCurveParameter("Flap Geometry A", "FgA", "Flap 2d geometry for side A ", GH_ParamAccess.list);
            pManager.AddCurveParameter("Flap Geometry B", "FgB", "Flap 2d geometry for side B (optional)", GH_ParamAccess.list);

            pManager.AddIntegerParameter("Mesh edge Index", "mE", "Mesh edge the flap will be used on", GH_ParamAccess.item);

            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[4].Optional = true;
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
            Vector3d dirA = new Vector3d();
            Vector3d dirB = new Vector3d();
            var geometryA = new List<Curve>();
            var geometryB = new List<Curve>();

            int ind = 0;

            bool singleSided = false;
            bool useDefaultDirA = false;
            bool useDefaultDirB = false;

            DA.GetData(0, ref goo);

            // GetData returns false when the optional direction is not connected, and the average
            // face normal is used in its place.
            if (!DA.GetData(1, ref dirA))
                useDefaultDirA = true;
            if (!DA.GetData(2, ref dirB))
                useDefaultDirB = true;

            DA.GetDataList(3, geometryA);

            // With no side B geometry the single sided Flap constructor is used, and dirB is
            // ignored.
            if (!DA.GetDataList(4, geometryB))
                singleSided = true;

            // The edge index has no default, so without input it stays 0 and the flap goes on the
            // first topology edge.
            DA.GetData(5, ref ind);

            Line ln = goo.Value.baseMesh.TopologyEdges.EdgeLine(ind);

            // The fallback direction is the mean of the adjacent face normals, e.g. a single face
            // with normal (0,0,1) gives (0,0,1).
            if (useDefaultDirA)
            {
                int[] inds = goo.Value.baseMesh.TopologyEdges.GetConnectedFaces(ind);
                Vector3d avV = new Vector3d(0, 0, 0);
                foreach (int face in inds)
                {
                    avV += goo.Value.baseMesh.FaceNormals[face];
                }
                avV /= inds.Length;
                dirA = avV;
            }
            // Side B defaults to side A's direction, including the derived normal when A was also
            // left out.
            if (useDefaultDirB)
            {
                dirB = dirA;
            }



            Flap myFlap = new Flap();
            if (singleSided)
                myFlap = new Flap(ln.From, ln.To, dirA, geometryA, ind);
            else
                myFlap = new Flap(ln.From, ln.To, dirA, dirB, geometryA, geometryB, ind);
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
                return Properties.Resources.icon_Custom_Flap;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{ae6640dc-9b50-4959-8a9f-f7f3208f602f}");
    }
}
