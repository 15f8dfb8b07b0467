using Grasshopper.Kernel;
using System;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Raises creases in the graph's base mesh along the edges of a tree graph, with heights running
  /// from root to tips.
  /// </summary>
  public class MG_Crease : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the MG_Crease class.
    /// </summary>
    public MG_Crease()
      : base("CreaseMesh", "CreaseM",
          "Create a set of creases in the faces of the mesh along the edges of the Mesh Graph ",
          "Ivy", "9|Other Tools")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.quarternary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object used to create creases.The graph base mesh will be use. The Graph needs to be a TREE", GH_ParamAccess.item);
      pManager.AddNumberParameter("EndHeight", "e", "The height of the crease at the tips of the tree graph. Value can be negative", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("RootHeight", "r", "The height of the crease at the root of the tree graph. Value can be negative", GH_ParamAccess.item, 0);
      // The registered default, 0.5, is what reaches the code when nothing is connected.
      pManager.AddNumberParameter("Coefficient", "c", "A multiplication coefficient for the height for each step along the graph. Should be positive and smaller than 1.00 for height decrease towards the tips of the graph", GH_ParamAccess.item, 0.5);

    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh", "m", "The creased mesh", GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo goo_graph = new MGraphGoo();
      double ht_end = 0;
      double ht_root = 0;
      // Per the description, a coefficient below 1 lowers the height at each step, e.g. 0.5 halves
      // it each step away from the root.
      double coef = 0.50;

      if (!DA.GetData(0, ref goo_graph)) return;  //if there s no mesh then stop 
      DA.GetData(1, ref ht_end);
      DA.GetData(2, ref ht_root);
      DA.GetData(3, ref coef);



      // The tree check runs on the input graph before any copy is made, so a non-tree stops the
      // run with no output.
      if(!goo_graph.Value.IsTree())
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Graph needs to be a tree. Have you used a make tree graph component ?");
        return;
      }
      MGraph tree_graph = new MGraph(goo_graph.Value, true);


      // Heights must be set before BuildCreases, which builds the creased mesh from them.
      tree_graph.SetHeights(ht_end, ht_root, coef);


      DA.SetData(0, tree_graph.BuildCreases());
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Crease_Graph;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{6d8f494c-1b96-4e73-a1c3-0b3263baeda5}");
  }
}
