using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Ivy
{
    /// <summary>
    /// Grows one tree per root face, using only edges whose weight falls inside the interval. The
    /// Sparse flag is a menu setting and is saved with the document.
    /// </summary>
    public class Multi_Root_MST_concavity : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Multi_Root_MST_concavity class.
        /// </summary>
        public Multi_Root_MST_concavity()
          : base("Multi Root MST edge weight", "mrMSTedge",
              "Constructs a set of trees based on the given graph. The trees start from the given mesh face index and spread outwards based on the weighted MST criteria and never consider weight outside the specified interval. This version considers edge weight",
              "Ivy", "3|Primary Segmentation")
        {
        }



        public override GH_Exposure Exposure => GH_Exposure.tertiary ;
        bool sparse;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used to perform graph split", GH_ParamAccess.item);
            pManager.AddIntegerParameter("RootFaces", "R", "The index of mesh faces where clusters will start to grow", GH_ParamAccess.list);
            pManager.AddIntervalParameter("Interval", "I", "Edges with weight inside this interval will be selected", GH_ParamAccess.item);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "SubGraphs", "G", "The subgraph objects", GH_ParamAccess.list);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Sparse", Sparse_Clicked, true, sparse);
        }
        private void Sparse_Clicked(object sender, EventArgs e)
        {
            RecordUndoEvent("Sparse Change");
            sparse = !sparse;
            ExpirePreview(true);
            ExpireSolution(true);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo graph = new MGraphGoo();
            // The default interval of 0 to 1 matches the range produced by the face angle weight
            // component.
            Interval weight = new Interval(0,1);
            List<int> rootlist = new List<int>();
            if (!DA.GetData(0, ref graph)) return;
            DA.GetDataList(1, rootlist);
            DA.GetData(2, ref weight );

            MGraph graphCopy = new MGraph(graph.Value, true);
            // When no roots are given, the first node's mesh face is used as the only root.
            if (rootlist.Count == 0)
            {
                rootlist.Add(graphCopy.nodes[0].meshid);
            }
           
            HashSet<int> unique = new HashSet<int> ();
            // Check for duplicates....
            bool duplicates = false;
            foreach (int root in rootlist)
            {
                // HashSet.Add returns false for a value already seen, so for the roots 3, 7, 3 one
                // warning is raised and unique holds {3, 7}.
                if (!unique.Add(root)) duplicates= true;
            }
            if (duplicates) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"The root list has duplicates. They will be removed");

            // Copy the unique roots and collect the ones that do not exist in the graph
            List<int> CleanUnique = unique.ToList();
            List<int> Nonexistent = new List<int> ();
            // Roots that are not in the graph are collected first and removed after the loop,
            // because a list cannot be changed while foreach runs over it.
            foreach (int root in CleanUnique)
            {
                
                if (!graphCopy.nodes.Any(x=> x.meshid == root))
                {
                  
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,"there is no node in the mesh graph derived from mesh face number " + root);
                    Nonexistent.Add(root);
                }
            }
            // remove the nonexistent indices from the CleanUnique list
            foreach (int nonex in Nonexistent) CleanUnique.Remove( nonex );

            // The solve stops with an error only when no root matches a node at all. Partial
            // misses only raise warnings.
            if(CleanUnique.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No provided root index could be found in the mesh graph. Try again!!!");
                return;
            }


            // Only the roots left in CleanUnique, the ones that match a node, are split from.
            List<MGraph> GraphPost = graphCopy.MultiRootSubgraphsEdge(CleanUnique, weight, sparse);

            GraphPost.ForEach(x => x.LeafDistTreeNodes());

            List<MGraphGoo> Output = GraphPost.Select(x => new MGraphGoo(x)).ToList();
            DA.SetDataList(0, Output);

        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_MultiRoot_Edge;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{3a4457b3-d3f5-4848-aeae-a5f3d14dbdcc}");

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {

            writer.SetBoolean("Sparse", sparse);

            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The flag is reset before reading so that files saved without the Sparse key load
            // with it off.
            sparse = false;
            reader.TryGetBoolean("Sparse", ref sparse);
            return base.Read(reader);
        }

    }
}
