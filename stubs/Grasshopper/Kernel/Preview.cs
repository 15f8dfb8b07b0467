// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
// Preview drawing goes to the stand-in display pipeline, which only records what it is asked to draw.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>Data that can draw itself in the viewport.</summary>
    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    /// <summary>What a wire preview draws with.</summary>
    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness)
        {
            Pipeline = pipeline;
            Color = color;
            Thickness = thickness;
        }

        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    /// <summary>What a shaded preview draws with.</summary>
    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline)
        {
            Pipeline = pipeline;
        }

        public DisplayPipeline Pipeline { get; }
    }
}
