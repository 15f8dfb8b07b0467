using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Ivy
{
    /// <summary>
    /// Mesh helpers used by MGraph and the fabrication components. Unrolling and flap layout
    /// live in the other parts of this class (MeshTools.Unroll.cs, MeshTools.Flaps.cs).
    /// </summary>
    public static partial class MeshTools
    {
        /// <summary>
        /// Returns a new mesh with the same faces in the same order, coincident vertices combined
        /// so that adjacent faces share topology edges, and the face windings made consistent.
        /// The input mesh is left untouched.
        /// </summary>
        public static Mesh RebuildMesh(Mesh inmesh)
        {
            Mesh mesh = inmesh.DuplicateMesh();
            // Combining keeps the first vertex of each coincident group and its colour, so the
            // vertex colours stay with their vertices.
            mesh.Vertices.CombineIdentical(true, true);
            // Flips face windings where needed, but never reorders or removes faces.
            mesh.UnifyNormals();
            return mesh;
        }

        /// <summary>
        /// True when the mesh has faces and every topology edge joins one or two faces, so that
        /// it can become a graph.
        /// </summary>
        public static bool ManifoldMesh(Mesh mesh)
        {
            if (mesh.Faces.Count == 0) return false;
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                if (mesh.TopologyEdges.GetConnectedFaces(i).Length > 2) return false;
            }
            return true;
        }

        /// <summary>
        /// Appends face faceIndex of source to target as one new face with its own copies of the
        /// vertices, in the same vertex order.
        /// </summary>
        public static void TransferFace(Mesh source, Mesh target, int faceIndex)
        {
            // A missing face would shift every later face of target, so it is an error.
            if (faceIndex < 0 || faceIndex >= source.Faces.Count)
            {
                throw new ArgumentOutOfRangeException("faceIndex", "The face " + faceIndex + " is not in the source mesh");
            }
            List<int> verts = MNode.GetVertex4Face(source, faceIndex);
            int start = target.Vertices.Count;
            foreach (int v in verts)
            {
                target.Vertices.Add(source.Vertices[v]);
            }
            if (verts.Count == 4)
            {
                target.Faces.AddFace(new MeshFace(start, start + 1, start + 2, start + 3));
            }
            else
            {
                target.Faces.AddFace(new MeshFace(start, start + 1, start + 2));
            }
        }

        /// <summary>
        /// Area of a triangle (3 points) or a quad (4 points, split along the 0-2 diagonal).
        /// </summary>
        public static double TriQuadArea(List<Point3d> pts)
        {
            double area = TriangleArea(pts[0], pts[1], pts[2]);
            if (pts.Count > 3)
            {
                area += TriangleArea(pts[0], pts[2], pts[3]);
            }
            return area;
        }

        private static double TriangleArea(Point3d a, Point3d b, Point3d c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z;
            double vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            double cx = uy * vz - uz * vy;
            double cy = uz * vx - ux * vz;
            double cz = ux * vy - uy * vx;
            return 0.5 * Math.Sqrt(cx * cx + cy * cy + cz * cz);
        }

        /// <summary>
        /// Moves the listed vertices of the mesh by move, in place. An index listed twice is
        /// moved twice.
        /// </summary>
        public static void MoveVertexes(Mesh mesh, List<int> vertexIndices, Vector3d move)
        {
            Transform xform = Transform.Translation(move);
            foreach (int i in vertexIndices)
            {
                Point3f p = mesh.Vertices[i];
                p.Transform(xform);
                mesh.Vertices[i] = p;
            }
        }

        /// <summary>
        /// Returns a new mesh where every vertex closer than the tolerance to a lower vertex is
        /// replaced in the faces by the lowest vertex of its group. The tolerance is compared with
        /// squared distances. Vertices are neither removed nor renumbered, and the faces keep their
        /// count and order, so recorded vertex and face indices stay valid.
        /// </summary>
        public static Mesh CollapseVertices(Mesh mesh, double tolerance)
        {
            int count = mesh.Vertices.Count;
            int[] keep = new int[count];
            // Only kept vertices go into the grid. The cell size is the plain distance, so any
            // vertex within the tolerance lies in one of the 27 cells around a point.
            double cell = Math.Sqrt(tolerance);
            var grid = new Dictionary<Tuple<long, long, long>, List<int>>();
            for (int i = 0; i < count; i++)
            {
                Point3d p = mesh.Vertices[i];
                long gx = (long)Math.Floor(p.X / cell), gy = (long)Math.Floor(p.Y / cell), gz = (long)Math.Floor(p.Z / cell);
                keep[i] = i;
                for (long x = gx - 1; x <= gx + 1; x++)
                {
                    for (long y = gy - 1; y <= gy + 1; y++)
                    {
                        for (long z = gz - 1; z <= gz + 1; z++)
                        {
                            List<int> inCell;
                            if (!grid.TryGetValue(Tuple.Create(x, y, z), out inCell)) continue;
                            foreach (int j in inCell)
                            {
                                if (j < keep[i] && p.DistanceToSquared(mesh.Vertices[j]) < tolerance)
                                {
                                    keep[i] = j;
                                }
                            }
                        }
                    }
                }
                if (keep[i] == i)
                {
                    var key = Tuple.Create(gx, gy, gz);
                    if (!grid.ContainsKey(key)) grid[key] = new List<int>();
                    grid[key].Add(i);
                }
            }

            Mesh collapsed = new Mesh();
            for (int i = 0; i < count; i++)
            {
                collapsed.Vertices.Add(mesh.Vertices[i]);
            }
            for (int f = 0; f < mesh.Faces.Count; f++)
            {
                MeshFace face = mesh.Faces[f];
                // A triangle has C == D, so it stays a triangle.
                collapsed.Faces.AddFace(new MeshFace(keep[face.A], keep[face.B], keep[face.C], keep[face.D]));
            }
            return collapsed;
        }

        /// <summary>
        /// Average of the centre points of the outlines; each centre is the mean of the outline's
        /// corners, counting the closing point of a closed outline once.
        /// </summary>
        public static Point3d AverageCenterPoints(IEnumerable<Polyline> outlines)
        {
            Point3d sum = new Point3d(0, 0, 0);
            int n = 0;
            foreach (Polyline pl in outlines)
            {
                int corners = pl.Count;
                if (corners > 1 && pl[0].DistanceTo(pl[corners - 1]) == 0) corners--;
                Point3d center = new Point3d(0, 0, 0);
                for (int i = 0; i < corners; i++)
                {
                    center += pl[i];
                }
                sum += center / corners;
                n++;
            }
            return sum / n;
        }

        /// <summary>
        /// Open flap outline from ln.From to ln.To. The flap lies in the plane of the edge and the
        /// side vector and reaches width away from the edge towards the side vector. Its far
        /// corners are moved bevel along the edge towards each other (a negative bevel moves them
        /// apart).
        /// </summary>
        public static Curve BuildFlap(Line ln, double width, double bevel, Vector3d direction)
        {
            Vector3d along = new Vector3d(ln.To.X - ln.From.X, ln.To.Y - ln.From.Y, ln.To.Z - ln.From.Z);
            along.Unitize();
            // Only the part of the side vector across the edge sets the flap direction.
            double dot = direction.X * along.X + direction.Y * along.Y + direction.Z * along.Z;
            Vector3d across = direction + along * -dot;
            across.Unitize();

            Point3d a = ln.From;
            a.Transform(Transform.Translation(across * width + along * bevel));
            Point3d b = ln.To;
            b.Transform(Transform.Translation(across * width + along * -bevel));
            return new PolylineCurve(new List<Point3d> { ln.From, a, b, ln.To });
        }
    }
}
