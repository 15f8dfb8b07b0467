using System;

using Grasshopper.Kernel;

namespace Ivy
{
    /// <summary>
    /// Component that rebuilds a mesh from a graph. Only nodes still present in the graph come back
    /// as faces, so a subgraph or tree from a split gives a partial mesh.
    /// </summary>
    public class MeshFromGraph : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the MeshFromGraph class.
        /// </summary>
        public MeshFromGraph()
          : base("Graph to Mesh", "Grph2Msh",
              "Creates the mesh from the graph nodes(faces) and edges. Only the nodes still present in the graph will be referenced back into mesh faces.",
              "Ivy", "1|Mesh Graph")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will produce a mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The Mesh constructed from the graph", GH_ParamAccess.item);

        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo goo = new MGraphGoo();
           
            // With no graph on the input the solve stops and the output stays empty, which avoids
            // reading Value from an empty goo.
            if (!DA.GetData(0, ref goo)) return;

            DA.SetData(0, goo.Value.ToMesh());
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.mesh_from_graph;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{1c713bbc-4b1d-4410-91b4-d6bb325474dc}");
    }
}
