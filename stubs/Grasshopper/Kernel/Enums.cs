// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
using System;

namespace Grasshopper.Kernel
{
    /// <summary>How a parameter hands its data to SolveInstance.</summary>
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    /// <summary>The toolbar panel section an object shows in (spelled as the host spells it).</summary>
    [Flags]
    public enum GH_Exposure
    {
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16
    }

    public enum GH_RuntimeMessageLevel
    {
        Remark,
        Warning,
        Error
    }
}
