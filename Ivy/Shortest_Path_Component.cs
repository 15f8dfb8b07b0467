using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;

namespace Ivy
{
    /// <summary>
    /// Finds the cheapest paths from one start face to several end faces. The Djikstra result is
    /// cached across solves so that changing only the end faces avoids running it again.
    /// </summary>
    public class Shortest_Path_Component : GH_Component
    {
        /// <summary>
        /// A start of -1 guarantees a cache miss on the first solve.
        /// </summary>
        private int cachedStart = -1;
        private MGraph cachedTree = new MGraph();
        private MGraphGoo cachedGraph = new MGraphGoo();
        /// <summary>
        /// Initializes a new instance of the Shortest_Path_Component class.
        /// </summary>
        public Shortest_Path_Component()
          : base("Shortest Paths in a weighted mesh graph", "SPath",
              "Compute the shortest (Cheapest) path between 2 nodes in a mesh graph using Djikstra's algorithm. Calculation uses edge weight.",
              "Ivy", "6|Special Segmentation")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used for MST calculation", GH_ParamAccess.item);
            pManager.AddIntegerParameter("StartFace", "S", "The starting node (face) for the shortest path calculation", GH_ParamAccess.item);
            pManager.AddIntegerParameter("EndFaces", "E", "The end nodes (faces) for the shortest path calculation", GH_ParamAccess.list);

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "ShortestPath", "Sp", "The shortest path as a MGraph. Use Display Graph to visualize", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo graph = new MGraphGoo();
            int start = 0;
            List <int > endlist = new List<int> ();
            List<MGraphGoo> outgoo = new List<MGraphGoo> ();
            if (!DA.GetData(0, ref graph)) return;
            if (!DA.GetData(1, ref start)) return;
            if (!DA.GetDataList(2, endlist)) return;
            // check if we have changed the inputs

            if (cachedStart != start || graph as object != cachedGraph as object)
            {
                MGraph graphCopy = new MGraph(graph.Value, true);
                cachedTree = graphCopy.Djikstra(start, short.MaxValue);
                cachedStart = start;
                cachedGraph = graph;
               
            }
            foreach (int end in endlist)
            {
                // The end node is looked up by face id, like the start. The path is traced back
                // from that node through its parents to the start.
                MGraph pathresults = cachedTree.FollowParent2Root(cachedTree.nodes.Where(x => x.meshid == end).Single());
                outgoo.Add(new MGraphGoo(pathresults));
            }

            DA.SetDataList(0, outgoo);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Shortest_Path;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{fbeb3829-8cac-4eaf-a6b4-ff499d698fb4}");
    }
}
