using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Runs a Kruskal-style spanning step with weight limits and returns one tree per part that the
  /// limits leave apart.
  /// </summary>
  public class MST_Convexity : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the MST_Convexity class.
    /// </summary>
    public MST_Convexity()
      : base("MST Kruskal concavity", "mstCon",
          "Compute the minimum spanning tree for the mesh graph including convex, concave and flat region detection. This uses a modified Kruskal algorithm with weight limits",
          "Ivy", "3|Primary Segmentation")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used for MST calculation", GH_ParamAccess.item);
      // Per this description a raw weight of 0..1 can grow by up to 2.0 at concave/convex
      // crossings, so weights up to about 3.0 can occur.
      pManager.AddIntervalParameter("Interval", "I", "Edges weights inside this interval will be considered only. Edges crossing from flat to convex or concave will have their weight incremented with 1.0 and edges passing from concave to convex or the other way around will have their weight incremented with 2.0", GH_ParamAccess.item);

      Params.Input[1].Optional = true;

    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddParameter(new MGraphParameter(), "MSTGraph", "G", "The minimum spanning tree/trees MGraph object", GH_ParamAccess.list);

    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo goo_graph = new MGraphGoo();
      // The default 0..4 sits above that 3.0 top, so by default no edge is left out by the
      // interval.
      Interval interval = new Interval(0.00, 4.00);


      if (!DA.GetData(0, ref goo_graph)) return;  //if there s no mesh then stop 
      DA.GetData(1, ref interval);


      //create a new graph and calculate the weights
      MGraph graph = new MGraph(goo_graph.Value, true);


      // Can give several trees, which is why the output is a list.
      List<MGraph> sub_graphs = graph.KruskalCon(interval);
      foreach (MGraph sub in sub_graphs)
      {
        sub.LeafDistTreeNodes();
      }


      DA.SetDataList(0, sub_graphs.Select(x => new MGraphGoo(x)));
    }


    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Kruskal_conc;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{821d9f78-fec5-418a-a526-05e648978b55}");
  }
}
