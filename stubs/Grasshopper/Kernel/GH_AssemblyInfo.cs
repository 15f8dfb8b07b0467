// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
using System;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>Describes a plug-in assembly to the host; plug-ins override what they fill in.</summary>
    public abstract class GH_AssemblyInfo
    {
        protected GH_AssemblyInfo()
        {
        }

        public virtual string Name => string.Empty;
        public virtual Bitmap Icon => null;
        public virtual string Description => string.Empty;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => string.Empty;
        public virtual string AuthorContact => string.Empty;
    }
}
