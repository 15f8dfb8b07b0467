/*
 * Builds and weighs the links between faces of a Rhino mesh. Each MEdge joins two MNode entries,
 * which the mesh constructor takes as the faces on either side of a topology edge, and it carries
 * a weight, a fold angle and a Bend class. The expansion methods return copies of the edge, each
 * tagged with neighbouring parent edges from its nodes' edge lists, and add weight where the bend
 * type changes. GetEdgeAngle classifies the fold between two faces. The geometry helpers read the
 * mesh back through meshid and each node's face meshid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using GH_IO.Serialization;

namespace Ivy
{
    [Serializable]
    public class MEdge 
    {
        // non-serializable data
        [NonSerialized] public List<MEdge> parent;

        //Serializable Data
        public List<MNode> nodes = new List<MNode>();

        /// <summary>
        /// Topology edge index in the mesh. The node-based constructors set it to -1.
        /// </summary>
        public int meshid;
        public int origMeshid;
        /// <summary>
        /// Cost that the expansion methods raise by 1 or 2 on each copy whenever the bend type
        /// changes.
        /// </summary>
        public double weight;
        /// <summary>
        /// Fold angle in [0, PI] from GetEdgeAngle.
        /// </summary>
        public double angle;
        public double height;
        public Bend bend;

        // Thick Edge
        [NonSerialized]public List<Mesh> tMesh;
        [NonSerialized]public List<List<Point3d>> tMeshVertices;
        public List<int> thinVerts;

        // Thin Edge
        public double thinCoef = 1;

        /// <summary>
        /// Builds an edge with no geometry: weight and angles are zero and bend is None.
        /// </summary>
        public MEdge(MNode v1, MNode v2) {
            this.meshid = -1;
            this.nodes = new List<MNode>() { v1, v2 };
            this.weight = 0.0;
            this.angle = 0.0;
            this.height = 0.0;
            this.bend = Bend.None;
            this.parent = null;
            this.tMesh = new List<Mesh>();
            this.tMeshVertices = new List<List<Point3d>>();
            this.thinVerts = new List<int>();
        }

        /// <summary>
        /// The parent list is kept as the same object that is passed in, so null stays null.
        /// </summary>
        public MEdge(MNode v1, MNode v2, double weight, double angle, double height, Bend bend, List<MEdge> parent = null){
            meshid = -1;
            this.nodes = new List<MNode>() { v1, v2 };
            this.weight = weight;
            this.angle = angle;
            this.height = height;
            this.bend = bend;
            this.parent = parent;
            this.tMesh = new List<Mesh>();
            this.tMeshVertices = new List<List<Point3d>>();
            thinVerts = new List<int>();
        }

        /// <summary>
        /// Shallow copy: nodes, parent, tMesh, tMeshVertices and thinVerts are the same list
        /// objects as in otherMEdge, so adding to a list through one edge changes the other. The
        /// expansion methods replace parent instead of adding to it, so the source edge's parents
        /// stay intact.
        /// </summary>
        public MEdge(MEdge otherMEdge)
        {
            this.meshid = otherMEdge.meshid;
            this.nodes = otherMEdge.nodes;
            this.weight = otherMEdge.weight;
            this.angle = otherMEdge.angle;
            this.height = otherMEdge.height;
            this.bend = otherMEdge.bend;
            this.parent = otherMEdge.parent;
            this.tMesh = otherMEdge.tMesh;
            this.tMeshVertices = otherMEdge.tMeshVertices;
            this.thinVerts = otherMEdge.thinVerts;
            this.thinCoef = otherMEdge.thinCoef;
        }

        /// <summary>
        /// Takes one node per face connected to the topology edge, indexing graph.nodes by face
        /// index, so graph.nodes must be ordered by face index. For a naked edge with one face,
        /// only one node is added and the other fields keep their type defaults.
        /// </summary>
        public MEdge(Mesh mesh, int element, MGraph graph){
            int[] faces = mesh.TopologyEdges.GetConnectedFaces(element);
            foreach(int i in faces){
                nodes.Add(graph.nodes[i]);
            }
            if (faces.Length>1){
                this.meshid = element;
                Bend bendType;
                // GetEdgeAngle reads two connected faces, which is why this branch needs more than
                // one face.
                this.angle = GetEdgeAngle(mesh, element, out bendType);
                this.bend = bendType;  
                parent = null; 
                this.tMesh = new List<Mesh>();
                this.tMeshVertices = new List<List<Point3d>>();
                thinVerts = new List<int>();
            }     
        }

        /// <summary>
        /// Direction is ignored, so an edge from a to b equals an edge from b to a.
        /// </summary>
        public bool IsEqual(MEdge otherEdge) {
            if (this.nodes.Count == otherEdge.nodes.Count
                && this.nodes.Except(otherEdge.nodes).Count() == 0)
                return true;
            return false;
        }
        public override bool Equals(object edge) {
            if (edge is MEdge) {
                MEdge currentEdge = (MEdge)edge;
                if (this.nodes.Count == currentEdge.nodes.Count
                    && this.nodes.Except(currentEdge.nodes).Count() == 0)
                    return true;
            }
            return false;
        }
        // Equal edges have the same nodes in some order, so the node hashes are combined in
        // ascending order.
        public override int GetHashCode() {
            return nodes.Select(x => x.GetHashCode()).Distinct().OrderBy(x => x).Aggregate(17, (hash, next) => hash * 31 + next);
        }

        /// <summary>
        /// Makes one copy for each pair of an edge at the first node and an edge at the last node,
        /// so 3 and 4 edges give 12 copies. Example: a Convex edge with parents Convex and Flat
        /// gains 1. With parents Convex and Concave it gains 2, because a parent that is neither
        /// Flat nor the same bend is present.
        /// </summary>
        public List<MEdge> ExpandEdge() {
            List<MEdge> tempList = new List<MEdge>();

            foreach (MEdge vparent in nodes.First().edges) {  
                foreach (MEdge uparent in nodes.Last().edges) {   
                    MEdge tempEdge = new MEdge(this);
                    tempEdge.parent = new List<MEdge>() { vparent, uparent };

                    if (tempEdge.bend != vparent.bend || tempEdge.bend != uparent.bend) {
                        tempEdge.weight++;
                        if (tempEdge.bend != Bend.Flat) {
                            if ((vparent.bend != Bend.Flat && vparent.bend != tempEdge.bend) || (uparent.bend != Bend.Flat && uparent.bend != tempEdge.bend)) {
                                tempEdge.weight++;
                            }
                        }
                    }
                    tempList.Add(tempEdge);
                }               
            }
            return tempList;
        }

        /// <summary>
        /// Makes one copy for each edge at either node, except this exact object (!= compares
        /// references here). Flat against any other bend adds 1, including None. Concave against
        /// Convex makes both XORs true and adds 2. None against Concave or Convex adds nothing.
        /// </summary>
        public List<MEdge> ExpandEdge6() {
            List<MEdge> tempEdges = new List<MEdge>();
            foreach (MNode node in nodes) {
                foreach(MEdge parentEdge in node.edges) {
                    if (parentEdge != this)
                    {
                        MEdge tempEdge = new MEdge(this);
                        if ((tempEdge.bend == Bend.Flat) ^ (parentEdge.bend == Bend.Flat)) {
                            tempEdge.weight++;
                        }
                        if (((tempEdge.bend == Bend.Concave) ^ (parentEdge.bend == Bend.Concave)) 
                            && ((tempEdge.bend == Bend.Convex) ^ (parentEdge.bend == Bend.Convex))) {
                            tempEdge.weight += 2;
                        }
                        tempEdge.parent = new List<MEdge>() { parentEdge };                      
                        tempEdges.Add(tempEdge);
                    }
                }
            }
            return tempEdges;
        }

        /// <summary>
        /// A differing bend adds 1, plus 1 more when neither bend is Flat. None counts as not Flat,
        /// so None against Convex adds 2.
        /// </summary>
        public MEdge SetWeightByParentBend(MEdge parent) {
            MEdge weighted = new MEdge(this);
            weighted.parent = new List<MEdge>() { parent };
  
            if(weighted.bend != parent.bend) {
                weighted.weight++;
                if(weighted.bend != Bend.Flat && parent.bend != Bend.Flat) {
                    weighted.weight++;
                }
            }
            return weighted;
        }

        /// <summary>
        /// Needs an edge with at least two connected faces. It looks for the face edge that both
        /// faces share and uses it as the normal of the plane in which the two face normals are
        /// compared.
        /// </summary>
        public static double GetEdgeAngle(Mesh mesh, int id, out Bend bendType) {//0-180 only
            int[] faceInd = mesh.TopologyEdges.GetConnectedFaces(id);
            mesh.TopologyEdges.GetTopologyVertices(id);

            Vector3d faceNorm1 = new Vector3d(mesh.FaceNormals[faceInd[0]]);
            Vector3d faceNorm2 = new Vector3d(mesh.FaceNormals[faceInd[1]]);
            List<int> verts1 = MNode.GetVertex4Face(mesh, faceInd[0]);      // face vertices
            List<int> verts2 = MNode.GetVertex4Face(mesh, faceInd[1]);      // face vertices

            // Mesh vertex indices are mapped to topology vertices, so corners split at the same
            // topology vertex still match between the faces.
            Dictionary<int, int> verts1IndexTop = verts1.ToDictionary(x => x, x => mesh.TopologyVertices.TopologyVertexIndex(x));
            Dictionary<int, int> verts2IndexTop = verts2.ToDictionary(x => x, x => mesh.TopologyVertices.TopologyVertexIndex(x));

            // Compute Axis
            Plane pl = Plane.Unset; bool found = false;

            // The index (i+1)%Count wraps around, so the closing side of face 1, from its last
            // vertex back to the first, is checked too.
            for (int i = 0; i < verts1.Count; i++) {
                if (verts2IndexTop.Values.Contains(verts1IndexTop[verts1[i]])
                    && verts2IndexTop.Values.Contains(verts1IndexTop[verts1[(i+1)%verts1.Count]])) {
                    Vector3f x = mesh.Vertices[verts1[(i + 1) % verts1.Count]] - mesh.Vertices[verts1[i]];
                    pl = new Plane(mesh.Vertices[verts1[i]], x);
                    found = true;
                    break;
                }
            }
            if (!found) {
                throw new Exception("Can't compute edge angle cant find common edge for the faces");
            }
            // # Compute Angle
            double angle = Vector3d.VectorAngle(faceNorm1, faceNorm2, pl);
            // VectorAngle measured in the plane returns a signed sweep: values in (PI, 2 PI - 0.0001)
            // are Concave, values in (0.0001, PI] are Convex, and the rest, within 0.0001 of a full
            // turn, is Flat.
            if ((angle > Math.PI) && (angle < 2 * Math.PI - 0.0001)) {
                bendType = Bend.Concave;
            } else if((angle > 0.0001) && (angle <= Math.PI)) {
                bendType = Bend.Convex;
            } else {
                bendType = Bend.Flat;
            }
            // This returns the fold angle in [0, PI], the same for a valley and a ridge: a sweep
            // above PI gives 2 PI minus it, so a sweep of 4.0 gives about 2.283.
            return angle > Math.PI ? 2 * Math.PI - angle : angle;
        }

        // Util functions
        public static List<double> NormalizeWeights(List<double> input, double minValue, double maxValue) {
            // Min and Max throw on an empty list.
            double minInput = input.Min();
            double maxInput = input.Max();

            // This maps [minInput, maxInput] linearly onto [minValue, maxValue]. For example, {2,
            // 4, 6} mapped to [0, 1] uses a divisor of 4, giving 0, 0.5 and 1. Input whose values
            // are all equal would make the divisor zero, so it all maps to minValue.
            if (maxInput == minInput) return input.Select(x => minValue).ToList();
            return input.Select(x => (x / ((maxInput - minInput) / (maxValue - minValue)) - (minInput / ((maxInput - minInput) / (maxValue - minValue)) - minValue))).ToList();
        }

        /// <summary>
        /// Same linear mapping as the double overload, rounded up. For example, {2, 3, 6} mapped to
        /// [0, 10] uses a divisor of 0.4: 3 gives 7.5 - 5 = 2.5, which rounds up to 3.
        /// </summary>
        public static List<int> NormalizeWeights(List<int> input, double minValue, double maxValue) {
            double minInput = input.Min();
            double maxInput = input.Max();

            return input.Select(x => (x / ((maxInput - minInput) / (maxValue - minValue)) - (minInput / ((maxInput - minInput) / (maxValue - minValue)) - minValue))).ToList()
                .Select(x=>(int)Math.Ceiling(x)).ToList();    
        }

        public double GetEdgeBrightness(Mesh mesh) {
            // VertexColors is indexed by mesh vertex, so each end's topology vertex is read
            // through the first mesh vertex at it.
            int vert1 = mesh.TopologyVertices.MeshVertexIndices(mesh.TopologyEdges.GetTopologyVertices(meshid).I)[0];
            int vert2 = mesh.TopologyVertices.MeshVertexIndices(mesh.TopologyEdges.GetTopologyVertices(meshid).J)[0];

            // Uses the mesh's VertexColors, so the mesh must carry one colour per vertex.
            double b1 = mesh.VertexColors[vert1].GetBrightness();
            double b2 = mesh.VertexColors[vert2].GetBrightness();

            return (b1 + b2) / 2.0;
        }

        public double GetEdgeTraversingDistance(Mesh mesh) {
            // Path length from the first node's face centre to the edge midpoint and on to the
            // second face centre, one straight segment for each node.
            List<int> faceIds = nodes.Select(x => x.meshid).ToList();
            List<Point3d> pts = faceIds.Select(x => mesh.Faces.GetFaceCenter(x)).ToList();
            Point3d midP = (mesh.TopologyEdges.EdgeLine(meshid).To + mesh.TopologyEdges.EdgeLine(meshid).From) / 2;
            return pts.Select(x => new LineCurve(x, midP)).ToList().Select(x => x.GetLength()).Sum();
        }

        /// <summary>
        /// Polyline from the first face centre through the edge midpoint to the second face centre.
        /// It reads faceIds[1], so the edge must have two nodes.
        /// </summary>
        public PolylineCurve GetEdgeTraversingCurve(Mesh mesh) {
            List<int> faceIds = nodes.Select(x => x.meshid).ToList();
            List<Point3d> pts = faceIds.Select(x => mesh.Faces.GetFaceCenter(x)).ToList();
            List<int> indices = MNode.GetVertex4Face(mesh, faceIds[0]);
            List<int> indices2 = MNode.GetVertex4Face(mesh, faceIds[1]);
            List<int> commonInd = indices.Intersect(indices2).ToList();
            Point3d p = (mesh.TopologyEdges.EdgeLine(meshid).To + mesh.TopologyEdges.EdgeLine(meshid).From) / 2; 
            pts.Insert(1, p);
            return new PolylineCurve(pts);
        }
        /// <summary>
        /// Adds the unit normals of the node faces and unitizes the sum, which gives the direction
        /// halfway between the faces.
        /// </summary>
        public Vector3d GetEdgeNormal(Mesh mesh) {
            Vector3d output = new Vector3d(0.0, 0.0, 0.0);
            for (int i = 0; i < nodes.Count; i++) {
                Vector3d ffNormal = mesh.FaceNormals[nodes[i].meshid];
                ffNormal.Unitize();

                output = output + ffNormal;
            }
            output.Unitize();
            return output;
        }
        /// <summary>
        /// Moves vertices 0 and 1 of each thick-edge mesh by dir.
        /// </summary>
        public void OffsetThinEdgeMesh(Vector3d dir) {
            foreach (Mesh tmesh in tMesh) {
                // The vertex list hands out copies, so the moved points are written back.
                MeshTools.MoveVertexes(tmesh, new List<int> { 0, 1 }, dir);
            }
        }

        /// <summary>
        /// None is the value for edges whose bend was never computed. GetEdgeAngle returns Flat,
        /// Concave or Convex.
        /// </summary>
        public enum Bend { None, Flat, Concave, Convex };
    }
}
