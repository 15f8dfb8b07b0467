using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace Ivy
{
    /// <summary>
    /// One agent of the agent components: a tree that grows from a root face over the graph. Each
    /// iteration it acts once, either as an explorer, which takes the one free face behind its
    /// lightest edge inside the explore interval, or as a consumer, which takes every free
    /// neighbouring face across edges inside the consume interval.
    /// </summary>
    public class MAgent
    {
        /// <summary>
        /// The nodes and edges are the working graph's own objects. They are only read, so the
        /// working graph keeps its full adjacency; snapshots copy them.
        /// </summary>
        MGraph graph;
        MNode root;
        List<MNode> nodes;
        List<MEdge> edges;
        Interval consume;
        Interval explore;
        /// <summary>
        /// Whether the agent's behaviour ever lets it consume or explore. Growth that only the
        /// other character could make does not keep the run going.
        /// </summary>
        bool mayConsume;
        bool mayExplore;

        MAgent(MGraph graph, MNode root, Interval consume, Interval explore, bool mayConsume, bool mayExplore)
        {
            this.graph = graph;
            this.root = root;
            nodes = new List<MNode> { root };
            edges = new List<MEdge>();
            this.consume = consume;
            this.explore = explore;
            this.mayConsume = mayConsume;
            this.mayExplore = mayExplore;
        }

        /// <summary>
        /// Grows one agent per root. Each step an agent consumes with its behaviour number as
        /// probability and explores otherwise. The random sequence has a fixed seed, so the same
        /// input always gives the same result.
        /// </summary>
        public static List<List<MGraph>> LiveAll(MGraph graph, List<int> roots, List<Interval> consumeIntervals, List<Interval> exploreIntervals, List<double> behaviours)
        {
            Random random = new Random(0);
            return Live(graph, roots, consumeIntervals, exploreIntervals,
                i => behaviours[i] > 0,
                i => behaviours[i] < 1,
                (i, step) => random.NextDouble() < behaviours[i]);
        }

        /// <summary>
        /// Grows one agent per root. Step s reads branch s mod branch count, where item i is agent
        /// i's character: false = explore, true = consume.
        /// </summary>
        public static List<List<MGraph>> LiveAllProgramed(MGraph graph, List<int> roots, List<Interval> consumeIntervals, List<Interval> exploreIntervals, List<List<GH_Boolean>> behaviourBranches)
        {
            return Live(graph, roots, consumeIntervals, exploreIntervals,
                i => behaviourBranches.Any(x => x[i].Value),
                i => behaviourBranches.Any(x => !x[i].Value),
                (i, step) => behaviourBranches[step % behaviourBranches.Count][i].Value);
        }

        /// <summary>
        /// Runs the iterations: every agent acts once per iteration, in root order, and a face one
        /// agent takes is at once closed to the others. After each iteration the agents' subgraphs
        /// are copied into a new entry. It stops when no agent can grow any more, but always
        /// records at least one iteration.
        /// </summary>
        static List<List<MGraph>> Live(MGraph graph, List<int> roots, List<Interval> consumeIntervals, List<Interval> exploreIntervals,
            Func<int, bool> mayConsume, Func<int, bool> mayExplore, Func<int, int, bool> consumes)
        {
            // Roots are mesh face ids; the faces held by all agents together.
            HashSet<int> taken = new HashSet<int>(roots);
            List<MAgent> agents = new List<MAgent>();
            for (int i = 0; i < roots.Count; i++)
            {
                agents.Add(new MAgent(graph, graph.nodeDict[roots[i]], consumeIntervals[i], exploreIntervals[i], mayConsume(i), mayExplore(i)));
            }

            List<List<MGraph>> iterations = new List<List<MGraph>>();
            int step = 0;
            do
            {
                for (int i = 0; i < agents.Count; i++)
                {
                    if (consumes(i, step)) { agents[i].Consume(taken); }
                    else { agents[i].Explore(taken); }
                }
                step++;
                iterations.Add(agents.Select(x => x.Snapshot()).ToList());
            }
            while (agents.Any(x => x.CanGrow(taken)));

            return iterations;
        }

        /// <summary>
        /// Edges from the agent's faces to faces nobody holds, with weight inside the interval.
        /// </summary>
        List<MEdge> FreeEdges(Interval interval, HashSet<int> taken)
        {
            List<MEdge> free = new List<MEdge>();
            foreach (MNode node in nodes)
            {
                foreach (MEdge edge in node.edges)
                {
                    if (!taken.Contains(Other(edge, node).meshid) && interval.IncludesParameter(edge.weight)) { free.Add(edge); }
                }
            }
            return free;
        }

        static MNode Other(MEdge edge, MNode node)
        {
            return edge.nodes.First().meshid == node.meshid ? edge.nodes.Last() : edge.nodes.First();
        }

        /// <summary>
        /// The free endpoint of an edge found by FreeEdges.
        /// </summary>
        MNode FreeNode(MEdge edge, HashSet<int> taken)
        {
            return taken.Contains(edge.nodes.First().meshid) ? edge.nodes.Last() : edge.nodes.First();
        }

        void Take(MEdge edge, HashSet<int> taken)
        {
            MNode node = FreeNode(edge, taken);
            nodes.Add(node);
            edges.Add(edge);
            taken.Add(node.meshid);
        }

        /// <summary>
        /// Takes the face behind the lightest free edge in the explore interval; on equal weights
        /// the first found wins.
        /// </summary>
        void Explore(HashSet<int> taken)
        {
            List<MEdge> free = FreeEdges(explore, taken);
            if (free.Count == 0) { return; }
            Take(free.OrderBy(x => x.weight).First(), taken);
        }

        /// <summary>
        /// Takes every free neighbour across edges in the consume interval, each through its
        /// lightest such edge so the agent stays a tree. The faces taken now do not reach out in
        /// the same step, so the agent grows by one ring.
        /// </summary>
        void Consume(HashSet<int> taken)
        {
            foreach (MEdge edge in FreeEdges(consume, taken).OrderBy(x => x.weight))
            {
                if (taken.Contains(edge.nodes.First().meshid) && taken.Contains(edge.nodes.Last().meshid)) { continue; }
                Take(edge, taken);
            }
        }

        bool CanGrow(HashSet<int> taken)
        {
            return (mayConsume && FreeEdges(consume, taken).Count > 0) || (mayExplore && FreeEdges(explore, taken).Count > 0);
        }

        /// <summary>
        /// An independent copy of the agent's tree: its own nodes and edges, so later growth and
        /// later UpdateNodes calls leave it alone. baseMesh and OriGraph are set as
        /// MultiRootSubgraphsEdge sets them.
        /// </summary>
        MGraph Snapshot()
        {
            MGraph tree = new MGraph();
            tree.baseMesh = graph.baseMesh;
            tree.OriGraph = graph.OriGraph == null ? graph : graph.OriGraph;
            foreach (MNode node in nodes)
            {
                MNode copy = node.Duplicate();
                tree.nodes.Add(copy);
                tree.nodeDict.Add(copy.meshid, copy);
            }
            foreach (MEdge edge in edges)
            {
                MEdge copy = new MEdge(tree.nodeDict[edge.nodes.First().meshid], tree.nodeDict[edge.nodes.Last().meshid]);
                copy.weight = edge.weight;
                copy.meshid = edge.meshid;
                copy.angle = edge.angle;
                copy.bend = edge.bend;
                tree.edges.Add(copy);
            }
            tree.root = tree.nodeDict[root.meshid];
            tree.UpdateNodes();
            tree.UpdateAllParents();
            return tree;
        }
    }
}
