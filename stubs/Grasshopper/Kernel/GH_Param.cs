// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>An object that can be hidden from the viewport preview.</summary>
    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
    }

    /// <summary>A parameter: an input or output of a component, holding a data tree.</summary>
    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        Guid ComponentGuid { get; }
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddSource(IGH_Param source);
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void AddVolatileDataTree(IGH_Structure tree);
        void ClearData();
        void CollectData();
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    }

    /// <summary>
    /// A parameter whose data are goo of type T. Data entering it are cast to T (a new T takes
    /// them through CastFrom); what cannot be cast becomes a null item and an error message.
    /// </summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_PreviewObject where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> m_sources = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
          : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; set; }

        public bool Optional { get; set; }

        public bool Hidden { get; set; }

        public GH_Structure<T> VolatileData => m_data;

        IGH_Structure IGH_Param.VolatileData => m_data;

        public int VolatileDataCount => m_data.DataCount;

        /// <summary>Wires the output of another object into this parameter.</summary>
        public void AddSource(IGH_Param source)
        {
            if (!m_sources.Contains(source))
            {
                m_sources.Add(source);
            }
        }

        /// <summary>Puts an item at the index of the branch (padding the branch with nulls).</summary>
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            List<T> branch = m_data.EnsurePath(path);
            T goo = Convert(data);
            while (branch.Count < index)
            {
                branch.Add(null);
            }
            if (index >= 0 && index < branch.Count)
            {
                branch[index] = goo;
            }
            else
            {
                branch.Add(goo);
            }
        }

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            List<T> branch = m_data.EnsurePath(path);
            foreach (object data in list)
            {
                branch.Add(Convert(data));
            }
        }

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            foreach (GH_Path path in tree.Paths)
            {
                AddVolatileDataList(path, tree.get_Branch(path));
            }
        }

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>
        /// Takes the data of the wired sources when there are any; otherwise keeps the data put in,
        /// or, when there is none, takes the default (persistent) data.
        /// </summary>
        public override void CollectData()
        {
            if (m_sources.Count > 0)
            {
                ClearData();
                foreach (IGH_Param source in m_sources)
                {
                    AddVolatileDataTree(source.VolatileData);
                }
                return;
            }
            GH_Structure<T> defaults = DefaultData;
            if (m_data.DataCount == 0 && defaults != null && defaults.DataCount > 0)
            {
                m_data.Clear();
                AddVolatileDataTree(defaults);
            }
        }

        /// <summary>The data used when nothing else is given, if the parameter keeps any.</summary>
        internal virtual GH_Structure<T> DefaultData => null;

        internal T Convert(object data)
        {
            if (data == null)
            {
                return null;
            }
            T goo;
            if (CastData(data, out goo))
            {
                return goo;
            }
            string from = data is IGH_Goo ? ((IGH_Goo)data).TypeName : data.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + from + " to " + GooCast.TypeName(typeof(T)));
            return null;
        }

        internal virtual bool CastData(object data, out T goo)
        {
            return GooCast.ToGoo(data, out goo);
        }
    }

    /// <summary>A parameter that can keep default data of its own (its persistent data).</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> m_persistent = new GH_Structure<T>();

        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
          : base(name, nickname, description, category, subcategory, access)
        {
        }

        /// <summary>Replaces the persistent data by the values, as one list at {0}.</summary>
        internal void SetPersistentData(params object[] values)
        {
            m_persistent.Clear();
            List<T> branch = m_persistent.EnsurePath(new GH_Path(0));
            foreach (object value in values)
            {
                T goo;
                if (GooCast.ToGoo(value, out goo))
                {
                    branch.Add(goo);
                }
            }
        }

        internal override GH_Structure<T> DefaultData => m_persistent;
    }
}
