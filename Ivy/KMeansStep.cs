/*
 * Stateful Grasshopper component that clusters the faces of a mesh graph in the manner of k-means,
 * one step per solve. A solve with Reset true builds the working graph, picks seed faces from the
 * given list plus random indices, and caches a Djikstra result per seed. Every other solve moves
 * each cluster's seed to a face taken from its segment's CenterOfMass, reusing cached results
 * where it can. Both paths then call MakeSegments and reattach the segments to the working graph.
 * A Reset solve has to come first, because the other path reads the lists left by earlier solves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Geometry.Voronoi;
using System.Collections;
using System.Linq.Expressions;


namespace Ivy
{
    public class KMeansStep : GH_Component
    {
        bool breakFlag;
        /// <summary>
        /// Seeds that have a cached Djikstra result. seeds[i] is the start face of djikstras[i],
        /// and the two lists are changed together.
        /// </summary>
        List<int> seeds = new List<int>();
        List<MGraph> djikstras = new List<MGraph>();
        int pieces = 2;
        /// <summary>
        /// Working graph made at the last reset. Later solves keep using it even if the input graph
        /// changes.
        /// </summary>
        MGraph newGraph = new MGraph();
        List<MGraph> segments = new List<MGraph>();
        List<int> workSeeds = new List<int>();
        List<MGraph> workDjikstras = new List<MGraph>();
        List<List<int>> seedHist = new List<List<int>>();
        Random rand = new Random();
        /// <summary>
        /// Chooses between the parallel and the sequential seed update. It is toggled from the
        /// context menu and stored with the document.
        /// </summary>
        bool para = true;
        /// <summary>
        /// Overwritten from the MaxSize input on every solve, so a new cap applies on the next step
        /// without a reset. MakeSegments stops adding faces to a cluster once the cluster holds
        /// this many.
        /// </summary>
        int maxFaces = 20000;

        public KMeansStep()
          : base("K-Means Clustering", "kMeans",
              "Splits a mesh graph (not a tree) in an iterative fashion based on a number of parts specified by the user",
              "Ivy", "5|Iterative Segmentation")
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Reset", "R", "Reset the clustering algorithm to the initial step", GH_ParamAccess.item, false);
            pManager.AddParameter(new MGraphParameter(), "MeshGraph", "G", "The MGraph object used to perform graph split", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Pieces", "P", "The number of pieces the graph is to be split in. This is automatic seed picking", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Seeds", "S", "Manual seed specification, specify the indexes of the mesh faces where the clusters will start", GH_ParamAccess.list);
            pManager.AddIntegerParameter("MaxSize", "M", "Maximum cluster size", GH_ParamAccess.item, 20000);
            pManager.AddNumberParameter("WTweak", "W", "Set of weight tweak coefficients", GH_ParamAccess.list);
            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;
            Params.Input[5].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new MGraphParameter(), "SubGraphs", "S", "The produced graph objects", GH_ParamAccess.list);
            pManager.AddIntegerParameter("CenterSeeds", "cS", "the seeds after center calculation", GH_ParamAccess.list);
        }
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Parallel Calculation", Parallel_Clicked, true,para);
        }
        private void Parallel_Clicked(object sender, EventArgs e)
        {
            // The undo record is taken before the flag flips, so undo restores the previous mode.
            RecordUndoEvent("ParaChange");
            para = !para;
            ExpirePreview(true);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool reset = false;
            MGraphGoo graphGoo = new MGraphGoo();

            int singlePieces = 0;

            List<int> multiPieceSeeds = new List<int>();
            List<double> weightTweaks = new List<double>();

            if (!DA.GetData(1, ref graphGoo)) return;
            // The single & makes both inputs get read. The warning and the early return happen
            // only when neither P nor a seed list is supplied.
            if (!DA.GetData(2, ref singlePieces) & !DA.GetDataList(3, multiPieceSeeds)) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "You must specify either a number of seeds for automatic discovery OR specify the start seeds. You can also specify both. In this case the larger number will be used."); return; }
            // The solve continues after this message. The padding step below then lets the larger
            // of the two counts win, limited by the number of faces.
            if (DA.GetData(2, ref singlePieces) & DA.GetDataList(3, multiPieceSeeds)) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "You specified both a series of seeds and a number of seeds. The larger number will be used. If the number P is larger the list will be padded with random seeds"); }
            DA.GetData(0, ref reset);
            DA.GetData(4, ref maxFaces);
            DA.GetDataList(5, weightTweaks);
            if (reset)
            {
                seeds = new List<int>();
                djikstras = new List<MGraph>();
                newGraph = new MGraph(graphGoo.Value, true);
                // If P was not supplied, singlePieces is still 0 here, and the seed list alone
                // decides the count.
                pieces = singlePieces;
                segments = new List<MGraph>();
                seedHist = new List<List<int>>();
                breakFlag = false;

                // MakeSegments pairs newGraph.nodes[i] with nodes[i] of each Djikstra result by
                // position. The Djikstra graphs below are built from newGraph only after this
                // sort.
                newGraph.nodes.Sort((x, y) => x.meshid.CompareTo(y.meshid));
                HashSet<int> tempSet = new HashSet<int>();

                List<int> uniqueMPieceSeeds = new List<int>();
                foreach (int seed in multiPieceSeeds)
                {
                    if (!tempSet.Add(seed))
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Your Seedlist has duplicates. They will be removed. Unique random seeds will be added instead.");
                    }
                    else
                    {
                        uniqueMPieceSeeds.Add(seed);
                    }
                }
                // Random face indices fill the list up to the requested count, or up to one seed per
                // face when fewer faces are there; the set starts with the given seeds, so it keeps
                // the new ones distinct from those and among themselves.
                if (uniqueMPieceSeeds.Count < pieces)
                {
                    tempSet = new HashSet<int>(uniqueMPieceSeeds);
                    // Example: seeds {5, 5, 9} with P = 4 and 100 faces give the unique seeds {5,
                    // 9}. Random draws from 0 to 99 are added until the set holds four values, and
                    // the two new values are appended after 5 and 9.
                    while (tempSet.Count < Math.Min(pieces, newGraph.nodes.Count))
                    {
                        int s = rand.Next(0, newGraph.nodes.Count);
                        tempSet.Add(s);
                    }
                    uniqueMPieceSeeds.AddRange(tempSet.Except(uniqueMPieceSeeds).ToList());
                }
                // Seeds finish in no fixed order, so seeds and djikstras may be ordered
                // differently from the seed list. The shared lock keeps seeds[i] paired with
                // djikstras[i].
                Parallel.ForEach(uniqueMPieceSeeds, s =>
                {
                    MGraph djikstra = new MGraph(newGraph, true).Djikstra(s, short.MaxValue);
                    lock (djikstras)
                    {
                        djikstras.Add(djikstra);
                        seeds.Add(s);
                    }
                });
                // With more unique seeds than P, every seed is kept and pieces grows to match. A P
                // of 0 with no seeds leaves pieces at 0.
                pieces = djikstras.Count;

                // Missing tweak factors default to 1, so each cluster index below pieces has a
                // factor. Factors beyond pieces are never read.
                if (weightTweaks.Count < pieces)
                {
                    for (int i = weightTweaks.Count; i < pieces; i++)
                    {
                        weightTweaks.Add(1);
                    }
                }
                workDjikstras = new List<MGraph>(djikstras);
                workSeeds = new List<int>(seeds);
                seedHist = new List<List<int>>();
            }
            else
            {
                List<MGraph> tempDjikstras = new List<MGraph>();
                List<int> tempSeeds = new List<int>();

                if (weightTweaks.Count < pieces)
                {
                    for (int i = weightTweaks.Count; i < pieces; i++)
                    {
                        weightTweaks.Add(1);
                    }
                }
                if (!para)
                {
                    for (int k = 0; k < segments.Count; k++)
                    {
                        // The new seed is the first face from CenterOfMass that is either the
                        // current seed or not yet taken by an earlier cluster in this step.
                        int curSeed = segments[k].CenterOfMass().First(x => x == workSeeds[k] || !tempSeeds.Contains(x));
                        if (curSeed != workSeeds[k])
                        {
                            // A face that was a seed before reuses its cached Djikstra result. Any
                            // other face gets a fresh Djikstra run, which is also added to the
                            // cache.
                            if (seeds.Contains(curSeed))
                            {
                                MGraph temp = new MGraph(djikstras[seeds.IndexOf(curSeed)]);
                                tempDjikstras.Add(temp);
                                tempSeeds.Add(curSeed);
                            }
                            else
                            {
                                MGraph temp = new MGraph(newGraph, true).Djikstra(curSeed, short.MaxValue);
                                tempDjikstras.Add(temp);
                                tempSeeds.Add(curSeed);
                                djikstras.Add(temp);
                                seeds.Add(curSeed);
                            }
                        }
                        else
                        {
                            tempSeeds.Add(workSeeds[k]);
                            tempDjikstras.Add(workDjikstras[k]);
                        }
                    }
                }
                else
                {
                    
                    MGraph[] tempDjikstras_a = new MGraph[segments.Count];
                    int[] tempSeeds_a = new int[segments.Count];
                    MGraph[] Djikstras_a = djikstras.ToArray();
                    int[] seeds_a = seeds.ToArray();
                    // Each iteration writes only slot k of the arrays, so the loop needs no lock.
                    // Once all iterations have finished, the arrays become the cache and work
                    // lists.
                    Parallel.For(0, segments.Count, (k) =>  
                    {
                        int curSeed = segments[k].CenterOfMass().First(x => x == workSeeds[k] || !tempSeeds.Contains(x));
                        if (curSeed != workSeeds[k])
                        {
                            if (seeds.Contains(curSeed))
                            {
                                MGraph temp = new MGraph(djikstras[seeds.IndexOf(curSeed)]);
                                tempDjikstras_a[k] = temp;
                                tempSeeds_a[k] = curSeed;
                            }
                            else
                            {
                                MGraph temp = new MGraph(newGraph, true).Djikstra(curSeed, short.MaxValue);
                                tempDjikstras_a[k] = temp;
                                tempSeeds_a[k] = curSeed;
                                Djikstras_a[k] = temp;
                                seeds_a[k] = curSeed;
                            }
                        }
                        else
                        {
                            tempSeeds_a[k] = workSeeds[k];
                            tempDjikstras_a[k] = workDjikstras[k];
                        }
                    });
                    djikstras = Djikstras_a.ToList();
                    seeds = seeds_a.ToList();

                    tempSeeds = tempSeeds_a.ToList();
                    tempDjikstras = tempDjikstras_a.ToList();
                }


                seedHist.Add(tempSeeds);
                workDjikstras = new List<MGraph>(tempDjikstras);
                workSeeds = new List<int>(tempSeeds);
            }

            MakeSegments(weightTweaks);

            // Each segment is rebound to the full graph and rooted at its seed before edges are
            // rebuilt from its own faces. A segment whose seed's face went to another, full-up
            // cluster is rooted at its first face; an empty one keeps the root it was copied with.
            for (int i = 0; i < segments.Count; i++)
            {
                MGraph seg = segments[i];
                int seed = workSeeds[i];
                seg.nodeDict = seg.nodes.ToDictionary(x => x.meshid);
                seg.baseMesh = newGraph.baseMesh;
                seg.OriGraph = newGraph;
                seg.root = seg.nodeDict.ContainsKey(seed) ? seg.nodeDict[seed] : seg.nodes.FirstOrDefault() ?? seg.root;
                seg.thinMsh = new Mesh();
                seg.thinMshCoresp = new List<Tuple<int, int>>();
                seg.UpdateEdges();
            }

            // When pieces is 0 no segments exist, and the whole working graph is output as a
            // single graph.
            if (segments.Count == 0)
            {
                segments.Add(newGraph);
            }

            List<MGraphGoo> graphGoos = segments.Select(x => new MGraphGoo(x)).ToList();

            DA.SetDataList(0, graphGoos);
            DA.SetDataList(1, workSeeds);
        }

        /// <summary>
        /// Rebuilds segments from scratch as pieces copies of newGraph with emptied node lists.
        /// Faces are then visited in newGraph order, which is by ascending meshid, so lower ids
        /// claim room first under a tight cap. Each face is offered to the clusters from the
        /// smallest weighted Key upward and joins the first one holding fewer than maxFaces nodes.
        /// If every cluster is full, the face joins none.
        /// </summary>
        private void MakeSegments(List<double> weightTweaks)
        {
            segments = new List<MGraph>();
            for (int i = 0; i < pieces; i++)
            {
                MGraph segment = new MGraph(this.newGraph);
                segment.nodes = new List<MNode>();
                segments.Add(segment);
            }

            for (int i = 0; i < newGraph.nodes.Count; i++)
            {
                IEnumerable<int> seedIndexes = Enumerable.Range(0, workDjikstras.Count);
                // Example: Keys 3 and 5 for clusters 0 and 1, with tweaks 1 and 0.5, score 3 and
                // 2.5, so cluster 1 is tried first. OrderBy is stable, so equal scores keep the
                // lower cluster index first.
                var clustersByDistance =
                    from d in Enumerable.Zip(workDjikstras, seedIndexes, (d, s) => new { djikstra = d, index = s })
                    let val = d.djikstra.nodes[i].Key * weightTweaks[d.index]
                    let selected = new { distance = val, cluster = d.index }
                    orderby selected.distance
                    select selected;

                foreach (var candidate in clustersByDistance.ToList())
                {
                    if (segments[candidate.cluster].nodes.Count < maxFaces)
                    {
                        segments[candidate.cluster].nodes.Add(newGraph.nodes[i]);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Alternative assignment that pools every node and cluster pair from all Djikstra results
        /// and sorts the pairs by Key alone, with no weight tweaks. Walking from the smallest Key,
        /// each face goes to the first cluster it reaches that is under maxFaces, and later pairs
        /// for that face are skipped. List.Sort is not stable, so pairs with equal Keys come in no
        /// fixed order.
        /// </summary>
        private void MakeSegments_Constrained()
        {

            segments = new List<MGraph>();
            for (int i = 0; i < pieces; i++)
            {
                MGraph segment = new MGraph(this.newGraph);
                segment.nodes = new List<MNode>();
                segments.Add(segment);
            }
            List<MNode>[] nodesPerGraph = new List<MNode>[pieces];

            List<(MNode Node, int Cluster)> nodesForProcessing = new List<(MNode, int)>();
            for (int i = 0; i < workDjikstras.Count; i++)
            {
                nodesForProcessing.AddRange(workDjikstras[i].nodes.Select(x => (x, i)));
            }
            nodesForProcessing.Sort((a, b) => a.Node.Key.CompareTo(b.Node.Key));
            HashSet<int> NodeProcessed = new HashSet<int>();
            foreach (var pair in nodesForProcessing)
            {
                if (!(NodeProcessed.Contains(pair.Node.meshid)) && (segments[pair.Cluster].nodes.Count < maxFaces))
                {
                    // The node added is the one from newGraph, looked up by meshid, not the node
                    // of the Djikstra result.
                    segments[pair.Cluster].nodes.Add(newGraph.nodeDict[pair.Node.meshid]);
                    NodeProcessed.Add(pair.Node.meshid);
                }
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.icon_K_Means;
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{082D3FCE-FC84-4C05-B4D2-7E7230471490}"); }
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Para",para);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // para is set false first, so a file without a Para entry loads with parallel
            // calculation off rather than keeping the current value.
            para = false;
            reader.TryGetBoolean("Para",ref para);
            return base.Read(reader);
        }
    }
}
