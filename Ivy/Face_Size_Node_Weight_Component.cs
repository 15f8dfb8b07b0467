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
  /// Takes user node weights, one per mesh face, normalizes them to 0..1 and puts them on a copy of
  /// the graph.
  /// </summary>
  public class Face_Size_Node_Weight_Component : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the Face_Size_Node_Weight_Component class.
    /// </summary>
    public Face_Size_Node_Weight_Component()
      : base("Custom Face Weight", "cFaceWeight",
          "Assign a custom weight to graph nodes (mesh Faces). Values are normalized in the 0..1 interval",
          "Ivy", "2|Weight Graph")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will receive the new weight values", GH_ParamAccess.item);
      pManager.AddNumberParameter("Weights", "W", "Values to be added to the mesh faces as weight", GH_ParamAccess.list);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The graph with the new face weights", GH_ParamAccess.item);
    }

     /// <summary>
     /// Only the base menu items are added.
     /// </summary>
     public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalMenuItems(menu);
    }
    
    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo goo_graph = new MGraphGoo();
      List<double> cost = new List<double>();


      //Get the input - getting the mesh and updating the graph with the provided weights
      if (!DA.GetData(0, ref goo_graph)) return;  //if there s no mesh then stop 
      if (!DA.GetDataList(1, cost)) return;


      // A count mismatch only warns; the weights are still applied to nodes in list order.
      if (goo_graph.Value.nodes.Count != cost.Count)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("The number of weight values should match the number of nodes ({0}) in the graph !", goo_graph.Value.nodes.Count));


      //update the graph
      MGraph updGraph = new MGraph(goo_graph.Value, true);
      // Min-max scaling, e.g. 10,20 become 0,1.
      cost = MEdge.NormalizeWeights(cost, 0.00, 1.00);
      updGraph.AddCustomNodeWeight(cost);

      DA.SetData(0, new MGraphGoo(updGraph));
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Custom_Node_Weight;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{3344fbc7-6d33-4ea2-abe8-ced903420010}");
  }
}
