/*
 * Turns the single mesh input into a graph where mesh faces become nodes and topological edges
 * become graph edges. The graph is wrapped in MGraphGoo and set as the only output, which the
 * weighting and segmentation components take as their MeshGraph input.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

namespace Ivy
{
  public class GraphFromMesh : GH_Component
  {
    public GraphFromMesh()
      : base("Graph from Mesh", "GrphMsh",
          "Creates the graph correspondence of a mesh. Faces will be nodes in graph and the mesh topological edges will be the edges in the graph",
          "Ivy", "1|Mesh Graph")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Input Mesh", "I", "The mesh that will serve as a base for the graph. If mesh has disjoint pieces they will each form a graph", GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MGraph", "G", "The mesh graph object", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Starts as an empty Mesh only so GetData has a target to fill by reference.
      Mesh mesh = new Mesh();

      if (!DA.GetData(0, ref mesh)) return;  //if there s no mesh then stop 

      // Each solve builds a new graph from this run's mesh, and nothing is kept between solves.
      var graph = new MGraph(mesh, 1.0);
      DA.SetData(0, new MGraphGoo(graph));
    }

    protected override System.Drawing.Bitmap Icon => Properties.Resources.mesh_to_graph;

    /// <summary>
    /// Grasshopper uses this id to match saved components to this class, so changing it breaks
    /// saved definitions.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{ceabdc21-55d7-4dc4-995d-cb6e90ae83a2}");
  }
}
