// Stand-in for the host's Grasshopper library (Grasshopper and GH_IO), written from Ivy's callers.
// Namespaces that Ivy names in using directives: Grasshopper.Instances is named by `using static`;
// Grasshopper.Kernel.Geometry and Grasshopper.Kernel.Geometry.Voronoi are named but none of their
// types is used, so each holds one internal placeholder only to exist.

namespace Grasshopper
{
    /// <summary>The host's application-wide instances; Ivy names the type and uses no member.</summary>
    public static class Instances
    {
    }
}

namespace Grasshopper.Kernel.Geometry
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Grasshopper.Kernel.Geometry.Voronoi
{
    internal static class NamespacePlaceholder
    {
    }
}
