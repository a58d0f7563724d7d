// Stand-in for the Grasshopper host: components, their parameter server and the data access of a solve.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParameterSide { Input, Output }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
    }

    public interface IGH_Component : IGH_ActiveObject, IGH_PreviewObject
    {
        GH_ComponentParamServer Params { get; }
        string Message { get; set; }
        bool IsPreviewCapable { get; }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int paramIndex, object data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }
        public string Message { get; set; }

        /// <summary>The worst of the component's own messages and those of its input parameters.</summary>
        public override GH_RuntimeMessageLevel RuntimeMessageLevel => Params.Input.Select(p => p.RuntimeMessageLevel).Append(base.RuntimeMessageLevel).Max();
        public bool Hidden { get; set; }
        /// <summary>
        /// This stub always gives true; in Grasshopper a component is preview-capable only when one
        /// of its parameters can draw a preview.
        /// </summary>
        public bool IsPreviewCapable => true;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        internal override IEnumerable<IGH_Param> DownstreamParams => Params.Output;

        /// <summary>
        /// This stub adds only the component's own items, whereas Grasshopper's component menu also
        /// holds the standard entries such as Preview, Enabled and Bake ahead of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        public override void ClearData()
        {
            base.ClearData();
            foreach (var param in Params.Input.Concat(Params.Output)) param.ClearData();
        }

        public override void CollectData()
        {
            foreach (var param in Params.Input) param.CollectData();
            Phase = GH_SolutionPhase.Collected;
        }

        public override void ComputeData()
        {
            foreach (var param in Params.Input.Where(p => !p.Optional && p.VolatileData.IsEmpty))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + param.NickName + " failed to collect data");
                Phase = GH_SolutionPhase.Computed;
                return;
            }
            Phase = GH_SolutionPhase.Computing;
            // An exception thrown by SolveInstance runs AfterSolveInstance and then leaves this
            // method, so the outputs are not computed and the phase stays Computing; Grasshopper
            // instead catches such exceptions and shows them as an error message on the component.
            try
            {
                BeforeSolveInstance();
                var access = new GH_ComponentDataAccess(this);
                foreach (var iteration in access.Iterations())
                    SolveInstance(access);
            }
            finally
            {
                AfterSolveInstance();
            }
            foreach (var param in Params.Output) param.ComputeData();
            Phase = GH_SolutionPhase.Computed;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("InputCount", Params.Input.Count);
            writer.SetInt32("OutputCount", Params.Output.Count);
            WriteParams(writer, "param_input", Params.Input);
            WriteParams(writer, "param_output", Params.Output);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (this is IGH_VariableParameterComponent variable && reader.ItemExists("InputCount"))
            {
                ReadParams(reader, "param_input", reader.GetInt32("InputCount"), Params.Input);
                ReadParams(reader, "param_output", reader.GetInt32("OutputCount"), Params.Output);
                variable.VariableParameterMaintenance();
            }
            for (int i = 0; i < Params.Input.Count; i++) { var chunk = reader.FindChunk("param_input", i); if (chunk != null) Params.Input[i].Read(chunk); }
            for (int i = 0; i < Params.Output.Count; i++) { var chunk = reader.FindChunk("param_output", i); if (chunk != null) Params.Output[i].Read(chunk); }
            return true;
        }

        private static void WriteParams(GH_IWriter writer, string name, List<IGH_Param> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var chunk = writer.CreateChunk(name, i);
                chunk.SetString("ParamType", list[i].GetType().AssemblyQualifiedName);
                list[i].Write(chunk);
            }
        }

        /// <summary>Makes a variable component's parameter list match the file: each parameter of the type written there.</summary>
        private void ReadParams(GH_IReader reader, string name, int count, List<IGH_Param> list)
        {
            for (int i = 0; i < count; i++)
            {
                var type = Type.GetType(reader.FindChunk(name, i).GetString("ParamType"));
                if (i < list.Count && list[i].GetType() == type) continue;
                var param = (IGH_Param)Activator.CreateInstance(type);
                if (i < list.Count) list.RemoveAt(i);
                if (list == Params.Input) Params.RegisterInputParam(param, i); else Params.RegisterOutputParam(param, i);
            }
            while (list.Count > count) list.RemoveAt(list.Count - 1);
        }

        public class GH_InputParamManager
        {
            private readonly GH_Component owner;
            internal GH_InputParamManager(GH_Component owner) { this.owner = owner; }
            public int AddParameter(IGH_Param param) { owner.Params.RegisterInputParam(param); return owner.Params.Input.Count - 1; }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
            {
                var param = new Param_Integer { Name = name, NickName = nickname, Description = description, Access = access };
                param.PersistentData.Append(new GH_Integer(@default));
                return AddParameter(param);
            }

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_GenericObject { Name = name, NickName = nickname, Description = description, Access = access });
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component owner;
            internal GH_OutputParamManager(GH_Component owner) { this.owner = owner; }
            public int AddParameter(IGH_Param param) { owner.Params.RegisterOutputParam(param); return owner.Params.Output.Count - 1; }

            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_Integer { Name = name, NickName = nickname, Description = description, Access = access });

            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                AddParameter(new Param_GenericObject { Name = name, NickName = nickname, Description = description, Access = access });
        }
    }

    public class GH_ParamServerEventArgs : EventArgs
    {
        internal GH_ParamServerEventArgs(GH_ParameterSide side, int index, IGH_Param parameter) { ParameterSide = side; ParameterIndex = index; Parameter = parameter; }
        public GH_ParameterSide ParameterSide { get; }
        public int ParameterIndex { get; }
        public IGH_Param Parameter { get; }
    }

    public sealed class GH_ComponentParamServer
    {
        private readonly GH_Component owner;

        internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }

        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        public bool RegisterInputParam(IGH_Param param) => RegisterInputParam(param, Input.Count);
        public bool RegisterInputParam(IGH_Param param, int index) => Register(Input, param, index);
        public bool RegisterOutputParam(IGH_Param param) => RegisterOutputParam(param, Output.Count);
        public bool RegisterOutputParam(IGH_Param param, int index) => Register(Output, param, index);

        private bool Register(List<IGH_Param> list, IGH_Param param, int index)
        {
            if (param == null || list.Contains(param)) return false;
            param.Attributes = new GH_LinkedParamAttributes(param, owner.Attributes);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), param);
            return true;
        }

        public bool UnregisterInputParameter(IGH_Param param) => UnregisterInputParameter(param, true);
        public bool UnregisterInputParameter(IGH_Param param, bool isolate)
        {
            if (!Input.Remove(param)) return false;
            if (isolate) param.RemoveAllSources();
            return true;
        }

        public bool UnregisterOutputParameter(IGH_Param param) => UnregisterOutputParameter(param, true);
        public bool UnregisterOutputParameter(IGH_Param param, bool isolate)
        {
            if (!Output.Remove(param)) return false;
            if (isolate) foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
            return true;
        }

        public event EventHandler<GH_ParamServerEventArgs> ParameterSourcesChanged;
        public event EventHandler<GH_ParamServerEventArgs> ParameterNickNameChanged;

        internal void OnSourcesChanged(IGH_Param param) => Raise(ParameterSourcesChanged, param);
        internal void OnNickNameChanged(IGH_Param param) => Raise(ParameterNickNameChanged, param);

        private void Raise(EventHandler<GH_ParamServerEventArgs> handler, IGH_Param param)
        {
            bool input = Input.Contains(param);
            if (input || Output.Contains(param))
                handler?.Invoke(owner, new GH_ParamServerEventArgs(input ? GH_ParameterSide.Input : GH_ParameterSide.Output, input ? Input.IndexOf(param) : Output.IndexOf(param), param));
        }

        public void OnParametersChanged()
        {
            (owner as IGH_VariableParameterComponent)?.VariableParameterMaintenance();
            owner.Attributes.ExpireLayout();
        }
    }

    /// <summary>
    /// Feeds a component's SolveInstance: tree inputs whole; list and item inputs branch by branch along the input
    /// with the most branches, item inputs item by item along the longest list (shorter ones repeat their last item).
    /// </summary>
    internal sealed class GH_ComponentDataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;
        private int branch, item;
        private GH_Path path = new GH_Path(0);

        internal GH_ComponentDataAccess(GH_Component component) { this.component = component; }

        private List<IGH_Param> Inputs => component.Params.Input;

        internal IEnumerable<int> Iterations()
        {
            var matched = Inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            if (matched.Count == 0) { yield return 0; yield break; }
            var master = matched.OrderByDescending(p => p.VolatileData.PathCount).First();
            int branches = Math.Max(1, master.VolatileData.PathCount);
            for (branch = 0; branch < branches; branch++)
            {
                path = master.VolatileData.PathCount > 0 ? master.VolatileData.get_Path(branch) : new GH_Path(0);
                int items = 1;
                foreach (var param in matched.Where(p => p.Access == GH_ParamAccess.item))
                    items = Math.Max(items, Branch(param)?.Count ?? 0);
                for (item = 0; item < items; item++)
                    yield return item;
            }
        }

        private IList Branch(IGH_Param param)
        {
            var data = param.VolatileData;
            return data.PathCount == 0 ? null : data.get_Branch(Math.Min(branch, data.PathCount - 1));
        }

        private static bool Cast<T>(object goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T direct) { value = direct; return true; }
            return goo is IGH_Goo g && g.CastTo(out value);
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var list = Branch(Inputs[index]);
            if (list == null || list.Count == 0) return false;
            // A value that cannot be cast only makes this return false here, whereas Grasshopper's
            // GetData also adds a data-conversion error message to the component.
            if (!Cast(list[Math.Min(item, list.Count - 1)], out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = Branch(Inputs[index]);
            if (data == null) return false;
            foreach (var goo in data) if (Cast(goo, out T value)) list.Add(value);
            return true;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = Inputs[index].VolatileData as GH_Structure<T>;
            return tree != null;
        }

        public bool SetData(int paramIndex, object data)
        {
            if (paramIndex < 0 || paramIndex >= component.Params.Output.Count) return false;
            component.Params.Output[paramIndex].AddVolatileData(path, 0, data);
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            if (paramIndex < 0 || paramIndex >= component.Params.Output.Count) return false;
            component.Params.Output[paramIndex].AddVolatileDataTree(tree);
            return true;
        }
    }
}
