/*
 * Holds one graph node, tied to a mesh face by meshid, together with what later steps attach to
 * it: edges, neighbours, flap and label curves, a thin mesh and plane data. Equality and hashing
 * use meshid alone, so dictionaries and sets treat nodes of the same face as one node. The copy
 * constructor shares most lists with its source, while Duplicate builds new lists over the same
 * elements and a fresh copy of tMesh. FaceCollision caches plane-space vertices and MaxEdgeSq on
 * both nodes it compares, so later calls reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry.Collections;


namespace Ivy
{
    /// <summary>
    /// Marked Serializable for the binary formatter. neighbors is NonSerialized and reads back as
    /// null, which ToString allows for.
    /// </summary>
    [Serializable]
    public class MNode
    {
        /// <summary>
        /// Starts with empty lists and neutral values: leafDist, rootDist and tMeshOrigId at -1 and
        /// position at zero. MaxEdgeSq stays 0 and PlaneNodeVerts stays empty, which FaceCollision
        /// treats as not yet computed.
        /// </summary>
        public MNode(int element)
        {
            meshid = element;
            origMeshid = element;
            weight = 0.0;
            Key = 0.0;
            edges = new List<MEdge>();
            tEdges = new List<int>();
            neighbors = new List<MNode>();
            children = 0;
            height = 0.0;
            flaps = new List<Curve>();
            labels = new List<string>();
            placeHolders = new List<Plane>();
            contour = null;
            parent = null;
            nodeLines = new List<Curve>();
            leafDist = -1;
            rootDist = -1;
            customFlaps = new List<List<Curve>>();
            inNode = new List<Curve>();
            tMesh = new Mesh();
            tMeshVertices = new List<Point3d>();
            position = MeshPos.zero;
            tMeshOrigId = -1;
            thinVerts = new List<int>();
            // set flap side to true to avoid cases with no flaps
            flapSide = true;
        }


        /// <summary>
        /// Here edges and neighbors start empty rather than copied. Every other list, the contour,
        /// parent and tMesh are shared with otherMNode, so changing one node's flaps or thinVerts
        /// changes the other's too.
        /// </summary>
        public MNode(MNode otherMNode)
        {
            // copy values from another node to create a new one
            meshid = otherMNode.meshid;
            origMeshid = otherMNode.origMeshid;
            weight = otherMNode.weight;
            Key = otherMNode.Key;
            edges = new List<MEdge>();
            tEdges = otherMNode.tEdges; // this is copied by reference!
            neighbors = new List<MNode>();
            children = otherMNode.children;
            height = otherMNode.height;
            flaps = otherMNode.flaps; // this is copied by reference!
            labels = otherMNode.labels; // this is copied by reference!
            placeHolders = otherMNode.placeHolders; // this is copied by reference!
            contour = otherMNode.contour; // this is copied by reference!
            parent = otherMNode.parent; // this is copied by reference!
            nodeLines = otherMNode.nodeLines; // this is copied by reference!
            leafDist = otherMNode.leafDist;
            rootDist = otherMNode.rootDist;
            customFlaps = otherMNode.customFlaps; // this is copied by reference!
            inNode = otherMNode.inNode; // this is copied by reference!
            tMesh = otherMNode.tMesh; // this is copied by reference!
            tMeshVertices = otherMNode.tMeshVertices; // this is copied by reference!
            position = otherMNode.position;
            tMeshOrigId = otherMNode.tMeshOrigId;
            thinVerts = otherMNode.thinVerts;
            // plane duplicates
            NodePlane = otherMNode.NodePlane;
            // PlaneNodeVerts is shared as well, so when FaceCollision fills it for one node it is
            // filled for both.
            PlaneNodeVerts = otherMNode.PlaneNodeVerts;
            MaxEdgeSq = otherMNode.MaxEdgeSq;
            thinCoef = otherMNode.thinCoef;
            flapSide = otherMNode.flapSide;
        }


        // create a duplicate, but copy lists by reference only
        public MNode Duplicate()
        {
            // The new node starts from the plain constructor, and its defaults are then
            // overwritten field by field.
            MNode tMNode = new MNode(this.meshid);
            tMNode.origMeshid = this.origMeshid;
            tMNode.weight = this.weight;
            tMNode.Key = Key;
            // New list objects hold the same MEdge, MNode, Curve and Plane elements. Adding to or
            // removing from the copy's lists leaves the original alone, but a change to a shared
            // element shows in both.
            tMNode.edges = new List<MEdge>(this.edges);
            // copy tEdges references
            tMNode.tEdges = new List<int>(this.tEdges);
            // copy neighbors references
            tMNode.neighbors = new List<MNode>(this.neighbors);
            tMNode.children = children;
            tMNode.height = height;
            // copy flap references
            tMNode.flaps = new List<Curve>(flaps);
            tMNode.labels = new List<string>(labels);
            tMNode.placeHolders = new List<Plane>(placeHolders);
            tMNode.contour = contour;
            tMNode.parent = parent;
            tMNode.nodeLines = new List<Curve>(nodeLines);
            tMNode.leafDist = leafDist;
            tMNode.rootDist = rootDist;
            tMNode.customFlaps = new List<List<Curve>>(customFlaps);
            tMNode.inNode = new List<Curve>(inNode);
            // tMesh is the only member copied in depth; a null tMesh stays null.
            if (tMesh != null)
                tMNode.tMesh = tMesh.DuplicateMesh();
            else tMNode.tMesh = null;
            tMNode.tMeshVertices = new List<Point3d>(tMeshVertices);
            tMNode.position = position;
            tMNode.tMeshOrigId = tMeshOrigId;
            // thinVerts and PlaneNodeVerts keep the very same list objects as the source.
            tMNode.thinVerts = thinVerts;
            tMNode.NodePlane = NodePlane;
            tMNode.PlaneNodeVerts = PlaneNodeVerts;
            tMNode.MaxEdgeSq = MaxEdgeSq;
            tMNode.thinCoef = thinCoef;
            tMNode.flapSide = flapSide;
            return tMNode;
        }

        /// <summary>
        /// Index of the mesh face this node stands for. GetPoints4Node, SetNodeContour and
        /// GetNodeCenter read that face, and Equals, GetHashCode and IsValid rely on it.
        /// </summary>
        public int meshid;
        public int origMeshid; // the original mesh id that might be deleted later 
        /// <summary>
        /// Not stored by the binary formatter, so after deserialization this is null until it is
        /// rebuilt.
        /// </summary>
        [NonSerialized]
        public List<MNode> neighbors;
        public double weight;
        public List<MEdge> edges;
        public List<int> tEdges;
        /// <summary>
        /// Zero until FaceCollision sets it to the largest squared edge length in plane space,
        /// doubled for faces with more than three vertices.
        /// </summary>
        public double MaxEdgeSq { get; set; }
        /// <summary>
        /// Key and the public field key read and write the same value.
        /// </summary>
        public double Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        public double key;
        public MNode parent;
        public int children;
        public Curve contour; // the polygonal boundary of the face this node represents
        public List<Curve> flaps; // the polylines used to make the joints
        public double thinCoef = -1.0; // thin coeficient for current node
        public Plane NodePlane { get; set; } = Plane.Unset; // the plane in which this this node and its flaps exist 
        public List<Point3d> PlaneNodeVerts { get; set; } = new List<Point3d>(); // original node vertices projected on the node plane 

        public double height; // the height of leaf
        public List<string> labels; // the labels that refer to a specific curve in the same list index.
        public List<Plane> placeHolders; // the placeholders for the labels that are precalculated once the flaps have been calculated
        public List<Curve> nodeLines; // the polylines that cover the middle of a node
        // bfs parameters
        public int leafDist;
        public int rootDist;

        public List<List<Curve>> customFlaps; // keep the user modified custom flaps
        public List<Curve> inNode; // store the inside registration curves
        public Mesh tMesh; // the mesh that represents this node
        public List<Point3d> tMeshVertices; // the basic four vertices for constructing the tmesh
        public MeshPos position;
        public int tMeshOrigId;
        public List<int> thinVerts; // thinned vertices of this node (a subset of vertices of the node->mesh->face)
        public bool flapSide = true; // helper field: keep the best flaps position on the node contour (or thinned contour) when creating node placeholders
        /// <summary>
        /// A node made with -1, as MNodeGoo makes by default, is invalid.
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                return (meshid >= 0);
            }
        }


        /// <summary>
        /// Only meshid is compared, so a duplicate equals its source, and any two nodes for the
        /// same face are equal.
        /// </summary>
        public override bool Equals(object node)
        {
            if (!(node is MNode)) return false;
            MNode nodeM = (MNode)node;
            return meshid == nodeM.meshid;
        }


        // Equal nodes have the same meshid, so they hash alike.
        public override int GetHashCode()
        {
            return meshid.GetHashCode();
        }


        /// <summary>
        /// Edge and neighbour ids are joined with '|', for example ' edges=3|7|', and missing parts
        /// are written as none or null.
        /// </summary>
        public override string ToString()
        {
            string meshIdText = "meshId=" + meshid.ToString();
            string ormesh = " origMeshId=" + origMeshid.ToString();
            string ed = " edges=";
            if (this.edges != null && this.edges.Count > 0)
                foreach (MEdge e in this.edges)
                {
                    ed += e.meshid.ToString();
                    ed += "|";
                }
            else
                ed += "none";
            string ne = " neighbors=";
            if (neighbors != null && neighbors.Count > 0)
                foreach (MNode n in neighbors)
                {
                    ne += n.meshid.ToString();
                    ne += ("|");
                }
            else
                ne += "none";
            string flapsCount = " flaps no=";
            if (flaps != null)
            {
                flapsCount += flaps.Count.ToString();
            }
            else
                flapsCount += "null";
            string customFl = " C_flaps no=";
            if (customFlaps != null)
            {
                customFl += customFlaps.Count.ToString();
            }
            else
                customFl += "null";
            string par = " parentId=";
            if (parent != null)
            {
                par += parent.meshid.ToString();
            }
            else
                par += "null";
            string innodeCurve = " inside crvs no=";
            if (inNode != null)
            {
                innodeCurve += inNode.Count.ToString();
            }
            else
                innodeCurve += "null";

            return meshIdText + ormesh + ed + ne + flapsCount + customFl + par + innodeCurve;
        }


        //	<summary>
        //	Returns a list of valid vertices given a face index
        //	Points are in counter clock wise order, if points repeat, function takes care of that
        // </summary>
        static public List<int> GetVertex4Face(Mesh mesh, int face)
        {
            List<int> res = new List<int>();
            res.Add(mesh.Faces[face].A);
            res.Add(mesh.Faces[face].B);
            res.Add(mesh.Faces[face].C);
            // A triangle face repeats C in D, so only three indices come back: A=0, B=1, C=2, D=2
            // gives [0, 1, 2].
            if (mesh.Faces[face].C != mesh.Faces[face].D)
            {
                res.Add(mesh.Faces[face].D);
            }
            return res;
        }




        //	<summary>
        //	Returns a list of valid points given a node, uses GetVertex4Face.
        // </summary>
        public List<Point3d> GetPoints4Node(Mesh mesh)
        {
            List<Point3d> points = new List<Point3d>();
            // meshid is used as the face index, so it must be a valid face of the mesh passed in.
            List<int> temp = GetVertex4Face(mesh, meshid);
            foreach (int index in temp)
            {
                points.Add(mesh.Vertices[index]);
            }
            return points;
        }




        //	<summary>
        //	Set the closed contour polyline of this node from its mesh face.
        // </summary>
        public void SetNodeContour(Mesh mesh)
        {
            List<Point3d> points = GetPoints4Node(mesh);
            // Repeating the first point closes the polyline: a quad gives five points and a
            // triangle four.
            points.Add(points[0]);
            contour = new PolylineCurve(points);
        }




        //	<summary>
        //	Returns the center point of the mesh face of this node.
        // </summary>
        public Point3d GetNodeCenter(Mesh mesh)
        {
            return mesh.Faces.GetFaceCenter(meshid);
        }


        /// <summary>
        /// Moves tMesh in place; tMesh must not be null.
        /// </summary>
        public void OffsetThinNodeMesh(Vector3d dir)
        {
            tMesh.Translate(dir);
        }


        /* Detectt collision between left and right nodes/faces. The left node should have
         * a 'flap' side (left/ rigth)  */
        public Boolean FaceCollision(MNode other, Plane meshPlane)
        {
            // create points in plane space
            if (this.PlaneNodeVerts?.Count < 3)
            {
                // Plane-space vertices are built once from the start points of the contour
                // segments, remapped into meshPlane coordinates so that X and Y lie in the plane.
                // They are stored on the node and reused on later calls, and contour must already
                // be set.
                foreach (Point3d p in contour.DuplicateSegments().Select(x => x.PointAtStart))
                {
                    Point3d remaped;
                    if (meshPlane.RemapToPlaneSpace(p, out remaped))
                    {
                        this.PlaneNodeVerts.Add(remaped);
                    }
                    else
                        throw new Exception("No mesh plane conversion possible!");
                }
            }
            
            // The other node gets the same treatment, so this call can change both nodes.
            if (other.PlaneNodeVerts?.Count < 3)
            {
                foreach (Point3d p in other.contour.DuplicateSegments().Select(x => x.PointAtStart))
                {
                    Point3d remaped;
                    if (meshPlane.RemapToPlaneSpace(p, out remaped))
                    {
                        other.PlaneNodeVerts.Add(remaped);
                    }
                    else
                        throw new Exception("No mesh plane conversion possible!");
                }
            }

            // MaxEdgeSq is computed once, wrapping from the last vertex back to the first. For a
            // unit square each edge gives 1, and doubling for four vertices gives 2, the squared
            // diagonal.
            if (this.MaxEdgeSq == 0)
            {
                for (int i = 0; i < this.PlaneNodeVerts.Count; i++)
                {
                    Point3d p = this.PlaneNodeVerts[i];
                    double d = p.DistanceToSquared(this.PlaneNodeVerts[(i + 1) % this.PlaneNodeVerts.Count]);
                    if (this.MaxEdgeSq < d)
                        this.MaxEdgeSq = d;
                }
                if (this.PlaneNodeVerts.Count > 3) // if node face quad double the max distance between vertices
                    this.MaxEdgeSq *= 2;
            }
            // The same computation runs for the other node and is stored on it.
            if (other.MaxEdgeSq == 0)
            {
                for (int j = 0; j < other.PlaneNodeVerts.Count; j++)
                {
                    Point3d p = other.PlaneNodeVerts[j];
                    double d = p.DistanceToSquared(other.PlaneNodeVerts[(j + 1) % other.PlaneNodeVerts.Count]);
                    if (other.MaxEdgeSq < d)
                        other.MaxEdgeSq = d;
                }
                if (other.PlaneNodeVerts.Count > 3) // if node face quad double the max distance between vertices
                    other.MaxEdgeSq *= 2;
            }

            // calculate if the current face collides with the 'next' placeholder
            foreach (Point3d pl in this.PlaneNodeVerts)
            {
                foreach (Point3d pr in other.PlaneNodeVerts)
                {
                    // For two unit squares the limit is 1.6 * (2 + 2) = 6.4, so the method returns
                    // false as soon as any vertex pair is more than about 2.53 apart.
                    if (pl.DistanceToSquared(pr) > 1.6 * (this.MaxEdgeSq + other.MaxEdgeSq))
          						return false; // points to far from each other , so the collision close proximity check is not needed 
                }
            }

            // Otherwise every edge of this node is tested against every edge of the other.
            // SegmentIntersect reads only X and Y, which here are plane coordinates.
            for (int iL = 0; iL < this.PlaneNodeVerts.Count; iL++)
            {
                for (int iR = 0; iR < other.PlaneNodeVerts.Count; iR++)
                {
                    if (Tools.SegmentIntersect(PlaneNodeVerts[iL], this.PlaneNodeVerts[(iL + 1) % this.PlaneNodeVerts.Count], other.PlaneNodeVerts[iR], other.PlaneNodeVerts[(iR + 1) % other.PlaneNodeVerts.Count]))
                        return true;

                }
            }
            return false;
        }

    }
}
