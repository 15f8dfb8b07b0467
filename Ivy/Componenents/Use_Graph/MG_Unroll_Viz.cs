/*
 * A Grasshopper component that flattens a tree MeshGraph in place, either partly or fully, and
 * outputs a plane on its root face. SolveInstance reads the inputs and stops on a non-tree graph
 * or on a coefficient outside 0..1. It only warns on non-flat quads. It then builds a new MGraph
 * from the input, picks its root and refreshes the parent and root-distance data before calling
 * MeshTools.UnrollTree_Viz. The mesh, face correspondence and curves that this returns are rebuilt
 * into a new graph by MakeMeshGraphFromFlatGraphPiece, and that graph's root is found again
 * through origMeshid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ivy.Componenents.Use_Graph;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace Ivy.Componenents.Use_Graph
{
    public class MG_Unroll_Viz : GH_Component
    {
        public MG_Unroll_Viz()
          : base("MeshGraph Visual Unroll", "mgUrollViz",
              "Unroll the underlying mesh of a tree graph on the object itself as a from finding technique.", "Ivy", "6|Special Segmentation")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
            // Input 0 is required; inputs 1 and 2 are made optional below, with defaults of -1
            // (keep the graph's own root) and 1.0 (full flattening).
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MeshGraph object used for the unrolling. The Graph needs to be a TREE", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Start Face", "F", "The starting face (root of graph) for the unroll of the mesh", GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("Coefficient", "C", "A number 0 to 1 denoting a partial deformation between the initial and flat state of the MeshGraph", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Root Distance", "D", "The distance from specified root where the unfold will start. Distance is calculated in steps on the tree MeshGraph. \r\nFaces(nodes) closer to the root than the specified distance will not unfold", GH_ParamAccess.item, 0);
            pManager[1].Optional = true;
            pManager[2].Optional = true;

        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "Unfolded", "Uf", "The unfolded or partially unfolded Meshgraph", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Root Plane", "rP", "A plane positioned in the center of the root face for the MeshGraph. Use for offset operations or coordinate system change.", GH_ParamAccess.item);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            MGraphGoo mg = new MGraphGoo();
            int faceInd = -1;
            
            double coef = 1.0;
            int rootDistance = 10000;

            // Without a graph the solve ends with no outputs; the results of the other GetData
            // calls are ignored, so an empty input keeps its local default.
            if (!DA.GetData(0, ref mg)) return;

            DA.GetData(1, ref faceInd);
            DA.GetData(2, ref coef);
            DA.GetData(3, ref rootDistance);


            //Validations
            if (!mg.Value.IsTree())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Graph needs to be a tree. Have you used a make-tree graph component ?");
                return;
            }

            // This only warns, and the solve goes on.
            if (mg.Value.ContainsNonFlatQuads())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The mesh part corresponding to the graph has non-planar quads. Depending on deviation, unroll results could be unreliable! Consider triangulating the non-planar quads!");
            }
            // Both ends are accepted: 0 and 1 pass, while 1.5 or -0.1 stop the solve.
            if (coef < 0 || coef > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The value must be between 0.0 and 1.0");
                return;
            }

            // Root and parent changes below are made on this new MGraph, built through the (graph,
            // true) constructor, not on mg.Value.
            MGraph graph = new MGraph(mg.Value, true);

            //Setting the root
            if (faceInd != -1 && graph.nodes.Any(x => x.meshid == faceInd))
            {

                // Runs only when some node has the given meshid; Single throws if more than one
                // node shares it.
                graph.root = graph.nodes.Where(x => x.meshid == faceInd).Single();
            }
            else
            {
                // With -1, or with an index that no node has, the current root stays and faceInd
                // takes its mesh index, so the unroll gets the root actually used.
                faceInd = graph.root.meshid; //backup resetting mesh index is root was not correctly given
            }

            //This is important for creating more accurate planes. Update positions and fold signs
            graph.UpdateAllParents(); 

            graph.RootDistTreeNodes();


            List<int> faceCorrespondence = new List<int>();
            List<List<Curve>> allCompCurves = new List<List<Curve>>();


            //Making the new flattened mesh
            Mesh returnMesh = MeshTools.UnrollTree_Viz(graph, faceInd, coef, rootDistance, out faceCorrespondence, out allCompCurves);

            //Creating the transformed meshgraph
            MGraph transformedGraph = graph.MakeMeshGraphFromFlatGraphPiece(returnMesh, faceCorrespondence, allCompCurves);

            // Single throws unless exactly one new node has an origMeshid equal to the old root's
            // meshid.
            transformedGraph.root = transformedGraph.nodes.Single(x => x.origMeshid == graph.root.meshid);


            // Recomputed so that the normal read below belongs to the transformed mesh.
            transformedGraph.baseMesh.FaceNormals.ComputeFaceNormals();

            Point3d cent = transformedGraph.root.GetNodeCenter(transformedGraph.baseMesh);
            Vector3d norm = transformedGraph.baseMesh.FaceNormals[transformedGraph.root.meshid];
            // The plane's origin is the root face centre and its Z axis is that face's normal.
            Plane rootFace = new Plane(cent, norm);


            DA.SetData(0, new MGraphGoo(transformedGraph));
            DA.SetData(1, rootFace);


            return;

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Ivy.Properties.Resources.icon_Unroll_GrViz;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component by this fixed GUID in saved definitions.
            get { return new Guid("{3433076A-8420-48A2-A76F-2A07D29D8FFF}"); }
        }
    }
}
