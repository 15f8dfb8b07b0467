using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Ivy
{
    /// <summary>
    /// Unrolling of tree graphs: the faces of the tree are folded about the edges they share with
    /// their parents, fully into a plane (UnrollTree) or partly in 3D (UnrollTree_Viz).
    /// </summary>
    public static partial class MeshTools
    {
        /// <summary>
        /// Lays the faces of a tree graph flat into plane. The root face is moved rigidly onto the
        /// plane (its centre on the plane's origin, its first side along the plane's X axis, its
        /// normal along the plane's normal); every other face is turned about the edge it shares
        /// with its parent into its parent's plane, composed from the root. The result has one face
        /// per node, root first, each in its original vertex order; a face shares the vertices of
        /// the edge joining it to its parent and has its own copies of the others, so faces of
        /// different branches may overlap. oldnodes[k] is the node (original face) of flat face k,
        /// contoursList[k] the node's inNode curves moved with the face.
        /// </summary>
        public static Mesh UnrollTree(MGraph graph, Plane plane, int rootFace, out List<int> oldnodes, out List<List<Curve>> contoursList)
        {
            Mesh mesh = graph.baseMesh;
            List<Point3d> rootPts = graph.nodes.Single(x => x.meshid == rootFace).GetPoints4Node(mesh);
            Vector3d normal = FaceFitNormal(mesh, rootFace);
            Vector3d xDir = rootPts[1] - rootPts[0];
            // The first side is laid across the normal, which only matters for a non-planar root.
            xDir = xDir - normal * (xDir * normal);
            Plane rootPlane = new Plane(mesh.Faces.GetFaceCenter(rootFace), xDir, Vector3d.CrossProduct(normal, xDir));
            // The projection only takes out what a non-planar face sticks out of the plane.
            Transform toPlane = Transform.PlanarProjection(plane) * Transform.PlaneToPlane(rootPlane, plane);
            // Every hinge unfolds completely, whatever the nodes' root distances are.
            return FoldTree(graph, rootFace, 1.0, int.MinValue, toPlane, out oldnodes, out contoursList);
        }

        /// <summary>
        /// Unfolds a tree graph partly, in place in 3D: the root face stays where it is and every
        /// hinge is turned by coef times the angle that would lay the child into its parent's plane
        /// (0 = the original shape, 1 = flat on the root face's plane), composed from the root.
        /// Hinges into faces whose rootDist is below rootDistance are not turned, so those faces
        /// keep their places. The outputs are laid out as in UnrollTree.
        /// </summary>
        public static Mesh UnrollTree_Viz(MGraph graph, int rootFace, double coef, int rootDistance, out List<int> faceCorrespondence, out List<List<Curve>> inNodeCurves)
        {
            return FoldTree(graph, rootFace, coef, rootDistance, Transform.Identity, out faceCorrespondence, out inNodeCurves);
        }

        /// <summary>
        /// Walks the tree breadth-first from rootFace; each face gets its parent's transform times
        /// the turn of their shared edge by coef times the full unfold angle (no turn when the
        /// face's rootDist is below rootDistance), and rootXform is applied last to every face.
        /// </summary>
        private static Mesh FoldTree(MGraph graph, int rootFace, double coef, int rootDistance, Transform rootXform, out List<int> faceIds, out List<List<Curve>> curves)
        {
            Mesh mesh = graph.baseMesh;
            Mesh folded = new Mesh();
            faceIds = new List<int>();
            curves = new List<List<Curve>>();

            List<MNode> order = new List<MNode> { graph.nodes.Single(x => x.meshid == rootFace) };
            List<int> parentOf = new List<int> { -1 };
            List<MEdge> hingeOf = new List<MEdge> { null };
            List<Transform> xforms = new List<Transform> { rootXform };
            // Topology vertex of the base mesh -> vertex of the folded mesh, per face in order.
            List<Dictionary<int, int>> vertexMaps = new List<Dictionary<int, int>>();
            HashSet<int> reached = new HashSet<int> { rootFace };

            for (int k = 0; k < order.Count; k++)
            {
                MNode node = order[k];
                Transform xform = xforms[k];
                int[] hingeVerts = new int[0];
                if (k > 0)
                {
                    IndexPair pair = mesh.TopologyEdges.GetTopologyVertices(hingeOf[k].meshid);
                    hingeVerts = new int[] { pair.I, pair.J };
                }

                // The face keeps its vertex order; the two ends of its hinge are its parent's
                // vertices, the other corners are its own.
                Dictionary<int, int> map = new Dictionary<int, int>();
                List<int> corners = new List<int>();
                foreach (int v in MNode.GetVertex4Face(mesh, node.meshid))
                {
                    int tv = mesh.TopologyVertices.TopologyVertexIndex(v);
                    int index;
                    if (!(hingeVerts.Contains(tv) && vertexMaps[parentOf[k]].TryGetValue(tv, out index)))
                    {
                        Point3d p = mesh.Vertices[v];
                        p.Transform(xform);
                        index = folded.Vertices.Count;
                        folded.Vertices.Add(p);
                    }
                    map[tv] = index;
                    corners.Add(index);
                }
                vertexMaps.Add(map);
                if (corners.Count == 4)
                {
                    folded.Faces.AddFace(new MeshFace(corners[0], corners[1], corners[2], corners[3]));
                }
                else
                {
                    folded.Faces.AddFace(new MeshFace(corners[0], corners[1], corners[2]));
                }
                faceIds.Add(node.meshid);

                List<Curve> moved = new List<Curve>();
                if (node.inNode != null)
                {
                    foreach (Curve c in node.inNode)
                    {
                        Curve copy = c.DuplicateCurve();
                        copy.Transform(xform);
                        moved.Add(copy);
                    }
                }
                curves.Add(moved);

                for (int i = 0; i < node.edges.Count; i++)
                {
                    MNode child = node.neighbors[i];
                    if (!reached.Add(child.meshid)) continue;
                    MEdge edge = node.edges[i];
                    Transform childXform = xform;
                    if (child.rootDist >= rootDistance)
                    {
                        Line hinge = mesh.TopologyEdges.EdgeLine(edge.meshid);
                        Vector3d axis = hinge.To - hinge.From;
                        axis.Unitize();
                        // Turning the child's normal onto its parent's about the shared edge lays
                        // the child into its parent's plane, on the other side of the edge. The
                        // shorter way round is the unfolding one.
                        double angle = Vector3d.VectorAngle(FaceFitNormal(mesh, child.meshid), FaceFitNormal(mesh, node.meshid), new Plane(hinge.From, axis));
                        if (angle > Math.PI) angle -= 2 * Math.PI;
                        childXform = xform * Transform.Rotation(coef * angle, axis, hinge.From);
                    }
                    order.Add(child);
                    parentOf.Add(k);
                    hingeOf.Add(edge);
                    xforms.Add(childXform);
                }
            }
            return folded;
        }

        /// <summary>
        /// Unit normal of the face's best-fit plane, turned to the side of the face's own normal.
        /// </summary>
        private static Vector3d FaceFitNormal(Mesh mesh, int face)
        {
            Vector3d faceNormal = new Vector3d(mesh.FaceNormals[face]);
            Plane fit;
            double deviation;
            if (Plane.FitPlaneToPoints(MNode.GetVertex4Face(mesh, face).Select(x => (Point3d)mesh.Vertices[x]), out fit, out deviation) != PlaneFitResult.Success)
            {
                faceNormal.Unitize();
                return faceNormal;
            }
            Vector3d normal = fit.ZAxis;
            normal.Unitize();
            if (normal * faceNormal < 0)
            {
                normal = -normal;
            }
            return normal;
        }
    }
}
