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
  /// Gives edges a weight from the vertex colours of the base mesh, normalized to 0..1; a menu
  /// toggle marks the enhanced preview.
  /// </summary>
  public class Color_Weight : GH_Component
  {
    /// <summary>
    /// Preview state only; it is not written to the file, so it resets when the document is
    /// reopened.
    /// </summary>
    bool enhanced = false;

    /// <summary>
    /// Initializes a new instance of the Color_Weight class.
    /// </summary>
    public Color_Weight()
      : base("Color Edge Weight", "ColorWeight",
          "Assign a weight value to graph edges based on the color averaged for an edge. Values will be normalized to the 0...1 interval",
          "Ivy", "2|Weight Graph")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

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

    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
    {
      base.AppendAdditionalComponentMenuItems(menu);

      // Both branches add a checked, enabled item; only the check mark follows the flag. The
      // trailing space in the second label keeps the two texts apart.
      if (enhanced)
        GH_DocumentObject.Menu_AppendItem(menu, "Enhanced preview", Enhanced_Clicked, true, true);
      else
        GH_DocumentObject.Menu_AppendItem(menu, "Enhanced preview ", Enhanced_Clicked, true, false);


    }

    /// <summary>
    /// Flips the flag and redraws the preview; the solution is not recomputed.
    /// </summary>
    private void Enhanced_Clicked(object sender, EventArgs e)
    {
      if (enhanced == true)
      {
        enhanced = false;
        ExpirePreview(true);
      }
      else
      {
        enhanced = true;
        ExpirePreview(true);
      }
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

      //check if there are vertex colors in the base mesh. If not, quit. If less than vertexes, just continue and ignore additional ones
      if (gooGraph.Value.baseMesh.VertexColors.Count < gooGraph.Value.baseMesh.TopologyVertices.Count)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough color info in the base mesh");
        return;
      }

      //compute the edge weights based on the color
      List<double> cost = MEdge.NormalizeWeights(gooGraph.Value.edges.Select(x => x.GetEdgeBrightness(gooGraph.Value.baseMesh)).ToList(), 0.00, 1.00);


      //create a new graph and update the output
      MGraph updGraph = new MGraph(gooGraph.Value, true);
      // The weights follow the order of the input graph's edges, which the new graph is expected
      // to keep.
      updGraph.AddCustomEdgeWeight(cost);

      DA.SetData(0, new MGraphGoo(updGraph));
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Color_Weight;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{a452aa29-7563-4f74-b312-e3241ee5a1fc}");
  }
}
