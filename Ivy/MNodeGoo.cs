/*
 * Wraps an MNode for Grasshopper and never holds null: the default and null-argument constructors
 * use MNode(-1), which IsValid reports as invalid. Duplicate relies on MNode.Duplicate, so the
 * copy gets new lists over shared elements and its own tMesh.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System.Runtime.Serialization.Formatters.Binary;

namespace Ivy
{
    public class MNodeGoo : GH_Goo<MNode>
    {
        public MNodeGoo()
        {
            this.Value = new MNode(-1);
        }
        /// <summary>
        /// Any id is accepted; a negative id makes an invalid node.
        /// </summary>
        public MNodeGoo(int id)
        {
            this.Value = new MNode(id);

        }
        public MNodeGoo(MNode node)
        {
            if (node == null)
            {
                node = new MNode(-1);
            }
            this.Value = node;
        }


        public MNodeGoo DuplicateMNodeGoo()
        {
            return new MNodeGoo(this.Value == null ? new MNode(-1) : this.Value.Duplicate());
        }
        public override IGH_Goo Duplicate()
        {
            return DuplicateMNodeGoo();
        }

        public override bool IsValid => Value.IsValid;

        public override string TypeDescription => "A graph node";

        public override string TypeName => "MNode";

        public override string ToString()
        {
            return this.Value == null ? "Null MNode" : this.Value.ToString();
        }
    }
}
