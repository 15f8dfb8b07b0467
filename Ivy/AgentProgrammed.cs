/*
 * Grows agent trees over a mesh graph from a set of root faces and outputs the subgraphs of one
 * chosen iteration. At each step an agent explores or consumes, as set by a boolean tree.
 * SolveInstance reads the inputs and fills in defaults for any optional list left empty. It then
 * compares them with the values kept from the last run. Only when something differs does it check
 * counts and duplicates, call MAgent.LiveAllProgramed and store the inputs as the new reference;
 * otherwise the stored iterations are reused, so changing only the iteration index picks another
 * stored result.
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
    public class AgentProgrammed : GH_Component
    {
        /// <summary>
        /// Inputs of the last completed run. SolveInstance compares the current inputs with these
        /// to decide whether the agents must be rerun.
        /// </summary>
        MGraphGoo inGraph_ref = new MGraphGoo();
        List<Interval> conInter_ref = new List<Interval>();
        List<Interval> explInter_ref = new List<Interval>();
        List<int> rootIndexes_ref = new List<int>();
        GH_Structure<GH_Boolean> behaviour_ref = new GH_Structure<GH_Boolean>();
        /// <summary>
        /// Result of the last run. The outer list is indexed by iteration and the inner list holds
        /// the subgraphs output for that iteration. It is kept across solves so that unchanged
        /// inputs skip the agent computation.
        /// </summary>
        List<List<MGraph>> starsAll = new List<List<MGraph>>();

        public AgentProgrammed() : base("Agents Programmed Behavior", "AgentPB", "Create a series of trees on the given graph that spread out based on the limits imposed " +
            "and a programed behavior that switches between two characters Explore and Consume", "Ivy", "3|Primary Segmentation")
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
            pManager.AddBooleanParameter("Behavior", "b", "Each agent can have a behavior between explore and consume. " +
               "False = explore, True = Consume. The pattern repeats itself", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("ShowIteration", "I", "View a certain iteration from the agent growth", GH_ParamAccess.item);

            // Only the graph input is required; each optional input falls back to a default in
            // SolveInstance.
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
            GH_Structure<GH_Boolean> behaviour = new GH_Structure<GH_Boolean>();

            int iteration = -1;

            // 2. Retrieve input data
            DA.GetData(0, ref myGraph);
            // Without roots, one agent starts at the face of the graph's root node, so each
            // per-root default below gets one entry.
            if (!DA.GetDataList(1, rootIndexes)) { rootIndexes = new List<int> { myGraph.Value.root.meshid }; }
            // Defaults are built after the roots are known, one interval from 0 to 1 per root; for
            // example, three roots give three [0,1] intervals.
            if (!DA.GetDataList(2, conInter)) { foreach (int root in rootIndexes) { conInter.Add(new Interval(0, 1)); } }
            if (!DA.GetDataList(3, explInter)) { foreach (int root in rootIndexes) { explInter.Add(new Interval(0, 1)); } }
            // The default behaviour is one true (Consume) per root, so every step consumes.
            if (!DA.GetDataTree(4, out behaviour)) { foreach (int root in rootIndexes) { behaviour.Append(new GH_Boolean(true)); } }
            // The index stays -1 when not supplied, and the clamp below turns that into the last
            // iteration.
            DA.GetData(5, ref iteration);

            // 3. Check if some values changed
            bool inputsChanged = false;
            // Values are compared element by element only when all four counts match; any
            // difference in count already counts as a change.
            if (rootIndexes.Count == rootIndexes_ref.Count &&
                conInter.Count == conInter_ref.Count &&
                explInter.Count == explInter_ref.Count &&
                behaviour.AllData(true).Count() == behaviour_ref.AllData(true).Count())
            {
                for (int i = 0; i < rootIndexes.Count; i++) { if (rootIndexes[i] != rootIndexes_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < conInter.Count; i++) { if (conInter[i] != conInter_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < explInter.Count; i++) { if (explInter[i] != explInter_ref[i]) { inputsChanged = true; } }
                for (int i = 0; i < behaviour.AllData(true).Count(); i++)
                {
                    if (behaviour.AllData(true).ElementAt(i) != behaviour_ref.AllData(true).ElementAt(i)) { inputsChanged = true; } // ignores tree structure
                }
            }
            else { inputsChanged = true; }
            // A new graph reruns the agents too; the same graph object keeps the last run.
            if (myGraph.Value != inGraph_ref.Value) { inputsChanged = true; }

            if (inputsChanged)
            {
                // These checks reject only lists shorter than the root list; longer lists pass. A
                // failed check returns before the reference fields are updated, so the next solve
                // runs the checks again.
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
                // Every branch of the behaviour tree must hold at least one value per root; for
                // example, with three roots a branch of two booleans fails.
                if (behaviour.Branches.Any(x => x.Count < rootIndexes.Count))
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of behaviors per step needs to match the number of roots");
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
                // A duplicate root stops the run with a warning instead of an error; nothing is
                // output and starsAll keeps the previous run.
                if (duplicates)
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The root list has duplicates. They need to be removed");
                    return;
                }

                // calculate iterations
                starsAll = MAgent.LiveAllProgramed(thisGraph, rootIndexes, conInter, explInter, behaviour.Branches.ToList());


                // Each solve creates fresh local lists, so storing them without copying keeps the
                // reference values apart from the next solve's inputs.
                inGraph_ref = myGraph;
                rootIndexes_ref = rootIndexes;
                conInter_ref = conInter;
                explInter_ref = explInter;
                behaviour_ref = behaviour;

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

        protected override System.Drawing.Bitmap Icon => Properties.Resources.icon_Agent_Prog;

        public override Guid ComponentGuid => new Guid("{AE059AFD-D0CD-4A6D-9DE4-EA6B85665972}");

    }
}
