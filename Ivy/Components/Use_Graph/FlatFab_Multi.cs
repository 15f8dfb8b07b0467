/*
 * Turns many unrolled mesh-graph parts at once into fabrication linework, one input branch per
 * original graph. SolveInstance reads a tree of split parts and a matching tree of their flat
 * versions. It checks that both trees share paths and branch sizes and that each branch comes from
 * one original graph, then runs MeshTools.FlapsCustom on each branch. It traces each flat part's
 * outline, sorts every node edge into cut, fold-in, fold-out or flat curves using the original
 * graph's edge data, and gathers labels, label planes and in-node curves. Results go into trees
 * whose paths extend the input path with the part index and a node id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using IvyGrasshopper;
using Grasshopper.Kernel.Data;

namespace Ivy.Components.Use_Graph
{
    /// <summary>
    /// Special version to deal with many different MeshGraphs all at once.
    /// </summary>
    public class FlatFab_Multi : GH_Component
    {

        public FlatFab_Multi() :
          base("Flat Fabrication Multi ", "FlatFabM",
              "Takes care of the fabrication preparation for the parts. \r\nSpecial version for dealing with complex data structures. Use especially in conjunction with multiple weaved strands",
              "Ivy", "7|Fabrication")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Tree access keeps the grouping: each branch holds the parts of one original graph.
            // The flat tree at input 1 must mirror it path for path and item for item, because
            // split part i of a branch is paired with flat part i.
            pManager.AddParameter(new MGraphParameter(), "SplitMeshgraphs", "Sm", "The MeshGraph parts coming from the unroll component", GH_ParamAccess.tree);
            pManager.AddParameter(new MGraphParameter(), "SplitFlatGraphs", "Sf", "The MeshGraphs in their unrolled state also from unroll component", GH_ParamAccess.tree);

            // Flaps are keyed by their edge index in SolveInstance, so two flaps on the same mesh
            // edge make the dictionary build throw. Leaving this optional input empty gives an
            // empty dictionary.
            pManager.AddGenericParameter("Flaps", "F", "Flap object", GH_ParamAccess.list);
            // The plane is passed to the flap step, to GetOutlines and to CurveCut, so all
            // linework is laid out relative to it.
            pManager.AddPlaneParameter("PieceLocation", "L", "Start location for the pieces", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("TextOffset", "O", "Offset for the text labels", GH_ParamAccess.item, 0.1);
            Params.Input[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Cut Lines", "C", "The cut lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("FoldIn Lines", "Fi", "The fold in lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("FoldOut Lines", "Fo", "The fold out lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Flat Lines", "Fl", "The flat (no fold) lines of the unroll", GH_ParamAccess.tree);
            pManager.AddTextParameter("Text", "T", "TextTag text to identify the unroll parts", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Place Holders", "P", "Text placeholder to be used with the text", GH_ParamAccess.tree);
            pManager.AddCurveParameter("InNode curves", "Nc", "The in-node geometry. The curves nested in the mesh face", GH_ParamAccess.tree);

            // Preview is switched off for the curve and plane outputs; the text output at index 4
            // is left as it is.
            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.HideParameter(3);
            pManager.HideParameter(5);
            pManager.HideParameter(6);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<MGraphGoo> inputSplit = new GH_Structure<MGraphGoo>();
            GH_Structure<MGraphGoo> inputFlat = new GH_Structure<MGraphGoo>();
            List<FlapGoo> inFlaps = new List<FlapGoo>();

            Plane loc = new Plane();
            double offset = 0.1;

            DA.GetDataTree(0, out inputSplit);
            DA.GetDataTree(1, out inputFlat);

            DA.GetDataList(2, inFlaps);
            DA.GetData(3, ref loc);
            DA.GetData(4, ref offset);

            // Each input flap is wrapped in a new Flap and keyed by its tEdge mesh edge index;
            // ToDictionary throws on a repeated tEdge.
            Dictionary<int, Flap> bigFlapDict = inFlaps.Select(x => new Flap(x.Value)).ToDictionary(x => x.tEdge, x => x);

            // Both trees are walked by the paths of the split tree, so only the path count is
            // compared here and matching paths and branch lengths are checked per path.
            if (inputSplit.Paths.Count != inputFlat.Paths.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Flat and Split structure must be identical");
                return;
            }
            foreach (GH_Path path in inputSplit.Paths)
            {
                // A path missing from the flat tree, or a branch of a different length, would
                // break the pairing of split part i with flat part i further down.
                if (!inputFlat.PathExists(path) || inputSplit.get_Branch(path).Count != inputFlat.get_Branch(path).Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Flat and Split structure must be identical");
                    return;
                }
                // An empty branch has no item 0 to read the original graph from.
                if (inputSplit.get_Branch(path).Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Each branch needs at least one part");
                    return;
                }

                // Edge sorting below reads bend and face data from this one graph, so every part
                // in the branch must reference it.
                MGraph OriGraph = inputSplit.get_DataItem(path, 0).Value.OriGraph;
                foreach (MGraphGoo item in inputSplit.get_Branch(path))
                {
                    if (item.Value.OriGraph != OriGraph)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parts in one list need to come from the same original graph. Do not mix them. Graft lists");
                        return;
                    }
                }
            }

            GH_Structure<GH_Plane> placeholders = new GH_Structure<GH_Plane>();
            GH_Structure<GH_String> text = new GH_Structure<GH_String>();

            List<List<Curve>> baseMeshCurvesTOT = new List<List<Curve>>();
            GH_Structure<GH_Curve> curvesCut = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> curvesFoldOut = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> curvesFoldIn = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> curvesFlat = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> curvesInnode = new GH_Structure<GH_Curve>();

            //An important loop here.
            //This goes though all originalGraphs and unrolls all the subdivided parts, then appends the curves back to the path structure

            foreach (GH_Path path in inputSplit.Paths)
            {
                MGraph OriGraph = inputSplit.get_DataItem(path, 0).Value.OriGraph;
                List<MGraph> splitGraphs = new List<MGraph>(inputSplit.get_DataList(path).Select(x => x.Value)); //IN
                List<MGraph> flatGraphs = new List<MGraph>(inputFlat.get_DataList(path).Select(x => x.Value)); //IN
                // FlapsCustom runs on new MGraph instances built from each split part, and the
                // edge sorting further down reads nodes from these, not from splitGraphs.
                List<MGraph> resetGraphs = splitGraphs.Select(x => new MGraph(x, true)).ToList();

                HashSet<int> edgesConsidered;
                // edgesConsidered comes back from the flap step. Only edges in this set can
                // produce flap cut curves or a plain cut line in the first two tests below.
                MeshTools.FlapsCustom(resetGraphs, bigFlapDict, offset, OriGraph, loc, out edgesConsidered); //creates the flaps

                // baseMeshCurvesTOT grows across all branches, so curvesStart marks where this
                // branch's outlines begin. For example, if the first branch had 3 parts (indices 0
                // to 2), part 1 of the second branch reads index 3 + 1 = 4.
                int curvesStart = baseMeshCurvesTOT.Count;
                for (int i = 0; i < flatGraphs.Count; i++)
                {

                    List<Curve> outlineCurves = new List<Curve>();

                    //makes nakedcurves using the already unrolled parts
                    var outlines = flatGraphs[i].baseMesh.GetOutlines(loc);
                    // Outline polylines become curves and are joined, so each part has one outline
                    // set that CurveCut later receives along with the flap.
                    outlineCurves.AddRange(outlines.Select(x => x.ToNurbsCurve()));
                    baseMeshCurvesTOT.Add(MeshTools.ItterativeUnion(outlineCurves)); //makes continuous closed polylines out of the naked curves

                    Point3d center = MeshTools.AverageCenterPoints(outlines);

                    for (int k = 0; k < flatGraphs[i].nodes.Count; k++)
                    {
                        // In-node curves go under path, then part index, then origMeshid; path
                        // {0}, part 2 and a node with origMeshid 7 give {0;2;7}.
                        GH_Path path2 = new GH_Path(path.AppendElement(i));
                        path2 = path2.AppendElement(flatGraphs[i].nodes[k].origMeshid);

                        //in node geoemtry curves
                        curvesInnode.AppendRange(flatGraphs[i].nodes[k].inNode.Select(x => new GH_Curve(x)).ToList(), path2);

                    }
                }
                for (int i = 0; i < resetGraphs.Count; i++)
                {
                    // EnsurePath creates an empty {path;i;0} branch in each output tree except
                    // curvesInnode, so a part still appears there even when it adds nothing.
                    GH_Path pathAux = new GH_Path(new List<int>(path.Indices) { i, 0 }.ToArray());
                    curvesCut.EnsurePath(pathAux);
                    curvesFoldOut.EnsurePath(pathAux);
                    curvesFoldIn.EnsurePath(pathAux);
                    curvesFlat.EnsurePath(pathAux);
                    placeholders.EnsurePath(pathAux);
                    text.EnsurePath(pathAux);

                    foreach (MNode node in resetGraphs[i].nodes)
                    {

                        // pathEdge is {path;i;meshid}; branch {1}, part 0 and node meshid 4 give
                        // {1;0;4}. A node with meshid 0 shares the {1;0;0} branch made by
                        // EnsurePath.
                        GH_Path pathEdge = path.AppendElement(i);
                        pathEdge = pathEdge.AppendElement(node.meshid);

                        // Unset planes and empty labels are filtered separately, so a branch can
                        // end up with different numbers of planes and texts.
                        placeholders.AppendRange(node.placeHolders.Where(p => p != Plane.Unset).Select(pl => new GH_Plane(pl)), pathEdge);
                        List<string> stringVS = new List<string>(node.labels.Where(t => t != ""));

                        text.AppendRange(stringVS.Select(tx => new GH_String(tx)), pathEdge);

                        //forach edge of mesh in node gets added to either the cutline curves, or the bend curves
                        foreach (int edgeId in node.tEdges)
                        {
                            // customFlaps and nodeLines are read at the edge's position in tEdges,
                            // so they must run parallel to tEdges. This test stands apart from the
                            // chain below: an edge with a custom flap gets its flap cut curves
                            // here, and then, because the next test fails, its node line is still
                            // sorted by the else-if chain.
                            if (edgesConsidered.Contains(edgeId) && node.customFlaps[node.tEdges.IndexOf(edgeId)] != null)
                            {
                                curvesCut.AppendRange(MeshTools.CurveCut(node.customFlaps[node.tEdges.IndexOf(edgeId)], baseMeshCurvesTOT[curvesStart + i], loc).Select(x => new GH_Curve(x)), pathEdge);
                            }
                            if (edgesConsidered.Contains(edgeId) && node.customFlaps[node.tEdges.IndexOf(edgeId)] == null)
                            {
                                // A handled edge without a custom flap is cut along its node line
                                // and skips the fold sorting.
                                curvesCut.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(edgeId)]), pathEdge);
                            }
                            else if (OriGraph.baseMesh.TopologyEdges.GetConnectedFaces(edgeId).Length == 1)
                            {
                                // An edge touching only one face of the original mesh is a naked
                                // border, so it is cut.
                                curvesCut.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(edgeId)]), pathEdge);
                            }
                            else if (OriGraph.edgeDict[edgeId].bend == MEdge.Bend.Concave)
                            {
                                // Remaining edges take their kind from the original graph's edge
                                // bend: Concave goes to fold-in, Convex to fold-out, and anything
                                // else to flat.
                                curvesFoldIn.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(edgeId)]), pathEdge);
                            }
                            else if (OriGraph.edgeDict[edgeId].bend == MEdge.Bend.Convex)
                            {
                                curvesFoldOut.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(edgeId)]), pathEdge);
                            }
                            else
                            {
                                curvesFlat.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(edgeId)]), pathEdge);
                            }
                        }


                    }



                }



            }

            // Curve and plane trees are duplicated before output, while the text tree is set as
            // built.
            GH_Structure<GH_Curve> cC = curvesCut.Duplicate();
            GH_Structure<GH_Curve> cFO = curvesFoldOut.Duplicate();
            GH_Structure<GH_Curve> cFI = curvesFoldIn.Duplicate();
            GH_Structure<GH_Curve> cF = curvesFlat.Duplicate();
            GH_Structure<GH_Plane> ph = placeholders.Duplicate();
            GH_Structure<GH_Curve> cN = curvesInnode.Duplicate();

            // curvesFoldIn holds the concave (fold-in) lines and curvesFlat the rest, so output 1,
            // FoldIn, gets cFI and output 3, Flat, gets cF, as in FlatFab; the others go in order.
            DA.SetDataTree(0, cC);
            DA.SetDataTree(1, cFI);
            DA.SetDataTree(2, cFO);
            DA.SetDataTree(3, cF);
            DA.SetDataTree(4, text);
            DA.SetDataTree(5, ph);
            // In-node branches end in origMeshid, while the other outputs end in meshid, so their
            // paths need not line up.
            DA.SetDataTree(6, cN);
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The icon comes from the project's embedded resources.
                return Properties.Resources.icon_flat_fab_multi;

            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{3BDD784E-7CE1-43C8-A25D-62D368D82093}");
    }
}
