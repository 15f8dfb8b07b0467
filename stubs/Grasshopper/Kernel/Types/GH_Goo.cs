// Stand-in for the host's Grasshopper library (Grasshopper.Kernel.Types), written from Ivy's callers.
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>Any data item that travels between parameters.</summary>
    public interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string IsValidWhyNot { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
    }

    /// <summary>A data item that holds geometry.</summary>
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    /// <summary>Base of the data items: a wrapper around a Value of type T.</summary>
    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        public virtual T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public abstract bool IsValid { get; }

        public virtual string IsValidWhyNot => IsValid ? string.Empty : "No explanation available";

        public abstract string TypeName { get; }

        public abstract string TypeDescription { get; }

        public abstract IGH_Goo Duplicate();

        /// <summary>Takes the value from another object; the base knows no conversion.</summary>
        public virtual bool CastFrom(object source)
        {
            return false;
        }

        /// <summary>Hands the value out when the target type can hold it.</summary>
        public virtual bool CastTo<Q>(out Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(T)))
            {
                target = (Q)(object)m_value;
                return true;
            }
            target = default(Q);
            return false;
        }

        public virtual object ScriptVariable()
        {
            return Value;
        }

        public virtual bool Write(GH_IWriter writer)
        {
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            return true;
        }
    }

    /// <summary>Base of the geometric data items; Duplicate is DuplicateGeometry.</summary>
    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T internal_data) : base(internal_data)
        {
        }

        public abstract IGH_GeometricGoo DuplicateGeometry();

        public abstract BoundingBox Boundingbox { get; }

        public abstract BoundingBox GetBoundingBox(Transform xform);

        public abstract IGH_GeometricGoo Transform(Transform xform);

        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);

        public override IGH_Goo Duplicate()
        {
            return DuplicateGeometry();
        }
    }
}
