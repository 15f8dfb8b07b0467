/*
 * Wraps a Flap as Grasshopper data so flaps can pass between components. The constructors and
 * Duplicate never leave Value null, putting a new Flap in place of a missing one, and Duplicate
 * builds a new Flap from the current one.
 */
using Grasshopper.Kernel.Types;

namespace IvyGrasshopper
{
    public class FlapGoo : GH_Goo<Flap>
    {
        public FlapGoo()
        {
            this.Value = new Flap();
        }
        public FlapGoo(Flap flap)
        {
            if (flap == null)
            {
                flap = new Flap();
            }
            this.Value = flap;
        }

        public override IGH_Goo Duplicate()
        {
            return new FlapGoo(this.Value == null ? new Flap() : new Flap(this.Value));
        }

        /// <summary>
        /// A flap is valid only when it holds an edge index of zero or more.
        /// </summary>
        public override bool IsValid => Value != null && Value.tEdge >= 0;

        public override string TypeDescription => "A fabrication flap for one mesh edge";

        public override string TypeName => "Flap";

        public override string ToString()
        {
            return this.Value == null ? "Null Flap" : (this.Value.IsDouble ? "Double flap on edge " : "Flap on edge ") + this.Value.tEdge;
        }
    }
}
