// Stand-in for Rhino's library RhinoCommon (namespace Rhino.Display), written from Ivy's callers:
// the display pipeline only records what it is asked to draw.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse, double transparency)
        {
            m_diffuse = diffuse;
            m_transparency = transparency;
        }

        private readonly Color m_diffuse;
        private readonly double m_transparency;
    }

    public class DisplayPipeline
    {
        /// <summary>Every object asked to be drawn, in call order (meshes and curves).</summary>
        public List<object> Drawn { get; } = new List<object>();

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material)
        {
            Drawn.Add(mesh);
        }

        public void DrawMeshWires(Mesh mesh, Color color, int thickness)
        {
            Drawn.Add(mesh);
        }

        public void DrawCurve(Curve curve, Color color, int thickness)
        {
            Drawn.Add(curve);
        }
    }
}
