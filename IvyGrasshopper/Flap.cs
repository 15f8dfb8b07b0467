using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace IvyGrasshopper
{
    /// <summary>
    /// A flap for one edge of the original mesh: the edge ends, the direction of each side on the
    /// original (not unrolled) mesh and the 2d geometry of each side. A single flap has only side A.
    /// </summary>
    [Serializable]
    public class Flap
    {
        public Point3d From;
        public Point3d To;
        public Vector3d DirA;
        public Vector3d DirB;
        public List<Curve> GeoA;
        public List<Curve> GeoB;
        public bool IsDouble;
        /// <summary>
        /// Topology edge index of the original mesh the flap is used on.
        /// </summary>
        public int tEdge;

        public Flap()
        {
            GeoA = new List<Curve>();
            GeoB = new List<Curve>();
            IsDouble = false;
            tEdge = -1;
        }

        public Flap(Point3d from, Point3d to, Vector3d dir, List<Curve> geo, int tEdge)
        {
            From = from;
            To = to;
            DirA = dir;
            GeoA = geo;
            GeoB = new List<Curve>();
            IsDouble = false;
            this.tEdge = tEdge;
        }

        public Flap(Point3d from, Point3d to, Vector3d dirA, Vector3d dirB, List<Curve> geoA, List<Curve> geoB, int tEdge)
        {
            From = from;
            To = to;
            DirA = dirA;
            DirB = dirB;
            GeoA = geoA;
            GeoB = geoB;
            IsDouble = true;
            this.tEdge = tEdge;
        }

        /// <summary>
        /// Copy with its own duplicates of the curves.
        /// </summary>
        public Flap(Flap other)
        {
            From = other.From;
            To = other.To;
            DirA = other.DirA;
            DirB = other.DirB;
            GeoA = other.GeoA.Select(x => x.DuplicateCurve()).ToList();
            GeoB = other.GeoB.Select(x => x.DuplicateCurve()).ToList();
            IsDouble = other.IsDouble;
            tEdge = other.tEdge;
        }
    }
}
