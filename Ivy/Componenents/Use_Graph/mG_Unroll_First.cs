/*
 * Grasshopper component that unrolls the mesh under a tree MeshGraph onto a plane and splits the
 * result into pieces. SolveInstance checks for a tree, picks the root face and refreshes parents,
 * then flattens the mesh with MeshTools.UnrollTree. Contour data is added back onto the graph,
 * overlaps are split, and edge directions are matched in each piece. A graph is then built from
 * every piece using the flat mesh. Outputs are the flat mesh, the split pieces, the graphs built
 * from them, and the edges cut during splitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace Ivy.Componenents.Use_Graph
{
    public class MG_Unroll_First : GH_Component
    {
        public MG_Unroll_First()
        : base("MeshGraph Unroll", "mgUroll",
            "Unroll the underlying mesh of a tree graph.",
             "Ivy", "6|Special Segmentation")
        {

        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            #region Input
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object used for the unrolling. The Graph needs to be a TREE", GH_ParamAccess.item);
            // The default -1 means the graph's existing root is kept.
            pManager.AddIntegerParameter("Start Face", "F", "The starting face (root of graph) for the unroll of the mesh", GH_ParamAccess.item, -1);
            pManager.AddPlaneParameter("UnrollPlane", "P", "Plane to perform unroll operation", GH_ParamAccess.item, Plane.WorldXY);
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            #endregion
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The unrolled mesh pieces",GH_ParamAccess.item);
            pManager.AddParameter(new MGraphParameter(), "SplitMeshgraphs", "Sm", "A list of non overlapping parts of the graph on the original mesh", GH_ParamAccess.list);
            pManager.AddParameter(new MGraphParameter(), "SplitFlatGraphs", "Sf", "A list of non overlapping parts of the graph with flat mesh", GH_ParamAccess.list);
            pManager.AddIntegerParameter("UnrollEdgeSplits", "Es", "The list of edges split by the overlap check process", GH_ParamAccess.list);

            // Hides the flat mesh output from viewport preview by default.
            pManager.HideParameter(0);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo thisG = new MGraphGoo();
            int rootID = -1;
            // This empty plane is a placeholder; the plane is always set at the GetData call
            // below, either from the input or as WorldXY.
            Plane plane = new Plane();



            if (!DA.GetData(0, ref thisG)) { return; }
            DA.GetData(1, ref rootID);
            if (!DA.GetData(2, ref plane)) { plane = Plane.WorldXY; }

            if (!thisG.Value.IsTree())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Graph needs to be a tree. Have you used a make-tree graph component ?");
                return;
            }
            // Non-planar quads only raise a warning; the unroll still proceeds.
            if (thisG.Value.ContainsNonFlatQuads()) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The mesh part corresponding to the graph has non-planar quads. Depending on deviation, unroll results could be unreliable! Consider triangulating the non-planar quads!");

            MGraph unrollG = new MGraph(thisG.Value, true);


            // A requested face is used only if it is a key in nodeDict. For example, rootID 5 with
            // no node 5 falls back to the current root's meshid, so the rootID handed to
            // UnrollTree matches unrollG.root in both branches.
            if (rootID != -1 && unrollG.nodeDict.ContainsKey(rootID))
            {
                unrollG.root = unrollG.nodeDict[rootID];
            }
            else
            {
                rootID = unrollG.root.meshid;
            }
            // Runs after the root may have been reassigned, so parent links are rebuilt from the
            // root now in place.
            unrollG.UpdateAllParents();


            //Flatterning
            List<int> oldnodes = new List<int>();
            List<List<Curve>> contoursList = new List<List<Curve> >();
            // The oldnodes and contoursList produced here are reused both for adding contours to
            // the graph and when building each piece's graph.
            Mesh flatmesh = MeshTools.UnrollTree(unrollG, plane, rootID, out oldnodes, out contoursList);

            //operations for adding parameters to edges in the meshgraph
            unrollG.AddContoursFromOtherMesh(flatmesh, oldnodes);

            List<int> splitedges = new List<int>();
            // The edges cut while splitting come back through splitedges and go to output 3.
            List<MGraph> splitGraphs =unrollG.SplitOverlapsinFlatMeshGraph(plane, out splitedges);

            // Edge directions are matched on every piece before any piece is turned into a graph
            // or sent out.
            foreach (MGraph piece in splitGraphs)
            {
                piece.MatchEdgeDirection();
            }


            //Make now a list of meshgraphs on the flat mesh
            List<MGraph> origMeshSplits = new List<MGraph>();
            // One graph is made per piece, in the same order as splitGraphs, all against the same
            // flatmesh, oldnodes and contoursList.
            foreach (MGraph sg in splitGraphs)
            {
                origMeshSplits.Add(sg.MakeMeshGraphFromFlatGraphPiece(flatmesh, oldnodes, contoursList));
            }

            DA.SetData(0, flatmesh);
            // The split pieces are wrapped as they are, without the extra MGraph copy used for
            // output 2.
            DA.SetDataList(1, splitGraphs.Select(x => new MGraphGoo(x)).ToList());
            // Each flat piece is wrapped in a fresh copy before output.
            DA.SetDataList(2, origMeshSplits.Select(x => new MGraphGoo(new MGraph(x,true))).ToList());
            DA.SetDataList(3, splitedges);
        }



        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Unroll_Graph;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{E856BAE6-00AD-40A8-882F-9B4DF4CC7887}"); }
        }
    }
}
