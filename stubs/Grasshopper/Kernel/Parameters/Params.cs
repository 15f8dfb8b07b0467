// Stand-in for the host's Grasshopper library (Grasshopper.Kernel.Parameters), written from Ivy's
// callers: the built-in parameters that the Add...Parameter calls create.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer()
          : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{71fbb883-5089-4ed7-b588-927548a26d39}");
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number()
          : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{f6319123-870c-4a85-b692-051b4fbac71c}");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean()
          : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{c3ed02fe-09a2-4bf2-be35-40b1e51ef2f8}");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String()
          : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{e5be61be-3adb-4219-b616-30fa4a126ec6}");
    }

    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval()
          : base("Domain", "Dom", "Contains a collection of numeric domains", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{d8eccbfc-e9eb-4b35-ac15-8238c100d335}");
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point()
          : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{105107a3-c5fc-49a0-a30e-60d8a86c316c}");
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector()
          : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{85ed3e05-60b6-4cbf-b92f-b41d94abdf55}");
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line()
          : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{db9fbc35-ca8d-455b-bec6-b7206bc73e0e}");
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane()
          : base("Plane", "Pln", "Contains a collection of three-dimensional planes", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{aed77ff3-d6f2-4091-965a-ce0abca81656}");
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve()
          : base("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{a9e505cb-98e3-4f6b-90c3-86d2bc338f57}");
    }

    public class Param_Mesh : GH_PersistentParam<GH_Mesh>
    {
        public Param_Mesh()
          : base("Mesh", "M", "Contains a collection of polygon meshes", "Params", "Geometry", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{ae09d2cf-c03f-48b1-96a9-89358ab369d2}");
    }

    /// <summary>Generic data: keeps any goo as it is and wraps other objects in GH_ObjectWrapper.</summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject()
          : base("Generic Data", "Data", "Contains a collection of generic data", "Params", "Primitive", GH_ParamAccess.item)
        {
        }

        public override Guid ComponentGuid => new Guid("{bf34cbdf-a365-482b-be7f-ab02715703c8}");

        internal override bool CastData(object data, out IGH_Goo goo)
        {
            // Here every object that is not goo is wrapped in GH_ObjectWrapper, unlike
            // Grasshopper, which first turns known types such as Point3d or Curve into their own
            // goo.
            goo = data as IGH_Goo ?? new GH_ObjectWrapper(data);
            return true;
        }
    }
}
