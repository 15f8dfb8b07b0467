// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
// It plays the host's part in a solution: parameters are registered when the component is
// constructed, CollectData gathers each input's data, ComputeData runs SolveInstance once per
// iteration and leaves the results in the outputs' VolatileData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>What SolveInstance reads its inputs from and writes its outputs to.</summary>
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_ActiveObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
          : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        /// <summary>The short text shown under the component.</summary>
        public string Message { get; set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>Builds the component menu; the component's own items come from AppendAdditionalComponentMenuItems.</summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            AppendAdditionalComponentMenuItems(menu);
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>The component's runtime messages of one level, then those of its parameters.</summary>
        public override IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            List<string> messages = base.RuntimeMessages(level).ToList();
            foreach (IGH_Param param in Params.Input.Concat(Params.Output))
            {
                messages.AddRange(param.RuntimeMessages(level));
            }
            return messages;
        }

        /// <summary>Drops the data of every parameter and all runtime messages.</summary>
        public override void ClearData()
        {
            base.ClearData();
            foreach (IGH_Param param in Params.Input.Concat(Params.Output))
            {
                param.ClearData();
            }
        }

        /// <summary>Expiring the solution drops the results.</summary>
        public override void ExpireSolution(bool recompute)
        {
            // Here only the outputs are cleared and recompute is ignored, unlike Grasshopper,
            // which also expires the objects downstream and schedules a new solution when
            // recompute is true.
            foreach (IGH_Param param in Params.Output)
            {
                param.ClearData();
            }
        }

        public override void CollectData()
        {
            foreach (IGH_Param param in Params.Input)
            {
                param.CollectData();
            }
        }

        /// <summary>
        /// Clears the outputs and runtime messages, then runs SolveInstance: skipped with a warning
        /// when a required input has no data; once when every item input holds at most one item;
        /// else once per item of the longest item input (list and tree inputs are given whole,
        /// shorter item inputs repeat their last item). An exception becomes an error message.
        /// </summary>
        public override void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (IGH_Param param in Params.Output)
            {
                param.ClearData();
            }

            bool missing = false;
            foreach (IGH_Param param in Params.Input)
            {
                if (!param.Optional && param.VolatileDataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + param.NickName + " failed to collect data");
                    missing = true;
                }
            }
            if (missing)
            {
                return;
            }

            // Here the solve count is the largest total item count of any item input, taken over
            // all its branches, unlike Grasshopper, which matches inputs branch by branch and
            // solves item by item within each matched branch.
            int iterations = 1;
            foreach (IGH_Param param in Params.Input)
            {
                if (param.Access == GH_ParamAccess.item)
                {
                    iterations = Math.Max(iterations, param.VolatileDataCount);
                }
            }

            DataAccess access = new DataAccess(this, iterations);
            for (int i = 0; i < iterations; i++)
            {
                access.Iteration = i;
                try
                {
                    SolveInstance(access);
                }
                catch (Exception e)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message);
                    return;
                }
            }
        }

        /// <summary>Registers the input parameters of a component.</summary>
        public class GH_InputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_InputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            public IGH_Param this[int index] => m_owner.Params.Input[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                return Register(m_owner.Params.Input, parameter, name, nickname, description, access);
            }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Integer(), name, nickname, description, access);
            }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
            {
                Param_Integer param = new Param_Integer();
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Number(), name, nickname, description, access);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
            {
                Param_Number param = new Param_Number();
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Boolean(), name, nickname, description, access);
            }

            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
            {
                Param_Boolean param = new Param_Boolean();
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Interval(), name, nickname, description, access);
            }

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Mesh(), name, nickname, description, access);
            }

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane @default)
            {
                Param_Plane param = new Param_Plane();
                param.SetPersistentData(@default);
                return AddParameter(param, name, nickname, description, access);
            }

            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Vector(), name, nickname, description, access);
            }

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Curve(), name, nickname, description, access);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_GenericObject(), name, nickname, description, access);
            }
        }

        /// <summary>Registers the output parameters of a component.</summary>
        public class GH_OutputParamManager
        {
            private readonly GH_Component m_owner;

            internal GH_OutputParamManager(GH_Component owner)
            {
                m_owner = owner;
            }

            public IGH_Param this[int index] => m_owner.Params.Output[index];

            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
            {
                return Register(m_owner.Params.Output, parameter, name, nickname, description, access);
            }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Integer(), name, nickname, description, access);
            }

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Number(), name, nickname, description, access);
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_String(), name, nickname, description, access);
            }

            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Point(), name, nickname, description, access);
            }

            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Line(), name, nickname, description, access);
            }

            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Curve(), name, nickname, description, access);
            }

            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Plane(), name, nickname, description, access);
            }

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_Mesh(), name, nickname, description, access);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
            {
                return AddParameter(new Param_GenericObject(), name, nickname, description, access);
            }

            /// <summary>Hides the output's preview.</summary>
            public void HideParameter(int index)
            {
                IGH_PreviewObject preview = this[index] as IGH_PreviewObject;
                if (preview != null)
                {
                    preview.Hidden = true;
                }
            }
        }

        private static int Register(List<IGH_Param> list, IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access)
        {
            parameter.Name = name;
            parameter.NickName = nickname;
            parameter.Description = description;
            parameter.Access = access;
            list.Add(parameter);
            return list.Count - 1;
        }

        /// <summary>
        /// The data access of one solution. Output data of a single solve go to path {0} (trees
        /// keep their own paths); those of solve k go to path {k} (trees under {k;...}).
        /// </summary>
        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component m_owner;
            private readonly int m_iterations;

            internal DataAccess(GH_Component owner, int iterations)
            {
                m_owner = owner;
                m_iterations = iterations;
            }

            /// <summary>The index of the current solve (0 when the component solves once).</summary>
            internal int Iteration { get; set; }

            private IGH_Param Param(List<IGH_Param> list, int index, string kind)
            {
                if (index < 0 || index >= list.Count)
                {
                    m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, kind + " parameter index [" + index + "] too high or too low for Component " + m_owner.Name);
                    return null;
                }
                return list[index];
            }

            /// <summary>The items an input gives this solve: item inputs their current item, others all.</summary>
            private List<IGH_Goo> Items(IGH_Param param)
            {
                List<IGH_Goo> items = param.VolatileData.AllData(false).ToList();
                if (param.Access == GH_ParamAccess.item && items.Count > 1)
                {
                    return new List<IGH_Goo> { items[Math.Min(Iteration, items.Count - 1)] };
                }
                return items;
            }

            private bool CastOut<T>(IGH_Goo goo, out T value)
            {
                if (GooCast.FromGoo(goo, out value))
                {
                    return true;
                }
                m_owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid cast: " + goo.TypeName + " » " + typeof(T).Name);
                return false;
            }

            public bool GetData<T>(int index, ref T destination)
            {
                IGH_Param param = Param(m_owner.Params.Input, index, "Input");
                if (param == null)
                {
                    return false;
                }
                List<IGH_Goo> items = Items(param);
                if (items.Count == 0 || items[0] == null)
                {
                    return false;
                }
                T value;
                if (!CastOut(items[0], out value))
                {
                    return false;
                }
                destination = value;
                return true;
            }

            /// <summary>Clears the list and fills it with the input's items (null items are left out).</summary>
            public bool GetDataList<T>(int index, List<T> list)
            {
                IGH_Param param = Param(m_owner.Params.Input, index, "Input");
                if (param == null)
                {
                    return false;
                }
                List<IGH_Goo> items = Items(param);
                if (items.Count == 0)
                {
                    return false;
                }
                list.Clear();
                foreach (IGH_Goo goo in items)
                {
                    T value;
                    if (goo != null && CastOut(goo, out value))
                    {
                        list.Add(value);
                    }
                }
                return true;
            }

            /// <summary>The input's tree as items of T; an input without data gives an empty tree and false.</summary>
            public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
            {
                tree = new GH_Structure<T>();
                IGH_Param param = Param(m_owner.Params.Input, index, "Input");
                if (param == null || param.VolatileDataCount == 0)
                {
                    return false;
                }
                IGH_Structure data = param.VolatileData;
                foreach (GH_Path path in data.Paths)
                {
                    List<T> branch = tree.EnsurePath(path);
                    foreach (IGH_Goo goo in data.get_Branch(path))
                    {
                        T value;
                        branch.Add(goo != null && CastOut(goo, out value) ? value : default(T));
                    }
                }
                return true;
            }

            private GH_Path OutputPath()
            {
                // With several solves, each solve writes to its own branch {k} here. Grasshopper
                // instead keeps the path of the input data, so three items in {0} on an item input
                // give three items in {0}.
                return new GH_Path(m_iterations > 1 ? Iteration : 0);
            }

            public bool SetData(int index, object data)
            {
                IGH_Param param = Param(m_owner.Params.Output, index, "Output");
                if (param == null)
                {
                    return false;
                }
                GH_Path path = OutputPath();
                IList branch = param.VolatileData.get_Branch(path);
                param.AddVolatileData(path, branch == null ? 0 : branch.Count, data);
                return true;
            }

            public bool SetDataList(int index, IEnumerable data)
            {
                IGH_Param param = Param(m_owner.Params.Output, index, "Output");
                if (param == null || data == null)
                {
                    return false;
                }
                param.AddVolatileDataList(OutputPath(), data);
                return true;
            }

            public bool SetDataTree(int index, IGH_Structure tree)
            {
                IGH_Param param = Param(m_owner.Params.Output, index, "Output");
                if (param == null || tree == null)
                {
                    return false;
                }
                foreach (GH_Path path in tree.Paths)
                {
                    GH_Path target = path;
                    if (m_iterations > 1)
                    {
                        target = new GH_Path(new[] { Iteration }.Concat(path.Indices).ToArray());
                    }
                    param.AddVolatileDataList(target, tree.get_Branch(path));
                }
                return true;
            }
        }
    }
}
