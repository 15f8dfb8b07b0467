/*
 * A Grasshopper component that prepares fabrication linework for unrolled parts. For each node of
 * the split graphs it sorts every edge line into cut, fold-in, fold-out or flat curves, and it
 * collects text labels, label planes and in-node curves into data trees. The inputs are rebuilt as
 * new objects, flaps are keyed by their tEdge, and every split graph must share one original
 * graph. MeshTools.FlapsCustom runs on a further set of the split graphs and reports which edges
 * received flaps. The per-node loop then reads that same set. Split-part branches are {part, node
 * meshid}, while in-node curves from the flat graphs use {flat index, origMeshid}.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using IvyGrasshopper;

namespace Ivy.Components.Use_Graph
{
    public class FlatFab : GH_Component
    {
        public FlatFab()
          : base("Flat Fabrication", "FlatFab",
              "Takes care of the fabrication preparation for the parts", "Ivy", "7|Fabrication")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "SplitMeshgraphs", "Sm", "The MeshGraph parts coming from the unroll component", GH_ParamAccess.list);
            pManager.AddParameter(new MGraphParameter(), "SplitFlatGraphs", "Sf", "The MeshGraphs in their unrolled state also from unroll component", GH_ParamAccess.list);
            pManager.AddGenericParameter("Flaps", "F", "Flap object", GH_ParamAccess.list);
            pManager.AddPlaneParameter("PieceLocation", "L", "Start location for the pieces", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddNumberParameter("TextOffset", "O", "Offset for the text labels", GH_ParamAccess.item, 0.1);
            // Only the flaps are optional; with none given, inputFlap is empty.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            //Curves
            pManager.AddCurveParameter("Cut Lines", "C", "The cut lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("FoldIn Lines", "Fi", "The fold in lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("FoldOut Lines", "Fo", "The fold out lines of the unroll", GH_ParamAccess.tree);
            pManager.AddCurveParameter("Flat Lines", "Fl", "The flat (no fold) lines of the unroll", GH_ParamAccess.tree);
            pManager.AddTextParameter("Text", "T", "TextTag text to identify the unroll parts", GH_ParamAccess.tree);
            pManager.AddPlaneParameter("Place Holders", "P", "Text placeholder to be used with the text", GH_ParamAccess.tree);
            pManager.AddCurveParameter("InNode curves", "Nc", "The in-node geometry. The curves nested in the mesh face", GH_ParamAccess.tree);

            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.HideParameter(3);
            pManager.HideParameter(5);
            pManager.HideParameter(6);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<MGraphGoo> sGr = new List<MGraphGoo>();
            List<MGraphGoo> fGr = new List<MGraphGoo>();
            List<FlapGoo> flaps = new List<FlapGoo>();
            Plane loc = new Plane();
            double offs = 0.1;

            // The GetData results are not checked, so missing lists simply stay empty.
            DA.GetDataList(0, sGr);
            DA.GetDataList(1, fGr);
            DA.GetDataList(2, flaps);
            DA.GetData(3, ref loc);
            DA.GetData(4, ref offs);

            List<MGraph> origSgr = sGr.Select(x => new MGraph(x.Value, true)).ToList();
            List<MGraph> origfGr = fGr.Select(x => new MGraph(x.Value, true)).ToList();
            // ToDictionary throws if two flaps share a tEdge, so at most one flap is allowed per
            // edge.
            Dictionary<int, Flap> inputFlap = flaps.Select(x => new Flap(x.Value)).ToDictionary(x => x.tEdge);

            // Indexing [0] throws on an empty split list, so at least one split graph is expected.
            MGraph oriMgraph = origSgr[0].OriGraph;
            foreach (MGraph mg in origSgr)
            {
                if (mg.OriGraph != oriMgraph)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Parts in one list need to come from the same original graph. Do not mix them. Graft lists");
                    return;
                }
            }


            GH_Structure<GH_Plane> placeHolders = new GH_Structure<GH_Plane>();
            GH_Structure<GH_String> placeHoldersLabels = new GH_Structure<GH_String>();

            List<List<Curve>> allDispCurves = new List<List<Curve>>();


            GH_Structure<GH_Curve> GH_cutCurves = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> GH_foldOutCurves = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> GH_inNodeCurvesColl = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> GH_foldInCurves = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> GH_flatCurves = new GH_Structure<GH_Curve>();

            List<MGraph> tempSgr = origSgr.Select(x => new MGraph(x, true)).ToList();
            // The flaps are applied to tempSgr, which the loop below reads, so node placeholders,
            // labels and customFlaps come from this flapped set; flapedEdges receives the flapped
            // edge indices.
            MeshTools.FlapsCustom(tempSgr, inputFlap, offs, oriMgraph, loc, out HashSet<int> flapedEdges);

            List<List<Curve>> allOutlines = new List<List<Curve>>();

            for (int f = 0; f < origfGr.Count; f++)
            {
                MGraph flatGraph = origfGr[f];
                // RhinoCommon's GetOutlines gives the outline polylines of the flat mesh as seen
                // from the loc plane.
                Rhino.Geometry.Polyline[] outl = flatGraph.baseMesh.GetOutlines(loc);

                var temp = new List<Curve>();
                temp.AddRange(outl.Select(x => x.ToNurbsCurve()));
                allOutlines.Add(temp);
                allDispCurves.Add(MeshTools.ItterativeUnion(temp));

                Point3d outlC = MeshTools.AverageCenterPoints(outl);
                Line connectionLine = new Line(outlC, loc.Origin);


                for (int n = 0; n < flatGraph.nodes.Count; n++)
                {
                    // Branches are keyed by the node's origMeshid, so each face's in-node curves
                    // keep its index in the original mesh.
                    GH_Path pth = new GH_Path(f, flatGraph.nodes[n].origMeshid);

                    GH_inNodeCurvesColl.AppendRange(flatGraph.nodes[n].inNode.Select(x => new GH_Curve(x)).ToList(), pth);
                }
            }


            ///////////////////////////////////////
            ///////////// Split parts /////////////
            ///////////////////////////////////////

            for (int i = 0; i < tempSgr.Count; i++)
            {
                // Every structure gets branch {i,0}, so each part index appears even without a
                // node of meshid 0; for example, a part with nodes of meshid 5 and 9 still has an
                // empty {i;0} branch.
                GH_cutCurves.EnsurePath(new GH_Path(i, 0));
                GH_foldInCurves.EnsurePath(new GH_Path(i, 0));
                GH_foldOutCurves.EnsurePath(new GH_Path(i, 0));
                GH_flatCurves.EnsurePath(new GH_Path(i, 0));
                placeHolders.EnsurePath(new GH_Path(i, 0));
                placeHoldersLabels.EnsurePath(new GH_Path(i, 0));

                // The contours are in node order, so RemoveAt(n) below takes out the current
                // node's own contour.
                List<Curve> ncontours = tempSgr[i].nodes.Select(x => x.contour).ToList();

                for (int n = 0; n < tempSgr[i].nodes.Count; n++)
                {
                    MNode node = tempSgr[i].nodes[n];

                    GH_Path pth = new GH_Path(i, node.meshid);


                    // Unset planes and empty labels are filtered separately, so a branch's plane
                    // count and label count are not tied together.
                    placeHolders.AppendRange(node.placeHolders.Where(p => p != Plane.Unset).Select(pl => new GH_Plane(pl)), pth);

                    List<String> currLabels = new List<string>(node.labels.Where(t => t != ""));
                    placeHoldersLabels.AppendRange(currLabels.Select(tx=>new GH_String(tx)), pth);


                    // nodeLines and customFlaps run parallel to tEdges and are read at IndexOf(t),
                    // which returns the first position of t.
                    foreach (int t in node.tEdges)
                    {
                        // A flapped edge with a flap curve gets that curve cut against the other
                        // nodes' contours, and the pieces become cut lines. With no continue, the
                        // edge's own line still goes through the checks below; for example, an
                        // inner convex edge with a flap gives flap cut pieces plus a fold-out
                        // line.
                        if (flapedEdges.Contains(t) && node.customFlaps[node.tEdges.IndexOf(t)] != null)
                        {
                            List<Curve> inc = new List<Curve>(ncontours);
                            inc.RemoveAt(n);

                            GH_cutCurves.AppendRange(
                                MeshTools.CurveCut(node.customFlaps[node.tEdges.IndexOf(t)], inc, loc).Select(x => new GH_Curve(x)).ToList(), pth);
                        }

                        if (flapedEdges.Contains(t) && node.customFlaps[node.tEdges.IndexOf(t)] == null)
                        {
                            // A flapped edge whose flap is null has its own node line output as a
                            // cut line.
                            GH_cutCurves.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(t)]), pth);
                            continue;
                        }
                        else if (oriMgraph.baseMesh.TopologyEdges.GetConnectedFaces(t).Count() == 1)
                        {
                            // An edge with only one connected face in the original mesh is a
                            // boundary, so its line is cut rather than folded.
                            GH_cutCurves.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(t)]), pth);
                            continue;
                        }

                        // The bend is read from the original graph's edgeDict, which throws if it
                        // has no entry for t.
                        MEdge.Bend currBend = oriMgraph.edgeDict[t].bend;

                        // Concave edges become fold-in lines, Convex edges fold-out lines, and any
                        // other Bend value a flat line.
                        if (currBend == MEdge.Bend.Concave)
                        {
                            GH_foldInCurves.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(t)]), pth);
                        }
                        else if (currBend == MEdge.Bend.Convex)
                        {
                            GH_foldOutCurves.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(t)]), pth);
                        }
                        else
                        {
                            GH_flatCurves.Append(new GH_Curve(node.nodeLines[node.tEdges.IndexOf(t)]), pth);
                        }
                    }
                }
            }


            // The curve and plane structures go out through Duplicate(), while the label structure
            // is set directly.
            GH_Structure<GH_Curve> GH_cutCurvesDup = GH_cutCurves.Duplicate();
            GH_Structure<GH_Curve> GH_foldInCurvesDup = GH_foldInCurves.Duplicate();
            GH_Structure<GH_Curve> GH_foldOutCurvesDup = GH_foldOutCurves.Duplicate();
            GH_Structure<GH_Curve> GH_flatCurvesDup = GH_flatCurves.Duplicate();
            GH_Structure<GH_Plane> GH_placeHoldersDup = placeHolders.Duplicate();
            GH_Structure<GH_Curve> GH_inNodeCollDup = GH_inNodeCurvesColl.Duplicate();

            DA.SetDataTree(0, GH_cutCurvesDup);
            DA.SetDataTree(1, GH_foldInCurvesDup);
            DA.SetDataTree(2, GH_foldOutCurvesDup);
            DA.SetDataTree(3, GH_flatCurvesDup);
            DA.SetDataTree(4, placeHoldersLabels);
            DA.SetDataTree(5, GH_placeHoldersDup);
            DA.SetDataTree(6, GH_inNodeCollDup);
        }


        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Flat_Fab;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this fixed GUID in saved definitions.
            get { return new Guid("{85c686e2-8625-472d-9fff-c25a4503ea98}"); }
        }
    }
}
