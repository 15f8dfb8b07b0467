/*
 * Grows agent trees over a mesh graph from root faces and outputs the subgraphs of one chosen
 * iteration. Each agent gets one number between 0 and 1 that MAgent.LiveAll uses to pick between
 * exploring and consuming. SolveInstance reads the inputs and fills in defaults for any optional
 * list left empty. It then compares them with copies kept from the last run. Only when something
 * differs does it check counts and duplicates, rerun the agents and store new copies; otherwise
 * the stored iterations are reused, so changing only the iteration index picks another stored
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Ivy
{
    public class AgentsControlRand : GH_Component
    {
        /// <summary>
        /// Copies of the inputs of the last completed run, used to detect whether the agents must
        /// be rerun.
        /// </summary>
        MGraphGoo inGraph_ref = new MGraphGoo();
        List<Interval> conInter_ref = new List<Interval>();
        List<Interval> explInter_ref = new List<Interval>();
        List<int> rootIndexes_ref = new List<int>();
        List<double> behaviour_ref = new List<double>();
        /// <summary>
        /// Result of the last run, indexed by iteration. Each entry lists the subgraphs output for
        /// that iteration.
        /// </summary>
        List<List<MGraph>> starsAll = new List<List<MGraph>>();

        public AgentsControlRand() : base("Agents Control Random", "AgentsCR", "Create a series of trees on the given graph that spread out based on the limits imposed " +
               "and the behavior given as a chance pick between two characters Explore and Consume", "Ivy", "3|Primary Segmentation")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used to perform graph split", GH_ParamAccess.item);
            pManager.AddIntegerParameter("RootFaces", "R", "The index of mesh faces where clusters will start to grow", GH_ParamAccess.list);
            pManager.AddIntervalParameter("ConsumeInterval", "cI", "Edges with weight inside this interval will be considered for consumption " +
               "each cluster can have its own interval", GH_ParamAccess.list);
            pManager.AddIntervalParameter("ExploreInterval", "eI", "Edges with weight inside this interval will be considered for exploration " +
               "each cluster can have its own interval", GH_ParamAccess.list);
            pManager.AddNumberParameter("Behavior", "b", "Each agent can have a behavior between explore and consume. " +
               "Plug here a number between 0 and 1. Smaller values mean more explore, larger more consume", GH_ParamAccess.list);
            pManager.AddIntegerParameter("ShowIteration", "I", "View a certain iteration from the agent growth", GH_ParamAccess.item);

            // Only the graph input is required; the others get defaults in SolveInstance.
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[4].Optional = true;
            Params.Input[5].Optional = true;
            Params.Input[3].Optional = true;
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "SubGraphs", "S", "The subgraph objects", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 1. Declare placeholder variables
            var myGraph = new MGraphGoo();
            var conInter = new List<Interval>();
            var explInter = new List<Interval>();
            var rootIndexes = new List<int>();
            var behaviour = new List<double>();
            int iteration = -1;

            // 2. Retrieve input data
            DA.GetData(0, ref myGraph);
            // Without roots, one agent starts at the face of the graph's root node.
            if (!DA.GetDataList(1, rootIndexes)) { rootIndexes = new List<int> { myGraph.Value.root.meshid }; }
            // Defaults are built per root after the roots are known; for example, two roots give
            // two [0,1] intervals.
            if (!DA.GetDataList(2, conInter)) { foreach (int root in rootIndexes) { conInter.Add(new Interval(0, 1)); } }
            if (!DA.GetDataList(3, explInter)) { foreach (int root in rootIndexes) { explInter.Add(new Interval(0, 1)); } }
            // The default behaviour is 1.0 per root, the end of the range the input describes as
            // most consuming.
            if (!DA.GetDataList(4, behaviour)) { foreach (int root in rootIndexes) { behaviour.Add(1.0); } }
            // The index stays -1 when not supplied, and the clamp below turns that into the last
            // iteration.
            DA.GetData(5, ref iteration);

            // 3. Check if some values changed
            bool inputsChanged = false;
            // Values are compared element by element only when all four counts match; any
            // difference in count already marks a change.
            if (rootIndexes.Count == rootIndexes_ref.Count &&
                conInter.Count == conInter_ref.Count &&
                explInter.Count == explInter_ref.Count &&
                behaviour.Count == behaviour_ref.Count)
            {
                for (int i = 0; i < rootIndexes.Count; i++) { if (rootIndexes[i] != rootIndexes_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < conInter.Count; i++) { if (conInter[i] != conInter_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < explInter.Count; i++) { if (explInter[i] != explInter_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < behaviour.Count; i++) { if (behaviour[i] != behaviour_ref[i]) { inputsChanged = true; } }
            }
            else { inputsChanged = true; }
            // A new graph reruns the agents too; the same graph object keeps the last run.
            if (myGraph.Value != inGraph_ref.Value) { inputsChanged = true; }

            if (inputsChanged)
            {
                // Only lists shorter than the root list are rejected; extra entries pass. An early
                // return leaves the reference copies unchanged, so the next solve checks again.
                if (rootIndexes.Count > conInter.Count)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of consume intervals needs to match the number of roots");
                    return;
                }
                if (rootIndexes.Count > explInter.Count)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of explore intervals needs to match the number of roots");
                    return;
                }
                // Each root needs its own behaviour number; for example, three roots with two
                // numbers fail here.
                if (rootIndexes.Count > behaviour.Count)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of behaviors needs to match the number of roots");
                    return;
                }

                // The agents run on a new MGraph built from the input value, not on the input's
                // own graph object.
                var thisGraph = new MGraph(myGraph.Value, true);

                // check for duplicates
                HashSet<int> seen = new HashSet<int>();
                bool duplicates = false;
                foreach (int i in rootIndexes)
                {
                    if (!seen.Add(i)) { duplicates = true; }
                }
                // A duplicate root stops the run with a warning; nothing is output and the
                // previous starsAll is kept.
                if (duplicates)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The root list has duplicates. They need to be removed");
                    return;
                }

                // calculate iterations
                starsAll = MAgent.LiveAll(thisGraph, rootIndexes, conInter, explInter, behaviour);

                // The lists are copied into new lists, so later changes to the lists passed to
                // LiveAll do not alter the stored reference values.
                inGraph_ref = new MGraphGoo(myGraph.Value);
                rootIndexes_ref = new List<int>(rootIndexes);
                conInter_ref = new List<Rhino.Geometry.Interval>(conInter);
                explInter_ref = new List<Rhino.Geometry.Interval>(explInter);
                behaviour_ref = new List<double>(behaviour);
            }

            // Shows the number of stored iterations on the component.
            Message = "Max Iterations =" + starsAll.Count;
            // An index outside 0..Count-1 selects the last iteration; with 5 iterations, both -1
            // and 9 become 4.
            if (iteration > starsAll.Count - 1 || iteration < 0) { iteration = starsAll.Count - 1; }

            // Each subgraph of the chosen iteration is wrapped in MGraphGoo for the list output.
            var outList = starsAll[iteration].Select(x => new MGraphGoo(x)).ToList();
            DA.SetDataList(0, outList);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Agent_Rand;

        public override Guid ComponentGuid => new Guid("{CD31C02E-138E-4A8D-BA3B-ADE2D4862906}");
    }
}
