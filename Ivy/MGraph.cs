/*
 * Builds and reshapes graphs over the faces of a mesh: one MNode per face and one MEdge per
 * topology edge shared by faces, with lookup tables by face id, edge id and face-id pair. Spanning
 * trees and forests come from Prim, Djikstra, several Kruskal variants and regions grown from root
 * faces. Split methods cut trees by weight, by marked node pairs or until flattened face contours
 * stop overlapping. Many methods work on shallow copies, so parent, Key and adjacency writes land
 * on node objects shared with this graph, and UpdateNodes must follow any change to an edge list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Diagnostics;
using System.Threading.Tasks;
using Rhino.Geometry.Intersect;

namespace Ivy
{
    /// <summary>
    /// Under binary serialization the graph structure is stored, but baseMesh, oriGraph and thinMsh
    /// are marked NonSerialized and come back null. baseMesh must be assigned again before methods
    /// that read it, such as UpdateEdgesAngle, ToMesh or the split methods.
    /// </summary>
    [Serializable]
    public class MGraph
    {
        // this is the class that generates spanning tree of the sourceMesh.

        #region Fields

        public List<MNode> nodes;
        /// <summary>
        /// Maps face index to node. It only matches the node list when rebuilt, because UpdateNodes
        /// refills it just when it is null or empty. UpdateEdges uses it as the membership test for
        /// edge ends.
        /// </summary>
        public Dictionary<int, MNode> nodeDict;
        /// <summary>
        /// Order matters to AddCustomEdgeWeight, which writes weights by position, and to
        /// OrangePeelEdgeIndex, which returns positions in this list.
        /// </summary>
        public List<MEdge> edges;
        /// <summary>
        /// Maps topology edge index to edge. SplitWithNodePairs builds its own per piece, while
        /// FollowParent2Root finds edges through edgeNodedict instead.
        /// </summary>
        public Dictionary<int, MEdge> edgeDict;
        /// <summary>
        /// Keyed by the unordered pair of the two end face ids, so FollowParent2Root can find the
        /// edge between a node and its parent without knowing the edge direction.
        /// </summary>
        public Dictionary<NodeSet<int>, MEdge> edgeNodedict;
        /// <summary>
        /// Start of parent chains. UpdateAllParents makes root its own parent, and the walks in
        /// UpdateAllChildren, SetHeights and the thin-mesh passes begin here.
        /// </summary>
        public MNode root;
        /// <summary>
        /// The mesh constructors set 0.03. Djikstra stores the summed node.key of reached nodes
        /// here, and SplitTreeAtEdge passes it on to both pieces.
        /// </summary>
        public double weight;
        [NonSerialized] public Mesh baseMesh;
        /// <summary>
        /// Deep copy taken at the end of the mesh constructors. Subgraphs made by the Kruskal,
        /// region and split methods point here, and ReworkStrips compares strips by this reference.
        /// </summary>
        [NonSerialized] private MGraph oriGraph;
        /// <summary>
        /// Merged thin mesh for this graph. MoveThinMeshSingle points every node and edge of the
        /// graph at it, so their vertex moves land in this one mesh.
        /// </summary>
        [NonSerialized] public Mesh thinMsh;
        /// <summary>
        /// Pairs of thin face index and source face id, with -1 for strip faces, read by
        /// MakeThinGraph.
        /// </summary>
        public List<Tuple<int, int>> thinMshCoresp;

        /// <summary>
        /// Public access to the NonSerialized oriGraph field. SplitWithNodePairs sets it on new
        /// pieces and ReworkStrips requires all strips to share one reference.
        /// </summary>
        public MGraph OriGraph { get => oriGraph; set => oriGraph = value; }
        #endregion

        #region constructors

        /// <summary>
        /// Starts with empty lists and dictionaries. baseMesh, root and oriGraph stay null; the
        /// forest builders fill these in right after construction.
        /// </summary>
        public MGraph()
        {
            nodes = new List<MNode>();
            edges = new List<MEdge>();
            nodeDict = new Dictionary<int, MNode>();
            edgeDict = new Dictionary<int, MEdge>();
            edgeNodedict = new Dictionary<NodeSet<int>, MEdge>();
            weight = 0;
            thinMsh = new Mesh();
            thinMshCoresp = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// Builds the full face adjacency graph on the mesh returned by MeshTools.RebuildMesh. That
        /// mesh, not inmesh, becomes baseMesh, so face ids refer to it.
        /// </summary>
        public MGraph(Mesh inmesh, double weightCoef = 1)
        {
            // Past a fixed cutoff time this writes a warning to the Rhino command line and to
            // trace output, and construction carries on either way. The empty catch keeps a
            // failing Rhino call from stopping the constructor.
            if (new DateTime(2026, 12, 30).CompareTo(DateTime.Now) < 0)
            {
                string message = "This version of Ivy has expired. Please download a new version from https://www.food4rhino.com/app/ivy";
                try { RhinoApp.WriteLine("Ivy WARNING: " + message); } catch { }
                Trace.TraceWarning("Ivy WARNING: " + message);
            }
            // making MNodes from inmesh
            Mesh mesh = MeshTools.RebuildMesh(inmesh);
            // Normals are rebuilt when their counts do not match the faces and vertices. This
            // keeps later FaceNormals lookups by face id in range, as in UpdateEdgesAngle,
            // BuildCreases and the thin-mesh moves.
            if (mesh.FaceNormals.Count != mesh.Faces.Count || mesh.Normals.Count != mesh.Vertices.Count)
            {
                mesh.RebuildNormals();
            }
            // Node meshid equals its face index, and nodes[i] holds face i. MakeGraphFromThinMesh
            // and MakeThinGraph rely on this when they index nodes of a freshly built graph by
            // face number.
            this.nodes = Enumerable.Range(0, mesh.Faces.Count).Select(x => new MNode(x)).ToList();
            nodeDict = nodes.ToDictionary(x => x.meshid, x => x);
            
            //making MEdges from inmesh
            edges = Enumerable.Range(0, mesh.TopologyEdges.Count).Where(x => mesh.TopologyEdges.GetConnectedFaces(x).Length > 1).Select(x => new MEdge(mesh, x, this)).ToList();
            // The edge list built above keeps only topology edges with more than one connected
            // face, so naked boundary edges get no MEdge. edgeDict is keyed by topology edge
            // index.
            edgeDict = edges.ToDictionary(x => x.meshid, x => x);
            // The key is the set of the two end face ids, independent of edge direction. Two edges
            // whose keys compare equal make ToDictionary throw, so this needs at most one shared
            // edge per face pair.
            edgeNodedict = edges.ToDictionary(x => new NodeSet<int>(x.nodes.Select(y => y.meshid).ToHashSet()), x => x);
            // Face 0 is the default root; a mesh without faces makes this indexing throw.
            root = this.nodes[0];
            weight = 0.03;
            // Fills each node's edges and neighbors from the edge list. The dictionaries are
            // already filled, so UpdateNodes leaves them as they are.
            UpdateNodes();
            baseMesh = mesh;
            // baseMesh is assigned first because SetNodeTEdges reads baseMesh.TopologyEdges for
            // every node.
            SetNodeTEdges();
            thinMsh = new Mesh();
            thinMshCoresp = new List<Tuple<int, int>>();
            // Taken last because the deep copy duplicates baseMesh and thinMsh, which must be set
            // by now. oriGraph is still null during the copy, so the copy's own oriGraph is null
            // and ToString nests only one level.
            oriGraph = new MGraph(this, true);
        }

        /// <summary>
        /// Making MEsges from Raw topology data input. Weight of MEdge can be input via edgeWeights
        /// </summary>
        /// <param name="inmesh"></param>
        /// <param name="nodeIds"></param>
        /// <param name="edgeIds"></param>
        /// <param name="edgeWeights"></param>
        /// <param name="rootId"></param>
        public MGraph(Mesh inmesh, IEnumerable<int> nodeIds, IEnumerable<int> edgeIds, IEnumerable<double> edgeWeights = null, int rootId = 0)
        {
            HashSet<int> validNodeIds = nodeIds.ToHashSet();
            HashSet<int> validEdgeIds = edgeIds.ToHashSet();
            // Builds the graph over chosen face and topology edge ids of inmesh, with nodes in
            // nodeIds order. nodeIds is enumerated again here, so it has to yield the same
            // sequence each time.
            this.nodes = nodeIds.Select(x => new MNode(x)).ToList();
            nodeDict = nodes.ToDictionary(x => x.meshid, x => x);
            edges = edgeIds.Select(x => new MEdge(inmesh, x, this)).ToList();
            if (edgeWeights != null)
            {
                // Zip pairs edge i with weight i and stops at the shorter sequence. With five edge
                // ids and three weights, the last two edges keep the weight MEdge gave them;
                // surplus weights are ignored.
                foreach (var d in edges.Zip(edgeWeights, (e, w) => new { e, w }))
                {
                    d.e.weight = d.w;
                }
            }
            edgeDict = edges.ToDictionary(x => x.meshid, x => x);
            edgeNodedict = edges.ToDictionary(x => new NodeSet<int>(x.nodes.Select(y => y.meshid).ToHashSet()), x => x);
            // rootId is a position in the node list, not a face id. For nodeIds {5, 7, 9} and
            // rootId 1 the root is face 7; a position outside the list throws.
            this.root = this.nodes[rootId];
            weight = 0.03;
            UpdateNodes();                  
            // inmesh is stored as is, without the RebuildMesh and normal checks of the mesh
            // constructor.
            baseMesh = inmesh;
            SetNodeTEdges();
            thinMsh = new Mesh();
            thinMshCoresp = new List<Tuple<int, int>>();
            // As in the mesh constructor, oriGraph is a deep copy taken after all tables and
            // baseMesh are set.
            oriGraph = new MGraph(this, true);
        }

        
        /// <summary>
        /// partial copy of an MGrpah mostly for evaluation of drawability
        /// Nodes and Edges are not duplicated
        /// </summary>
        /// <param name="otherMGraph"></param>
        public MGraph(MGraph otherMGraph)
        {
            // Only the containers are new. nodes, edges and dictionaries hold the same MNode and
            // MEdge objects as otherMGraph, so parent, Key and adjacency written through the copy
            // appear in the source as well.
            nodes = new List<MNode>(otherMGraph.nodes);
            edges = new List<MEdge>(otherMGraph.edges);
            nodeDict = new Dictionary<int, MNode>(otherMGraph.nodeDict);
            edgeDict = new Dictionary<int, MEdge>(otherMGraph.edgeDict);
            edgeNodedict = new Dictionary<NodeSet<int>, MEdge>(otherMGraph.edgeNodedict);
            this.root = otherMGraph.root;
            this.weight = otherMGraph.weight;
            this.baseMesh = otherMGraph.baseMesh;
            this.oriGraph = otherMGraph.oriGraph;
            // thinMsh and thinMshCoresp are shared references, so vertex moves in
            // MoveThinMeshSingle affect both graphs.
            this.thinMsh = otherMGraph.thinMsh;
            this.thinMshCoresp = otherMGraph.thinMshCoresp;
        }

        /// <summary>
        /// deep copy of an MGraph. Nodes and Edges are duplicated
        /// </summary>
        /// <param name="otherMGraph"></param>
        public MGraph(MGraph otherMGraph, bool deep)
        {
            if (deep)
            {
                // Node duplicates are indexed by face id so the edges rebuilt below can be wired
                // to these duplicates rather than to otherMGraph's nodes.
                this.nodes = otherMGraph.nodes.Select(x => x.Duplicate()).ToList();
                this.nodeDict = nodes.ToDictionary(x => x.meshid, x => x);
                this.edges = new List<MEdge>();
                foreach (MEdge e in otherMGraph.edges)
                {
                    // Ends are found by face id. An edge whose end face has no node in this graph
                    // raises KeyNotFoundException.
                    MNode startNode = nodeDict[e.nodes.First().meshid];
                    MNode endNode = nodeDict[e.nodes.Last().meshid];
                    var medge = new MEdge(startNode, endNode);
                    medge.weight = e.weight;
                    medge.meshid = e.meshid;
                    medge.angle = e.angle;
                    medge.bend = e.bend;
                    // parent is assigned by reference, so copy and source share it; KruskalCon and
                    // MultiRootSubgraphsEdgeByBend read it.
                    medge.parent = e.parent;
                    // A null tMesh stays null. Otherwise each part mesh is duplicated and added to
                    // the new edge's tMesh.
                    if(e.tMesh != null)
                    {
                        foreach (var uMsh in e.tMesh)
                        {
                            medge.tMesh.Add(uMsh.DuplicateMesh());
                        }
                    }
                    else
                    {
                        medge.tMesh = null;
                    }
                    // Only the outer list is new; the inner point lists are the same objects as in
                    // the source edge.
                    medge.tMeshVertices = new List<List<Point3d>>(e.tMeshVertices);
                    medge.thinVerts = new List<int>(e.thinVerts);
                    edges.Add(medge);
                }

                edgeDict = edges.ToDictionary(x => x.meshid, x => x);
                edgeNodedict = edges.ToDictionary(x => new NodeSet<int>(x.nodes.Select(y => y.meshid).ToHashSet()), x => x);
                // Rebuilds edges and neighbors of the duplicated nodes from the new edges. The
                // dictionaries were filled above and are kept.
                UpdateNodes();
                // Single throws if the source root's face id is missing from the nodes or occurs
                // more than once.
                root = this.nodes.Where(x => x.meshid == otherMGraph.root.meshid).Single();
                this.weight = otherMGraph.weight;
                // Source baseMesh and thinMsh must be non-null here, since both are duplicated. A
                // graph made with the empty constructor has a null baseMesh until it is assigned.
                this.baseMesh = otherMGraph.baseMesh.DuplicateMesh();
                thinMsh = otherMGraph.thinMsh.DuplicateMesh();
                thinMshCoresp = new List<Tuple<int, int>>(otherMGraph.thinMshCoresp);
                // oriGraph is shared, not copied, so every deep copy points to the same original
                // graph.
                oriGraph = otherMGraph.oriGraph;
            }
            else
            {
                // Without deep, this branch matches MGraph(MGraph): new containers around the same
                // node and edge objects.
                this.nodes = new List<MNode>(otherMGraph.nodes);
                this.edges = new List<MEdge>(otherMGraph.edges);
                this.root = otherMGraph.root;
                this.weight = otherMGraph.weight;
                this.baseMesh = otherMGraph.baseMesh;
                this.oriGraph = otherMGraph.oriGraph;
                this.thinMsh = otherMGraph.thinMsh;
                this.thinMshCoresp = otherMGraph.thinMshCoresp;
                this.nodeDict = new Dictionary<int, MNode>(otherMGraph.nodeDict);
                this.edgeDict = new Dictionary<int, MEdge>(otherMGraph.edgeDict);
                this.edgeNodedict = new Dictionary<NodeSet<int>, MEdge>(otherMGraph.edgeNodedict);
            }

        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the list has at least one non-null node. Unlike IsValidWhyNot it ignores
        /// baseMesh, so a list with one null and one real node passes here but gets a message
        /// there.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (nodes.Count > 0)
                {
                    if (nodes.Any(x => x != null))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first failing check as text, in the order empty node list, null node, then
        /// missing or invalid baseMesh. string.Empty is returned when none fails.
        /// </summary>
        public string IsValidWhyNot
        {
            get
            {
                if (nodes.Count == 0) return "MGRaph instance has no nodes";
                else
                {
                    if (nodes.Any(x => x == null))
                        return "MGraph has null nodes";
                }
                if (baseMesh == null || !baseMesh.IsValid) return "MGraph has no or invalid baseMesh";
                return string.Empty;
            }
        }

        /// <summary>
        /// oriGraph is formatted through its own ToString, so the text nests. A graph from the mesh
        /// constructors nests once, since its oriGraph has a null oriGraph.
        /// </summary>
        public override string ToString()
        {
            return String.Format("MeshGraph number of nodes:{0}, number of edges:{1}, root meshId:{2}, graph weight:{3:0.000}, oriGraph:{4}",
                this.nodes.Count, this.edges.Count, this.root?.meshid, this.weight, oriGraph == null ? "null" : oriGraph.ToString());
        }

        /// <summary>
        /// Shallow: the copy shares node and edge objects. Use DuplicateDeep before changes that
        /// must not reach this graph.
        /// </summary>
        public MGraph Duplicate()
        {
            return new MGraph(this);
        }

        public MGraph DuplicateDeep()
        {
            return new MGraph(this, true);
        }

        /// <summary>
        /// Lists, baseMesh and root are compared by reference, and weight exactly. A Duplicate copy
        /// holds new lists and compares unequal to its source, so equality holds only for graphs
        /// holding the same list objects.
        /// </summary>
        public override bool Equals(object graph)
        {
            if (graph is MGraph)
            {
                MGraph g = graph as MGraph;
                if (this.nodes != g.nodes || this.edges != g.edges || this.baseMesh != g.baseMesh || this.root != g.root || this.weight != g.weight) return false;
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Rebuilds adjacency from the edge list. Every node in this.nodes is cleared first; then
        /// each edge adds itself to both ends and each end to the other's neighbors.
        /// </summary>
        public void UpdateNodes()
        {
            //Clear all nodes
            foreach (var node in this.nodes)
            {
                node.edges = new List<MEdge>();
                node.neighbors = new List<MNode>();
            }
            //then rebuild them by iterating over Edges
            for (int j = 0; j < edges.Count; j++)
            {
                // Edge and neighbor are appended together, so after this pass node.edges[i] leads
                // to node.neighbors[i]; SplitWithNodePairs and ReworkStrips rely on that pairing.
                // An edge whose end is not in this.nodes still writes to that outside node.
                edges[j].nodes.First().edges.Add(edges[j]);
                edges[j].nodes.Last().edges.Add(edges[j]);
                edges[j].nodes.First().neighbors.Add(edges[j].nodes.Last());
                edges[j].nodes.Last().neighbors.Add(edges[j].nodes.First());
            }
            //make sure the dictionaries are not empty
            if (this.nodeDict == null || this.nodeDict.Count == 0) nodeDict = nodes.ToDictionary(x => x.meshid);
            if (this.edgeDict == null || this.edgeDict.Count == 0) edgeDict = edges.ToDictionary(x => x.meshid);
            if (this.edgeNodedict == null || this.edgeNodedict.Count == 0) edgeNodedict = edges.ToDictionary(x => new NodeSet<int>(x.nodes.Select(y => y.meshid).ToHashSet()), x => x);
        }

        /// <summary>
        /// Rebuilds edges and edgeDict from the nodes' own edge lists. Each edge is taken once by
        /// meshid, and only when both ends are in nodeDict; then neighbors that are no longer in
        /// nodes are dropped.
        /// </summary>
        public void UpdateEdges()
        {
            //Clear the edges first, and then rebuild them by itereating over nodes
            this.edges = new List<MEdge>();
            edgeDict = new Dictionary<int, MEdge>();
            foreach (var node in this.nodes)
            {
                foreach (var edge in node.edges)
                {
                    // nodeDict serves as the node membership test, so it must already match nodes.
                    // The nodes' edge lists themselves are left unchanged.
                    if (!edgeDict.ContainsKey(edge.meshid) && nodeDict.ContainsKey(edge.nodes.First().meshid) && nodeDict.ContainsKey(edge.nodes.Last().meshid))
                    {
                        edges.Add(edge);
                        edgeDict.Add(edge.meshid, edge);
                    }
                }
                // Runs backwards so RemoveAt does not shift unvisited entries. Neighbors are
                // pruned but node.edges is not, so the index pairing made by UpdateNodes no longer
                // holds afterwards.
                for (int i = node.neighbors.Count - 1; i >= 0; i--)
                {
                    if (!nodes.Contains(node.neighbors[i]))
                    {
                        node.neighbors.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes angle and bend of every edge from baseMesh through MEdge.GetEdgeAngle, looked
        /// up by the edge's topology id.
        /// </summary>
        public void UpdateEdgesAngle()
        {
            if (this.baseMesh.FaceNormals.Count != this.baseMesh.Faces.Count)
            {
                baseMesh.RebuildNormals();
            }
            for (int i = 0; i < this.edges.Count; i++)
            {
                Line l = baseMesh.TopologyEdges.EdgeLine(this.edges[i].meshid);
                MEdge.Bend bend;
                double angle = MEdge.GetEdgeAngle(this.baseMesh, this.edges[i].meshid, out bend);
                edges[i].angle = angle;
                edges[i].bend = bend;
            }
        }

        /// <summary>
        /// tEdges keeps the order returned by GetEdgesForFace. MatchEdgeDirection pairs tEdges[j]
        /// with nodeLines[j] by that order.
        /// </summary>
        public void SetNodeTEdges()
        {
            foreach(var node in nodes)
            {
                node.tEdges = baseMesh.TopologyEdges.GetEdgesForFace(node.meshid).ToList();
            }
        }
        #region graph generation

        /// <summary>
        /// Make a Minimum Spanning Tree of this MGraph
        /// </summary>
        /// <param name="root"></param>
        /// <returns>Returns a single MGraph tree graph object</returns>
        public MGraph Prim(int root)
        {
            // Minimum spanning tree by Prim. root is a face id (meshid). Works on a shallow
            // copy, so parent and Key are written on this graph's shared nodes.
            MGraph tree = new MGraph(this);
            // Rebuilds adjacency on the shared nodes from the full edge list, so Prim starts from
            // every edge of this graph.
            tree.UpdateNodes();
            List<MEdge> edges = new List<MEdge>();
            foreach (var node in tree.nodes)
            {
                node.parent = null;
                node.Key = double.MaxValue;
            }
            // Single throws when no node, or more than one, has the root face id.
            tree.nodes.Where(x => x.meshid == root).Single().Key = 0;
            // Built over every node, with key 0 on the root and double.MaxValue elsewhere, so the
            // root holds the smallest key.
            PriorityQueue Q = new PriorityQueue(tree.nodes);
            int iter = 0;
            while (Q.size() > 0)
            {
                iter++;
                MNode node = Q.extractMin();
                if (node.parent != null)
                {

                    // The edge joining a node to its parent enters the tree when the node is
                    // extracted. Single throws if zero or several of the node's edges reach that
                    // parent.
                    edges.Add((node.edges.Where(x => x.nodes.Contains(node.parent)).Single()));
                }

                foreach (var neigh in node.neighbors)
                {

                    // A temporary edge is matched by IndexOf through MEdge's equality to find the
                    // stored edge to neigh, which carries the weight.
                    MEdge e1 = new MEdge(node, neigh);
                    int edgeIndex = node.edges.IndexOf(e1);
                    // Prim's rule: the key is the single edge weight, not a path sum as in
                    // Djikstra. Neighbors for which heapSearch returns -1 are left as they are.
                    // Example: neigh at key 0.8 and an edge of 0.3 set the key to 0.3 and the
                    // parent to node.
                    if (neigh.Key > node.edges[edgeIndex].weight && Q.heapSearch(neigh) != -1)
                    {
                        neigh.Key = node.edges[edgeIndex].weight;                                                  //set key to weights
                        neigh.parent = node;
                        // Runs after each key change, so the queue order matches the new keys
                        // before the next extraction.
                        Q.heapSort();
                    }                    
                }
            }
            // Replacing the edge list and calling UpdateNodes rewrites edges and neighbors on the
            // shared nodes. Afterwards this graph's nodes also show only tree adjacency.
            tree.edges = new List<MEdge>(edges);
            tree.UpdateNodes();
            tree.root = tree.nodes.Where(x => x.meshid == root).Single();
            // Parents are re-derived breadth-first from the root, which also makes the root its
            // own parent.
            tree.UpdateAllParents();
            return tree;
        }

        /// <summary>
        /// Make a Minimum Spanning Forest(more than one tree) of this MGraph, only joining edges whose weight lies in the interval.
        /// </summary>
        /// <param name="interval"></param>
        /// <returns> A list of MGraphs</returns>
        public List<MGraph> Kruskal(Interval interval)
        {
            // Kruskal with node.parent as the set label. Every node starts as its own one-node
            // tree; edges in ascending weight join two trees when their ends carry different
            // labels and the weight lies in interval.
            List<MGraph> forest = new List<MGraph>();
            List<MEdge> sortedEdges = new List<MEdge>(this.edges);
            // Ascending weight order. With weights 0.1, 0.5 and 0.9 and interval 0 to 0.6, the
            // first two can join trees and the third is skipped.
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            foreach (MNode node in this.nodes)
            {
                MGraph newTree = new MGraph();
                newTree.baseMesh = this.baseMesh;
                // parent is written on this graph's own node objects, so after the call this
                // graph's nodes carry forest labels.
                node.parent = node;
                newTree.nodes.Add(node);
                newTree.root = node;
                // Each tree points to the outermost original graph: this graph's oriGraph, or this
                // graph itself when it has none.
                newTree.oriGraph = oriGraph == null ? this : oriGraph;
                forest.Add(newTree);
            }
            while(sortedEdges.Count > 0)
            {
                // A node's label is always the root of the tree holding it, because every merge
                // relabels all nodes of the absorbed tree.
                MNode startParent = sortedEdges[0].nodes.First().parent;
                MNode endParent = sortedEdges[0].nodes.Last().parent;
                if (startParent != endParent && interval.IncludesParameter(sortedEdges[0].weight))
                {
                    // Find scans the forest list linearly, so each merge costs time proportional
                    // to the number of remaining trees.
                    MGraph tree1 = forest.Find(x => x.root == startParent);
                    MGraph tree2 = forest.Find(x => x.root == endParent);
                    foreach (MNode node in tree2.nodes)
                    {
                        node.parent = tree1.root;
                        tree1.nodes.Add(node);
                    }
                    tree1.edges.Add(sortedEdges[0]);
                    // The absorbed tree's edges move with its nodes, so tree1 keeps every accepted
                    // edge of both parts.
                    tree1.edges.AddRange(tree2.edges);
                    forest.Remove(tree2);
                    sortedEdges.RemoveAt(0);
                }
                else
                {
                    sortedEdges.RemoveAt(0);
                }
            }
            // UpdateNodes per tree rewrites the shared nodes' adjacency to that tree's edges. Each
            // node sits in exactly one tree, so the trees do not overwrite each other.
            foreach (MGraph tree in forest)
            {
                tree.UpdateNodes();
            }
            return forest;
        }


        /// <summary>
        /// Kruskal with extra limits, keeping trees by root face id. A merge is refused when sparse
        /// is on and the trees share more than two mesh vertices, when the joined size passes
        /// maxsize, or when an end face already has maxValence accepted edges.
        /// </summary>
        public List<MGraph> KruskalSparse(Interval interval, bool sparse = false, int maxsize = 0, int maxValence = 3)
        {
            Dictionary<int, MGraph> forestDict = new Dictionary<int, MGraph>();
            List<MEdge> sortedEdges = new List<MEdge>(this.edges);
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            // Counts accepted edges per face id; it rises only on merges.
            Dictionary<int, int> valencecounter = this.nodes.ToDictionary(x => x.meshid, x => 0);
            foreach (MNode node in this.nodes)
            {
                MGraph newTree = new MGraph();
                newTree.baseMesh = this.baseMesh;
                node.parent = node;
                newTree.nodes.Add(node);
                newTree.root = node;
                newTree.oriGraph = oriGraph == null ? this : oriGraph;
                forestDict.Add(node.meshid, newTree);
            }
            while (sortedEdges.Count > 0)
            {
                MNode startParent = sortedEdges[0].nodes.First().parent;
                MNode endParent = sortedEdges[0].nodes.Last().parent;
                if (startParent != endParent && interval.IncludesParameter(sortedEdges[0].weight))
                {
                    // Labels are root nodes, and a tree stays filed under its root's face id, so
                    // lookups by label find the tree directly.
                    MGraph tree1 = forestDict[startParent.meshid];
                    MGraph tree2 = forestDict[endParent.meshid];
                    // With sparse on, the two trees may share at most two topology vertices, as
                    // two faces meeting along one edge do. A third shared vertex, such as a corner
                    // touch elsewhere, refuses the merge. Both vertex sets are rebuilt on every
                    // test.
                    if (!sparse || tree1.SubGraphMeshTopoVerts().Intersect(tree2.SubGraphMeshTopoVerts()).Count() <= 2)
                    {
                        // maxsize 0 disables the size limit. Otherwise, with maxsize 6, trees of 4
                        // and 3 nodes are not joined.
                        if (maxsize == 0 || tree1.nodes.Count + tree2.nodes.Count <= maxsize)
                        {
                            // An end face may take the edge only while its count is below
                            // maxValence. With the default 3, a face that already has three
                            // accepted edges refuses more.
                            if (valencecounter[sortedEdges[0].nodes[0].meshid] <= maxValence - 1 && valencecounter[sortedEdges[0].nodes[1].meshid] <= maxValence - 1)
                            {
                                foreach (MNode node in tree2.nodes)
                                {
                                    node.parent = tree1.root;
                                    tree1.nodes.Add(node);
                                }
                                tree1.edges.Add(sortedEdges[0]);
                                tree1.edges.AddRange(tree2.edges);
                                // The absorbed tree leaves the dictionary under its old root id;
                                // its nodes now carry tree1.root as their label.
                                forestDict.Remove(endParent.meshid);
                                valencecounter[sortedEdges[0].nodes[0].meshid]++;
                                valencecounter[sortedEdges[0].nodes[1].meshid]++;
                            }
                        }
                    }
                }
                // Each edge is looked at once and dropped whether merged or refused, so a refused
                // edge is not tried again after later merges.
                sortedEdges.RemoveAt(0);
            }
            foreach (MGraph tree in forestDict.Values)
            {
                tree.UpdateNodes();
            }
            return forestDict.Values.ToList();
        }

        /// <summary>
        /// extracts the indices of edges in a graph
        /// </summary>
        /// <returns></returns>
        private HashSet<int> SubGraphTopoEdges()
        {
            // This set holds topology edge ids. Rebuilding the set on every pass costs time
            // proportional to the set size per node.
            HashSet<int> edgeIds = new HashSet<int>();
            foreach(var node in this.nodes)
            {
                edgeIds = edgeIds.Concat(node.edges.Select(x => x.meshid)).ToHashSet();
            }
            return edgeIds;
        }

        /// <summary>
        /// Union of the topology vertex indices of all faces in this graph, read by KruskalSparse
        /// for its sparse test.
        /// </summary>
        private HashSet<int> SubGraphMeshTopoVerts()
        {
            HashSet<int> vertIndices = new HashSet<int>();
            foreach (var node in this.nodes)
            {
                vertIndices = vertIndices.Concat(this.baseMesh.TopologyVertices.IndicesFromFace(node.meshid)).ToHashSet();
            }
            return vertIndices;
        }


        /// <summary>
        /// Kruskal that prefers edges whose ends are both below maxValence. It stops growing a tree
        /// once the tree passes maxNodes, by striking that tree's edges from the candidates.
        /// </summary>
        public List<MGraph> KruskalValence(Interval interval, int maxNodes, int maxValence)
        {
            List<MGraph> forest = new List<MGraph>();
            List<MEdge> sortedEdges = new List<MEdge>(this.edges);
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            // Indexed by face id, so face ids must be below the base mesh face count.
            int[] valenceCounter = new int[this.baseMesh.Faces.Count];
            foreach (MNode node in this.nodes)
            {
                MGraph newTree = new MGraph();
                newTree.baseMesh = this.baseMesh;
                node.parent = node;
                newTree.nodes.Add(node);
                newTree.root = node;
                newTree.oriGraph = oriGraph == null ? this : oriGraph;
                forest.Add(newTree);
            }
            while (sortedEdges.Count > 0)
            {
                int index = 0;
                bool foundBelowMax = false;
                // Picks the lightest candidate whose ends both have fewer than maxValence accepted
                // edges.
                for (int i = 0; i < sortedEdges.Count; i++)
                {
                    if (valenceCounter[sortedEdges[i].nodes.First().meshid]< maxValence && valenceCounter[sortedEdges[i].nodes.Last().meshid] < maxValence)
                    {
                        index = i;
                        foundBelowMax = true;
                        break;
                    }
                }
                // If none qualifies, the lightest candidate with at least one end below the limit
                // is taken. If that also fails, index stays 0 and the lightest remaining edge is
                // tested anyway.
                if (!foundBelowMax)
                {
                    for (int i = 0; i < sortedEdges.Count; i++)
                    {
                        if (valenceCounter[sortedEdges[i].nodes.First().meshid] < maxValence || valenceCounter[sortedEdges[i].nodes.Last().meshid] < maxValence)
                        {
                            index = i;
                            break;
                        }
                    }
                }
                MNode startParent = sortedEdges[index].nodes.First().parent;
                MNode endParent = sortedEdges[index].nodes.Last().parent;
                if (startParent != endParent && interval.IncludesParameter(sortedEdges[index].weight))
                {
                    if (forest.Exists(x => x.root == startParent) && forest.Exists(x => x.root == endParent))
                    {
                        MGraph tree1 = forest.Find(x => x.root == startParent);
                        MGraph tree2 = forest.Find(x => x.root == endParent);
                        foreach (MNode node in tree2.nodes)
                        {
                            node.parent = tree1.root;
                            tree1.nodes.Add(node);
                        }
                        tree1.edges.Add(sortedEdges[index]);
                        tree1.edges.AddRange(tree2.edges);
                        forest.Remove(tree2);
                        valenceCounter[sortedEdges[index].nodes.First().meshid]++;
                        valenceCounter[sortedEdges[index].nodes.Last().meshid]++;
                        sortedEdges.RemoveAt(index);
                        // Once a tree holds more than maxNodes nodes, every edge of its nodes in
                        // this graph's adjacency is struck from the candidates, so that tree takes
                        // no further merges. With maxNodes 5, the merge that makes 6 is kept and
                        // then the tree stops growing.
                        if (tree1.nodes.Count > maxNodes)
                        {
                            foreach(var n in tree1.nodes)
                            {
                                foreach(var e in n.edges)
                                {
                                    sortedEdges.Remove(e);
                                }
                            }
                        }
                    }
                }
                else
                {
                    sortedEdges.RemoveAt(index);
                }
            }
            foreach (MGraph tree in forest)
            {
                tree.UpdateNodes();
            }
            return forest;
        }

        /// <summary>
        /// returns connected MGraphs of all nodes in this graph
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        public List<MGraph> KruskalCon(Interval interval)
        {
            // Kruskal over candidate edges from MEdge.ExpandEdge. A face accepts a candidate only
            // if it has no accepted edge yet, or if one of its accepted edges lies in the
            // candidate's parent.
            List<MGraph> forest = new List<MGraph>();
            List<MEdge> sortedEdges = new List<MEdge>();
            foreach (var e in this.edges)
            {
                // Each edge of this graph contributes the edges ExpandEdge returns for it; all of
                // them are sorted together by weight below.
                sortedEdges.AddRange(e.ExpandEdge());
            }
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            foreach (MNode node in this.nodes)
            {
                MGraph newTree = new MGraph();
                newTree.baseMesh = this.baseMesh;
                newTree.oriGraph = oriGraph == null ? this : oriGraph;
                node.parent = node;
                newTree.nodes.Add(node);
                newTree.root = node;
                // UpdateNodes on a tree without edges clears that node's edges and neighbors on
                // the shared object, so adjacency grows from nothing as edges are accepted.
                newTree.UpdateNodes();
                forest.Add(newTree);
            }
            while (sortedEdges.Count > 0)
            {
                MNode startNode = sortedEdges[0].nodes.First();
                MNode endNode = sortedEdges[0].nodes.Last();
                MNode startParent = startNode.parent;
                MNode endParent = endNode.parent;
                if (startParent != endParent && interval.IncludesParameter(sortedEdges[0].weight))
                {
                    // A face with no accepted edge takes any candidate; a face that has edges
                    // needs one of them to be in sortedEdges[0].parent. Both ends must pass.
                    if (startNode.edges.Count == 0 || startNode.edges.Any(x => sortedEdges[0].parent.Contains(x)))
                    {
                        if(endNode.edges.Count == 0 || endNode.edges.Any(x => sortedEdges[0].parent.Contains(x)))
                        {
                            MGraph tree1 = forest.Find(x => x.root == startParent);
                            MGraph tree2 = forest.Find(x => x.root == endParent);
                            foreach (MNode node in tree2.nodes)
                            {
                                node.parent = tree1.root;
                                tree1.nodes.Add(node);
                            }
                            tree1.edges.Add(sortedEdges[0]);
                            // Adjacency is appended by hand so the parent test above sees edges
                            // accepted earlier in this run. UpdateNodes at the end rebuilds it
                            // from the tree lists.
                            startNode.edges.Add(sortedEdges[0]);
                            endNode.edges.Add(sortedEdges[0]);
                            startNode.neighbors.Add(endNode);
                            endNode.neighbors.Add(startNode);
                            tree1.edges.AddRange(tree2.edges);
                            forest.Remove(tree2);
                            sortedEdges.RemoveAt(0);
                            // continue skips the removal below, since the accepted edge was
                            // already removed.
                            continue;
                        }
                    }
                }
                sortedEdges.RemoveAt(0);
            }
            foreach (MGraph tree in forest)
            {
                tree.UpdateNodes();
            }
            return forest;
        }
        


        /// <summary>
        /// returns multiple subgraphs made from given root nodeIds in this mGraph object. returned graphs namely have same weight as the input interval
        /// </summary>
        /// <param name="roots"></param>
        /// <param name="interval"></param>
        /// <param name="sparse"></param>
        /// <returns></returns>
        public List<MGraph> MultiRootSubgraphsEdge(List<int> roots, Interval interval, bool sparse = false)
        {
            // Grows one region from each root face over candidates with weight in interval,
            // lightest first. In a round, each region claims at most one unclaimed face, so
            // regions grow in turns until a round claims nothing.
            List<MGraph> graphList = new List<MGraph>();
            HashSet<int> localUsedVerts = new HashSet<int>();
            List<MEdge> sortedEdges = new List<MEdge>(edges.Where(x => interval.IncludesParameter(x.weight)));
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            List<List<MNode>> myparents = new List<List<MNode>>();
            List<MNode> allparents = new List<MNode>();
            foreach (var node in nodes)
            {
                if (roots.Contains(node.meshid))
                {
                    MGraph newTree = new MGraph();
                    newTree.baseMesh = baseMesh;
                    newTree.oriGraph = oriGraph == null ? this : oriGraph;
                    newTree.nodes.Add(node);
                    // A root is its own parent and is listed in allparents. A claimed face gets
                    // its region root as parent, and null marks a face no region has claimed.
                    node.parent = node;
                    newTree.root = node;
                    myparents.Add(new List<MNode> { node });
                    graphList.Add(newTree);
                    // The sparse test compares against the vertices used by all regions together,
                    // starting with the roots' vertices.
                    localUsedVerts = localUsedVerts.Concat(newTree.SubGraphMeshTopoVerts()).ToHashSet();
                    allparents.Add(node);
                }
                else
                {
                    node.parent = null;
                }
            }

            bool go = true;
            // go turns true whenever a region claims a face in the round. A round without a claim
            // ends the loop even if candidates remain.
            while (sortedEdges.Count > 0 & go)
            {
                go = false;
                for (int graphIndex = 0; graphIndex < graphList.Count; graphIndex++)
                {
                    List<int> deleteMe = new List<int>();
                    for (int edgeIndex = 0; edgeIndex < sortedEdges.Count; edgeIndex++)
                    {
                        MNode startParent = sortedEdges[edgeIndex].nodes.First().parent;
                        MNode endParent = sortedEdges[edgeIndex].nodes.Last().parent;
                        // An edge with both ends already claimed can no longer add a face and is
                        // dropped after this region's scan.
                        if ((allparents.Contains(startParent)) && (allparents.Contains(endParent)))
                        {
                            deleteMe.Add(edgeIndex);
                        }
                        else
                        {
                            // allparents and graphList are filled together, so position graphIndex in
                            // both refers to the same region.
                            if (allparents[graphIndex] == startParent || allparents[graphIndex] == endParent)
                            {
                                // Only an edge from this region to an unclaimed face can grow it.
                                // An edge between this region and another region's face falls in
                                // the earlier branch, and an edge with both ends unclaimed is
                                // passed over.
                                if (startParent == null || endParent == null)
                                {
                                    MNode newNode = sortedEdges[edgeIndex].nodes.Where(x => x.parent == null).Single();
                                    int[] newNodeUsedVerts = this.baseMesh.TopologyVertices.IndicesFromFace(newNode.meshid);
                                    // With sparse, the new face may share at most two vertices
                                    // with faces already claimed anywhere. A quad meeting the
                                    // region along one edge shares two and passes; one that also
                                    // touches another claimed face at a corner shares three and is
                                    // refused.
                                    if (!sparse || localUsedVerts.Intersect(newNodeUsedVerts).Count() <= 2)
                                    {
                                        graphList[graphIndex].edges.Add(sortedEdges[edgeIndex]);
                                        newNode.parent = graphList[graphIndex].root;
                                        graphList[graphIndex].nodes.Add(newNode);
                                        localUsedVerts = localUsedVerts.Concat(newNodeUsedVerts).ToHashSet();
                                        go = true;
                                        // Stops after one claim. Indices already in deleteMe are
                                        // all below edgeIndex, so removing them stays valid.
                                        break;
                                    }
                                    else
                                    {
                                        // A refused edge is dropped for good, even if later claims
                                        // would change its vertex count.
                                        deleteMe.Add(edgeIndex);
                                    }
                                }
                            }
                        }
                    }
                    // Removed from the highest index down so lower indices stay valid.
                    for (int i = deleteMe.Count - 1; i >= 0; i--)
                    {
                        sortedEdges.RemoveAt(deleteMe[i]);
                    }
                }
            }
            foreach (MGraph tree in graphList)
            {
                tree.UpdateNodes();
            }
            return graphList;
        }

        /// <summary>
        /// Works like MultiRootSubgraphsEdge without the sparse test, over candidates from
        /// MEdge.ExpandEdge6.
        /// </summary>
        public List<MGraph> MultiRootSubgraphsEdgeByBend(List<int> roots, Interval interval)
        {
            List<MGraph> graphList = new List<MGraph>();
            List<MEdge> sortedEdges = new List<MEdge>();
            foreach (var e in this.edges)
            {
                sortedEdges.AddRange(e.ExpandEdge6());
            }
            sortedEdges = sortedEdges.Where(x => interval.IncludesParameter(x.weight)).ToList();
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            List<List<MNode>> myparents = new List<List<MNode>>();
            List<MNode> allparents = new List<MNode>();
            foreach (var node in nodes)
            {
                if (roots.Contains(node.meshid))
                {
                    MGraph newTree = new MGraph();
                    newTree.oriGraph = oriGraph == null ? this : oriGraph;
                    newTree.baseMesh = baseMesh;
                    newTree.nodes.Add(node);
                    node.parent = node;
                    newTree.root = node;
                    myparents.Add(new List<MNode> { node });
                    graphList.Add(newTree);
                    allparents.Add(node);
                }
                else
                {
                    node.parent = null;
                }
            }

            bool go = true;
            while (sortedEdges.Count > 0 & go)
            {
                go = false;
                for (int graphIndex = 0; graphIndex < graphList.Count; graphIndex++)
                {
                    List<int> deleteMe = new List<int>();
                    for (int edgeIndex = 0; edgeIndex < sortedEdges.Count; edgeIndex++)
                    {
                        MNode startParent = sortedEdges[edgeIndex].nodes.First().parent;
                        MNode endParent = sortedEdges[edgeIndex].nodes.Last().parent;
                        if ((allparents.Contains(startParent)) && (allparents.Contains(endParent)))
                        {
                            deleteMe.Add(edgeIndex);
                        }
                        else
                        {
                            if (allparents[graphIndex] == startParent || allparents[graphIndex] == endParent)
                            {
                                if (startParent == null || endParent == null)
                                {
                                    // A region's first edge is free; later ones must continue from
                                    // an edge the region already holds, tested through parent[0].
                                    if (graphList[graphIndex].edges.Count == 0 || graphList[graphIndex].edges.Contains(sortedEdges[edgeIndex].parent[0]))
                                    {
                                        graphList[graphIndex].edges.Add(sortedEdges[edgeIndex]);
                                        MNode newNode = sortedEdges[edgeIndex].nodes.Where(x => x.parent == null).Single();
                                        newNode.parent = graphList[graphIndex].root;
                                        graphList[graphIndex].nodes.Add(newNode);
                                        // Unlike MultiRootSubgraphsEdge, the claimed edge is
                                        // queued for removal at once, so it is not scanned again
                                        // in the next round.
                                        deleteMe.Add(edgeIndex);
                                        go = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    for (int i = deleteMe.Count - 1; i >= 0; i--)
                    {
                        sortedEdges.RemoveAt(deleteMe[i]);
                    }
                }
            }

            foreach (MGraph tree in graphList)
            {
                tree.UpdateNodes();
            }
            return graphList;
        }



        /// <summary>
        /// Grows regions by node weight instead of edge weight. Each region in turn adds the
        /// lightest unclaimed face in interval that touches it, joined by the edge to its lightest
        /// neighbor in the region.
        /// </summary>
        public List<MGraph> MultiRootSubgraphsNode(List<int> roots, Interval interval)
        {
            List<MGraph> graphList = new List<MGraph>();
            // Candidates are faces whose own weight lies in interval; faces outside it are never
            // added to any region.
            List<MNode> sortedNodes = new List<MNode>(nodes.Where(x => interval.IncludesParameter(x.weight)));
            sortedNodes.Sort((x, y) => x.weight.CompareTo(y.weight));
            List<List<MNode>> myparents = new List<List<MNode>>();
            List<MNode> allparents = new List<MNode>();
            foreach (var node in nodes)
            {
                if (roots.Contains(node.meshid))
                {
                    MGraph newTree = new MGraph();
                    newTree.oriGraph = oriGraph == null ? this : oriGraph;
                    newTree.baseMesh = baseMesh;
                    newTree.nodes.Add(node);
                    node.parent = node;
                    newTree.root = node;
                    myparents.Add(new List<MNode> { node });
                    graphList.Add(newTree);
                    allparents.Add(node);
                    // Roots leave the candidate list; Remove simply returns false for a root
                    // outside interval.
                    sortedNodes.Remove(node);
                }
                else
                {
                    node.parent = null;
                }
            }
            bool go = true;
            while (go && sortedNodes.Count > 0)
            {
                go = false;
                for (int graphIndex = 0; graphIndex < graphList.Count; graphIndex++)
                {
                    int addedIndex = -1;
                    for (int nodeIndex = 0; nodeIndex < sortedNodes.Count; nodeIndex++)
                    {
                        // Neighbors come from the current adjacency of the shared nodes, so
                        // UpdateNodes must have run on this graph before the call.
                        List<MNode> neighborsInRoot = sortedNodes[nodeIndex].neighbors.Intersect(graphList[graphIndex].nodes).ToList();
                        if (neighborsInRoot.Count > 0)
                        {
                            graphList[graphIndex].nodes.Add(sortedNodes[nodeIndex]);
                            // Among several region neighbors, the edge goes to the one with the
                            // lowest node weight. Single throws if the face has zero or several
                            // edges to it.
                            neighborsInRoot.Sort((x, y) => x.weight.CompareTo(y.weight));
                            graphList[graphIndex].edges.Add(sortedNodes[nodeIndex].edges.Where(x => x.nodes.Contains(neighborsInRoot[0])).Single());
                            addedIndex = nodeIndex;
                            go = true;
                            break;
                        }
                    }
                    // Removing the added face after the scan keeps nodeIndex valid and stops a
                    // second region from taking it.
                    if (addedIndex >= 0) sortedNodes.RemoveAt(addedIndex);
                }


            }

            foreach (MGraph tree in graphList)
            {
                tree.UpdateNodes();
            }
            return graphList;
        }




        #endregion

        #region Tree utility Methods

        /// <summary>
        /// undirected dijkstra algorthm
        /// </summary>
        /// <param name="root">the root node id from shich to start</param>
        /// <param name="iter">the maximum amount of steps from root in any direction</param>
        /// <returns></returns>
        public MGraph Djikstra(int root, int iter = short.MaxValue)
        {
            // Shallow copy as in Prim, so Key, parent and adjacency are written on this graph's
            // nodes.
            MGraph tree = new MGraph(this);
            tree.UpdateNodes();
            List<MEdge> edges = new List<MEdge>();
            double weight = 0;
            foreach (var node in tree.nodes)
            {
                node.parent = null;
                node.Key = double.MaxValue;
            }
            tree.nodes.Where(x => x.meshid == root).Single().Key = 0;
            PriorityQueue Q = new PriorityQueue(tree.nodes);
            int i = 0;
            // iter caps the extractions at iter plus one; iter 0 extracts only the root, so the
            // tree gets no edges. Nodes never extracted stay in tree.nodes without edges.
            while (Q.size() > 0 && i <= iter)
            {
                i++;
                MNode node = Q.extractMin();
                if (node.parent != null)
                {

                    edges.Add((node.edges.Where(x => x.nodes.Contains(node.parent)).Single()));
                    // tree.weight collects node.key of each extracted node that has a parent.
                    weight += node.key;
                }

                foreach (var neigh in node.neighbors)
                {

                    MEdge e1 = new MEdge(node, neigh);
                    int edgeIndex = node.edges.IndexOf(e1);
                    // Keys are path sums. A node at key 0.2 reaching a neighbor over an edge of
                    // 0.3 offers 0.5, which replaces a larger key and makes node the parent.
                    if (neigh.Key > node.edges[edgeIndex].weight + node.Key && Q.heapSearch(neigh) != -1)
                    {
                        neigh.Key = node.edges[edgeIndex].weight + node.Key;              //set key to weights
                        neigh.parent = node;
                        Q.heapSort();
                    }
                }

            }
            // As in Prim, the tree edges replace the list and UpdateNodes rewrites the shared
            // nodes' adjacency; UpdateAllParents then re-derives parents breadth-first.
            tree.edges = new List<MEdge>(edges);
            tree.UpdateNodes();
            tree.root = tree.nodes.Where(x => x.meshid == root).Single();
            tree.UpdateAllParents();
            tree.weight = weight;
            return tree;
        }

        /// <summary>
        /// Dijkstra acros all combinations of nodes in the Graph
        /// </summary>
        /// <returns></returns>
        public List<MGraph> MultiDjikstra()
        {
            // Runs Djikstra from every face in parallel. Each task first takes its own deep copy,
            // so Key, parent and adjacency writes land on separate node objects.
            List<MGraph> mDjikstra = new List<MGraph>();
            Parallel.ForEach(this.nodes, node =>
            {
                MGraph newGraph = new MGraph(this, true);
                MGraph result = newGraph.Djikstra(node.meshid);
                // The lock guards the shared result list. Results arrive in completion order, not
                // node order.
                lock (mDjikstra)
                {
                    mDjikstra.Add(result);
                }
            });

            return mDjikstra;
        }



        /// <summary>
        /// Disjoints a tree by removing all edges whose weight lies between lower and upper.
        /// </summary>
        /// <param name="upper"></param> includes range weights
        /// <param name="lower"></param> includes range weights
        /// <returns></returns>
        public MGraph DisjoinMST(double upper, double lower)
        {
            // Interval is built from lower to upper, the reverse of the argument order.
            Interval interval = new Interval(lower, upper);
            MGraph newGraph = new MGraph(this);
            // Iterates backwards so RemoveAt keeps the remaining indices valid. UpdateNodes then
            // rewrites the shared nodes' adjacency to the kept edges.
            for (int i = newGraph.edges.Count() - 1; i >= 0; i--)
            {
                if (interval.IncludesParameter(newGraph.edges[i].weight))
                {
                    newGraph.edges.RemoveAt(i);
                }
            }
            newGraph.UpdateNodes();
            return newGraph;
        }

        public MGraph DisjoinMST1(double upper, double lower)
        {
            Interval interval = new Interval(lower, upper);
            MGraph newGraph = new MGraph(this);
            // Only the first edge in list order with weight in range is removed. If none matches,
            // FirstOrDefault gives null and Remove changes nothing.
            newGraph.edges.Remove(newGraph.edges.FirstOrDefault(x => interval.IncludesParameter(x.weight)));
            newGraph.UpdateNodes();
            return newGraph;
        }


        /// <summary>
        /// Splits a tree at an edge into two seperate trees
        /// </summary>
        /// <param name="edge"></param>
        /// <returns></returns>
        public List<MGraph> SplitTreeAtEdge(MEdge edge)
        {
            // Refreshes adjacency first so the walks below see the current edge list.
            this.UpdateNodes();
            List<MGraph> newGraphs = new List<MGraph>();
            HashSet<MEdge> visitedEdges = new HashSet<MEdge>();
            // The cut edge is marked visited, and the set is shared by both walks, so neither side
            // can cross it or take an edge already taken by the other side.
            visitedEdges.Add(edge);
            foreach (MNode node in edge.nodes)
            {
                MGraph newGraph = new MGraph();
                newGraph.baseMesh = this.baseMesh;
                newGraph.oriGraph = oriGraph == null ? this : oriGraph;
                newGraph.weight = this.weight;
                newGraph.nodes.Add(node);
                newGraph.root = node;
                node.parent = node;
                List<MNode> visitedNodes = new List<MNode> { node };
                int iter = 0;
                while (true)
                {
                    iter++;
                    List<MNode> nextNodes = new List<MNode>();
                    foreach (MNode nd in visitedNodes)
                    {
                        foreach (var e in nd.edges)
                        {
                            // Progress is tracked by edges, not nodes; on a tree this reaches each
                            // node once.
                            if (!visitedEdges.Contains(e))
                            {
                                MNode node2 = e.nodes.Where(x => x != nd).Single();
                                newGraph.nodes.Add(node2);
                                nextNodes.Add(node2);
                                newGraph.edges.Add(e);
                                visitedEdges.Add(e);
                                // Every reached node gets the side's start node as parent, not the
                                // node it came from. UpdateAllParents has to run before parent
                                // chains are walked.
                                node2.parent = node;
                            }
                        }
                    }
                    // The walk ends when a layer finds no new edge; otherwise the next layer
                    // starts from the nodes just found.
                    if (nextNodes.Count == 0) break ; visitedNodes = new List<MNode>(nextNodes);
                }
                newGraphs.Add(newGraph);
            }
            return newGraphs;
        }

        /// <summary>
        /// Assigns the values of the list to the weights of the edges.
        /// </summary>
        /// <param name="weightList"></param>
        public void AddCustomEdgeWeight(List<double> weightList)
        {
            // Weights go by position, so edge i takes weightList[i]. A shorter list leaves later
            // edges unchanged and surplus values are ignored; Parallel.For writes distinct
            // indices.
            int count = Math.Min(this.edges.Count, weightList.Count);
            Parallel.For(0, count, i => this.edges[i].weight = weightList[i]);
        }

        /// <summary>
        /// Assigns the values of the list to the weights of the nodes.
        /// </summary>
        /// <param name="weightList"></param>
        public void AddCustomNodeWeight(List<double> weightList)
        {
            // Same positional rule for node weights: node i takes weightList[i], up to the shorter
            // length.
            int count = Math.Min(this.nodes.Count, weightList.Count);
            Parallel.For(0, count, i => this.nodes[i].weight = weightList[i]);
        }

        /// <summary>
        /// Breadth-first from root. Root is its own parent, which is how FollowParent2Root
        /// recognizes the top. A node that cannot be reached from root keeps a null parent.
        /// </summary>
        public void UpdateAllParents()
        {
            List<MNode> visitedNodes = new List<MNode> { root };
            List<MNode> nextnodes = new List<MNode>();
            List<MNode> allnodes = new List<MNode>();
            foreach (var node in nodes)
            {
                node.parent = null;
            }
            root.parent = root;
            // Stops when every node has been layered or when the frontier runs empty, as for a
            // disconnected graph.
            while (allnodes.Count < this.nodes.Count && visitedNodes.Count > 0)
            {
                foreach (var v in visitedNodes)
                {
                    foreach (var n in v.neighbors)
                    {
                        // A null parent means not yet reached. The root is preset to itself, so
                        // its neighbors do not pick it up again.
                        if (n.parent == null)
                        {
                            n.parent = v;
                            nextnodes.Add(n);
                        }
                    }
                }
                allnodes.AddRange(visitedNodes);
                visitedNodes = nextnodes;
                nextnodes = new List<MNode>();
            }
        }

        /// <summary>
        /// Counts descendants per node by walking from each leaf up the parent chain; parents must
        /// come from UpdateAllParents on this root. Example for root-A-B-L: L gets 0, B 1, A 2 and
        /// root 3.
        /// </summary>
        public void UpdateAllChildren()
        {
            List<MNode> leaves = new List<MNode>();
            foreach (var node in nodes)
            {
                node.children = 0;
                // Leaves are nodes with exactly one edge. A one-node tree has none, so all counts
                // stay 0.
                if (node.edges.Count == 1)
                {
                    leaves.Add(node);
                }
            }

            foreach (var node in leaves)
            {
                int newChidren = 0;
                MNode countNode = node;
                while (true)
                {
                    int oldChildren = countNode.children;
                    // newChidren is the number of nodes this walk has passed for the first time.
                    // Adding a leaf L2 under A: A already holds 2, so only 1 is added to A and to
                    // root, giving 3 and 4.
                    countNode.children += newChidren;

                    if (countNode == root) break;
                    countNode = countNode.parent;
                    // The carried count grows only past a node met for the first time, so each
                    // node is counted once in every ancestor.
                    if (oldChildren == 0) newChidren++;

                }
            }
        }
        /// <summary>
        /// finds nodes between leaves at every step until no further nodes are reached.
        /// </summary>
        /// <returns></returns>
        public List<MNode> MiddleTreeNodes()
        {
            // Layers out from all nodes with at most one edge at once and returns the last
            // non-empty layer, the nodes farthest from their nearest leaf. A path of five returns
            // its middle node, a path of four its two middle nodes.
            List<MNode> visitedNodes = nodes.Where(x => x.edges.Count <= 1).ToList();
            List<MNode> nextnodes = new List<MNode>();
            HashSet<MNode> usedNodes = new HashSet<MNode>(visitedNodes);
            while (true)
            {
                foreach (var v in visitedNodes)
                {
                    foreach (var n in v.neighbors)
                    {
                        if (!usedNodes.Contains(n))
                        {
                            usedNodes.Add(n);
                            nextnodes.Add(n);
                        }
                    }
                }
                if (nextnodes.Count == 0) break;
                visitedNodes = new List<MNode>(nextnodes);
                nextnodes = new List<MNode>();
            }
            // A one-node graph returns that node, since its first layer is already the last.
            return visitedNodes;
        }

        /// <summary>
        /// Writes leafDist, the layer count from the nearest node with at most one edge, using the
        /// same layering as MiddleTreeNodes.
        /// </summary>
        public void LeafDistTreeNodes()
        {
            List<MNode> visitedNodes = nodes.Where(x => x.edges.Count <= 1).ToList();
            List<MNode> nextnodes = new List<MNode>();
            HashSet<MNode> usedNodes = new HashSet<MNode>(visitedNodes);
            int dist = 0;
            while (true)
            {
                foreach (var v in visitedNodes)
                {
                    v.leafDist = dist;
                    foreach (var n in v.neighbors)
                    {
                        if (!usedNodes.Contains(n))
                        {
                            usedNodes.Add(n);
                            nextnodes.Add(n);
                        }
                    }
                }
                if (nextnodes.Count == 0) break;
                visitedNodes = new List<MNode>(nextnodes);
                nextnodes = new List<MNode>();
                dist++;
            }
        }

        /// <summary>
        /// Writes rootDist, the number of hops from root by breadth-first layers; nodes not
        /// connected to root keep their old value.
        /// </summary>
        public void RootDistTreeNodes()
        {
            List<MNode> visitedNodes = new List<MNode> { root };
            List<MNode> nextnodes = new List<MNode>();
            // The root is seeded as used, so its neighbors do not put it back into a later layer.
            HashSet<MNode> usedNodes = new HashSet<MNode> { root };
            int dist = 0;
            while (true)
            {
                foreach (var v in visitedNodes)
                {
                    v.rootDist = dist;
                    foreach (var n in v.neighbors)
                    {
                        if (!usedNodes.Contains(n))
                        {
                            usedNodes.Add(n);
                            nextnodes.Add(n);
                        }
                    }
                }
                if (nextnodes.Count == 0) break;
                visitedNodes = new List<MNode>(nextnodes);
                nextnodes = new List<MNode>();
                dist++;
            }
        }

        public void SetRootbyWeight()
        {
            List<MEdge> sortedEdges = new List<MEdge>(edges);
            sortedEdges.Sort((x, y) => x.weight.CompareTo(y.weight));
            // The root becomes the first end of the lightest edge. An empty edge list throws, so
            // SplitByWeightDeviation calls this only for trees with more than one node.
            this.root = sortedEdges[0].nodes.First();
            UpdateAllParents();

        }

        /// <summary>
        /// follows an MNode from any Node t the root and return an MGraph object.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public MGraph FollowParent2Root(MNode node)
        {
            // A deep copy supplies the duplicated mesh and settings; nodes and edges are then
            // replaced by this graph's own objects along the path, so edges[k] joins nodes[k] and
            // nodes[k+1].
            MGraph leafgraph = new MGraph(this, true);
            leafgraph.edges = new List<MEdge>();
            leafgraph.nodes = new List<MNode>();
            MNode current = node;
            leafgraph.nodes.Add(current);
            // Walks parents until null or a node that is its own parent, so parents must be
            // current, for instance from UpdateAllParents.
            while (current.parent != null && current.parent != current)
            {
                leafgraph.nodes.Add(current.parent);
                // The edge is found by its unordered face pair; a pair missing from edgeNodedict
                // throws.
                leafgraph.edges.Add(this.edgeNodedict[new NodeSet<int>(new HashSet<int> { current.meshid, current.parent.meshid })]);
                current = current.parent;
            }
            // nodeDict is rebuilt for the path so FindEdgeToEarliestAncestor can test path
            // membership; edgeDict is left from the copy.
            leafgraph.nodeDict = leafgraph.nodes.ToDictionary(x => x.meshid);
            return leafgraph;
        }

        public MGraph SubtractGraph(MGraph graph2Subtract)
        {
            // Shallow copy. The faces of graph2Subtract are removed, together with every edge that
            // touches one of them.
            MGraph output = new MGraph(this);
            output.nodes = output.nodes.Except(graph2Subtract.nodes).ToList();
            output.edges = output.edges.Where(edge => edge.nodes.Intersect(graph2Subtract.nodes).Count() == 0).ToList();
            // UpdateNodes rewrites the shared nodes' adjacency to the kept edges. The copied
            // nodeDict is non-empty and still lists removed faces; root is set to null and must be
            // chosen again by the caller.
            output.UpdateNodes();
            output.root = null;
            return output;
        }

        #endregion

        #region Tree divisions
        /// <summary>
        /// It splits a tree using an interval of weights and a minimum 
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="minSize"></param>
        /// <returns></returns>
        public List<MGraph> SplitByWeight(Interval interval, int minSize)
        {
            // Parents and child counts are computed on this graph first; each working tree below
            // repeats this for its own root.
            this.UpdateNodes();
            this.UpdateAllParents();
            this.UpdateAllChildren();
            List<MGraph> splitterTrees = new List<MGraph> { new MGraph(this) };
            List<MGraph> nextSplitterTrees = new List<MGraph>();
            List<MGraph> piecesTrees = new List<MGraph>();
            while (true)
            {
                foreach (var tree in splitterTrees)
                {
                    tree.UpdateAllParents();
                    tree.UpdateAllChildren();
                    bool cutOne = false;
                    // Edges are tried in list order, not by weight. The first edge that lies in
                    // interval and leaves at least minSize nodes on its smaller side is cut, and
                    // the tree is done for this round.
                    foreach (var e in tree.edges)
                    {
                        // The child end of an edge has the smaller descendant count, so that count
                        // plus one is the size of the branch below the edge. Example: in a tree of
                        // 10, a child with 3 descendants gives branch 4, remainder 6 and smaller
                        // side 4.
                        int childcount = Math.Min(e.nodes[0].children, e.nodes[1].children)+1;
                        int counterChild = tree.nodes.Count - childcount;
                        int smallestBranch = Math.Min(childcount, counterChild);
                        if (interval.IncludesParameter(e.weight) && smallestBranch >= minSize)
                        {
                            foreach (var r in tree.SplitTreeAtEdge(e))
                            {
                                // Only pieces of at least twice minSize can still yield two
                                // parts of at least minSize, so only those are split again.
                                if (r.nodes.Count >= minSize * 2)
                                {
                                    nextSplitterTrees.Add(r);
                                }
                                else
                                {
                                    piecesTrees.Add(r);
                                }
                            }
                            cutOne = true;
                            break;
                        }
                    }
                    // A tree with no edge that can be cut is a final piece.
                    if (!cutOne) piecesTrees.Add(tree);
                }
                // Rounds repeat while some piece was large enough to try splitting again.
                if (nextSplitterTrees.Count == 0) break;
                splitterTrees = new List<MGraph>(nextSplitterTrees);
                nextSplitterTrees = new List<MGraph>();
            }
            return piecesTrees;
        }
        /// <summary>
        /// It splits a tree using a weight deviation difference between neighboring trees.
        /// </summary>
        /// <param name="deviation"></param>
        /// <param name="minSize"></param>
        /// <returns></returns>
        public List<MGraph> SplitByWeightDeviation(double deviation, int minSize)
        {
            // Each round roots each tree at the lightest edge and walks outward breadth-first. An
            // edge is cut when it exceeds the edge its near node was reached through by at least
            // deviation, and both sides keep minSize nodes.
            this.UpdateNodes();
            List<MGraph> splitterTrees = new List<MGraph> { new MGraph(this) };
            List<MGraph> nextSplitterTrees = new List<MGraph>();
            List<MGraph> piecesTrees = new List<MGraph>();
            while (true)
            {
                foreach (var tree in splitterTrees)
                {
                    bool cutOne = false;
                    tree.UpdateNodes();
                    if (tree.nodes.Count > 1)
                    {
                        // SetRootbyWeight also rebuilds parents, which UpdateAllChildren needs.
                        tree.SetRootbyWeight();
                    }
                    tree.UpdateAllChildren();
                    List<MNode> visitedNodes = new List<MNode> { tree.root };
                    List<MNode> nextNodes = new List<MNode>();
                    List<MEdge> usedEdges = new List<MEdge>();
                    while (visitedNodes.Count > 0)
                    {
                        foreach (MNode node in visitedNodes)
                        {
                            List<MEdge> tempEdges = new List<MEdge>();
                            MEdge parentEdge = null;
                            // Edges enter usedEdges when their near end is processed, so for a
                            // node other than the root the one already used is the edge it was
                            // reached through. The root has none, so its edges are never cut.
                            foreach (var e in node.edges)
                            {
                                if (usedEdges.Contains(e))
                                {
                                    parentEdge = e;
                                }
                                else
                                {
                                    tempEdges.Add(e);
                                    usedEdges.Add(e);
                                }
                            }
                            foreach (var e in tempEdges)
                            {
                                MNode node2 = e.nodes.Where(x => x != node).Single();
                                nextNodes.Add(node2);
                                int childcount = Math.Min(e.nodes[0].children, e.nodes[1].children) + 1;
                                int counterChild = tree.nodes.Count - childcount;
                                int smallestBranch = Math.Min(childcount, counterChild);
                                // Example: reached over 0.2 with deviation 0.1, an edge of 0.35
                                // qualifies and one of 0.25 does not.
                                if (parentEdge != null && e.weight >= parentEdge.weight + deviation && smallestBranch >= minSize)
                                {
                                    foreach (var r in tree.SplitTreeAtEdge(e))
                                    {
                                        if (r.nodes.Count >= minSize * 2)
                                        {
                                            nextSplitterTrees.Add(r);
                                        }
                                        else
                                        {
                                            piecesTrees.Add(r);
                                        }
                                    }
                                    cutOne = true;
                                    break;
                                }
                            }
                            // After a cut the walk of this tree stops; its pieces are handled in
                            // the next round.
                            if (cutOne) break;
                        }
                        if (cutOne) break;
                        visitedNodes = new List<MNode>(nextNodes);
                        nextNodes = new List<MNode>();
                    }
                    if (!cutOne) piecesTrees.Add(tree);
                }
                if (nextSplitterTrees.Count == 0) break;
                splitterTrees = new List<MGraph>(nextSplitterTrees);
                nextSplitterTrees = new List<MGraph>();
            }
            return piecesTrees;
        }

        /// <summary>
        /// It takes the MST from the MGraph and splits it in a given interval in montecarlo like function.
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="minSize"></param>
        /// <returns></returns>
        public List<MGraph> PartitionByWeight(Interval interval, int minSize)
        {
            // Builds a forest with Kruskal on interval and keeps trees of at least minSize nodes.
            // Each kept tree then absorbs small trees it can reach by one edge.
            List<MGraph> keepTheseGraphs = new List<MGraph>();
            List<MGraph> removedGraphs = new List<MGraph>();
            // Taken before Kruskal, which rewrites parent and adjacency on the shared nodes but
            // not this.edges, so the copy still offers every edge as a bridge.
            MGraph cachegraph = new MGraph(this);
            foreach (MGraph graph in this.Kruskal(interval))
            {
                if (graph.nodes.Count >= minSize)
                {
                    keepTheseGraphs.Add(graph);
                }
                else
                {
                    removedGraphs.Add(graph);
                }
            }
            for (int i = 0; i < keepTheseGraphs.Count; i++)
            {
                // Small trees are tried from the end so RemoveAt keeps lower indices valid. The
                // kept tree grows as it absorbs, so a small tree next to an earlier absorbed one
                // can join too; small trees that no kept tree can bridge are not returned.
                for (int j = removedGraphs.Count - 1; j >= 0; j--)
                {
                    MGraph joined;
                    // The bridge is the lightest edge of the whole graph with one end in each
                    // tree; it is not limited to interval.
                    if (cachegraph.JoinSubGraphs(keepTheseGraphs[i], removedGraphs[j], out joined))
                    {
                        keepTheseGraphs[i] = joined;
                        removedGraphs.RemoveAt(j);
                    }
                }
                if (removedGraphs.Count == 0) break;
            }
            return keepTheseGraphs;
        }
        #endregion

        #region Tree/Border type Methods
        /// <summary>
        /// Simple checker to see if a Border is also a valid tree
        /// </summary>
        /// <returns></returns>
        public bool IsTree()
        {
            // Checks counts and degrees only: every node has an edge and there is one edge fewer
            // than nodes, or there is a single node. It does not walk the graph to test
            // connection.
            bool edgesOnAllNodes = this.nodes.All(x => x.edges.Count > 0);
            bool oneLessEdge = this.nodes.Count - 1 == this.edges.Count;
            bool oneNode = this.nodes.Count == 1;
            bool isTree = (edgesOnAllNodes && oneLessEdge || oneNode);
            return isTree;
        }

        /// <summary>
        /// Joins two subgraphs A and B into one MGraph object
        /// </summary>
        /// <param name="graph1"></param>
        /// <param name="graph2"></param>
        /// <param name="joined"></param>
        /// <returns></returns>
        public bool JoinSubGraphs(MGraph graph1, MGraph graph2, out MGraph joined)
        {
            // merging tow sub graphs with an additional short edge.
            
            bool gotOne = false;
            List<MEdge> sortEdgesTemp = new List<MEdge>(this.edges);
            sortEdgesTemp.Sort((x, y) => x.weight.CompareTo(y.weight));
            joined = new MGraph(graph1);
            // graph2 is copied shallow, like graph1, so joined holds the original node objects
            // that the bridging edge added below refers to.
            MGraph g2 = new MGraph(graph2);
            joined.nodes.AddRange(g2.nodes);
            joined.edges.AddRange(g2.edges);
            foreach (MEdge e in sortEdgesTemp)
            {
                // The XOR on each side requires exactly one end in graph1 and exactly one end in
                // graph2, so the edge bridges the two graphs. Edges are scanned lightest first.
                if ((graph1.nodes.Contains(e.nodes.First()) ^ graph1.nodes.Contains(e.nodes.Last())) &&
                    graph2.nodes.Contains(e.nodes.First()) ^ graph2.nodes.Contains(e.nodes.Last()))
                {
                    joined.edges.Add(e); gotOne = true; break;
                }
            }
            joined.UpdateNodes();
            // When gotOne is false, joined still holds both graphs, without a bridge edge.
            return gotOne;
        }
        
        #endregion

        #region simpleMesh Methods (not to be used in final implementation !!!)

        /// <summary>
        /// makes a mesh from the nodes in this graph
        /// </summary>
        /// <returns></returns>
        public Mesh ToMesh()
        {
            // Copies each node's face from baseMesh into a new mesh through
            // MeshTools.TransferFace, then merges coincident vertices, ignoring normals and other
            // vertex data.
            Mesh substMesh = new Mesh();
            foreach (var node in nodes)
            {
                MeshTools.TransferFace(baseMesh, substMesh, node.meshid);
            }
            substMesh.Vertices.CombineIdentical(true, true);
            return substMesh;
        }

        #endregion

        #region OrangePeel methods
        /// <summary>
        /// Merges short strips. A strip smaller than minmax joins a neighbor strip across a shared
        /// end when the joining edge is lighter than weightCutoff and the joined size stays within
        /// max. This graph serves as the full original graph, supplying adjacency and fresh node
        /// and edge copies.
        /// </summary>
        public List<MGraph> ReworkStrips(List<MGraph> strips, int max, int minmax, double weightCutoff)
        {
            List<MGraph> outStrips = strips.Select(x=> new MGraph(x,true)).ToList();
            Dictionary<int, MNode> oriNodes = new Dictionary<int, MNode>();
            Dictionary<int, MEdge> oriEdges = new Dictionary<int, MEdge>();
            // The strips must share one oriGraph reference; any difference throws before merging
            // starts.
            if (!strips.All(x => x.OriGraph == strips[0].OriGraph))
            {
                throw new Exception("Strips need to have the identical oriGraph");
            }
            
            // Face id to this graph's node, and edge id to this graph's edge; Add throws on
            // repeated ids.
            foreach (var n in nodes)
            {
                oriNodes.Add(n.meshid, n);
            }
            foreach (var e in edges)
            {
                oriEdges.Add(e.meshid, e);
            }


            bool repeatme = true;
            Dictionary<int,MGraph> stripdict = new Dictionary<int, MGraph>();
            List<MNode> ends = new List<MNode>();
            // Ends are strip nodes with fewer than two edges inside their strip. stripdict maps
            // each face id to the strip holding it, and Add throws if a face is in two strips.
            for (int j = 0; j < outStrips.Count; j++)
            {
                outStrips[j].UpdateNodes(); 
                outStrips[j].UpdateEdges();
                foreach (var n in outStrips[j].nodes)
                {
                    if (n.edges.Count < 2)
                    {
                        ends.Add(n);
                    }
                    stripdict.Add(n.meshid, outStrips[j]);
                }
            }
            // Each pass merges at most one pair and then restarts, since a merge changes strips,
            // sizes and ends. The loop ends after a pass with no merge.
            while (repeatme)
            {
                repeatme = false;
                bool breakme = false;
                List<int> clearEnds = new List<int>();
                int querySize = 0;
                int tempSize = 0;
                foreach (var node in ends)
                {
                    querySize = stripdict[node.meshid].nodes.Count;
                    if (breakme) break;
                    if (querySize < minmax)
                    {
                        List<int> neighborIndex = new List<int>();
                        // Neighbors and edges of the original node are zipped by position, which
                        // relies on the edges[i]/neighbors[i] pairing made by UpdateNodes.
                        foreach (var nd in oriNodes[node.meshid].neighbors.Zip(oriNodes[node.meshid].edges, (n,e) => new { neigh = n, edge = e}))
                        {

                            // The neighbor must itself be an end, lie in another strip and be
                            // reached over an edge lighter than weightCutoff.
                            if ((ends.Any(x=> x.meshid == nd.neigh.meshid)) && stripdict[nd.neigh.meshid] != stripdict[node.meshid] && nd.edge.weight < weightCutoff)
                            {
                                neighborIndex.Add(nd.neigh.meshid);
                            }
                        }
                        foreach (var n in neighborIndex)
                        {
                            tempSize = stripdict[n].nodes.Count;
                            // Example: a query strip of 2 nodes with max 6 accepts a neighbor
                            // strip of up to 4 nodes.
                            if (querySize + tempSize <= max)
                            {
                                // The merged strip starts as a shallow copy for baseMesh and
                                // settings, then receives fresh node duplicates and edge copies
                                // from the original graph for both strips.
                                MGraph newStrip = new MGraph(stripdict[node.meshid]);
                                newStrip.nodes = new List<MNode>();
                                newStrip.edges = new List<MEdge>();
                                newStrip.nodes.AddRange(stripdict[node.meshid].nodes.Select(x=>oriNodes[x.meshid].Duplicate()));
                                newStrip.edges.AddRange(stripdict[node.meshid].edges.Select(x=> new MEdge(oriEdges[x.meshid])));
                                newStrip.nodes.AddRange(stripdict[n].nodes.Select(x => oriNodes[x.meshid].Duplicate()));
                                newStrip.edges.AddRange(stripdict[n].edges.Select(x => new MEdge(oriEdges[x.meshid])));
                                // Adds the original edge between the two end faces, found in the
                                // original node's edge list.
                                foreach (var e in oriNodes[n].edges)
                                {
                                    if (e.nodes.Any(x=> x.meshid == node.meshid))
                                    {
                                        newStrip.edges.Add(e);
                                    }
                                }
                                newStrip.UpdateNodes();
                                outStrips.Remove(stripdict[node.meshid]);
                                outStrips.Remove(stripdict[n]);
                                outStrips.Add(newStrip);
                                foreach (var nn in newStrip.nodes)
                                {
                                    stripdict[nn.meshid] = newStrip;
                                }
                                // An end of a strip with more than one node gets its second edge
                                // and stops being an end. A single-node strip's node has one edge
                                // after the merge and stays an end; joining strips of 1 and 3
                                // clears only the end in the strip of 3.
                                if (querySize > 1) clearEnds.Add(node.meshid);
                                if (tempSize > 1) clearEnds.Add(n);
                                breakme= true;
                                repeatme = true;
                                break;
                            }
                        }
                    }
                }

                // Ends are removed by face id after the scan, so the list is not changed while it
                // is being iterated.
                ends.RemoveAll(x => clearEnds.Contains(x.meshid));
            }
            List<MGraph> outGraphs = new List<MGraph>();
            // Final rebuild: every strip gets new nodes made from the original nodes, and edge
            // copies whose ends are remapped by face id to those new nodes, so strips do not share
            // node objects.
            foreach (MGraph graph in outStrips)
            {
                MGraph newGraph = new MGraph(graph);
                newGraph.nodes = new List<MNode>();
                newGraph.edges = new List<MEdge>();
                Dictionary<int, MNode> stripNodeDict = new Dictionary<int, MNode>();
                foreach (var node in graph.nodes)
                {
                    var newNode = new MNode(oriNodes[node.meshid]);
                    newGraph.nodes.Add(newNode);
                    stripNodeDict.Add(newNode.meshid, newNode);
                }
                foreach (var edge in graph.edges)
                {
                    var newEdge = new MEdge(oriEdges[edge.meshid]);
                    // KeyNotFoundException here means an edge end lies outside its strip.
                    newEdge.nodes = edge.nodes.Select(x => stripNodeDict[x.meshid]).ToList();
                    newGraph.edges.Add(newEdge);
                }
                newGraph.UpdateNodes();
                outGraphs.Add(newGraph);
            }

            HashSet<int> usedEdges = new HashSet<int>();
            foreach (MGraph g in outGraphs)
            {
                usedEdges.UnionWith(g.edges.Select(x => x.meshid));
            }
            return outGraphs;
        }

        /// <summary>
        /// Do a quick depth first serarch from the root with the lightest edge next as base for the Djikstra mesh creation.
        /// </summary>
        /// <returns></returns>
        public MGraph WeightedDFS()
        {
            // Depth-first tree from root over the shared nodes. A stack of nodes to visit is
            // paired with a stack of the edges that reach them, and both are collected into a
            // shallow copy with empty lists.
            MGraph newGraph = new MGraph(this);
            newGraph.nodes = new List<MNode>();
            newGraph.edges = new List<MEdge>();
            Stack<MNode> toVisit = new Stack<MNode>();
            Stack<MEdge> pendingEdges = new Stack<MEdge>();
            toVisit.Push(root);
            root.parent = root;
            while (toVisit.Count > 0)
            {
                MNode workNode = toVisit.Pop();
                newGraph.nodes.Add(workNode);
                // pendingEdges is pushed together with toVisit, so both stacks stay paired. The root
                // is popped while pendingEdges is still empty, so it takes no edge.
                if (pendingEdges.Count > 0)
                {
                    MEdge nextEdge = pendingEdges.Pop();
                    newGraph.edges.Add(nextEdge);
                }
                List<MEdge> sorted = new List<MEdge>(workNode.edges);
                // Unvisited neighbors are pushed in ascending edge weight, so the last one pushed,
                // across the heaviest edge, is popped first.
                sorted.Sort((x, y) => x.weight.CompareTo(y.weight));
                List<MNode> nodes2push = new List<MNode>();
                List<MEdge> edges2Push = new List<MEdge>();
                foreach (var edge in sorted)
                {
                    MNode n = edge.nodes.Where(x => x != workNode).Single();
                    // A node already waiting on the stack is not pushed again, so it keeps the
                    // edge from its first discovery. Both Contains calls scan linearly.
                    if (!newGraph.nodes.Contains(n) && !toVisit.Contains(n))
                    {
                        nodes2push.Add(n); edges2Push.Add(edge);
                    }
                }
                for (int i = 0; i < nodes2push.Count; i++)
                {
                    nodes2push[i].parent = workNode;
                    toVisit.Push(nodes2push[i]);
                    pendingEdges.Push(edges2Push[i]);
                }
            }
            // UpdateNodes rewrites the shared nodes' adjacency to the tree edges.
            newGraph.UpdateNodes();
            return newGraph;
        }

        /// <summary>
        /// Calls MNode.SetNodeContour with baseMesh on every node; the contour-based overlap splits
        /// below read node.contour.
        /// </summary>
        public void SetNodeContours()
        {
            foreach (var node in nodes)
            {
                node.SetNodeContour(baseMesh);
            }
        }


        /// <summary>
        /// Compares the root paths of both nodes. The longer path is walked from its start until it
        /// meets a node on the other path, their lowest common ancestor, and the edge just below
        /// that node is returned; parents must be current.
        /// </summary>
        public MEdge FindEdgeToEarliestAncestor(MNode node1, MNode node2)
        {
            MGraph path1 = this.FollowParent2Root(node1);
            MGraph path2 = this.FollowParent2Root(node2);
            // Example: path1 is a, b, c, r and path2 is d, c, r. path1 is longer, c is met at j =
            // 2, and edges[1], from b to c, is returned.
            if (path1.nodes.Count >= path2.nodes.Count)
            {
                for (int j = 0; j < path1.nodes.Count; j++)
                {
                    if (path2.nodeDict.ContainsKey(path1.nodes[j].meshid))
                    {

                        // With equal lengths, two distinct nodes cannot lie on each other's path.
                        // On a longer path the start is deeper than the other node, so the first
                        // match has j of at least 1.
                        return path1.edges[j - 1];
                    }
                }
            }
            else
            {
                for (int j = 0; j < path2.nodes.Count; j++)
                {
                    if (path1.nodeDict.ContainsKey(path2.nodes[j].meshid))
                    {
                        return path2.edges[j - 1];
                    }
                }
            }
            // Returns null when the paths share no node, as for nodes in different trees.
            return null;
        }

        /// <summary>
        /// splits the graph at edges until the contours of its nodes no longer overlap
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="splitEdges"></param>
        /// <returns></returns>
        public List<MGraph> SplitOverlapsinFlatMeshGraph(Plane plane, out List<int> splitEdges)
        {
            // Splits a flattened tree until its faces stop overlapping. Each graph is rooted at a
            // middle node, and face pairs that are neither neighbors nor share a neighbor are
            // tested for contour overlap. The first overlap cuts the edge below their common
            // ancestor, and both pieces are retested next round.
            List<int> cutEdges = new List<int>();
            splitEdges = new List<int>();
            List<MGraph> unoverlaped = new List<MGraph>();
            List<MGraph> listMgraphs = new List<MGraph> { this };
            List<MGraph> nextTest = new List<MGraph>();
            // Pair flags are indexed by face id across all rounds, so face ids must be below the
            // base mesh face count; memory grows with the square of that count.
            bool[,] tested = new bool[baseMesh.Faces.Count, baseMesh.Faces.Count];
            while (true)
            {
                foreach (MGraph grph in listMgraphs)
                {
                    bool gotOne = false;
                    grph.UpdateNodes();

                    // The root becomes a node of the last MiddleTreeNodes layer and parents are
                    // rebuilt, which FindEdgeToEarliestAncestor needs. First throws on a graph
                    // without nodes.
                    MNode middle = grph.MiddleTreeNodes().First();
                    grph.root = middle;
                    grph.UpdateAllParents();
                    foreach (var node in grph.nodes)
                    {
                        foreach (var node2 in grph.nodes)
                        {
                            bool doNotTest = false;
                            // Faces that share a neighbor are skipped, as are direct neighbors in
                            // the condition below.
                            foreach (MNode nb in node.neighbors)
                            {
                                if (node2.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            foreach (MNode nb in node2.neighbors)
                            {
                                if (node.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            // Overlap needs more than one curve intersection event at zero
                            // tolerance, so a single touching point does not count.
                            if (node != node2 &&
                                !tested[node.meshid, node2.meshid] && //not already tested
                                !node.neighbors.Contains(node2) &&  //not neighbor at all
                                !doNotTest &&   // also not next neighbor
                                Intersection.CurveCurve(node.contour, node2.contour, 0, 0).Count > 1 //contours intersect
                                ) //deal with exactly touching faces
                            {
                                Curve[] nodeSegments = node.contour.DuplicateSegments();
                                Point3d[] node1Pt = nodeSegments.Select(x => x.PointAtStart).ToArray();
                                Point3d[] node2Pt = node2.contour.DuplicateSegments().Select(x => x.PointAtStart).ToArray();
                                bool sharedCorner = false;
                                // Corner points are segment start points compared by exact
                                // equality; a shared corner leads to the area test below.
                                for (int i = 0; i < node1Pt.Length; i++)
                                {
                                    if (node2Pt.Any(x => x == node1Pt[i]))
                                    {
                                        sharedCorner = true;
                                    }
                                }
                                if (sharedCorner) //deal in cases tha actually only an edge is shared bewteen two faces,
                                { // which also overlap completely on, but are not adjacent on the base mesh.
                                    // The boolean intersection uses the active document's absolute
                                    // tolerance, so a Rhino document must be open. An intersection
                                    // area above the summed face areas divided by 1000000000
                                    // counts as overlap; no intersection curves counts as touching
                                    // only.
                                    Curve[] intersect = Curve.CreateBooleanIntersection(node.contour, node2.contour, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                    double n1Area = AreaMassProperties.Compute(node.contour).Area;
                                    double n2Area = AreaMassProperties.Compute(node2.contour).Area;
                                    if (intersect.Length > 0)
                                    {
                                        double collectiveArea = 0;
                                        for (int i = 0; i < intersect.Length; i++)
                                        {
                                            collectiveArea += AreaMassProperties.Compute(intersect[i]).Area;
                                        }
                                        if (collectiveArea > (n1Area + n2Area) / 1000000000)
                                        {
                                            sharedCorner = false;
                                        }
                                    }
                                    else
                                    {
                                        sharedCorner = true;
                                    }
                                }

                                if (!sharedCorner)
                                {
                                    foreach (MNode n1Nb in node.neighbors)
                                    {

                                    }
                                    // The cut edge lies below the common ancestor on the deeper
                                    // face's path, so the two faces end up in different pieces.
                                    MEdge cutEdge = grph.FindEdgeToEarliestAncestor(node, node2);
                                    List<MGraph> choppedUp = grph.SplitTreeAtEdge(cutEdge);
                                    cutEdges.Add(cutEdge.meshid);
                                    nextTest.AddRange(choppedUp);
                                    gotOne = true;
                                    break;

                                }

                            }
                            // Flags are set only for pairs that did not trigger a cut. The break
                            // above skips them for an overlapping pair, so that pair is tested
                            // again if it ends up in one piece.
                            tested[node.meshid, node2.meshid] = true;
                            tested[node2.meshid, node.meshid] = true;
                        }
                        if (gotOne) break;
                    }
                    if (!gotOne) unoverlaped.Add(grph);
                }
                if (nextTest.Count == 0) break;
                listMgraphs = new List<MGraph>(nextTest);
                nextTest = new List<MGraph>();
            }
            splitEdges = new List<int>(cutEdges);
            return unoverlaped;
        }
        /// <summary>
        /// parallel version of SplitOverlapsinFlatMeshGraph, testing the graphs of each round in parallel.
        /// </summary>
        /// <param name="plane"></param>
        /// <param name="splitEdges"></param>
        /// <returns></returns>
        public List<MGraph> SplitOverlapsinFlatMeshGraph_Para(Plane plane, out List<int> splitEdges)
        {
            // The tests are those of SplitOverlapsinFlatMeshGraph. The order of returned pieces
            // and cut edges can vary between runs, because tasks finish in any order.
            List<int> cutEdges = new List<int>();
            splitEdges = new List<int>();
            List<MGraph> unoverlaped = new List<MGraph>();
            List<MGraph> listMgraphs = new List<MGraph> { this };
            List<MGraph> nextTest = new List<MGraph>();
            bool[,] tested = new bool[baseMesh.Faces.Count, baseMesh.Faces.Count];
            // Guards cutEdges, nextTest and unoverlaped, which several tasks append to.
            object resultLock = new object();
            while (true)
            {
                    // Each graph of the round is a separate task, and the tested array is shared
                    // by all tasks.
                    Parallel.ForEach(listMgraphs, grph  =>{
                    bool gotOne = false;
                    grph.UpdateNodes();

                    MNode middle = grph.MiddleTreeNodes().First();
                    grph.root = middle;
                    grph.UpdateAllParents();
                    foreach (var node in grph.nodes)
                    {
                        foreach (var node2 in grph.nodes)
                        {
                            bool doNotTest = false;
                            foreach (MNode nb in node.neighbors)
                            {
                                if (node2.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            foreach (MNode nb in node2.neighbors)
                            {
                                if (node.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            if (node != node2 &&
                                !tested[node.meshid, node2.meshid] && //not already tested
                                !node.neighbors.Contains(node2) &&  //not neighbor at all
                                !doNotTest &&   // also not next neighbor
                                Intersection.CurveCurve(node.contour, node2.contour, 0, 0).Count > 1 //contours intersect
                                ) //deal with exactly touching faces
                            {
                                Curve[] nodeSegments = node.contour.DuplicateSegments();
                                Point3d[] node1Pt = nodeSegments.Select(x => x.PointAtStart).ToArray();
                                Point3d[] node2Pt = node2.contour.DuplicateSegments().Select(x => x.PointAtStart).ToArray();
                                bool sharedCorner = false;
                                for (int i = 0; i < node1Pt.Length; i++)
                                {
                                    if (node2Pt.Any(x => x == node1Pt[i]))
                                    {
                                        sharedCorner = true;
                                    }
                                }
                                if (sharedCorner) //deal in cases tha actually only an edge is shared bewteen two faces,
                                { // which also overlap completely on, but are not adjacent on the base mesh.
                                    Curve[] intersect = Curve.CreateBooleanIntersection(node.contour, node2.contour, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
                                    double n1Area = AreaMassProperties.Compute(node.contour).Area;
                                    double n2Area = AreaMassProperties.Compute(node2.contour).Area;
                                    if (intersect.Length > 0)
                                    {
                                        double collectiveArea = 0;
                                        for (int i = 0; i < intersect.Length; i++)
                                        {
                                            collectiveArea += AreaMassProperties.Compute(intersect[i]).Area;
                                        }
                                        if (collectiveArea > (n1Area + n2Area) / 1000000000)
                                        {
                                            sharedCorner = false;
                                        }
                                    }
                                    else
                                    {
                                        sharedCorner = true;
                                    }
                                }

                                if (!sharedCorner)
                                {
                                    foreach (MNode n1Nb in node.neighbors)
                                    {

                                    }
                                    MEdge cutEdge = grph.FindEdgeToEarliestAncestor(node, node2);
                                    List<MGraph> choppedUp = grph.SplitTreeAtEdge(cutEdge);
                                    lock (resultLock)
                                    {
                                        cutEdges.Add(cutEdge.meshid);
                                        nextTest.AddRange(choppedUp);
                                    }
                                    gotOne = true;
                                    break;

                                }

                            }
                        tested[node.meshid, node2.meshid] = true;
                        tested[node2.meshid, node.meshid] = true;
                        }
                        if (gotOne) break;
                    }
                    if (!gotOne)
                    {
                        lock (resultLock)
                        {
                            unoverlaped.Add(grph);
                        }
                    }
                    });
                    if (nextTest.Count == 0) break;
                    listMgraphs = new List<MGraph>(nextTest);
                    nextTest = new List<MGraph>();
            }
            splitEdges = new List<int>(cutEdges);
            return unoverlaped;
        }

        /// <summary>
        /// Same rounds as SplitOverlapsinFlatMeshGraph, but overlap is decided by
        /// MNode.FaceCollision with plane instead of contour intersection and area tests. Cut edge
        /// ids are reported through splitEdges.
        /// </summary>
        public List<MGraph> SplitOverlapsinFlatMeshGraph_Segment(Plane plane, out List<int> splitEdges)
        {
            List<int> cutEdges = new List<int>();
            splitEdges = new List<int>();
            List<MGraph> unoverlaped = new List<MGraph>();
            List<MGraph> listMgraphs = new List<MGraph> { this };
            List<MGraph> nextTest = new List<MGraph>();
            bool[,] tested = new bool[baseMesh.Faces.Count, baseMesh.Faces.Count];
            while (true)
            {
                foreach (MGraph grph in listMgraphs)
                {
                    bool gotOne = false;
                    grph.UpdateNodes();

                    MNode middle = grph.MiddleTreeNodes().First();
                    grph.root = middle;
                    grph.UpdateAllParents();
                    foreach (var node in grph.nodes)
                    {
                        foreach (var node2 in grph.nodes)
                        {
                            bool doNotTest = false;
                            foreach (MNode nb in node.neighbors)
                            {
                                if (node2.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            foreach (MNode nb in node2.neighbors)
                            {
                                if (node.neighbors.Contains(nb))
                                {
                                    doNotTest = true;
                                }
                            }
                            // As above, flags are not set for a pair that caused a cut.
                            if (node != node2 &&
                                !tested[node.meshid, node2.meshid] && //not already tested
                                !node.neighbors.Contains(node2) &&  //not neighbor at all
                                !doNotTest &&   // also not next neighbor
                                node.FaceCollision(node2, plane)
                                ) //deal with exactly touching faces
                            {
                                MEdge cutEdge = grph.FindEdgeToEarliestAncestor(node, node2);
                                List<MGraph> choppedUp = grph.SplitTreeAtEdge(cutEdge);
                                cutEdges.Add(cutEdge.meshid);
                                nextTest.AddRange(choppedUp);
                                gotOne = true;
                                break;

                            }
                            tested[node.meshid, node2.meshid] = true;
                            tested[node2.meshid, node.meshid] = true;
                        }
                        if (gotOne) break;
                    }
                    if (!gotOne) unoverlaped.Add(grph);
                }
                if (nextTest.Count == 0) break;
                listMgraphs = new List<MGraph>(nextTest);
                nextTest = new List<MGraph>();
            }
            splitEdges = new List<int>(cutEdges);
            return unoverlaped;
        }

        /// <summary>
        /// Rounds without the shared-neighbor exclusion or the corner area test: any non-adjacent
        /// pair whose contours meet at more than one point causes a cut.
        /// </summary>
        public List<MGraph> SplitOverlapsinFlatMeshGraphNonParallel(Plane plane)
        {
            List<MGraph> unoverlaped = new List<MGraph>();
            List<MGraph> listMgraphs = new List<MGraph> { this };
            List<MGraph> nextTest = new List<MGraph>();
            bool[,] tested = new bool[baseMesh.Faces.Count, baseMesh.Faces.Count];
            while (true)
            {
                foreach (MGraph grph in listMgraphs)
                {
                    bool gotOne = false;
                    grph.UpdateNodes();

                    MNode middle = grph.MiddleTreeNodes().First();
                    grph.root = middle;
                    grph.UpdateAllParents();
                    foreach (var node in grph.nodes)
                    {
                        foreach (var node2 in grph.nodes)
                        {
                            if (node != node2 &&
                                !tested[node.meshid, node2.meshid] && //not already tested
                                !node.neighbors.Contains(node2) &&  //not neighbor at all
                                Intersection.CurveCurve(node.contour, node2.contour, 0, 0).Count > 1 //contours intersect
                                ) //this is where the magic happens
                            {
                                // Here flags are set only for a pair that causes a cut, so that
                                // pair is not tried again in later rounds, while pairs that do not
                                // overlap are tested again each round.
                                tested[node.meshid, node2.meshid] = true;
                                tested[node2.meshid, node.meshid] = true;
                                MEdge cutEdge = grph.FindEdgeToEarliestAncestor(node, node2);                                
                                List<MGraph> choppedUp = grph.SplitTreeAtEdge(cutEdge);
                                nextTest.AddRange(choppedUp);
                                gotOne = true;
                                break;
                            }
 
                        }
                        if (gotOne) break;
                    }
                    if(!gotOne) unoverlaped.Add(grph);
                }
                if (nextTest.Count == 0) break;
                listMgraphs = new List<MGraph>(nextTest);
                nextTest = new List<MGraph>();
            }
            return unoverlaped;
        }

        /// <summary>
        /// Same as SplitOverlapsinFlatMeshGraphNonParallel, but with MNode.FaceCollision against
        /// plane as the overlap test.
        /// </summary>
        public List<MGraph> SplitOverlapsFlat(Plane plane)
        {
            List<MGraph> unoverlaped = new List<MGraph>();
            List<MGraph> listMgraphs = new List<MGraph> { this };
            List<MGraph> nextTest = new List<MGraph>();
            bool[,] tested = new bool[baseMesh.Faces.Count, baseMesh.Faces.Count];
            while(true)
            {
                foreach(MGraph grph in listMgraphs)
                {
                    bool gotOne = false;
                    grph.UpdateNodes();
                    
                    MNode middle = grph.MiddleTreeNodes().First();
                    grph.root = middle;
                    grph.UpdateAllParents();
                    foreach (var node in grph.nodes)
                    {
                        foreach(var node2 in grph.nodes)
                        {
                            if(node != node2 && 
                                !tested[node.meshid, node2.meshid] && //not already tested
                                !node.neighbors.Contains(node2) &&  //not neighbor at all
                                node.FaceCollision(node2, plane) //this is where the magic happens
                                )
                            {
                                tested[node.meshid, node2.meshid] = true;
                                tested[node2.meshid, node.meshid] = true;
                                MEdge cutEdge = grph.FindEdgeToEarliestAncestor(node, node2);
                                List<MGraph> choppedUp = grph.SplitTreeAtEdge(cutEdge);
                                nextTest.AddRange(choppedUp);
                                gotOne = true;
                                break;
                            }
                        }
                        if (gotOne) break;
                    }
                    if (!gotOne) unoverlaped.Add(grph);
                }
                if (nextTest.Count == 0) break;
                listMgraphs = new List<MGraph>(nextTest);
                nextTest = new List<MGraph>();
            }
            return unoverlaped;
        }
        #endregion

        #region Node pair markings
        /// <summary>
        /// Splits a tree so that the ids of each pair land in different pieces. Every listed face
        /// seeds a region, regions grow ring by ring until they cover the tree, then touching
        /// regions merge while they carry no ids of a common pair.
        /// </summary>
        public IEnumerable<MGraph> SplitWithNodePairs(List<List<int>> nodePairIds)
        {
            if (!this.IsTree())
            {
                throw new Exception("The graph needs to be a tree!");
            }
            else
            {
                Dictionary<int, HashSet<MNode>> allMarks = new Dictionary<int, HashSet<MNode>>();
                Dictionary<int, HashSet<MNode>> nextNodesEvery = new Dictionary<int, HashSet<MNode>>();
                HashSet<MNode> usedNodes = new HashSet<MNode>();
                Dictionary<MNode, int> cachedMarks = new Dictionary<MNode, int>();
                Dictionary<int, HashSet<int>> matchingPair = new Dictionary<int, HashSet<int>>();
                foreach (var pair in nodePairIds)
                {
                    foreach (var id in pair)
                    {
                        MNode node;
                        if (nodeDict.TryGetValue(id, out node))
                        {
                            // Ids missing from nodeDict are ignored. An id listed in two pairs
                            // seeds one region, with the pair from its first listing.
                            if (usedNodes.Add(node))
                            {
                                allMarks.Add(id, new HashSet<MNode> { node });
                                nextNodesEvery.Add(id, new HashSet<MNode> { node });
                                cachedMarks.Add(node, id);
                                matchingPair.Add(id, new HashSet<int>(pair));
                            }
                        }
                    }
                }
                // Each pass claims one ring per region. Within a pass, a face bordering two
                // regions goes to the region met first in dictionary order.
                while (usedNodes.Count() < this.nodes.Count)
                {
                    Dictionary<int, HashSet<MNode>> tempNextNode = new Dictionary<int, HashSet<MNode>>();
                    foreach (var frontier in nextNodesEvery)
                    {
                        HashSet<MNode> innerNextNodes = new HashSet<MNode>();
                        foreach (var n in frontier.Value)
                        {
                            foreach (var m in n.neighbors)
                            {
                                if (!usedNodes.Contains(m))
                                {
                                    allMarks[frontier.Key].Add(m);
                                    cachedMarks.Add(m, frontier.Key);
                                    usedNodes.Add(m);
                                    innerNextNodes.Add(m);
                                }
                            }
                        }
                        tempNextNode[frontier.Key] = new HashSet<MNode>(innerNextNodes);
                    }
                    nextNodesEvery = tempNextNode;

                }
                // Merge phase: one merge per pass, then the scan restarts, until no two touching
                // regions can merge.
                while (true)
                {
                    int mergedId = -1;
                    foreach (int k in allMarks.Keys)
                    {
                        foreach (MNode o in allMarks[k])
                        {
                            foreach (var m in o.neighbors)
                            {
                                // Regions merge when their pair sets share no id. With pairs {1,2}
                                // and {3,4}, region 1 may absorb region 3 and get the set
                                // {1,2,3,4}, after which neither region 2 nor region 4 can join
                                // it.
                                if (cachedMarks[m] != k && matchingPair[k].Intersect(matchingPair[cachedMarks[m]]).Count() == 0)
                                {
                                    int otherMark = cachedMarks[m];
                                    allMarks[k].UnionWith(allMarks[otherMark]);
                                    matchingPair[k].UnionWith(matchingPair[otherMark]);
                                    // Faces of the absorbed region are relabeled, so cachedMarks
                                    // stays the region lookup for later passes.
                                    foreach (MNode p in allMarks[otherMark])
                                    {
                                        cachedMarks[p] = k;
                                    }
                                    mergedId = otherMark;
                                    break;
                                }
                            }

                            if (mergedId >= 0) break;

                        }
                        if (mergedId >= 0) break;
                    }
                    if (mergedId >= 0)
                    {
                        allMarks.Remove(mergedId);
                    }
                    else
                    {
                        break;
                    }
                }
                List<MGraph> outList = new List<MGraph>();
                foreach (var piece in allMarks)
                {
                    HashSet<MEdge> edges2Add = new HashSet<MEdge>();
                    MGraph outPiece;
                    foreach (var node in piece.Value)
                    {
                        // Relies on node.edges[i] and node.neighbors[i] describing the same link,
                        // as UpdateNodes leaves them; only links with both faces in the piece are
                        // kept.
                        for (int i = 0; i < node.edges.Count; i++)
                        {
                            if (piece.Value.Contains(node.neighbors[i]))
                            {
                                edges2Add.Add(node.edges[i]);
                            }
                        }
                    }
                    {
                        // Pieces share node and edge objects with this graph, and UpdateNodes
                        // rewrites those nodes' adjacency to the piece's edges. root is the first
                        // element of a HashSet, which has no defined order.
                        outPiece = new MGraph()
                        {
                            baseMesh = this.baseMesh,
                            nodes = new List<MNode>(piece.Value),
                            nodeDict = piece.Value.ToDictionary(x => x.meshid),
                            edges = new List<MEdge>(edges2Add),
                            edgeDict = edges2Add.ToDictionary(x => x.meshid),
                            OriGraph = this.OriGraph,
                            root = piece.Value.First()
                        };
                        outPiece.UpdateNodes();
                        outList.Add(outPiece);
                    }
                }
                return outList;
            }
        }

        #endregion

        #region OrangePeel structure methods
        /// <summary>
        /// Assigns contours from another mesh whose face i corresponds to the node face
        /// corespondence[i]. Each face's edge lines are joined into one contour and also kept as
        /// separate flap curves.
        /// </summary>
        public void AddContoursFromOtherMesh(Mesh mesh, List<int> corespondence)
        {
            //corespondence contains the index of the MGraph respective to the mesh;
            //in other words the i-th contour is the nodes[coresponpendence.Index[i] contour, because it is essentially the same face.
            Dictionary<int, int> dictionary = corespondence.Zip(Enumerable.Range(0, corespondence.Count), (c, r) => new { coresp = c, index = r }).ToDictionary(x => x.coresp, x => x.index);
            List<Curve> contours = new List<Curve>();
            List<List<Curve>> flaps = new List<List<Curve>>();
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                List<Line> inLines = mesh.TopologyEdges.GetEdgesForFace(i).Select(x => mesh.TopologyEdges.EdgeLine(x)).ToList();
                // Single throws unless the edge lines join into exactly one curve.
                Curve contour = Curve.JoinCurves(inLines.Select(x => x.ToNurbsCurve())).Single();
                contours.Add(contour);
                flaps.Add(inLines.Select(x => x.ToNurbsCurve() as Curve).ToList());
            }
            foreach (var node in nodes)
            {
                // A node whose face id is not in corespondence raises KeyNotFoundException.
                // nodeLines is a new list over the same curve objects as flaps.
                node.contour = contours[dictionary[node.meshid]];
                node.flaps = flaps[dictionary[node.meshid]];
                node.nodeLines = new List<Curve>(node.flaps);
            }
        }

        /// <summary>
        /// Builds a new graph from the faces of otherMesh that match this graph's nodes, carrying
        /// over each node's inNode content, face id and tMeshOrigId.
        /// </summary>
        public MGraph MakeMeshGraphFromFlatGraphPiece(Mesh otherMesh, List<int> corespondence, List<List<Curve>> inNodeContent)
        {
            Mesh newMesh = new Mesh();
            List<List<Curve>> inNodes = new List<List<Curve>>();
            List<int> ids = new List<int>();
            List<int> orignalIds = new List<int>();
            //go from one mesh to another
            for (int i = 0; i < this.nodes.Count; i++)
            {
                // The face index in otherMesh is the position of the node's face id in
                // corespondence, and inNodeContent is indexed the same way.
                int index = corespondence.IndexOf(this.nodes[i].meshid);
                MeshTools.TransferFace(otherMesh, newMesh, index);
                inNodes.Add(inNodeContent[index]);
                ids.Add(this.nodes[i].meshid);
                orignalIds.Add(this.nodes[i].tMeshOrigId);
            }
            // An angle tolerance of pi welds coincident vertices whatever the normal angle, and
            // Compact removes unused vertices, so transferred faces that meet at shared points
            // become connected.
            newMesh.Weld(Math.PI);
            newMesh.Compact();
            MGraph newMGraph = new MGraph(newMesh);
            // Values are assigned by position: face i of the new graph receives the data of this
            // graph's i-th node, which assumes faces keep their transfer order.
            for (int i = 0; i < newMGraph.nodes.Count; i++)
            {
                newMGraph.nodes[i].inNode = inNodes[i];
                newMGraph.nodes[i].origMeshid = ids[i];
                newMGraph.nodes[i].tMeshOrigId = orignalIds[i];
            }


            return newMGraph;
        }

        /// <summary>
        /// setting the heighs via diminishing linear steps via multiplction with a defined factor
        /// </summary>
        /// <param name="minHeight"></param>
        /// <param name="maxHeight"></param>
        /// <param name="multiplicator"></param>
        public void SetHeights(double minHeight, double maxHeight, double multiplicator = 0.5)
        {
            // Breadth-first rings from root. The root gets maxHeight, nodes with one edge get
            // minHeight, and the others get minHeight plus a span that shrinks by multiplicator
            // each ring.
            List<MNode> currentRing = new List<MNode> { this.root };
            List<MNode> processedNodes = new List<MNode>();
            root.height = maxHeight;
            List<MNode> nextRing = new List<MNode>();
            double interval = maxHeight - minHeight;
            while (true)
            {
                // Heights shrink toward minHeight ring by ring. With min 1, max 5 and multiplier
                // 0.5, the root keeps 5, the next ring gets 2, the one after 1.5 and the tips 1.
                interval *= multiplicator;
                foreach (MNode node in currentRing)
                {
                    processedNodes.Add(node);
                    if (node == root)
                    {
                        node.height = maxHeight;
                    }
                    else if (node.edges.Count == 1)
                    {
                        node.height = minHeight;
                    }
                    else
                    {
                        node.height = interval + minHeight;
                    }



                    // An edge gets its height when its second end is processed, so each tree edge
                    // is set once.
                    foreach (MEdge e in node.edges)
                    {
                        MNode node2 = e.nodes.Where(x => x != node).Single();
                        if (processedNodes.Contains(node2))
                        {
                            // Mean of both end heights divided by the cosine of half the edge
                            // angle. Heights 5 and 2 give 3.5 at angle 0 and about 4.95 at an
                            // angle of pi/2.
                            e.height = ((node.height + node2.height) / 2) / Math.Cos(e.angle / 2);
                        }
                        else
                        {
                            nextRing.Add(node2);
                        }
                    }
                }
                // Ends when a ring finds no unprocessed neighbor.
                if (nextRing.Count == 0) break;
                currentRing = new List<MNode>(nextRing);
                nextRing = new List<MNode>();
            }
        }

        /// <summary>
        /// Returning a mesh representing the periphere of a faces, which is then ready to welded to make a new mesh
        /// </summary>
        /// <returns></returns>
        public Mesh BuildCreases()
        {
            // Replaces each node's face by a fan around its center, lifted by node.height along
            // the face normal. Sides on graph edges get an extra apex at the edge midpoint, lifted
            // by the edge height, so the fan folds along a crease.
            Mesh substMesh = baseMesh.DuplicateMesh();
            Mesh fanMesh = new Mesh();
            List<int> replacedFaces = new List<int>();
            foreach (MNode node in nodes)
            {
                Mesh newMsh = new Mesh();
                // topologyEdgesIndices holds all edges of the face; topologyEdges holds only those
                // in the graph, which get the raised midpoint.
                List<int> topologyEdgesIndices = baseMesh.TopologyEdges.GetEdgesForFace(node.meshid).ToList();
                List<int> topologyEdges = node.edges.Select(x => x.meshid).ToList();
                Point3d centerPoint = baseMesh.Faces.GetFaceCenter(node.meshid);
                Vector3d faceNormal = new Vector3d(baseMesh.FaceNormals[node.meshid]);
                faceNormal.Unitize();
                centerPoint.Transform(Transform.Translation(faceNormal * node.height));
                foreach (int i in topologyEdgesIndices)
                {
                    Line eL = baseMesh.TopologyEdges.EdgeLine(i);
                    if (topologyEdges.Contains(i))
                    {
                        // Graph edges are interior, so there are two connected face normals to
                        // average; the mean is unitized before scaling.
                        List<Vector3d> connectedFaceNormals = baseMesh.TopologyEdges.GetConnectedFaces(i).Select(x => new Vector3d(baseMesh.FaceNormals[x])).ToList();
                        Vector3d avgNormal = (connectedFaceNormals[0] + connectedFaceNormals[1]) / 2;
                        avgNormal.Unitize();
                        Point3d edgeCenterPoint = eL.PointAt(0.5);
                        double height = node.edges.Where(x => x.meshid == i).Single().height;
                        edgeCenterPoint.Transform(Transform.Translation(avgNormal * height));
                        Mesh oMesh = new Mesh();
                        oMesh.Vertices.Add(centerPoint);
                        oMesh.Vertices.Add(edgeCenterPoint);
                        oMesh.Vertices.Add(eL.From);
                        oMesh.Vertices.Add(eL.To);
                        // Two triangles share the center and the lifted midpoint, and each reaches
                        // one edge end.
                        oMesh.Faces.AddFace(new MeshFace(0, 1, 2));
                        oMesh.Faces.AddFace(new MeshFace(0, 1, 3));
                        newMsh.Append(oMesh);
                    }
                    else
                    {
                        Mesh oMesh = new Mesh();
                        oMesh.Vertices.Add(centerPoint);
                        oMesh.Vertices.Add(eL.From);
                        oMesh.Vertices.Add(eL.To);
                        oMesh.Faces.AddFace(new MeshFace(0, 1, 2));
                        newMsh.Append(oMesh);
                    }
                }
                replacedFaces.Add(node.meshid);
                fanMesh.Append(newMsh);
            }
            // Faces are deleted only after all lookups, which read baseMesh, so face ids stay
            // valid. The fans are then appended and welded with an angle tolerance of pi.
            substMesh.Faces.DeleteFaces (replacedFaces);
            substMesh.Append(fanMesh);
            substMesh.Weld(Math.PI);
            // UnifyNormals aligns face orientation across the welded result, and Compact drops
            // unused vertices.
            substMesh.UnifyNormals();
            substMesh.Compact();
            return substMesh;
        }

        /// <summary>
        /// Strut lines per face in a branch numbered by face id: one from the face center to the
        /// lifted center, and one from each graph edge's lifted midpoint to that center, with
        /// offset added to every height.
        /// </summary>
        public GH_Structure<GH_Line> BuildStructure(double offset = 0)
        {
            GH_Structure<GH_Line> nestedLines = new GH_Structure<GH_Line>();
            foreach (MNode node in nodes)
            {
                List<GH_Line> branches = new List<GH_Line>();
                Point3d centerPoint = baseMesh.Faces.GetFaceCenter(node.meshid);
                Point3d intitialP = new Point3d(centerPoint);
                Vector3d faceNormal = new Vector3d(baseMesh.FaceNormals[node.meshid]);
                faceNormal.Unitize();

                centerPoint.Transform(Transform.Translation(faceNormal * (node.height + offset)));
                GH_Line startLine = new GH_Line(new Line(intitialP, centerPoint));
                branches.Add(startLine);
                foreach (var e in node.edges)
                {
                    List<Vector3d> connectedFaceNormals = baseMesh.TopologyEdges.GetConnectedFaces(e.meshid).Select(x => new Vector3d(baseMesh.FaceNormals[x])).ToList();
                    Vector3d avgNormal = (connectedFaceNormals[0] + connectedFaceNormals[1]) / 2;
                    avgNormal.Unitize();
                    Point3d edgeCenterPoint = baseMesh.TopologyEdges.EdgeLine(e.meshid).PointAt(.5);
                    edgeCenterPoint.Transform(Transform.Translation(avgNormal * (e.height + offset)));
                    branches.Add(new GH_Line(new Line(edgeCenterPoint, centerPoint)));
                }

                nestedLines.AppendRange(branches, new GH_Path(node.meshid));

            }
            return nestedLines;

        }

        /// <summary>
        /// checks if the origianl (input) mesh and the calculated structure mesh are of same topology.
        /// </summary>
        /// <param name="otherGraph"></param>
        /// <returns></returns>
        public bool IsIdenticalTo(MGraph otherGraph)
        {
            //cheapest first, then more specific
            if(this.baseMesh.Faces.Count != otherGraph.baseMesh.Faces.Count)
            {
                return false;
            }

            if(this.baseMesh.TopologyEdges.Count != otherGraph.baseMesh.TopologyEdges.Count)
            {
                return false;
            }

            if((this.nodes.Count != otherGraph.nodes.Count) || (this.edges.Count != otherGraph.edges.Count))
            {
                return false;
            }

            // Edges are matched with List.Contains through MEdge's equality; nodes are compared
            // only by count.
            foreach(var edge in this.edges)
            {
                if (!otherGraph.edges.Contains(edge))
                {
                    return false;
                }
            }


            return true;
        }


        /// <summary>
        /// returns a graphlist with only uniqe (topologicaly) MGrahs in it from an input of many MGraphs
        /// </summary>
        /// <param name="graphList"></param>
        /// <returns></returns>
        public static List<MGraph> CullDuplicateGraphs(List<MGraph> graphList)
        {
            // Removes topologically identical graphs from graphList in place and returns the same
            // list.
            List<int> graphIndices2Delete = new List<int>();
            bool[,] tested = new bool[graphList.Count, graphList.Count];
            for (int o = 0; o < graphList.Count; o++)
            {
                for (int p = 0; p < graphList.Count; p++)
                {
                    if (o == p) continue;
                    // Both flags are always set together, so each unordered pair is compared once,
                    // from the lower index. The higher index of an identical pair is marked, so
                    // the first of a group is kept.
                    if (!tested[o, p] || !tested[p, o])
                    {
                        tested[o, p] = true;
                        tested[p, o] = true;
                        if (graphList[o].IsIdenticalTo(graphList[p]))
                        {
                            graphIndices2Delete.Add(p);
                        }
                    }
                }
            }
            // Distinct drops repeated marks, and descending order keeps lower indices valid during
            // RemoveAt.
            foreach (int i in graphIndices2Delete.Distinct().OrderByDescending(x => x))
            {
                graphList.RemoveAt(i);
            }
            return graphList;
        }

        /// <summary>
        /// True if a node with four or more points cannot be fitted by a plane, or deviates from
        /// its fit by more than 0.00001 model units. Returns false at once when the graph's mesh
        /// has no quads.
        /// </summary>
        public bool ContainsNonFlatQuads()
        {
            if (ToMesh().Faces.QuadCount < 1) return false;
            foreach (var node in nodes)
            {
                List<Point3d> quadFace = node.GetPoints4Node(baseMesh);
                if (quadFace.Count > 3)
                {
                    double dev = 0;
                    Plane planeTemp;
                    if (Plane.FitPlaneToPoints(quadFace, out planeTemp, out dev) != PlaneFitResult.Success)
                    {
                        return true;
                    }
                    if (dev > 0.00001)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public int[] CenterOfMass()
        {
            Point3d meassumentCenter = new Point3d(0, 0, 0);
            double cumulativeA = 0;
            List<double> plaFaceAreas = new List<double>();
            List<Point3d> growpOfCogs = new List<Point3d>();
            foreach (var node in nodes)
            {
                List<Point3d> quadFace = node.GetPoints4Node(baseMesh);
                plaFaceAreas.Add(MeshTools.TriQuadArea(quadFace));
                growpOfCogs.Add(baseMesh.Faces.GetFaceCenter(node.meshid));
            }
            cumulativeA = plaFaceAreas.Sum();
            for (int i = 0; i < growpOfCogs.Count; i++)
            {
                // Area-weighted mean of the face centers. With areas 1 and 3 and centers at x 0
                // and 4, the result lies at x 3.
                meassumentCenter += growpOfCogs[i] * plaFaceAreas[i] / cumulativeA;
            }

            double[] distances = new double[growpOfCogs.Count];
            int[] keys = nodes.Select(x => x.meshid).ToArray();

            for (int i = 0; i < growpOfCogs.Count; i++)
            {
                distances[i] = meassumentCenter.DistanceTo(growpOfCogs[i]);
            }
            // Sorts face ids by distance to that center, nearest first. The result holds face ids,
            // not node positions.
            Array.Sort(distances, keys);
            //we can still divide all faces into increasingly large "rings"; however that would take a significant amount of time;
            //as the order of all faces is not known without excessive ammounts of geometry checking.
            return keys;
        }

        /// <summary>
        /// returns the edge indices of all edges on the malt in they sorted by the largest distance wrt to the array ordering
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public List<int> OrangePeelEdgeIndex(List<int> feature)
        {
            // Grows rings of faces outward from the feature vertices and returns the positions in
            // this.edges of graph edges whose two faces are not in one ring.
            List<List<int>> vertRings = new List<List<int>>();
            List<int> ringVerts = new List<int>(feature);
            List<int> temp = new List<int>();
            List<int> allused = new List<int>();
            List<int> vertexEdges = new List<int>();
            while (true)
            {
                List<int> nextVerts = new List<int>();
                List<int> ringFaces = new List<int>();
                foreach (int v in ringVerts)
                {
                    int[] faceIndices = baseMesh.Vertices.GetVertexFaces(v);
                    foreach (int f in faceIndices)
                    {
                        // A face is placed in the first ring that reaches it; temp records faces
                        // already placed.
                        if (!ringFaces.Contains(f) && !temp.Contains(f))
                        {
                            ringFaces.Add(f);
                            temp.Add(f);
                        }
                    }
                }
                allused.AddRange(ringVerts);
                // Growth stops when a ring finds no new face.
                if (ringFaces.Count == 0) { break; } else { vertRings.Add(ringFaces); }
                foreach (int r in ringFaces)
                {
                    var vert = MNode.GetVertex4Face(baseMesh, r);
                    foreach (int i in vert)
                    {
                        // The next ring starts from vertices of this ring's faces not used before.
                        // Example: one inner vertex of a quad grid yields four faces in ring 0 and
                        // the twelve faces around them in ring 1.
                        if (!nextVerts.Contains(i) && !allused.Contains(i))
                        {
                            nextVerts.Add(i);
                        }
                    }
                }
                ringFaces = new List<int>();
                ringVerts = new List<int>(nextVerts);
                nextVerts = new List<int>();
            }

            // An edge inside one ring is skipped; an edge between rings, or with a face in no
            // ring, is returned. Positions in the list are returned, not topology ids.
            for (int i = 0; i < this.edges.Count; i++)
            {
                bool crossesRings = true;
                foreach (List<int> f in vertRings)
                {
                    if (f.Contains(this.edges[i].nodes.First().meshid) && f.Contains(this.edges[i].nodes.Last().meshid))
                    {
                        crossesRings = false;
                        break;
                    }
                }
                if (crossesRings)
                {
                    vertexEdges.Add(i);
                }
            }
            return vertexEdges;
        }

        /// <summary>
        /// Same growth from several features at once. Each feature keeps its own ring front, and a
        /// face goes to the feature whose ring reaches it first in the round.
        /// </summary>
        public List<int> OrangePeelEdgeIndex(List<List<int>> feature)
        {
            List<List<int>> vertRings = new List<List<int>>();
            List<List<int>> ringVerts = new List<List<int>>(feature);
            List<int> temp = new List<int>();
            List<int> allused = new List<int>();
            List<int> vertexEdges = new List<int>();
            while (true)
            {
                bool noNewRing = true;
                List<List<int>> nextVerts = new List<List<int>>();
                foreach (List<int> f in ringVerts)
                {

                    List<int> nextRingVerts = new List<int>();
                    List<int> ringFaces = new List<int>();
                    foreach (int v in f)
                    {
                        int[] faceIndices = baseMesh.Vertices.GetVertexFaces(v);
                        foreach (int fc in faceIndices)
                        {
                            if (!ringFaces.Contains(fc) && !temp.Contains(fc))
                            {
                                ringFaces.Add(fc);
                                temp.Add(fc);
                            }
                        }
                    }
                    allused.AddRange(f);
                    // A feature whose ring found no face drops out, since it adds nothing to
                    // nextVerts.
                    if (ringFaces.Count > 0)
                    {
                        noNewRing = false;
                        vertRings.Add(ringFaces);
                        foreach (int r in ringFaces)
                        {
                            var vert = MNode.GetVertex4Face(baseMesh, r);
                            foreach (int i in vert)
                            {
                                if (!nextRingVerts.Contains(i) && !allused.Contains(i))
                                {
                                    nextRingVerts.Add(i);
                                }
                            }
                        }
                        ringFaces = new List<int>();
                        nextVerts.Add(nextRingVerts);
                        nextRingVerts = new List<int>();
                    }
                }
                // The loop ends once no feature finds a new face in a round.
                if (noNewRing) break;
                ringVerts = new List<List<int>>(nextVerts);
            }

            for (int i = 0; i < this.edges.Count; i++)
            {
                bool crossesRings = true;
                foreach (List<int> f in vertRings)
                {
                    if (f.Contains(this.edges[i].nodes.First().meshid) && f.Contains(this.edges[i].nodes.Last().meshid))
                    {
                        crossesRings = false;
                        break;
                    }
                }
                if (crossesRings)
                {
                    vertexEdges.Add(i);
                }
            }
            return vertexEdges;
        }

        /// <summary>
        /// makes a pure topological listing of the lines on th emesh, including graph edges, edges of nodes in trees, but not in the graphedges and naked Edges
        /// </summary>
        /// <param name="graphEdges"></param>
        /// <param name="cutEdges"></param>
        /// <param name="nakedEdges"></param>
        public void EdgeTypeLists(out List<int> graphEdges, out List<int> cutEdges, out List<int> nakedEdges)
        {

            // Graph edges are the topology ids of this graph's edges; naked edges are those of the
            // whole base mesh with one connected face.
            graphEdges = new List<int>(this.edges.Select(x => x.meshid));
            nakedEdges = new List<int>(Enumerable.Range(0, this.baseMesh.TopologyEdges.Count).Where(x => this.baseMesh.TopologyEdges.GetConnectedFaces(x).Length == 1));
            cutEdges = new List<int>();
            HashSet<int> cutEdgeSet = new HashSet<int>();
            foreach (var node in nodes)
            {
                foreach (int te in baseMesh.TopologyEdges.GetEdgesForFace(node.meshid).ToList())
                {
                    // Cut edges are the remaining edges of this graph's faces, neither graph edges
                    // nor naked. The HashSet keeps an edge shared by two faces once.
                    if (!graphEdges.Contains(te) && !nakedEdges.Contains(te))
                    {
                        cutEdgeSet.Add(te);
                    }
                }
            }
            cutEdges = new List<int>(cutEdgeSet);

        }

        /// <summary>
        /// this avoids inconsistencies with the naming of the face edge lines.
        /// </summary>
        public void MatchEdgeDirection()
        {
            // For every face, nodeLines[j] is reversed when its gap to the previous line's end
            // differs by more than 0.0000001 from the gap between the matching topology edges on
            // baseMesh. nodeLines and tEdges must have the same length and order.
            for (int i = 0; i < this.nodes.Count; i++)
            {
                for (int j = 0; j < nodes[i].tEdges.Count; j++)
                {
                    Point3d pA;
                    pA = nodes[i].nodeLines[j].PointAtStart;
                    double d1 = pA.DistanceTo(nodes[i].nodeLines[(j - 1 + nodes[i].tEdges.Count) % nodes[i].tEdges.Count].PointAtEnd);
                    pA = this.baseMesh.TopologyEdges.EdgeLine(nodes[i].tEdges[j]).From;
                    double d2 = pA.DistanceTo(this.baseMesh.TopologyEdges.EdgeLine(nodes[i].tEdges[(j - 1 + nodes[i].tEdges.Count) % nodes[i].tEdges.Count]).To);
                    if (Math.Abs(d1 - d2) > 0.0000001)
                    {
                        nodes[i].nodeLines[j].Reverse();
                    }
                }
            }
        }

        /// <summary>
        /// Populating the tMesh (also knonw as thinMesh) with points (4) distant center div away fromt the center being assigned to tMeshVertices.
        /// 
        /// </summary>
        /// <param name="div"></param>
        public void PopulateThinMesh(double div)
        {
            // Clears earlier thin data, then shrinks each face toward its center and builds a
            // strip mesh on each side of each graph edge.
            ScrubThinMesh();
            foreach (var node in nodes)
            {
                Point3d center = node.GetNodeCenter(baseMesh);
                foreach (Point3d point in node.GetPoints4Node(baseMesh))
                {
                    // div is the fraction of the way from center to corner: 0 puts the point at
                    // the center, 1 at the corner.
                    Point3d pt = new LineCurve(center, point).PointAtNormalizedLength(div);
                    node.tMeshVertices.Add(pt);
                }
                Mesh nodeTempMesh = new Mesh();
                nodeTempMesh.Vertices.AddVertices(node.tMeshVertices);
                // Three points give a triangle, and four or more a quad from the first four
                // points.
                if(nodeTempMesh.Vertices.Count < 4)
                {
                    nodeTempMesh.Faces.AddFace(0, 1, 2);
                } 
                else
                {
                    nodeTempMesh.Faces.AddFace(0, 1, 2, 3);
                }
                node.tMesh.Append(nodeTempMesh);
            }
            foreach (var edge in edges)
            {
                foreach (var node in edge.nodes)
                {
                    List<Point3d> nodeContour = node.GetPoints4Node(baseMesh);
                    Line l = baseMesh.TopologyEdges.EdgeLine(edge.meshid);
                    // The strip's inner points span a fraction div of the edge, centred on its
                    // midpoint; div 0.4 gives parameters 0.3 and 0.7.
                    Point3d p1 = l.PointAt(0.5 - div / 2);
                    Point3d p2 = l.PointAt(0.5 + div / 2);
                    Point3d fromPoint = Point3d.Unset;
                    Point3d toPoint = Point3d.Unset;
                    for (int j = 0; j < nodeContour.Count; j++)
                    {
                        // Shrunk corners are matched to edge ends through the original corner
                        // positions at a distance below 1e-12, so corners must coincide with
                        // topology vertices.
                        if (nodeContour[j].DistanceTo(l.From) < 1e-12)
                        {
                            fromPoint = node.tMeshVertices[j];
                        }
                        if (nodeContour[j].DistanceTo(l.To) < 1e-12)
                        {
                            toPoint = node.tMeshVertices[j];
                        }
                    }
                    // only if the edge is 'on top' of the face, sometimes it is not, for example when the edges of
                    // two faces do not intersect due to skewing
                    if (fromPoint != Point3d.Unset && toPoint != Point3d.Unset)
                    {
                        Mesh tempMesh = new Mesh();
                        tempMesh.Vertices.AddVertices(new List<Point3d> { p1, p2, fromPoint, toPoint });
                        // Vertex order p1, p2, toPoint, fromPoint forms the quad. A side whose
                        // corners did not match adds no mesh, so tMesh then holds fewer entries
                        // than edge.nodes, while MoveThinMesh indexes tMesh by node position.
                        tempMesh.Faces.AddFace(0, 1, 3, 2);
                        edge.tMesh.Add(tempMesh);
                    }
                }
            }
        }

        /// <summary>
        /// Populating the tMeshVertices with points on the face contour of all faces of the -base- mesh, distance center div to the contour.
        /// </summary>
        /// <param name="div"></param>
        public void PopulateThinPoints_old(double div)
        {
            // Like PopulateThinMesh but only stores points; strips go to edge.tMeshVertices as p1,
            // p2, toPoint, fromPoint. Existing points are not cleared, so a second call appends.
            foreach (var node in nodes)
            {
                Point3d center = node.GetNodeCenter(baseMesh);
                foreach (Point3d point in node.GetPoints4Node(baseMesh))
                {
                    Point3d pt = new LineCurve(center, point).PointAtNormalizedLength(div);
                    node.tMeshVertices.Add(pt);
                }
            }
            foreach (var edge in edges)
            {


                for (int i = 0; i < edge.nodes.Count; i++)
                {
                    List<Point3d> nodeContour = edge.nodes[i].GetPoints4Node(baseMesh);
                    Line l = baseMesh.TopologyEdges.EdgeLine(edge.meshid);
                    Point3d p1 = l.PointAt(0.5 - div / 2);
                    Point3d p2 = l.PointAt(0.5 + div / 2);
                    Point3d fromPoint = Point3d.Unset;
                    Point3d toPoint = Point3d.Unset;
                    for (int j = 0; j < nodeContour.Count; j++)
                    {
                        if (nodeContour[j].DistanceTo(l.From) < 1e-12)
                        {
                            fromPoint = edge.nodes[i].tMeshVertices[j];
                        }
                        if (nodeContour[j].DistanceTo(l.To) < 1e-12)
                        {
                            toPoint = edge.nodes[i].tMeshVertices[j];
                        }
                    }
                    // only if the edge is 'on top' of the face, sometimes it is not, for example when the edges of
                    // two faces do not intersect due to skewing
                    if (fromPoint != Point3d.Unset && toPoint != Point3d.Unset)
                    {
                        edge.tMeshVertices.Add(new List<Point3d> { p1, p2, toPoint, fromPoint });
                    }

                }
            }
        }

        /// <summary>
        /// Populating the tMeshVertices with points on the face contour of all faces of the -base- mesh, distance center div to the contour.
        /// </summary>
        /// <param name="div"></param>
        public void PopulateThinPoints(double div)
        {




            // Each face uses its own thinCoef when positive, else div, and an edge uses the mean
            // of its faces' coefficients. Existing points are not cleared first.
            foreach (var node in nodes)
            {
                Point3d center = node.GetNodeCenter(baseMesh);
                List<Point3d> nodeContour = node.GetPoints4Node(baseMesh);
                double nodeCoef = node.thinCoef > 0 ? node.thinCoef : div;
                // The stored coefficient snaps to 1 from 0.999 up, while the points below use the
                // unsnapped value; a face at 1 counts as not thinned.
                node.thinCoef = nodeCoef < 0.999 ? nodeCoef : 1;
                foreach (Point3d point in nodeContour)
                {
                    Point3d pt = new LineCurve(center, point).PointAtNormalizedLength(nodeCoef);
                    node.tMeshVertices.Add(pt);
                }
            }
            foreach (MEdge edge in edges)
            {
                var line = baseMesh.TopologyEdges.EdgeLine(edge.meshid);
                // Example: faces at 0.4 and 0.6 give 0.5 and strip points at edge parameters 0.25
                // and 0.75. One face at or above 0.999 makes the edge 1.
                double thinCoef = edge.nodes.Select(x => x.thinCoef).Average();
                if (edge.nodes.Any(x=> x.thinCoef >= 0.999))
                {
                    thinCoef = 1;
                }
                edge.thinCoef = thinCoef < 0.999 ? thinCoef : 1;
                for (int i = 0; i < edge.nodes.Count; i++)
                {
                    // No strip is built on the side of a face whose coefficient is 1.
                    if (edge.nodes[i].thinCoef != 1)
                    {
                        List<Point3d> nodeContour = edge.nodes[i].GetPoints4Node(baseMesh);
                        Point3d p1 = line.PointAt(0.5 - thinCoef / 2);
                        Point3d p2 = line.PointAt(0.5 + thinCoef / 2);
                        Point3d fromPoint = Point3d.Unset;
                        Point3d toPoint = Point3d.Unset;
                        for (int j = 0; j < nodeContour.Count; j++)
                        {
                            if (nodeContour[j].DistanceTo(line.From) < 1e-12)
                            {
                                fromPoint = edge.nodes[i].tMeshVertices[j];
                            }
                            if (nodeContour[j].DistanceTo(line.To) < 1e-12)
                            {
                                toPoint = edge.nodes[i].tMeshVertices[j];
                            }
                        }
                        // only if the edge is 'on top' of the face, sometimes it is not, for example when the edges of
                        // two faces do not intersect due to skewing
                        if (fromPoint != Point3d.Unset && toPoint != Point3d.Unset)
                        {
                            edge.tMeshVertices.Add(new List<Point3d> { p1, p2, toPoint, fromPoint });
                        }
                        }
                }
            }
            
        }

        /// <summary>
        /// Unsets previous tMesh and tMeshVertices from all MEdges and MNodes in this MGraph object.
        /// </summary>
        public void ScrubThinMesh()
        {
            // Gives every node and edge new, empty thin containers, dropping previous meshes,
            // points and vertex ids.
            foreach (var node in nodes)
            {
                node.tMesh = new Mesh();
                node.tMeshVertices = new List<Point3d>();
                node.thinVerts = new List<int>();
            } 
            foreach (var edge in edges)
            {
                edge.tMesh = new List<Mesh>();
                edge.tMeshVertices = new List<List<Point3d>>();
                edge.thinVerts = new List<int>();
            }
        }

        /// <summary>
        /// Moving the MEdgeNodes by
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="dir"></param>
        public static void MoveThinMesh(List<MGraph> first, List<MGraph> second, double dir)
        {
            // Offsets the thin meshes of two layered graph sets up and down along face normals by
            // dir, walking each first graph from its root. The face with the same id in the second
            // set takes the opposite side.
            List<MNode> secondNodes = new List<MNode>();
            List<MEdge> secondEdge = new List<MEdge>();
            foreach (var secondGraph in second)
            {
                secondNodes.AddRange(secondGraph.nodes);
                secondEdge.AddRange(secondGraph.edges);
            }
            foreach (var firstGraph in first)
            {
                firstGraph.root.position = MeshPos.up;
                List<MNode> currentRing = new List<MNode> { firstGraph.root };
                firstGraph.root.position = MeshPos.up;
                Vector3d faceNormal = new Vector3d(firstGraph.baseMesh.FaceNormals[firstGraph.root.meshid]);
                firstGraph.root.OffsetThinNodeMesh(faceNormal * dir);
                List<MNode> nextRing = new List<MNode>();
                List<MNode> visited = new List<MNode> { firstGraph.root };
                List<MEdge> used = new List<MEdge>();
                while (true)
                {
                    foreach (var node in currentRing)
                    {
                        // The face with the same id in the second set is found by linear search
                        // and given the side opposite to this node.
                        MNode secNode = secondNodes.Find(x => x.meshid == node.meshid);
                        Vector3d faceNormalSecond = new Vector3d(firstGraph.baseMesh.FaceNormals[node.meshid]);
                        faceNormalSecond.Unitize();
                        if (node.position == MeshPos.up)
                        {
                            secNode.position = MeshPos.down;
                            secNode.OffsetThinNodeMesh(faceNormalSecond * -dir);
                        }
                        else
                        {
                            secNode.position = MeshPos.up;
                            secNode.OffsetThinNodeMesh(faceNormalSecond * dir);

                        }
                        foreach (var edge in node.edges)
                        {
                            if (!used.Contains(edge))
                            {
                                used.Add(edge);
                                MNode otherNode = edge.nodes.Where(x => x.meshid != node.meshid).Single();
                                Vector3d faceNormalPrime = new Vector3d(firstGraph.baseMesh.FaceNormals[otherNode.meshid]);
                                // If the edge also exists in the second set, the neighbor keeps
                                // this node's side; otherwise it flips. Example: root up and an
                                // edge absent from second send the neighbor down.
                                if (secondEdge.Any(x => x.meshid == edge.meshid))
                                {
                                    if (node.position == MeshPos.up)
                                    {
                                        otherNode.position = MeshPos.up;
                                        otherNode.OffsetThinNodeMesh(faceNormalPrime * dir);
                                    }
                                    else
                                    {
                                        otherNode.position = MeshPos.down;
                                        otherNode.OffsetThinNodeMesh(faceNormalPrime * -dir);
                                    }
                                }
                                else
                                {
                                    if (node.position == MeshPos.up)
                                    {
                                        otherNode.position = MeshPos.down;
                                        otherNode.OffsetThinNodeMesh(faceNormalPrime * -dir);
                                    }
                                    else
                                    {
                                        otherNode.position = MeshPos.up;
                                        otherNode.OffsetThinNodeMesh(faceNormalPrime * dir);
                                    }
                                }
                            }

                        }
                        foreach (var neighbor in node.neighbors)
                        {
                            if (!visited.Contains(neighbor))
                            {
                                visited.Add(neighbor);
                                nextRing.Add(neighbor);
                            }
                        }
                    }
                    if (nextRing.Count == 0) break;
                    currentRing = new List<MNode>(nextRing);
                    nextRing = new List<MNode>();
                }
            }
            // Strips are moved next. The outer vertices 2 and 3 follow their own face's side; the
            // middle vertices 0 and 1 move along the edge normal only when both faces are on the
            // same side, and mixed sides leave them in place.
            foreach (var graph in first.Concat(second))
            {
                foreach (var edge in graph.edges)
                {
                    Vector3d edgeNormal = edge.GetEdgeNormal(graph.baseMesh);
                    edgeNormal.Unitize();
                    List<bool> sideIsUp = new List<bool>();

                    for (int i = 0; i < edge.nodes.Count; i++)
                    {
                        Vector3d faceNormalPrime = new Vector3d(graph.baseMesh.FaceNormals[edge.nodes[i].meshid]);
                        faceNormalPrime.Unitize();
                        if (edge.nodes[i].position == MeshPos.up)
                        {

                            // tMesh[i] is taken as the strip for edge.nodes[i], matching the order
                            // in which PopulateThinMesh adds them.
                            MeshTools.MoveVertexes(edge.tMesh[i], new List<int> { 2, 3 }, faceNormalPrime * dir);
                            sideIsUp.Add(true);
                        }
                        else if (edge.nodes[i].position == MeshPos.down)
                        {
                            MeshTools.MoveVertexes(edge.tMesh[i], new List<int> { 2, 3 }, faceNormalPrime * -dir);
                            sideIsUp.Add(false);
                        }
                    }
                    if (sideIsUp.All(x => x))
                    {
                        for (int i = 0; i < edge.tMesh.Count; i++)
                        {
                            MeshTools.MoveVertexes(edge.tMesh[i], new List<int> { 0, 1 }, edgeNormal * dir);
                        }
                    }
                    else if (sideIsUp.All(x => !x))
                    {
                        for (int i = 0; i < edge.tMesh.Count; i++)
                        {
                            MeshTools.MoveVertexes(edge.tMesh[i], new List<int> { 0, 1 }, edgeNormal * -dir);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Def for tMeshpoints, where it is defined in MEdge.Position;
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="dir"></param>
        public static void MoveThinMeshSingle(List<MGraph> first, List<MGraph> second, double dir)
        {
            // Same alternation as MoveThinMesh, but each graph's nodes and edges are pointed at
            // the graph's single thinMsh, and moves address the vertex ids in thinVerts.
            List<MNode> secondNodes = new List<MNode>();
            List<MEdge> secondEdge = new List<MEdge>();
            foreach (var secondGraph in second)
            {
                foreach(var node in secondGraph.nodes)
                {
                    // Assigning the reference means every node and edge of a graph moves vertices
                    // in the same shared mesh.
                    node.tMesh = secondGraph.thinMsh;
                }
                foreach (var e in secondGraph.edges)
                {
                    e.tMesh = new List<Mesh> {secondGraph.thinMsh};
                }
                secondNodes.AddRange(secondGraph.nodes);
                secondEdge.AddRange(secondGraph.edges);
            }
            foreach (var firstGraph in first)
            {
                foreach (var node in firstGraph.nodes)
                {
                    node.tMesh = firstGraph.thinMsh;
                }
                foreach (var e in firstGraph.edges)
                {
                    e.tMesh = new List<Mesh> { firstGraph.thinMsh };
                }
            }
            foreach (var firstGraph in first)
            {
                firstGraph.root.position = MeshPos.up;
                List<MNode> currentRing = new List<MNode> { firstGraph.root };
                Vector3d faceNormal = new Vector3d(firstGraph.baseMesh.FaceNormals[firstGraph.root.meshid]);
                faceNormal.Unitize();
                // The root's vertices are lifted along its unitized face normal by dir.
                MeshTools.MoveVertexes(firstGraph.root.tMesh, firstGraph.root.thinVerts, faceNormal * dir);
                List<MNode> nextRing = new List<MNode>();
                List<MNode> visited = new List<MNode> { firstGraph.root };
                List<MEdge> used = new List<MEdge>();
                while (true)
                {
                    foreach (var node in currentRing)
                    {
                        MNode secNode = secondNodes.Find(x => x.meshid == node.meshid);
                        Vector3d faceNormalSecond = new Vector3d(firstGraph.baseMesh.FaceNormals[node.meshid]);
                        faceNormalSecond.Unitize();
                        if (node.position == MeshPos.up)
                        {
                            secNode.position = MeshPos.down;
                            MeshTools.MoveVertexes(secNode.tMesh, secNode.thinVerts, faceNormalSecond * -dir);
                        }
                        else
                        {
                            secNode.position = MeshPos.up;
                            MeshTools.MoveVertexes(secNode.tMesh, secNode.thinVerts, faceNormalSecond * dir);

                        }
                        foreach (var edge in node.edges)
                        {
                            if (!used.Contains(edge))
                            {
                                used.Add(edge);
                                MNode otherNode = edge.nodes.Where(x => x.meshid != node.meshid).Single();
                                Vector3d faceNormalPrime = new Vector3d(firstGraph.baseMesh.FaceNormals[otherNode.meshid]);
                                faceNormalPrime.Unitize();
                                // Side rule as in MoveThinMesh: an edge id also found in the
                                // second set keeps the side, any other edge flips it.
                                if (secondEdge.Any(x => x.meshid == edge.meshid))
                                {
                                    if (node.position == MeshPos.up)
                                    {
                                        otherNode.position = MeshPos.up;
                                        MeshTools.MoveVertexes(otherNode.tMesh, otherNode.thinVerts, faceNormalPrime * dir);
                                    }
                                    else
                                    {
                                        otherNode.position = MeshPos.down;
                                        MeshTools.MoveVertexes(otherNode.tMesh, otherNode.thinVerts, faceNormalPrime * -dir);
                                    }
                                }
                                else
                                {
                                    if (node.position == MeshPos.up)
                                    {
                                        otherNode.position = MeshPos.down;
                                        MeshTools.MoveVertexes(otherNode.tMesh, otherNode.thinVerts, faceNormalPrime * -dir);
                                    }
                                    else
                                    {
                                        otherNode.position = MeshPos.up;
                                        MeshTools.MoveVertexes(otherNode.tMesh, otherNode.thinVerts, faceNormalPrime  * dir);
                                    }
                                }
                            }

                        }
                        foreach (var neighbor in node.neighbors)
                        {
                            if (!visited.Contains(neighbor))
                            {
                                visited.Add(neighbor);
                                nextRing.Add(neighbor);
                            }
                        }
                    }
                    if (nextRing.Count == 0) break;
                    currentRing = new List<MNode>(nextRing);
                    nextRing = new List<MNode>();
                }
            }
            foreach (var graph in first.Concat(second))
            {
                foreach (var edge in graph.edges)
                {
                    Vector3d edgeNormal = edge.GetEdgeNormal(graph.baseMesh);
                    List<bool> sideIsUp = new List<bool>();

                    for (int i = 0; i < edge.nodes.Count; i++)
                    {
                        if (edge.nodes[i].position == MeshPos.up)
                        {
                            sideIsUp.Add(true);
                        }
                        else if (edge.nodes[i].position == MeshPos.down)
                        {
                            sideIsUp.Add(false);
                        }
                    }
                    // Only the edge's middle vertices, listed in thinVerts, move along the edge
                    // normal, and only when both faces lie on one side.
                    if (sideIsUp.All(x => x))
                    {
                        MeshTools.MoveVertexes(edge.tMesh[0], edge.thinVerts, edgeNormal * dir);
                        
                    }
                    else if (sideIsUp.All(x => !x))
                    {
                        MeshTools.MoveVertexes(edge.tMesh[0], edge.thinVerts, edgeNormal * -dir);
                    }

                }
            }
        }

        /// <summary>
        /// Make the MGraph of the thinMesh. The MGraphs created for the Meshes are independent of each other:
        /// The Nodes on the face only know of four neighbors; however not of the node they originated from, also the position of 
        /// the node is not stored with the node. Both are required to build the MeshThinGraph, hoever the MGraph has to understand
        /// the coresponding tMeshOrigId and tMeshPosition. Therefore the returned MGraph contains this information as topology, however not
        /// as direct properties of each MeshNode.
        /// </summary>
        /// <param name="nodeMesh"></param>
        /// <returns></returns>
        public MGraph MakeGraphFromThinMesh(out List<Mesh> nodeMesh)
        {
            nodeMesh = new List<Mesh>();
            Mesh thinMesh = new Mesh();
            // Works on a deep copy; each strip tMesh[i] is appended to the mesh of edge.nodes[i].
            MGraph tempGraph = new MGraph(this, true);
            foreach (var e in tempGraph.edges)
            {
                for (int i = 0; i < e.nodes.Count; i++)
                {
                    e.nodes[i].tMesh.Append(e.tMesh[i]);
                   var validityLog = "";
                    e.nodes[i].tMesh.IsValidWithLog(out validityLog);
                    
                }
            }
            foreach (var n in tempGraph.nodes)
            {
                string validityLog = "";
                n.tMesh.IsValidWithLog(out validityLog);
            }
            // Node meshes are appended in breadth-first order from root, and each start face index
            // is recorded with the node's face id.
            List<MNode> currentRing = new List<MNode> { tempGraph.root };
            List<MNode> nextNodes = new List<MNode>();
            List<MNode> visitedNodes = new List<MNode> { tempGraph.root };
            int counter = 0;
            List<Tuple<int,int>> origMshidFaces = new List<Tuple<int, int>>();
            while (true)
            {
                foreach (var node in currentRing)
                {
                    thinMesh.Append(node.tMesh);
                    nodeMesh.Add(node.tMesh);
                    var validityLog = "";
                    thinMesh.IsValidWithLog(out validityLog);
                    origMshidFaces.Add(new Tuple<int, int> (counter, node.meshid));
                    // counter is the running face count: a root mesh of 3 faces records 0, and the
                    // next node records 3.
                    counter += node.tMesh.Faces.Count;
                    foreach (var n in node.neighbors)
                    {
                        if (!visitedNodes.Contains(n))
                        {

                            visitedNodes.Add(n);
                            nextNodes.Add(n);
                        }
                    }

                }
                if (nextNodes.Count == 0) break;
                currentRing = new List<MNode>(nextNodes);
                nextNodes = new List<MNode>();
            }
            // The graph is built from the merged thin mesh. Each recorded counter, the index of a
            // node mesh's first face, is used as a node index to store the source face id.
            MGraph meshGraph = new MGraph(thinMesh);
            foreach (var tuple in origMshidFaces)
            {
                meshGraph.nodes[tuple.Item1].tMeshOrigId = tuple.Item2;
            }
            return meshGraph;
        }

        /// <summary>
        /// Tries to generate the thinMesh based on full mapping: Not WORKING/Experimental.
        /// </summary>
        /// <param name="nodeOrigCoresp"></param>
        /// <returns></returns>
        public Mesh MakeThinMesh(out List<Tuple<int, int>> nodeOrigCoresp)
        {
            
            // Builds a thin mesh breadth-first from root. For each unused edge it adds two strip
            // faces and the far face, reusing vertices found within 0.000000001.
            List<MNode> visitedNodes = new List<MNode> { root };
            List<MNode> nextNodes = new List<MNode>();
            HashSet<MNode> usedNodes = new HashSet<MNode>();
            HashSet<MEdge> usedEdges = new HashSet<MEdge>();
            Mesh thinMesh = new Mesh();
            List<Point3d> meshVerts = new List<Point3d>();
            nodeOrigCoresp = new List<Tuple<int, int>>();
            thinMesh.Vertices.AddVertices(root.tMeshVertices);
            meshVerts.AddRange(root.tMeshVertices);
            if (root.tMeshVertices.Count > 3)
            {
                thinMesh.Faces.AddFace(new MeshFace(0, 1, 2, 3));
                root.thinVerts.AddRange(new List<int> { 0, 1, 2, 3 });
            }
            else
            {
                thinMesh.Faces.AddFace(new MeshFace(0, 1, 2));
                root.thinVerts.AddRange(new List<int> { 0, 1, 2 });
            }
            nodeOrigCoresp.Add(new Tuple<int, int>(0, root.meshid));
            while (true)
            {
                foreach (var n in visitedNodes)
                {
                    foreach (var edge in n.edges)
                    {
                        if (!usedEdges.Contains(edge))
                        {
                            usedEdges.Add(edge);
                            List<int> ids = new List<int>();
                            // The strip points for n's side are edge.tMeshVertices at n's position
                            // in edge.nodes; points 0 and 1 are the points on the mesh edge.
                            thinMesh.Vertices.Add(edge.tMeshVertices[edge.nodes.IndexOf(n)][0]);
                            meshVerts.Add(edge.tMeshVertices[edge.nodes.IndexOf(n)][0]);
                            thinMesh.Vertices.Add(edge.tMeshVertices[edge.nodes.IndexOf(n)][1]);
                            meshVerts.Add(edge.tMeshVertices[edge.nodes.IndexOf(n)][1]);
                            ids.Add(thinMesh.Vertices.Count - 2);
                            ids.Add(thinMesh.Vertices.Count - 1);
                            edge.thinVerts.Add(thinMesh.Vertices.Count - 2);
                            edge.thinVerts.Add(thinMesh.Vertices.Count - 1);
                            
                            // Corner points 2 and 3 must each match exactly one of n's thin
                            // vertices within the distance, or Single throws.
                            ids.Add(n.thinVerts.Single(x => edge.tMeshVertices[edge.nodes.IndexOf(n)][2].DistanceTo(meshVerts[x]) < 0.000000001));
                            ids.Add(n.thinVerts.Single(x => edge.tMeshVertices[edge.nodes.IndexOf(n)][3].DistanceTo(meshVerts[x]) < 0.000000001));

                            thinMesh.Faces.AddFace(new MeshFace(ids[0], ids[1], ids[2], ids[3]));
                            nodeOrigCoresp.Add(new Tuple<int, int>(thinMesh.Faces.Count - 1, -1));
                            // The other side's strip corners are taken at index (position + 1) %
                            // 2, the far face of a two-face edge.
                            thinMesh.Vertices.Add(edge.tMeshVertices[(edge.nodes.IndexOf(n) + 1) % 2][2]);
                            meshVerts.Add(edge.tMeshVertices[(edge.nodes.IndexOf(n) + 1) % 2][2]);
                            thinMesh.Vertices.Add(edge.tMeshVertices[(edge.nodes.IndexOf(n) + 1) % 2][3]);
                            meshVerts.Add(edge.tMeshVertices[(edge.nodes.IndexOf(n)+1 )% 2][3]);

                            List<int> ids2 = new List<int>();
                            ids2.Add(thinMesh.Vertices.Count-4);
                            ids2.Add(thinMesh.Vertices.Count-3);
                            ids2.Add(thinMesh.Vertices.Count - 2);
                            ids2.Add(thinMesh.Vertices.Count - 1);
                            thinMesh.Faces.AddFace(new MeshFace(ids2[0], ids2[1], ids2[2], ids2[3]));
                            nodeOrigCoresp.Add(new Tuple<int, int>(thinMesh.Faces.Count - 1, -1));
                            MNode n2 = edge.nodes.Single(x => x.meshid != n.meshid);
                            
                            // -1 marks far-face corners not matched to the two vertices just
                            // added; unmatched ones get new vertices.
                            int[] thinFaceVertexId = Enumerable.Repeat(-1, n2.tMeshVertices.Count).ToArray();
                            for (int i = 0; i < n2.tMeshVertices.Count; i++)
                            {
                                if(n2.tMeshVertices[i].DistanceTo(meshVerts[thinMesh.Vertices.Count-1]) < 0.000000001)
                                {
                                    thinFaceVertexId[i] = thinMesh.Vertices.Count - 1;
                                }
                                else if(n2.tMeshVertices[i].DistanceTo(meshVerts[thinMesh.Vertices.Count - 2]) < 0.000000001)
                                {
                                    thinFaceVertexId[i] = thinMesh.Vertices.Count - 2;
                                }
                            }
                            for (int i = 0; i < thinFaceVertexId.Length; i++)
                            {
                                if (thinFaceVertexId[i] == -1)
                                {
                                    thinMesh.Vertices.Add(n2.tMeshVertices[i]);
                                    meshVerts.Add(n2.tMeshVertices[i]);
                                    thinFaceVertexId[i] = thinMesh.Vertices.Count - 1;
                                }
                            }

                            if (thinFaceVertexId.Length == 4)
                            {
                                thinMesh.Faces.AddFace(new MeshFace(thinFaceVertexId[0], thinFaceVertexId[1], thinFaceVertexId[2], thinFaceVertexId[3]));
                            }
                            else if (thinFaceVertexId.Length == 3)
                            {
                                thinMesh.Faces.AddFace(new MeshFace(thinFaceVertexId[0], thinFaceVertexId[1], thinFaceVertexId[2]));
                            }
                            n2.thinVerts = new List<int>(thinFaceVertexId.ToList());
                            // Each record pairs a face index with its source face id, with -1 for
                            // strip faces.
                            nodeOrigCoresp.Add(new Tuple<int, int>(thinMesh.Faces.Count - 1, n2.meshid));
                            
                        }

                    }
                    foreach (var neigh in n.neighbors)
                    {
                        if (!usedNodes.Contains(neigh))
                        {
                            usedNodes.Add(neigh);
                            nextNodes.Add(neigh);
                        }
                    }
                }
                if (nextNodes.Count == 0) break;
                visitedNodes = new List<MNode>(nextNodes);
                nextNodes = new List<MNode>();
            }

            return thinMesh;
        }

        /// <summary>
        /// Appends each face's thin polygon and each strip as separate faces and records thinVerts
        /// and face correspondences. The mesh then goes to MeshTools.CollapseVertices with a
        /// tolerance of one tenth of the smallest squared strip width.
        /// </summary>
        public Mesh MakeThinMesh_Simple(out List<Tuple<int, int>> nodeOrigCoresp)
        {
            Mesh thinMesh = new Mesh();
            nodeOrigCoresp = new List<Tuple<int, int>>();
            // A start value of 1 caps the tolerance at 0.1 when every strip is wider.
            double minWidthSq = 1;
            foreach (MNode n in nodes)
            {
                thinMesh.Vertices.AddVertices(n.tMeshVertices);
                if (n.tMeshVertices.Count > 3)
                {
                    // The face uses the last four vertices just appended, and thinVerts stores
                    // those indices.
                    thinMesh.Faces.AddFace(new MeshFace(thinMesh.Vertices.Count - 4, thinMesh.Vertices.Count - 3, thinMesh.Vertices.Count - 2, thinMesh.Vertices.Count - 1));
                    n.thinVerts.AddRange(new List<int> { thinMesh.Vertices.Count - 4, thinMesh.Vertices.Count - 3, thinMesh.Vertices.Count - 2, thinMesh.Vertices.Count - 1 });
                }
                else
                {
                    thinMesh.Faces.AddFace(new MeshFace(thinMesh.Vertices.Count - 3, thinMesh.Vertices.Count - 2, thinMesh.Vertices.Count - 1));
                    n.thinVerts.AddRange(new List<int> { thinMesh.Vertices.Count - 3, thinMesh.Vertices.Count - 2, thinMesh.Vertices.Count - 1 });
                }
                // One record per face: its face index and its source face id.
                nodeOrigCoresp.Add(new Tuple<int, int>(thinMesh.Faces.Count - 1, n.meshid));
            }
            foreach (var edge in edges)
            {
                foreach (var tempPts in edge.tMeshVertices)
                {
                    thinMesh.Vertices.AddVertices(tempPts);
                    thinMesh.Faces.AddFace(new MeshFace(thinMesh.Vertices.Count - 4, thinMesh.Vertices.Count - 3, thinMesh.Vertices.Count - 2, thinMesh.Vertices.Count - 1));
                    // The strip's middle vertices, on the mesh edge, which the weave lifts.
                    edge.thinVerts.AddRange(new List<int> { thinMesh.Vertices.Count - 4, thinMesh.Vertices.Count - 3 });
                    // Width is the squared distance between strip points 1 and 2. Example: 0.2
                    // gives 0.04 and a tolerance of 0.004.
                    var widthSq = tempPts[1].DistanceToSquared(tempPts[2]);
                    if (widthSq < minWidthSq) minWidthSq = widthSq;
                }
                // One record per edge, holding the index of the last face added so far and -1 as
                // source.
                nodeOrigCoresp.Add(new Tuple<int, int>(thinMesh.Faces.Count - 1, -1));
            }
            // thinVerts hold vertex indices from before CollapseVertices.
            return MeshTools.CollapseVertices(thinMesh, (minWidthSq / 10));
            
        }

        /// <summary>
        /// Builds the graph of thinMsh and tags each recorded face node with its source face id
        /// and, when that id is not -1, the source node's position.
        /// </summary>
        public MGraph MakeThinGraph()
        {
            
            MGraph structGraph = new MGraph(thinMsh);
            foreach (var coresp in thinMshCoresp)
            {
                // Item1 is used as a node index, which matches the face index in the mesh
                // constructor.
                structGraph.nodes[coresp.Item1].tMeshOrigId = coresp.Item2;
                if (coresp.Item2 != -1)
                {
                    // Single throws unless exactly one node of this graph has that face id.
                    structGraph.nodes[coresp.Item1].position = nodes.Where(x => x.meshid == coresp.Item2).Single().position;
                }
            }
            return structGraph;
        }

        #endregion
        #endregion
    }
}
