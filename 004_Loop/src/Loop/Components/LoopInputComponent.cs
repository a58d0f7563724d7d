/*
 * Loop-start component. It reads an iteration count and a set of state values, then sends out an
 * iteration number and either those values or data supplied through SetPendingData. Output 0 is a
 * link parameter, and its recipients identify a single LoopOutputComponent partner. When the
 * component is added without a link and was not loaded from a file, it creates and wires that
 * partner on idle. State items live in the items list and appear as inputs from index 1 and
 * outputs from index 2. One trailing placeholder input produces a new item when it is connected.
 * SuppressParamEvents mutes the param-server handlers during parameter maintenance.
 */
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
        /// <summary>
        /// Input 0 is the count and inputs from index 1 are states. Output 0 is the link, output 1
        /// is the iteration number, and outputs from index 2 are states.
        /// </summary>
        internal const int FirstStateIndex = 1;
        internal const int CountInputIndex = 0;
        internal const int CountOutputIndex = 1;
        internal const int FirstStateOutputIndex = 2;

        /// <summary>
        /// Set by Read or MarkLoaded, so AddedToDocument does not create a partner for a restored
        /// component.
        /// </summary>
        private bool documentSetupRequested;
        /// <summary>
        /// When not null, SolveInstance outputs these payloads and pendingIteration instead of the
        /// current inputs. ClearPendingData resets it to null.
        /// </summary>
        private List<GH_Structure<IGH_Goo>> pendingPayloads;
        private int pendingIteration;
        private int currentIteration;
        private bool suppressParamEvents;
        private readonly List<StateItem> items = ParamFactory.CreateDefaultItems();
        private List<GH_Structure<IGH_Goo>> lastPayloads = new List<GH_Structure<IGH_Goo>>();
        /// <summary>
        /// Holds the count from the last solve, clamped there to zero or more.
        /// </summary>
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

        protected override System.Drawing.Bitmap Icon => LoopIcons.GetIcon();

        internal List<GH_Structure<IGH_Goo>> GetLastPayloads()
        {
            return lastPayloads;
        }

        private void SetLastPayloads(List<GH_Structure<IGH_Goo>> value)
        {
            lastPayloads = value;
        }

        internal int GetResolvedIterations()
        {
            return lastResolvedMaxIterations;
        }

        private void SetResolvedIterations(int value)
        {
            lastResolvedMaxIterations = value;
        }

        internal int GetCurrentIteration()
        {
            return currentIteration;
        }

        private void SetCurrentIteration(int value)
        {
            currentIteration = value;
        }

        internal bool HasPendingData()
        {
            return pendingPayloads != null;
        }

        internal void SetPendingData(int iteration, List<GH_Structure<IGH_Goo>> payloads)
        {
            pendingPayloads = payloads;
            pendingIteration = iteration;
        }

        internal void ClearPendingData()
        {
            pendingPayloads = null;
        }

        /// <summary>
        /// Reads the persistent value on the count input, not the incoming value. Returns 1 when
        /// the parameter is not a Param_Integer, has no paths, or yields no first item.
        /// </summary>
        internal int ReadIterationInput()
        {
            Param_Integer integerParameter = Params.Input[CountInputIndex] as Param_Integer;
            GH_Integer value = integerParameter?.PersistentData.PathCount > 0 ? integerParameter.PersistentData.get_FirstItem(true) : null;
            return value == null ? 1 : value.Value;
        }

        internal void SetIterationInput(int value, bool recordUndo = true)
        {
            Param_Integer integerParameter = Params.Input[CountInputIndex] as Param_Integer;
            // Returns early for negative values, and when the same value is already the only
            // persistent item, which avoids an undo record and a recompute that would change
            // nothing.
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

        /// <summary>
        /// Rows are ordered as follows: the iteration-number output with a right-aligned label,
        /// then the count input as an inline widget, then one row per state pairing its input and
        /// output, then the placeholder. The loop bound also checks both parameter lists, so items
        /// and parameters that are out of step never cause an out-of-range index.
        /// </summary>
        List<ParamRow> IZoneParams.GetParamRows()
        {
            List<ParamRow> map = new List<ParamRow>
            {
                new ParamRow { OutputParam = Params.Output[CountOutputIndex], Label = StringTable.LoadString205(), AlignRight = true },
                new ParamRow { InputParam = Params.Input[CountInputIndex], IsInlineWidget = true }
            };

            for (int i = 0; i < items.Count && FirstStateIndex + i < Params.Input.Count && FirstStateOutputIndex + i < Params.Output.Count; i++)
            {
                map.Add(new ParamRow { InputParam = Params.Input[FirstStateIndex + i], OutputParam = Params.Output[FirstStateOutputIndex + i], Label = items[i].Name });
            }

            // A placeholder row exists only when there are more inputs than the count plus the
            // states.
            if (Params.Input.Count > FirstStateIndex + items.Count)
            {
                map.Add(new ParamRow { InputParam = Params.Input[FirstStateIndex + items.Count], ShowPlaceholder = true });
            }

            return map;
        }

        IEnumerable<(IGH_Param, bool)> IZoneParams.GetLinkParams()
        {
            // The link output is drawn as a strip on the header's right edge.
            yield return (Params.Output[0], true);
        }

        GH_Component IZoneComponent.GetComponent()
        {
            return this;
        }

        public List<StateItem> Items => items;

        IZoneComponent IZoneComponent.GetPartner()
        {
            return FindOutputComponent();
        }

        int IZoneComponent.GetFirstItemInputIndex()
        {
            return FirstStateIndex;
        }

        int IZoneComponent.GetFirstItemOutputIndex()
        {
            return FirstStateOutputIndex;
        }

        public bool SuppressParamEvents
        {
            get => suppressParamEvents;
            set => suppressParamEvents = value;
        }

        /// <summary>
        /// Returns the one LoopOutputComponent among the link output's recipients. Several links to
        /// the same component count as one. The method returns null when there are no recipients,
        /// or when the recipients belong to two different output components.
        /// </summary>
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
            // The count input has tree access and a default value of 1.
            pManager.AddIntegerParameter(StringTable.LoadString240(), StringTable.LoadString240(), StringTable.LoadString241(), GH_ParamAccess.tree, 1);
            foreach (StateItem item in items)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, true, false));
            }

            // The placeholder is registered last, after every state input.
            pManager.AddParameter(ZoneManager.CreatePlaceholderParam(false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new ZoneLinkParam());
            pManager.AddIntegerParameter(StringTable.LoadString205(), StringTable.LoadString205(), StringTable.LoadString242(), GH_ParamAccess.item);
            foreach (StateItem item in items)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, false, false));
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
            IGH_Structure iterationsData = Params.Input[CountInputIndex].VolatileData;
            int count = 0;
            if (iterationsData != null)
            {
                // Only the first item is used, and a second item stops the loop and later adds a
                // remark. Non-integer items are converted with CastTo, and a null item or a failed
                // cast falls back to 1. For example, items 5 and 7 resolve to 5 with a remark.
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

            // A negative count becomes 0 and adds a warning.
            if (requestedIterations < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.LoadString244());
                requestedIterations = 0;
            }

            SetResolvedIterations(requestedIterations);

            // The state inputs are captured even when pending data will be output, so
            // GetLastPayloads always reflects this solve's inputs.
            List<GH_Structure<IGH_Goo>> current = new List<GH_Structure<IGH_Goo>>(items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                current.Add(StructureHelpers.ToGooStructure(Params.Input[FirstStateIndex + i].VolatileData));
            }

            SetLastPayloads(current);
            if (FindOutputComponent() == null)
            {
                // Picks one message when the link has several recipients and another when it has
                // one or none.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Params.Output[0].Recipients.Count > 1 ? StringTable.LoadString246() : StringTable.LoadString245());
            }

            // Without pending data the current inputs pass straight through with iteration 0.
            List<GH_Structure<IGH_Goo>> outputs = pendingPayloads ?? GetLastPayloads();
            int iteration = pendingPayloads != null ? pendingIteration : 0;

            DA.SetData(CountOutputIndex, iteration);
            // Bounded by both counts, so a short payload list leaves the remaining state outputs
            // unset.
            for (int i = 0; i < items.Count && i < outputs.Count; i++)
            {
                DA.SetDataTree(FirstStateOutputIndex + i, outputs[i]);
            }

            SetCurrentIteration(iteration);
        }

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            ZoneCache.HookDocument(document);
            // Partner creation is queued for idle instead of running during the add, and only for
            // components not restored from a file.
            if (!documentSetupRequested)
            {
                App.Dialogs.IdleDispatcher.EnqueueOnIdle(delegate
                {
                    EnsureOutputComponent(document);
                });
            }
        }

        /// <summary>
        /// Returns early if the component is no longer in that document, or if the link already has
        /// recipients. Otherwise it builds a partner with the same items and places it at this
        /// component's pivot, offset right by the component width plus 220. It adds the partner to
        /// the document, links it to output 0 and hides that wire. Then it records the pair with
        /// ZoneCache and re-solves.
        /// </summary>
        private void EnsureOutputComponent(GH_Document document)
        {
            if (!ReferenceEquals(OnPingDocument(), document) || Params.Output[0].Recipients.Count > 0)
            {
                return;
            }

            LoopOutputComponent output = new LoopOutputComponent();
            output.CreateAttributes();
            output.MarkRestored();
            ZoneManager.RebuildItems(output, items);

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

            // Reacts only when the placeholder input, at index 1 + items.Count, gains a source.
            // The new item is created later on idle by RefreshOutputParams.
            if (e.ParameterIndex == FirstStateIndex + items.Count && e.Parameter.SourceCount > 0)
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

            // Maps a parameter index to an item index for its side. For example, input 1 maps to
            // item 0 and output 1 maps to -1, so the count, link and placeholder parameters fall
            // outside the range and are ignored.
            int index = e.ParameterSide == GH_ParameterSide.Input ? e.ParameterIndex - FirstStateIndex : e.ParameterIndex - FirstStateOutputIndex;
            if (index < 0 || index >= items.Count)
            {
                return;
            }

            ZoneManager.RenameItem(this, index, e.Parameter.NickName);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            // An insert is allowed from the first state up to the placeholder's index. A removal
            // is allowed only on existing state inputs, so the count and placeholder inputs cannot
            // be removed.
            return side == GH_ParameterSide.Input && index >= FirstStateIndex && index <= FirstStateIndex + items.Count;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= FirstStateIndex && index < FirstStateIndex + items.Count;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // Converts the parameter index to an item index before handing it to ZoneManager.
            return ZoneManager.AddItem(this, index - FirstStateIndex);
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            ZoneManager.DeleteItem(this, index - FirstStateIndex);
            return true;
        }

        /// <summary>
        /// Treats the inputs as the count, then the states, then the placeholder, so the item count
        /// is the input count minus 2. It trims or appends items, naming new ones uniquely from the
        /// input's nickname. It then resizes the outputs to 2 plus the item count, renumbers the
        /// ports, and re-syncs each item's kind and parameter setup. Events stay suppressed
        /// throughout, so renames here do not loop back into RenameItem.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            SuppressParamEvents = true;
            try
            {
                // Registers a placeholder when fewer than two inputs exist.
                if (Params.Input.Count < 2)
                {
                    Params.RegisterInputParam(ZoneManager.CreatePlaceholderParam(false));
                }

                int desiredCount = Math.Max(0, Params.Input.Count - 2);
                while (items.Count > desiredCount)
                {
                    items.RemoveAt(items.Count - 1);
                }

                while (items.Count < desiredCount)
                {
                    IGH_Param inputParam = Params.Input[FirstStateIndex + items.Count];
                    items.Add(new StateItem(ParamFactory.UniqueName(items, inputParam.NickName), ParamFactory.GetItemKind(inputParam), default));
                }

                while (Params.Output.Count > FirstStateOutputIndex + items.Count)
                {
                    Params.UnregisterOutputParameter(Params.Output[Params.Output.Count - 1], true);
                }

                while (Params.Output.Count < FirstStateOutputIndex + items.Count)
                {
                    // The current output count minus 2 is the index of the item that needs the
                    // next output.
                    Params.RegisterOutputParam(ParamFactory.CreateItemParam(items[Params.Output.Count - FirstStateOutputIndex], false, false));
                }

                ParamFactory.RenumberPorts(items, StringTable.LoadString138());
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Kind = ParamFactory.GetItemKind(Params.Input[FirstStateIndex + i]);
                    ParamFactory.ConfigureParam(Params.Input[FirstStateIndex + i], items[i], true, false);
                    ParamFactory.ConfigureParam(Params.Output[FirstStateOutputIndex + i], items[i], false, false);
                }

                // The last input is reset to an unnamed, optional, tree-access placeholder
                // whatever it held before.
                IGH_Param placeholderParam = Params.Input[Params.Input.Count - 1];
                placeholderParam.Name = StringTable.LoadString177();
                placeholderParam.NickName = string.Empty;
                placeholderParam.Description = StringTable.LoadString179();
                placeholderParam.Access = GH_ParamAccess.tree;
                placeholderParam.Optional = true;
            }
            finally
            {
                SuppressParamEvents = false;
            }

            // Runs after events are restored, so the attributes rebuild their rows from the
            // updated parameters.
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
            // Items are written before the base data, under a string-table key that Read uses as
            // well.
            ParamFactory.WriteItems(writer, items, StringTable.LoadString247());
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Marking the component as loaded stops AddedToDocument from creating a duplicate
            // partner. The items are replaced only when the saved list reads back as not null.
            documentSetupRequested = true;
            List<StateItem> loaded = ParamFactory.ReadItems(reader, StringTable.LoadString247());
            if (loaded != null)
            {
                items.Clear();
                items.AddRange(loaded);
            }

            return base.Read(reader);
        }

        private void RefreshOutputParams()
        {
            ZoneManager.AddItemFromSource(this);
        }
    }
}
