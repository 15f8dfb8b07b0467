using System;

using Grasshopper.Kernel;

namespace Ivy
{
  /// <summary>
  /// Parameter that carries mesh graphs between components. Data entering it is cast to
  /// MGraphGoo, so a wired mesh becomes a graph when it is one manifold piece.
  /// </summary>
  public class MGraphParameter : GH_Param<MGraphGoo>
  {
    public MGraphParameter()
      : base("MGraph", "G", "Contains a collection of mesh graphs", "Ivy", "1|Mesh Graph", GH_ParamAccess.item)
    {
    }

    public override Guid ComponentGuid => new Guid("{ba6f34d6-b5b3-43ad-9373-f8ac85b3f0de}");
  }
}
