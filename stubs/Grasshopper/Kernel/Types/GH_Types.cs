// Stand-in for the host's Grasshopper library (Grasshopper.Kernel.Types), written from Ivy's callers:
// the data items of the built-in parameters and the casts Ivy's components rely on.
using System;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Number conversions shared by the numeric items (goo are read through their value).</summary>
    internal static class GooNumbers
    {
        internal static bool ToDouble(object source, out double value)
        {
            IGH_Goo goo = source as IGH_Goo;
            if (goo != null)
            {
                source = goo.ScriptVariable();
            }
            if (source is int) { value = (int)source; return true; }
            if (source is double) { value = (double)source; return true; }
            if (source is float) { value = (float)source; return true; }
            if (source is long) { value = (long)source; return true; }
            value = 0;
            return false;
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(Value);

        /// <summary>Numbers are rounded to the nearest integer.</summary>
        public override bool CastFrom(object source)
        {
            // Here, and in GH_Number, only int, double, float and long values convert, either bare
            // or read from goo. Grasshopper also casts booleans (True as 1, False as 0) and
            // numeric text to numbers.
            double d;
            if (!GooNumbers.ToDouble(source, out d) || Math.Abs(d) > int.MaxValue)
            {
                return false;
            }
            Value = (int)Math.Round(d);
            return true;
        }

        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q) == typeof(double)) { target = (Q)(object)(double)Value; return true; }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Number))) { target = (Q)(object)new GH_Number(Value); return true; }
            return base.CastTo(out target);
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double internal_data) : base(internal_data) { }

        public override bool IsValid => !double.IsNaN(Value) && !double.IsInfinity(Value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(Value);

        public override bool CastFrom(object source)
        {
            double d;
            if (!GooNumbers.ToDouble(source, out d))
            {
                return false;
            }
            Value = d;
            return true;
        }

        /// <summary>Integers are the number rounded to the nearest integer.</summary>
        public override bool CastTo<Q>(out Q target)
        {
            if (typeof(Q) == typeof(int) && Math.Abs(Value) <= int.MaxValue) { target = (Q)(object)(int)Math.Round(Value); return true; }
            if (typeof(Q).IsAssignableFrom(typeof(GH_Integer)) && Math.Abs(Value) <= int.MaxValue) { target = (Q)(object)new GH_Integer((int)Math.Round(Value)); return true; }
            return base.CastTo(out target);
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean (True or False)";
        public override IGH_Goo Duplicate() => new GH_Boolean(Value);

        public override bool CastFrom(object source)
        {
            // Here only booleans are taken, unlike Grasshopper, which also casts numbers (zero as
            // False, any other value as True) and the text True or False.
            if (source is GH_Boolean) { Value = ((GH_Boolean)source).Value; return true; }
            if (source is bool) { Value = (bool)source; return true; }
            return false;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string internal_data) : base(internal_data) { }

        public override bool IsValid => Value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A string of characters";
        public override IGH_Goo Duplicate() => new GH_String(Value);

        /// <summary>Text takes strings.</summary>
        public override bool CastFrom(object source)
        {
            // Here only strings are taken, unlike Grasshopper, which also turns numbers, points
            // and most other data into their text.
            if (source is string) { Value = (string)source; return true; }
            return false;
        }
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric interval (domain)";
        public override IGH_Goo Duplicate() => new GH_Interval(Value);

        public override bool CastFrom(object source)
        {
            // Here only domains are taken, unlike Grasshopper, which also casts a number x to the
            // domain from 0 to x.
            if (source is GH_Interval) { Value = ((GH_Interval)source).Value; return true; }
            if (source is Interval) { Value = (Interval)source; return true; }
            return false;
        }
    }

    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override IGH_Goo Duplicate() => new GH_Point(Value);

        public override bool CastFrom(object source)
        {
            if (source is GH_Point) { Value = ((GH_Point)source).Value; return true; }
            if (source is Point3d) { Value = (Point3d)source; return true; }
            return false;
        }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(Value);

        public override bool CastFrom(object source)
        {
            if (source is GH_Vector) { Value = ((GH_Vector)source).Value; return true; }
            if (source is Vector3d) { Value = (Vector3d)source; return true; }
            return false;
        }
    }

    public class GH_Line : GH_Goo<Line>
    {
        public GH_Line() { }
        public GH_Line(Line internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Line";
        public override string TypeDescription => "A line segment";
        public override IGH_Goo Duplicate() => new GH_Line(Value);

        public override bool CastFrom(object source)
        {
            if (source is GH_Line) { Value = ((GH_Line)source).Value; return true; }
            if (source is Line) { Value = (Line)source; return true; }
            return false;
        }
    }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane() { }
        public GH_Plane(Plane internal_data) : base(internal_data) { }

        public override bool IsValid => true;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override IGH_Goo Duplicate() => new GH_Plane(Value);

        public override bool CastFrom(object source)
        {
            if (source is GH_Plane) { Value = ((GH_Plane)source).Value; return true; }
            if (source is Plane) { Value = (Plane)source; return true; }
            return false;
        }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve() { }
        public GH_Curve(Curve internal_data) : base(internal_data) { }

        public override bool IsValid => Value != null;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override IGH_Goo Duplicate() => new GH_Curve(Value?.DuplicateCurve());

        /// <summary>Curves, and lines as line curves.</summary>
        public override bool CastFrom(object source)
        {
            // Here only curves and lines are taken, unlike Grasshopper, which also casts circles,
            // arcs, polylines and rectangles to curves.
            if (source is GH_Curve) { Value = ((GH_Curve)source).Value; return true; }
            if (source is Curve) { Value = (Curve)source; return true; }
            if (source is GH_Line) { Value = new LineCurve(((GH_Line)source).Value); return true; }
            if (source is Line) { Value = new LineCurve((Line)source); return true; }
            return false;
        }
    }

    public class GH_Mesh : GH_Goo<Mesh>
    {
        public GH_Mesh() { }
        public GH_Mesh(Mesh internal_data) : base(internal_data) { }

        public override bool IsValid => Value != null && Value.IsValid;
        public override string TypeName => "Mesh";
        public override string TypeDescription => "A polygon mesh";
        public override IGH_Goo Duplicate() => new GH_Mesh(Value?.DuplicateMesh());

        public override bool CastFrom(object source)
        {
            // Here only meshes are taken, unlike Grasshopper, which also meshes breps and surfaces
            // that are cast to a mesh.
            if (source is GH_Mesh) { Value = ((GH_Mesh)source).Value; return true; }
            if (source is Mesh) { Value = (Mesh)source; return true; }
            return false;
        }
    }

    /// <summary>Wraps any object that is not an item of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object internal_data) : base(internal_data) { }

        public override bool IsValid => Value != null;
        public override string TypeName => Value == null ? "Null" : Value.GetType().Name;
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(Value);

        public override bool CastFrom(object source)
        {
            Value = source is GH_ObjectWrapper ? ((GH_ObjectWrapper)source).Value : source;
            return true;
        }

        public override bool CastTo<Q>(out Q target)
        {
            if (Value is Q) { target = (Q)Value; return true; }
            IGH_Goo goo = Value as IGH_Goo;
            if (goo != null) { return goo.CastTo(out target); }
            target = default(Q);
            return false;
        }
    }
}
