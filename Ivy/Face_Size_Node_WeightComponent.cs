using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace Ivy
{
  /// <summary>
  /// Weights nodes by face area, scaled so the largest face gets 0 and the smallest gets 1.
  /// </summary>
  public class Face_Size_Node_WeightComponent : GH_Component
  {
    /// <summary>
    /// Initializes a new instance of the Face_Size_Node_WeightComponent class.
    /// </summary>
    public Face_Size_Node_WeightComponent()
      : base("Face Size Node(mesh face) Weight", "fsFaceWeight",
          "Assign weight to graph nodes based on the area of the mesh faces. Largest faces will have the smallest values.",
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
      pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The the graph with the new face weights", GH_ParamAccess.item);
    }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      MGraphGoo gooGraph = new MGraphGoo();
      List<double> cost = new List<double>();

      //Get the input - in this case mesh graph
      if (!DA.GetData(0, ref gooGraph)) return;  //if there s no mesh then stop 

      //check if there is a base mesh. If not, quit
      if(gooGraph.Value.baseMesh == null)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The mesh graph object does not have a base mesh");
        return;
      }

      //create a new graph and update the output
      MGraph updGraph = new MGraph(gooGraph.Value, true);


      //compute the node weights based on the face area
      foreach (MNode n in gooGraph.Value.nodes)
      {
        // Faces with a point count other than 3 or 4 add no cost, which shifts later costs off
        // their nodes.
        List<Point3d> point4Area = n.GetPoints4Node(gooGraph.Value.baseMesh);
        List<double> SidesLength = new List<double>(); 

        if(point4Area.Count == 3)
        {
          for (int i = 0; i < point4Area.Count; i++)
          {
            // Wraps with modulo to close the polygon, e.g. for a triangle the sides are 0-1, 1-2,
            // 2-0.
            SidesLength.Add(point4Area[i].DistanceTo(point4Area[(i + 1) % point4Area.Count]));
          }

          var halfPerim = (SidesLength[0] + SidesLength[1] + SidesLength[2]) / 2;

          // Heron's formula: sides 3,4,5 give s=6 and area sqrt(6*3*2*1)=6.
          cost.Add(Math.Sqrt(halfPerim * (halfPerim - SidesLength[0]) * (halfPerim - SidesLength[1]) * (halfPerim - SidesLength[2])));
        }

        if(point4Area.Count == 4)
        {
          for (int i = 0; i < point4Area.Count; i++)
          {
            SidesLength.Add(point4Area[i].DistanceTo(point4Area[(i + 1) % point4Area.Count]));
          }
          // The diagonal 0-2 splits the quad into triangles 0,1,2 and 2,3,0, which share side
          // index 4.
          SidesLength.Add(point4Area[0].DistanceTo(point4Area[2]));

          var halfPerimA = (SidesLength[0] + SidesLength[1] + SidesLength[4]) / 2;
          var halfPerimB = (SidesLength[2] + SidesLength[3] + SidesLength[4]) / 2;

          var aA = halfPerimA * (halfPerimA - SidesLength[0]) * (halfPerimA - SidesLength[1]) * (halfPerimA - SidesLength[4]);
          var aB = halfPerimB * (halfPerimB - SidesLength[2]) * (halfPerimB - SidesLength[3]) * (halfPerimB - SidesLength[4]);

         // Taken as two triangles, this sum is exact for planar convex quads and only approximate
         // for warped ones.
         var area = Math.Sqrt(aA) +Math.Sqrt(aB);

          cost.Add(area);
        }
      }

      //compute the costs to a 0..1 seamless range
      cost = MEdge.NormalizeWeights(cost, 1.0, 0.0);

      //assign the custom weights to the graph
      updGraph.AddCustomNodeWeight(cost);

      DA.SetData(0, new MGraphGoo(updGraph));
    }

    public override GH_Exposure Exposure => GH_Exposure.tertiary;

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Area_Weight;

    /// <summary>
    /// Gets the unique ID for this component. Do not change this ID after release.
    /// </summary>
    public override Guid ComponentGuid => new Guid("{A3DD674E-8286-4548-9DD9-3D062CDD9C75}");
  }
}
