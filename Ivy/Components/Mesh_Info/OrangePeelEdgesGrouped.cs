/*
 * Grasshopper component that pairs each MeshGraph in an input tree with start vertex indices and
 * outputs the edge indices that graph's OrangePeelEdgeIndex returns. SolveInstance first
 * simplifies both input trees, then picks one of four pairing modes from how the two trees are
 * shaped. Each result branch is keyed by the graph's own path and position. A shape mismatch
 * raises an error and returns before the output is set.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using static Grasshopper.Instances;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Ivy.Components.Mesh_Info
{
    public class OrangePeelEdgesGrouped : GH_Component
    {
        public OrangePeelEdgesGrouped()
          : base("Orange PEEL Edges", "OPE", "Gets a set of edges in the MeshGraph that separate peel layers", "Ivy", "8|Mesh Info")     
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access hands SolveInstance both whole structures in one call, so it can match
            // branches itself instead of Grasshopper iterating per branch.
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object whose mesh and edges will be used to calculate the orange peel", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("StartVertices", "S", "List of vertexes to start the peel process from", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("CrossEdges", "cE", "List of MeshGraph edges that jump between peel layers. Ideally these would have a large weight added later", GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<MGraphGoo> MGraphTree = new GH_Structure<MGraphGoo>();
            GH_Structure<GH_Integer> stVerTree = new GH_Structure<GH_Integer>();

            DA.GetDataTree(0, out MGraphTree);
            DA.GetDataTree(1, out stVerTree);

            string listPathMsg = "Tree paths do not match for the MeshGraph and the vertex id collections. \r\n" +
                "If you input a single list of MeshGraphs you need to have the vertex id tree in the {n;a} form where n \r\n" +
                "is the number of MesghGraphs and a is the list of features for each MeshGraph";
            string singlePathMsg = "Tree paths do not match for the MeshGraph and the vertex id collections. \r\n" +
                "If you input a single MeshGraph you need to have the vertex id tree in the {a} form where a is the list of features for each MeshGraph";
            string treePathMsg = "Tree paths do not match for the MeshGraph and the vertex id collections. \r\n" +
                "If you input a tree of  MeshGraphs you need to have the vertex id tree in the {....;n;a} form where n \r\n" +
                "is the number of MesghGraphs and a is the list of features for each MeshGraph";


            GH_Structure<GH_Integer> outTree = new GH_Structure<GH_Integer>();
            // Simplification strips leading path indices shared by every branch, so the paths
            // compared below are relative to each input's own nesting.
            MGraphTree.Simplify(GH_SimplificationMode.CollapseLeadingOverlaps);
            stVerTree.Simplify(GH_SimplificationMode.CollapseLeadingOverlaps);
            int maxpath = MGraphTree.LongestPathIndex();
            // The depth is read from the first vertex path only and decides which shapes pass the
            // depth checks in the modes below.
            int inputDepth = stVerTree.Paths[0].Length;

            // This is te set of MGraphs for which we need to create the lists of orange peel layers
            if (stVerTree.Branches.Count == 1) // A single element vertex list tree
            {
                // One flattened vertex list is shared by every graph, passed to the single-list
                // overload of OrangePeelEdgeIndex.
                List<int> flattstVerTree = stVerTree.FlattenData().Select(x => x.Value).ToList();
                foreach (var p in MGraphTree.Paths)
                {
                    var mgList = MGraphTree.Branch(p);
                    for (int i=0;i<mgList.Count;i++)
                    {
                        // Results go to {p;i}, for example the third graph in branch {0} writes to
                        // {0;2}.
                        var ri = new GH_Path(p).AppendElement(i);
                        outTree.AppendRange(mgList[i].Value.OrangePeelEdgeIndex(flattstVerTree).Select(x => new GH_Integer(x)), ri);
                    }

                }
            }
            //A single branch over the vertexes (ie a set of lists of vertexes index, but just for a single MeshGraph)
            else if (MGraphTree.Branches.Count == 1 && MGraphTree.DataCount>1)
            {
                // everything is flat, we have a single level tree so we can apply this to all of the z
                /// Here the user must have not simplified the tree correctly
                if (inputDepth != 2 )
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, listPathMsg);
                    return;
                }


                // One graph branch holding several graphs: vertex paths must have the form {z;a},
                // where z is the graph's position in the flattened list.
                for (int z = 0; z < MGraphTree.FlattenData().Count; z++) 
                {
                    List<List<int>> stVerList = new List<List<int>>();
                    foreach (var p in stVerTree.Paths)
                    {
                        // Only the first index is compared, for example vertex paths
                        // {0;0},{0;1},{1;0} give graph 0 two lists and graph 1 one list.
                        if (p.Indices[0] == z)
                        {
                            List<GH_Integer> li = (List<GH_Integer>)(stVerTree.Branch(p));
                            stVerList.Add(li.Select(x => x.Value).ToList());
                        }
                    }
                    // A graph with no matching vertex branch aborts the whole solve, discarding
                    // results already built for earlier graphs.
                    if (stVerList.Count == 0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, listPathMsg);
                        return;
                    }
                    /// Here we need to compute the orange peel for ALL the branches in the incoming tree

                    outTree.AppendRange(MGraphTree.FlattenData()[z].Value.OrangePeelEdgeIndex(stVerList).Select(x => new GH_Integer(x)), new GH_Path(z));
                }
                
            }
            // The only thing that is a tree  is the inputs
            else if (MGraphTree.DataCount  == 1)
            {           
                // A single graph needs flat vertex paths {a}, and every vertex branch becomes one
                // start list for that graph.
                if (inputDepth != 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, singlePathMsg);
                    return;
                }
                List<List<int>> stVerList = new List<List<int>>();
                foreach (var p in stVerTree.Paths)
                {
                    List<GH_Integer> li = (List<GH_Integer>)(stVerTree.Branch(p));
                      stVerList.Add(li.Select(x => x.Value).ToList());                    

                }
                // Empty vertex input leaves the list empty, so the graph is not evaluated.
                if (stVerList.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, listPathMsg);
                    return;
                }
                /// Here we need to compute the orange peel for ALL the branches in the incoming tree
                outTree.AppendRange(MGraphTree.FlattenData()[0].Value.OrangePeelEdgeIndex(stVerList).Select(x => new GH_Integer(x)),new GH_Path(0));
            }
            // Both are trees that have same number of levels > 1
            else
            {
                // Fallback for nested trees: the graph at index z of branch {p} reads vertex
                // branches {p;z;0}, {p;z;1} and so on.
                foreach (var p in MGraphTree.Paths)
                {
                    for (int z = 0; z< MGraphTree.Branch(p).Count;z++){
                        var pz = new GH_Path(p).AppendElement(z);
                        int idx = 0;
                        List<List<int>> stVerList = new List<List<int>>();
                        GH_Path key = new GH_Path(pz).AppendElement(idx);
                        // The scan stops at the first missing index, so with
                        // {0;1;0},{0;1;1},{0;1;3} only the first two lists are used.
                        while (stVerTree.PathExists(key))
                        {
                            idx++;
                            List<GH_Integer> li = (List<GH_Integer>)(stVerTree.Branch(key));
                            stVerList.Add(li.Select(x => x.Value).ToList());
                            key = new GH_Path(pz).AppendElement(idx);
                        }
                        // No vertex branch under {p;z;0} means the two trees do not line up, and
                        // the solve stops.
                        if (stVerList.Count == 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, treePathMsg);
                            return;
                        }

                        /// Here we need to compute the orange peel for the single mesh branch
                        outTree.AppendRange(MGraphTree.Branch(p)[z].Value.OrangePeelEdgeIndex(stVerList).Select(x => new GH_Integer(x)), new GH_Path(pz));
                    }
                }
            }


            // Reached only when every graph found its vertex lists; any earlier return leaves this
            // output unset.
            DA.SetDataTree(0, outTree);
        }

        protected override Bitmap Icon => Properties.Resources.icon_Orange_Peel;

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so changing
        /// it breaks existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{869EDC39-9E1B-4764-BC64-951818A3BC10}");
    }
}
