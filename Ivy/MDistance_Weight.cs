using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Weights each edge by the distance between the midpoints of its two faces, normalized to 0..1.
  /// </summary>
  public class MDistance_Weight : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the MDistance_Weight class.
    /// </summary>
    public MDistance_Weight()
      : base("Face Midpoint Distance Edge Weight", "MDistWeight",
          "Assign a weight value to graph edges based on the distance between the midpoints of the faces the edge conects. Values will be normalized to the 0...1 interval",
          "Ivy", "2|Weight Graph")
    {
    }

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object that will receive the new weight values", GH_ParamAccess.item);
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The the graph with the new edge weights", GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo gooGraph = new MGraphGoo();


      //Get the input - in this case mesh graph
      if (!DA.GetData(0, ref gooGraph)) return;  //if there s no mesh then stop 

      //compute the edge weights based on the face midpoint distance
      List<double> cost = MEdge.NormalizeWeights(gooGraph.Value.edges.Select(x => x.GetEdgeTraversingDistance(gooGraph.Value.baseMesh)).ToList(), 0.00, 1.00);


      //create a new graph and update the output
      MGraph updGraph = new MGraph(gooGraph.Value, true);
      // The weights are matched to edges by list order, so list position i belongs to edge i.
      updGraph.AddCustomEdgeWeight(cost);

      DA.SetData(0, new MGraphGoo(updGraph));
    }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Face_Center_Distance_Weight;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{106fbbe7-f50b-4022-a1fc-63d54ed988b6}");
  }
}
