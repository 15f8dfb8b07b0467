using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Grasshopper component that grows one tree per distinct root face over the node weights,
  /// passing the weight interval on to the graph's multi-root split.
  /// </summary>
  public class Multi_Root_MST_node : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the Multi_Root_MST_node class.
    /// </summary>
    public Multi_Root_MST_node()
      : base("Multi Root MST node weight", "mrMSTnode",
          "Constructs a set of trees based on the given graph. The trees start from the given mesh face index and spread outwards based on the weighted MST criteria and never consider weight outside the specified interval. This version considers the node weight",
          "Ivy", "3|Primary Segmentation")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used to perform graph split", GH_ParamAccess.item);
      pManager.AddIntegerParameter("RootFaces", "R", "The index of mesh faces where clusters will start to grow", GH_ParamAccess.list);
      pManager.AddIntervalParameter("Interval", "I", "Nodes with weight inside this interval will be selected", GH_ParamAccess.item);

      // Roots are optional; with none given, the first node of the graph becomes the single root.
      Params.Input[1].Optional = true;
      Params.Input[2].Optional = true;
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "SubGraphs", "G", "The subgraph objects", GH_ParamAccess.list);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo goo_mgraph = new MGraphGoo();
      // The default interval 0..1 matches the range the weight components normalize to, so without
      // an input every normalized weight is kept.
      Interval interval = new Interval(0.00, 1.00);
      List<int> root_node_mesh_id = new List<int>();

      if (!DA.GetData(0, ref goo_mgraph)) return;  //if there s no mesh then stop 


      DA.GetDataList(1, root_node_mesh_id);
      DA.GetData(2, ref interval);


      //create a new graph and calculate the weights
      MGraph graph = new MGraph(goo_mgraph.Value, true);

      if (root_node_mesh_id.Count == 0)
      {
        // Assumes the graph has at least one node; an empty graph would fail at index 0.
        root_node_mesh_id.Add(graph.nodes[0].meshid);
      }




      //Make sure that none of the root nodes are the same (by cleaning the list) and check if corresponding nodes exists in the graph
      HashSet<int> tempSet = new HashSet<int>();
      bool changed = false;

      foreach (var i in root_node_mesh_id)
      {
        // HashSet.Add returns false for a value already present, which flags a duplicate while
        // keeping the first one, so roots 3,3,5 become 3,5.
        if (!tempSet.Add(i))
        {
          changed = true;
        }
      }

      if (changed)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The root list has duplicates. They will be removed");

      // Roots is a separate list, so removing missing roots from it leaves tempSet untouched.
      List<int> Roots = tempSet.ToList();
      List<int> remove_nr_id = new List<int>();

      // check if corresponding nodes exist in the graph
      foreach (var i in Roots)
      {
        // If no node with the root in question is found -> add the root to the remove list
        if (!graph.nodes.Any(x => x.meshid ==i))
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "there is no node in the mesh graph derived from mesh face number " + i);
          remove_nr_id.Add(i);
          continue;
        }

      }

      //After collecting the roots, remove the needed ones
      foreach (int id in remove_nr_id)
      {
        Roots.Remove(id);
      }

      // Stops with an error only when every root was missing; if some remain, the run goes on with
      // the warnings shown.
      if (Roots.Count == 0)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No provided root index could be found in the mesh graph. Try again!!!");
        return;
      }


      // Roots now holds only the roots that match a node, and this list is the one passed to the
      // split.



      List<MGraph> sub_graphs = graph.MultiRootSubgraphsNode(Roots, interval);

      // Every subtree gets its leaf distances before output, as the other tree components do.
      sub_graphs.ForEach(x => x.LeafDistTreeNodes());

      List<MGraphGoo> sub_graphs_goo = sub_graphs.Select(x => new MGraphGoo(x)).ToList();




      DA.SetDataList(0, sub_graphs_goo);


    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_MultiRoot_Face;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{1a21e342-d7ce-4c51-ae6b-630cfaf74cf6}");
  }
}
