using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Licensing;
using Loop.Params;
using Loop.Zone;

namespace Loop.Components
{
    public sealed class LoopInputComponent : GH_Component, IGH_VariableParameterComponent, IZoneComponent, IZoneParams
    {
        internal const int FirstStateIndex = 1;
        internal const int CountInputIndex = 0;
        internal const int CountOutputIndex = 1;
        internal const int FirstStateOutputIndex = 2;

        private bool documentSetupRequested;
        private List<GH_Structure<IGH_Goo>> frozenPayloads;
        private int frozenPayloadIteration;
        private int limitInputBound;
        private bool suppressParamEvents;
        private readonly List<StateItem> Iterations = ParamFactory.CreateDefaultItems();
        private List<GH_Structure<IGH_Goo>> lastPayloads = new List<GH_Structure<IGH_Goo>>();
        private int lastResolvedMaxIterations = 1;

        public LoopInputComponent()
            : base(StringTable.LoadString11(), StringTable.LoadString11(), StringTable.LoadString238(), StringTable.LoadString197(), StringTable.LoadString11())
        {
            Params.ParameterSourcesChanged += DocumentSetupParam_SourcesChanged;
            Params.ParameterNickNameChanged += StateParam_NickNameChanged;
        }

        public override Guid ComponentGuid => ComponentIds.LoopComponentGuid;

        public override void CreateAttributes()
        {
            m_attributes = new LoopSliderAttributes(this);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override System.Drawing.Bitmap Icon => LoopIcons.GetIconForDisabled();

        internal List<GH_Structure<IGH_Goo>> GetComponent()
        {
            return lastPayloads;
        }

        private void SetLastPayloads(List<GH_Structure<IGH_Goo>> value)
        {
            lastPayloads = value;
        }

        internal int CreateCopy()
        {
            return lastResolvedMaxIterations;
        }

        private void SetResolvedIterations(int value)
        {
            lastResolvedMaxIterations = value;
        }

        internal int GetSelectedIndex()
        {
            return limitInputBound;
        }

        private void SetCurrentIteration(int value)
        {
            limitInputBound = value;
        }

        internal bool GetCapacity()
        {
            return frozenPayloads != null;
        }

        internal void SetPendingData(int iteration, List<GH_Structure<IGH_Goo>> payloads)
        {
            frozenPayloads = payloads;
            frozenPayloadIteration = iteration;
        }

        internal void ClearPendingData()
        {
            frozenPayloads = null;
        }

        internal int ReadIterationInput()
        {
            Param_Integer integerParameter = Params.Input[0] as Param_Integer;
            GH_Integer value = integerParameter?.PersistentData.PathCount > 0 ? integerParameter.PersistentData.get_FirstItem(true) : null;
            return value == null ? 1 : value.Value;
        }

        internal void SetIterationInput(int value, bool recordUndo = true)
        {
            Param_Integer integerParameter = Params.Input[0] as Param_Integer;
            if (integerParameter == null || value < 0 || value == ReadIterationInput() && integerParameter.PersistentData.DataCount == 1)
            {
                return;
            }

            if (recordUndo)
            {
                integerParameter.RecordUndoEvent(StringTable.LoadString239());
            }

            integerParameter.PersistentData.Clear();
            integerParameter.PersistentData.Append(new GH_Integer(value));
            integerParameter.ExpireSolution(recompute: true);
        }

        List<ParamRow> IZoneParams.GetComponent()
        {
            List<ParamRow> map = new List<ParamRow>
            {
                new ParamRow { OutputParam = Params.Output[1], Label = StringTable.LoadString205(), AlignRight = true },
                new ParamRow { InputParam = Params.Input[0], IsInlineWidget = true }
            };

            for (int i = 0; i < Iterations.Count && 1 + i < Params.Input.Count && 2 + i < Params.Output.Count; i++)
            {
                map.Add(new ParamRow { InputParam = Params.Input[1 + i], OutputParam = Params.Output[2 + i], Label = Iterations[i].Name });
            }

            if (Params.Input.Count > 1 + Iterations.Count)
            {
                map.Add(new ParamRow { InputParam = Params.Input[1 + Iterations.Count], ShowPlaceholder = true });
            }

            return map;
        }

        IEnumerable<(IGH_Param, bool)> IZoneParams.CreateCopy()
        {
            yield return (Params.Output[0], true);
        }

        GH_Component IZoneComponent.GetComponent()
        {
            return this;
        }

        public List<StateItem> Items => Iterations;

        IZoneComponent IZoneComponent.CreateCopy()
        {
            return FindOutputComponent();
        }

        int IZoneComponent.GetSelectedIndex()
        {
            return 1;
        }

        int IZoneComponent.GetCapacity()
        {
            return 2;
        }

        public bool SuppressParamEvents
        {
            get => suppressParamEvents;
            set => suppressParamEvents = value;
        }

        internal LoopOutputComponent FindOutputComponent()
        {
            if (Params.Output.Count == 0)
            {
                return null;
            }

            LoopOutputComponent host = null;
            foreach (IGH_Param recipient in Params.Output[0].Recipients)
            {
                if (recipient.Attributes?.GetTopLevel?.DocObject is LoopOutputComponent output)
                {
                    if (host != null && !ReferenceEquals(host, output))
                    {
                        return null;
                    }

                    host = output;
                }
            }

            return host;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter(StringTable.LoadString240(), StringTable.LoadString240(), StringTable.LoadString241(), GH_ParamAccess.tree, 1);
            foreach (StateItem iteration in Iterations)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(iteration, true, false));
            }

