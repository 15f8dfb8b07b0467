/*
 * A Grasshopper component that takes two lists of MeshGraph segments, each cut from one shared
 * original graph and each already carrying a thin mesh, and moves the thin meshes of both lists
 * together within a given offset. Every segment is checked and then rebuilt as a new MGraph in
 * offsetSeries1 or offsetSeries2. MGraph.MoveThinMeshSingle receives both series in one call.
 * Afterwards normals are rebuilt, each graph yields a thin graph through MakeThinGraph for the
 * graph outputs, and its thinMsh goes to the mesh outputs, with output order following input
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Ivy.Componenents.Use_Graph
{
    public class MG_Weave : GH_Component
    {
        public MG_Weave()
          : base("Weave MGraphs ", "Weave",
              "Weave two MeshGraph segmentations", "Ivy", "9|Other Tools")
        {
        }

        /// <summary>
        /// Places the component in the fourth exposure group of its panel.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.quarternary; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph1", "G1", "The first set of meshgraph segments. All segments must be tree graphs and all segments must come from the same original MeshGraph", GH_ParamAccess.list);
            pManager.AddParameter(new MGraphParameter(), "MeshGraph2", "G2", "The second set of meshgraph segments. All segments must be tree graphs and all segments" +
                " must come from the same original MeshGraph", GH_ParamAccess.list);
            pManager.AddNumberParameter("Offset", "o", "The maximum deviation of the weave from the original mesh", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph1", "G1", "The first set of weaved meshgraph segments.", GH_ParamAccess.list);
            pManager.AddParameter(new MGraphParameter(), "MeshGraph2", "G2", "The second set of weaved meshgraph segments.", GH_ParamAccess.list);
            pManager.AddMeshParameter("First meshes", "M1", "The first set as weaved meshes", GH_ParamAccess.list);
            pManager.AddMeshParameter("Second meshes", "M2", "The second set as weaved meshes", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MGraphGoo> mGr1 = new List<MGraphGoo>();
            List<MGraphGoo> mGr2 = new List<MGraphGoo>();
            // If input 2 gives no value, offset stays 0.0, since the GetData result is not
            // checked.
            double offset = 0.0;

            // Both lists are required; if either gets no data, nothing is output.
            if (!DA.GetDataList(0, mGr1)) return;
            if (!DA.GetDataList(1, mGr2)) return;
            DA.GetData(2, ref offset);

            //Validations
            MGraph oriMgraph = mGr1[0].Value.OriGraph;
            // The first segment of list 1 sets the reference original graph, and every segment in
            // both lists is compared with it using !=.
            List<MGraph> offsetSeries1 = new List<MGraph>();
            List<MGraph> offsetSeries2 = new List<MGraph>();

            foreach (var mg in mGr1)
            {
                // A single mismatch in either list ends the solve before any move, so the outputs
                // appear either all together or not at all.
                if (mg.Value.OriGraph != oriMgraph)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All segments in the list must come from the same original graph!");
                    return;
                }
                // A thin mesh with no vertices stops the solve, because the move below works on
                // thinMsh.
                if (mg.Value.thinMsh.Vertices.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Run first the Thin Mesh component!");
                    return;
                }
                // The move and the outputs use these rebuilt graphs, built through the (graph,
                // true) constructor, not the input goo.
                offsetSeries1.Add(new MGraph(mg.Value, true));
            }

            foreach (var mg in mGr2)
            {
                if (mg.Value.OriGraph != oriMgraph)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All segments in the list must come from the same original graph!");
                    return;
                }
                if (mg.Value.thinMsh.Vertices.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Run first the Thin Mesh component!");
                    return;
                }
                offsetSeries2.Add(new MGraph(mg.Value, true));
            }


            // Both series and the offset are handed over in one call rather than per segment.
            MGraph.MoveThinMeshSingle(offsetSeries1, offsetSeries2, offset);

            foreach (var g in offsetSeries1.Concat(offsetSeries2))
            {
                // RebuildNormals recomputes the normals from the vertex positions left by the
                // move.
                g.thinMsh.RebuildNormals();
            }

            // One thin graph per segment, in the same order as the input list.
            List<MGraphGoo> retGr1 = offsetSeries1.Select(x => new MGraphGoo(x.MakeThinGraph())).ToList();
            List<MGraphGoo> retGr2 = offsetSeries2.Select(x => new MGraphGoo(x.MakeThinGraph())).ToList();
            // The mesh outputs take thinMsh straight from the same moved graphs, so M1 lines up
            // item for item with G1, and M2 with G2.
            List<Mesh> retMeshes1 = offsetSeries1.Select(x => x.thinMsh).ToList();
            List<Mesh> retMeshes2 = offsetSeries2.Select(x => x.thinMsh).ToList();

            DA.SetDataList(0, retGr1);
            DA.SetDataList(1, retGr2);
            DA.SetDataList(2, retMeshes1);
            DA.SetDataList(3, retMeshes2);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Weave;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("{3843078D-D37E-4E02-8FC5-4F02F942A746}"); }
        }
    }
}
