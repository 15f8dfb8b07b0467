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
        hidden = 1,
        primary = 2,
        secondary = 4,
        tertiary = 8,
        quarternary = 16,
        quinary = 32,
        senary = 64,
        septenary = 128
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }
}