            pManager.AddParameter(ZoneManager.CreateItemParam(false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ZoneLinkParam());
            pManager.AddIntegerParameter(StringTable.LoadString205(), StringTable.LoadString205(), StringTable.LoadString242(), GH_ParamAccess.item);
            foreach (StateItem iteration in Iterations)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(iteration, false, false));
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            ZoneCache.HookDocument(OnPingDocument());
            if (!LicenseManager.CheckLicence(this))
            {
                return;
            }

            int requestedIterations = 1;
            IGH_Structure iterationsData = Params.Input[0].VolatileData;
            int count = 0;
            if (iterationsData != null)
            {
                foreach (IGH_Goo item in iterationsData.AllData(true))
                {
                    count++;
                    if (count > 1)
                    {
                        break;
                    }

                    if (item is GH_Integer goo)
                    {
                        requestedIterations = goo.Value;
                    }
                    else if (item == null || !item.CastTo(out requestedIterations))
                    {
                        requestedIterations = 1;
                    }
                }
            }

            if (count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, StringTable.LoadString243());
            }

            if (requestedIterations < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LoadString244());
                requestedIterations = 0;
            }

            SetResolvedIterations(requestedIterations);

            List<GH_Structure<IGH_Goo>> current = new List<GH_Structure<IGH_Goo>>(Iterations.Count);
            for (int i = 0; i < Iterations.Count; i++)
            {
                current.Add(StructureHelpers.ToGooStructure(Params.Input[1 + i].VolatileData));
            }

            SetLastPayloads(current);
            if (FindOutputComponent() == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Params.Output[0].Recipients.Count > 1 ? StringTable.LoadString246() : StringTable.LoadString245());
            }

            List<GH_Structure<IGH_Goo>> outputs = frozenPayloads ?? GetComponent();
            int iteration = frozenPayloads != null ? frozenPayloadIteration : 0;

            DA.SetData(1, iteration);
            for (int i = 0; i < Iterations.Count && i < outputs.Count; i++)
            {
                DA.SetDataTree(2 + i, outputs[i]);
            }

            SetCurrentIteration(iteration);
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            ZoneCache.HookDocument(document);
            if (!documentSetupRequested)
            {
                App.Dialogs.IdleDispatcher.EnqueueOnIdle(delegate
                {
                    EnsureOutputComponent(document);
                });
            }
        }

        private void EnsureOutputComponent(GH_Document document)
        {
            if (!ReferenceEquals(OnPingDocument(), document) || Params.Output[0].Recipients.Count > 0)
            {
                return;
            }

            LoopOutputComponent output = new LoopOutputComponent();
            output.CreateAttributes();
            output.MarkRestored();
            ZoneManager.RebuildItems(output, Iterations);

            RectangleF bounds = Attributes.Bounds;
            output.Attributes.Pivot = new System.Drawing.PointF(Attributes.Pivot.X + bounds.Width + 220.0f, Attributes.Pivot.Y);
            document.AddObject(output, false, int.MaxValue);
            output.Params.Input[0].AddSource(Params.Output[0]);
            output.HideFirstInputWire();
            ZoneCache.RecordAddObject(document, this, output);
            ExpireSolution(recompute: true);
        }

        internal void MarkLoaded()
        {
            documentSetupRequested = true;
        }

        private void DocumentSetupParam_SourcesChanged(object sender, GH_ParamServerEventArgs e)
        {
            if (SuppressParamEvents || e.ParameterSide != GH_ParameterSide.Input)
            {
                return;
            }

            if (e.ParameterIndex == 1 + Iterations.Count && e.Parameter.SourceCount > 0)
            {
                App.Dialogs.IdleDispatcher.EnqueueOnIdle(RefreshOutputParams);
            }
        }

        private void StateParam_NickNameChanged(object sender, GH_ParamServerEventArgs e)
        {
            if (SuppressParamEvents)
            {
                return;
            }

            int index = e.ParameterSide == GH_ParameterSide.Input ? e.ParameterIndex - 1 : e.ParameterIndex - 2;
            if (index < 0 || index >= Iterations.Count)
            {
                return;
            }

            ZoneManager.RenameItem(this, index, e.Parameter.NickName);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= 1 && index <= 1 + Iterations.Count;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= 1 && index < 1 + Iterations.Count;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return ZoneManager.AddItem(this, index - 1);
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            ZoneManager.DeleteItem(this, index - 1);
            return true;
        }

        public void VariableParameterMaintenance()
        {
            SuppressParamEvents = true;
            try
            {
                if (Params.Input.Count < 2)
                {
                    Params.RegisterInputParam(ZoneManager.CreateItemParam(false));
                }

                int desiredCount = Math.Max(0, Params.Input.Count - 2);
                while (Iterations.Count > desiredCount)
                {
                    Iterations.RemoveAt(Iterations.Count - 1);
                }

                while (Iterations.Count < desiredCount)
                {
                    IGH_Param inputParam = Params.Input[1 + Iterations.Count];
                    Iterations.Add(new StateItem(ParamFactory.UniqueName(Iterations, inputParam.NickName), ParamFactory.GetItemKind(inputParam), default));
                }

                while (Params.Output.Count > 2 + Iterations.Count)
                {
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1], true);
                }

                while (Params.Output.Count < 2 + Iterations.Count)
                {
                    Params.RegisterOutputParam(ParamFactory.CreateItemParam(Iterations[Params.Output.Count - 2], false, false));
                }

                ParamFactory.RenumberPorts(Iterations, StringTable.LoadString138());
                for (int i = 0; i < Iterations.Count; i++)
                {
                    Iterations[i].Kind = ParamFactory.GetItemKind(Params.Input[1 + i]);
                    ParamFactory.ConfigureParam(Params.Input[1 + i], Iterations[i], true, false);
                    ParamFactory.ConfigureParam(Params.Output[2 + i], Iterations[i], false, false);
                }

                IGH_Param docParam = Params.Input[Params.Input.Count - 1];
                docParam.Name = StringTable.LoadString177();
                docParam.NickName = string.Empty;
                docParam.Description = StringTable.LoadString179();
                docParam.Access = GH_ParamAccess.tree;
                docParam.Optional = true;
            }
            finally
            {
                SuppressParamEvents = false;
            }

            Attributes?.ExpireLayout();
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            ZoneManager.BuildContextMenu(this, menu);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            ParamFactory.WriteItems(writer, Iterations, StringTable.LoadString247());
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            documentSetupRequested = true;
            List<StateItem> loaded = ParamFactory.ReadItems(reader, StringTable.LoadString247());
            if (loaded != null)
            {
                Iterations.Clear();
                Iterations.AddRange(loaded);
            }

            return base.Read(reader);
        }

        private void RefreshOutputParams()
        {
            ZoneManager.AddItemFromSource(this);
        }
    }
}
