using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Takes user edge weights, normalizes them to 0..1 and puts them on a copy of the graph.
  /// </summary>
  public class Custom_Edge_Weight_Component : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the Custom_Edge_Weight_Component class.
    /// </summary>
    public Custom_Edge_Weight_Component()
      : base("Custom Edge Weight", "cEdgeWeight",
          "Assign a custom weight to graph edges - Warning ! If you reference mesh edges, naked edges will not be considered. Values are normalized in the 0..1 interval",
          "Ivy", "2|Weight Graph")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will receive the new weight values", GH_ParamAccess.item);
      pManager.AddNumberParameter("Weights", "W", "Values to be added to the mesh edges as weight", GH_ParamAccess.list);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The graph with the new edge weights", GH_ParamAccess.item);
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
      // With no list given the component stops without output.
      if (!DA.GetDataList(1, cost)) return;

      // A count mismatch only warns; the weights are still applied in list order.
      if(goo_graph.Value.edges.Count != cost.Count)
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, string.Format("The number of weight values should match the number of edges ({0}) in the graph !", goo_graph.Value.edges.Count));



      //update the graph
      MGraph updGraph = new MGraph(goo_graph.Value, true);
      // Normalizing to 0..1 maps the smallest value to 0 and the largest to 1, e.g. 2,4,6 become
      // 0,0.5,1.
      cost = MEdge.NormalizeWeights(cost, 0.00, 1.00);
      updGraph.AddCustomEdgeWeight(cost);

      DA.SetData(0, new MGraphGoo(updGraph));
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Custom_Edge_Weight;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{bfc86632-5b43-45de-b46d-58c1903a27eb}");
  }
}
