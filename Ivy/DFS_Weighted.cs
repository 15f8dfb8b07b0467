using Grasshopper.Kernel;
using System;
using System.Linq;

using Rhino;
using Rhino.Geometry;
using System.Windows.Forms;

namespace Ivy
{
  /// <summary>
  /// Builds one tree from a chosen start face by a depth-first walk that uses edge weights.
  /// </summary>
  public class DFS_Weighted : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the DFS_Weighted class.
    /// </summary>
    public DFS_Weighted()
      : base("DFS Edge Weight", "dfsEdge",
          "Compute the a tree from the graph using a Depth first search based on edge weight",
          "Ivy", "3|Primary Segmentation")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used for DFS calculation", GH_ParamAccess.item);
      pManager.AddIntegerParameter("StartFace", "S", "The starting face for the MST algorithm", GH_ParamAccess.item);
      Params.Input[1].Optional = true;
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MSTGraph", "G", "The tree MGraph object", GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // Starts at -1 so a missing input falls into the not-present branch and the first node is
      // used.
      int start = -1;

      MGraphGoo goo_graph = new MGraphGoo();

      if (!DA.GetData(0, ref goo_graph)) return;  //if there s no mesh then stop 
      DA.GetData(1, ref start);


      //create a new graph and calculate the weights
      MGraph graph = new MGraph(goo_graph.Value, true);

      // Presence is tested by face id, as the else branch looks up the node whose meshid equals
      // start.
      if (!graph.nodes.Any(x => x.meshid == start))
      {
        start = 0;

        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Start face not present in the graph. Using first node in the graph");

        graph.root = graph.nodes[0];
      }
      else
        graph.root = graph.nodes[graph.nodes.IndexOf((graph.nodes.Where(x => x.meshid == start)).Single())];

      MGraph result_tree = graph.WeightedDFS();

      // Leaf distances are computed on the result tree, not on the input graph.
      result_tree.LeafDistTreeNodes();


      MGraphGoo result_tree_goo = new MGraphGoo(result_tree);


      DA.SetData(0, result_tree_goo);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_DFS_weighted;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{71df2164-cc00-4fe0-984d-2b90cebaddad}");
  }
}
