/*
 * Grasshopper component that closes a loop zone. Input 0 links back to a LoopInputComponent, and
 * an optional boolean stop input can follow it. State-item inputs come next, then generic inputs,
 * then one placeholder input that is always last; outputs mirror only the state and generic items,
 * in the same order. The `items` and `generic` lists are the model, and every edit (menu,
 * zoomable-UI insert/remove, wiring the placeholder, renaming, file load) changes a list and its
 * params together and then calls VariableParameterMaintenance to bring them back into line.
 * SolveInstance hands all evaluation to LoopSolver, while settings set in menus (history, copy,
 * inspect index, timeout, max iterations) are written to and read from the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using App.Dialogs;
using App.Resources;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Licensing;
using Loop.Params;
using Loop.Zone;

namespace Loop.Components
{
    public sealed class LoopOutputComponent : GH_Component, IGH_VariableParameterComponent, IZoneComponent, IZoneParams
    {
        /// <summary>
        /// Index constant exposed to other classes; nothing in this class reads it.
        /// </summary>
        internal const int DefaultIndex = 0;
        private const int OutputBaseCount = 0;

        /// <summary>
        /// Set by Read or MarkRestored; while false, AddedToDocument queues creation of a partner
        /// LoopInputComponent.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// State items that pair one input with one output; seeded with the factory defaults and
        /// rebuilt by ZoneManager when the contract changes.
        /// </summary>
        private readonly List<StateItem> items = ParamFactory.CreateDefaultItems();
        /// <summary>
        /// Extra items added by the user, each with one input placed after the state inputs and one
        /// output placed after the state outputs.
        /// </summary>
        private readonly List<StateItem> generic = new List<StateItem>();
        /// <summary>
        /// Decides whether input 1 is the boolean stop param, which shifts every later input index
        /// by one (see GetInputBaseOffset).
        /// </summary>
        private bool showStopInput = true;
        private bool keepHistory;
        /// <summary>
        /// -1 is the lowest value SetInspectIteration allows, and it is also the default.
        /// </summary>
        private int inspectIteration = -1;
        private bool copyData;
        private long timeoutMs;
        private int maxIterations;
        private double elapsedMs;
        /// <summary>
        /// Set around programmatic param edits so that the source and nickname event handlers
        /// ignore the events those edits raise.
        /// </summary>
        private bool suppressParamEvents;
        /// <summary>
        /// Starts at -1, and LoopSolver or other callers set it through SetCompletedIterations.
        /// </summary>
        private int completedIterations = -1;

        public LoopOutputComponent()
            : base(StringTable.LoadString248(), StringTable.LoadString11(), StringTable.LoadString249(), StringTable.LoadString197(), StringTable.LoadString11())
        {
            // Both handlers return early while SuppressParamEvents is set, so that changes this
            // class makes itself do not feed back into it.
            this.Params.ParameterSourcesChanged += this.OnParameterSourcesChanged;
            this.Params.ParameterNickNameChanged += this.OnParameterNickNameChanged;
        }

        public override Guid ComponentGuid => ComponentIds.LoopOutputComponentGuid;

        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override void CreateAttributes()
        {
            this.m_attributes = new LoopComponentAttributes(this);
        }

        /// <summary>
        /// Builds the rows the zone UI draws, in input order: stop row (input only), then state
        /// rows, then generic rows with an accent colour, then the placeholder row. Each loop also
        /// checks the current Input/Output counts, so a list briefly out of step with the params
        /// yields fewer rows instead of an index error.
        /// </summary>
        List<ParamRow> IZoneParams.GetParamRows()
        {
            List<ParamRow> rows = new List<ParamRow>();
            // Count > 1 confirms that index 1 exists before it is read as the stop param.
            if (this.HasStopInput() && this.Params.Input.Count > 1)
            {
                rows.Add(new ParamRow
                {
                    InputParam = this.Params.Input[1],
                    Label = StringTable.LoadString250()
                });
            }

            // With the stop input shown, state item i uses input i + 2 and output i; without it,
            // it uses input i + 1.
            for (int i = 0; i < this.items.Count && this.GetInputBaseOffset() + i < this.Params.Input.Count && i < this.Params.Output.Count; i++)
            {
                rows.Add(new ParamRow
                {
                    InputParam = this.Params.Input[this.GetInputBaseOffset() + i],
                    OutputParam = this.Params.Output[i],
                    Label = this.items[i].Name
                });
            }

            // Generic item i uses input GetExtraInputStart() + i and output items.Count + i; with
            // the stop input, 2 state items and i = 0, that is input 4 and output 2.
            for (int i = 0; i < this.generic.Count && this.GetExtraInputStart() + i < this.Params.Input.Count && this.GetStateItemCount() + i < this.Params.Output.Count; i++)
            {
                rows.Add(new ParamRow
                {
                    InputParam = this.Params.Input[this.GetExtraInputStart() + i],
                    OutputParam = this.Params.Output[this.GetStateItemCount() + i],
                    Label = this.generic[i].Name,
                    AccentColor = DrawingHelpers.DefaultEdgeColor
                });
            }

            // PlaceholderInputIndex only exceeds the last index when maintenance has not yet
            // re-added the placeholder.
            if (this.Params.Input.Count > this.PlaceholderInputIndex)
            {
                rows.Add(new ParamRow
                {
                    InputParam = this.Params.Input[this.PlaceholderInputIndex],
                    ShowPlaceholder = true,
                    AccentColor = DrawingHelpers.DefaultEdgeColor
                });
            }

            return rows;
        }

        /// <summary>
        /// Only the link input at index 0 is reported; its flag is always false.
        /// </summary>
        IEnumerable<(IGH_Param, bool)> IZoneParams.GetLinkParams()
        {
            yield return (this.Params.Input[0], false);
        }

        protected override Bitmap Icon => LoopIcons.GetIcon();

        internal bool HasStopInput() => this.showStopInput;

        private void SetShowStopInput(bool value) => this.showStopInput = value;

        internal bool GetKeepHistory() => this.keepHistory;

        private void SetKeepHistory(bool value) => this.keepHistory = value;

        internal int GetInspectIteration() => this.inspectIteration;

        private void SetInspectIterationValue(int value) => this.inspectIteration = value;

        internal long GetTimeoutMs() => this.timeoutMs;

        private void SetTimeoutMsValue(long value) => this.timeoutMs = value;

        internal int GetMaxIterations() => this.maxIterations;

        private void SetMaxIterationsValue(int value) => this.maxIterations = value;

        internal bool GetCopyData() => this.copyData;

        private void SetCopyData(bool value) => this.copyData = value;

        /// <summary>
        /// Number of fixed inputs ahead of the state items: the link, plus the stop input when it
        /// is shown.
        /// </summary>
        internal int GetInputBaseOffset() => this.HasStopInput() ? 2 : 1;

        internal IGH_Param GetStopInputParam() => this.HasStopInput() ? this.Params.Input[1] : null;

        /// <summary>
        /// Index of the first generic input. For example, stop shown (offset 2) with 3 state items
        /// gives 5.
        /// </summary>
        internal int GetExtraInputStart() => this.GetInputBaseOffset() + this.items.Count;

        internal int GetStateItemCount() => this.items.Count;

        /// <summary>
        /// The placeholder follows the last generic input. With offset 2, 3 state items and 1
        /// generic item it is 6, which is also Input.Count - 1 once the params are in line.
        /// </summary>
        private int PlaceholderInputIndex => this.GetExtraInputStart() + this.generic.Count;

        internal List<StateItem> GetExtraItems() => this.generic;

        internal int GetCompletedIterations() => this.completedIterations;

        internal void SetCompletedIterations(int value) => this.completedIterations = value;

        internal double GetElapsedMs() => this.elapsedMs;

        internal void SetElapsedMs(double value) => this.elapsedMs = value;

        GH_Component IZoneComponent.GetComponent() => this;

        public List<StateItem> Items => this.items;

        IZoneComponent IZoneComponent.GetPartner() => this.GetLinkedInputComponent();

        int IZoneComponent.GetFirstItemInputIndex() => this.GetInputBaseOffset();

        int IZoneComponent.GetFirstItemOutputIndex() => 0;

        /// <summary>
        /// Other zone classes toggle this around their own param edits (ZoneManager receives this
        /// component in several calls).
        /// </summary>
        public bool SuppressParamEvents
        {
            get => this.suppressParamEvents;
            set => this.suppressParamEvents = value;
        }

        /// <summary>
        /// Looks at every source wired into input 0 and returns the one LoopInputComponent they
        /// belong to. Sources from other components are skipped. If two different
        /// LoopInputComponents are found it returns null, and it also returns null when nothing is
        /// wired or there are no inputs.
        /// </summary>
        internal LoopInputComponent GetLinkedInputComponent()
        {
            if (this.Params.Input.Count <= 0)
            {
                return null;
            }

            LoopInputComponent loop = null;
            foreach (IGH_Param source in this.Params.Input[0].Sources)
            {
                LoopInputComponent candidate = source.Attributes?.GetTopLevel?.DocObject as LoopInputComponent;
                if (candidate == null)
                {
                    continue;
                }

                if (loop != null && !ReferenceEquals(loop, candidate))
                {
                    return null;
                }

                loop = candidate;
            }

            return loop;
        }

        /// <summary>
        /// Registration order must match the index helpers: link, optional stop, state items,
        /// generic items, placeholder last.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ZoneLinkParam());
            if (this.HasStopInput())
            {
                pManager.AddParameter(CreateStopParam());
            }

            foreach (StateItem item in this.items)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, true, false));
            }

            foreach (StateItem item in this.generic)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, true, true));
            }

            pManager.AddParameter(ZoneManager.CreatePlaceholderParam(true));
        }

        /// <summary>
        /// No outputs exist for the link, stop or placeholder, so output i lines up with state item
        /// i and output items.Count + j with generic item j.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            foreach (StateItem item in this.items)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, false, false));
            }

            foreach (StateItem item in this.generic)
            {
                pManager.AddParameter(ParamFactory.CreateItemParam(item, false, true));
            }
        }

        /// <summary>
        /// Optional tree-access boolean, so the loop can still run with the stop input unwired and
        /// the whole data tree reaches the solver.
        /// </summary>
        private static IGH_Param CreateStopParam()
        {
            return new Param_Boolean
            {
                Name = StringTable.LoadString250(),
                NickName = StringTable.LoadString250(),
                Description = StringTable.LoadString251(),
                Access = GH_ParamAccess.tree,
                Optional = true
            };
        }

        internal void HideFirstInputWire()
        {
            if (this.Params.Input.Count > 0)
            {
                this.Params.Input[0].WireDisplay = GH_ParamWireDisplay.hidden;
            }
        }

        /// <summary>
        /// All loop evaluation, including reading the settings above and setting completed
        /// iterations and elapsed time, happens in LoopSolver.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            LoopSolver.Solve(this, DA);
        }

        /// <summary>
        /// Creating the partner is deferred through IdleDispatcher, so it runs after the document
        /// has finished adding this object. Loaded or restored components skip it because
        /// `initialized` is already true.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            ZoneCache.HookDocument(document);
            this.HideFirstInputWire();
            if (!this.initialized)
            {
                IdleDispatcher.QueueOnce(() => this.InitializeNewComponent(document));
            }
        }

        internal void MarkRestored()
        {
            this.initialized = true;
        }

        /// <summary>
        /// Creates a LoopInputComponent that takes over this component's state items, places it to
        /// the left, wires its first output into input 0, and records the addition through
        /// ZoneCache.
        /// </summary>
        private void InitializeNewComponent(GH_Document document)
        {
            // Stops if the component has left this document by the time the idle callback runs, or
            // if its link is already wired (for example, a partner was added with it). Because of
            // the second check, repeated AddedToDocument calls never create a second partner.
            if (this.OnPingDocument() != document || this.Params.Input[0].SourceCount > 0)
            {
                return;
            }

            LoopInputComponent input = new LoopInputComponent();
            input.CreateAttributes();
            input.MarkLoaded();
            ZoneManager.RebuildItems(input, this.items);
            // Example: pivot X 500 and width 120 put the partner's pivot at 500 - 120 - 260 = 120,
            // on the same Y.
            input.Attributes.Pivot = new PointF(
                this.Attributes.Pivot.X - this.Attributes.Bounds.Width - 260.0f,
                this.Attributes.Pivot.Y);
            document.AddObject(input, false, int.MaxValue);
            // Adding the source changes input 0's sources, which queues SyncContractToLoop through
            // OnParameterSourcesChanged unless events are suppressed.
            this.Params.Input[0].AddSource(input.Params.Output[0]);
            this.HideFirstInputWire();
            ZoneCache.RecordAddObject(document, this, input);
            input.ExpireSolution(true);
        }

        /// <summary>
        /// Only input-side source changes matter here: a change on the link triggers a contract
        /// check, and a new wire on the placeholder turns it into a generic item. Both are queued
        /// on idle so that the param lists are not changed while Grasshopper is still raising the
        /// event.
        /// </summary>
        private void OnParameterSourcesChanged(object sender, GH_ParamServerEventArgs e)
        {
            if (this.SuppressParamEvents || e.ParameterSide != GH_ParameterSide.Input)
            {
                return;
            }

            // The link wire is hidden again after every rewire, since a newly wired source would
            // otherwise be drawn.
            if (e.ParameterIndex == 0)
            {
                this.HideFirstInputWire();
                IdleDispatcher.QueueOnce(this.SyncContractToLoop);
                return;
            }

            // Disconnecting the placeholder (SourceCount 0) changes nothing.
            if (e.ParameterIndex == this.PlaceholderInputIndex && e.Parameter.SourceCount > 0)
            {
                IdleDispatcher.QueueOnce(this.AddGenericFromConnectedInput);
            }
        }

        /// <summary>
        /// Turns the placeholder the user just wired into a real generic input: that same param is
        /// reconfigured in place, so its wire survives. A matching output is added, and a new
        /// placeholder is appended at the end.
        /// </summary>
        private void AddGenericFromConnectedInput()
        {
            if (this.PlaceholderInputIndex >= this.Params.Input.Count)
            {
                return;
            }

            // The bounds and source checks are repeated because the layout or wiring may have
            // changed between the event and this idle callback.
            IGH_Param input = this.Params.Input[this.PlaceholderInputIndex];
            if (input.SourceCount == 0)
            {
                return;
            }

            this.RecordUndo(StringTable.LoadString252());
            StateItem item = new StateItem(
                ParamFactory.UniqueName(this.generic, StringTable.LoadString253()),
                ItemKind.Generic,
                default(Guid));

            // Suppression covers the configure/register calls, so these edits do not re-enter
            // OnParameterSourcesChanged.
            this.SuppressParamEvents = true;
            try
            {
                ParamFactory.ConfigureParam(input, item, true, true);
                this.generic.Add(item);
                // After Add, items.Count + generic.Count - 1 is the last output slot, so the new
                // output lands at the end of the outputs.
                this.Params.RegisterOutputParam(
                    ParamFactory.CreateItemParam(item, false, true),
                    this.GetStateItemCount() + this.generic.Count - 1);
                // Appended without an index, so the new placeholder becomes the last input again.
                this.Params.RegisterInputParam(ZoneManager.CreatePlaceholderParam(true));
            }
            finally
            {
                this.SuppressParamEvents = false;
            }

            this.RefreshParameters();
        }

        /// <summary>
        /// Adds an unwired generic item from the menu. inputIndex is the old generic count, so the
        /// input goes just before the placeholder and the output goes to the end.
        /// </summary>
        internal void AddGenericInput()
        {
            this.RecordUndo(StringTable.LoadString252());
            StateItem item = new StateItem(
                ParamFactory.UniqueName(this.generic, StringTable.LoadString253()),
                ItemKind.Generic,
                default(Guid));
            int inputIndex = this.generic.Count;
            this.SuppressParamEvents = true;
            try
            {
                this.generic.Add(item);
                // GetExtraInputStart depends only on the state item count, so adding to `generic`
                // first does not move this index.
                this.Params.RegisterInputParam(
                    ParamFactory.CreateItemParam(item, true, true),
                    this.GetExtraInputStart() + inputIndex);
                this.Params.RegisterOutputParam(
                    ParamFactory.CreateItemParam(item, false, true),
                    this.GetStateItemCount() + inputIndex);
            }
            finally
            {
                this.SuppressParamEvents = false;
            }
            this.RefreshParameters();
        }

        /// <summary>
        /// Removes generic item inputIndex, with its input and output. Out-of-range indices do
        /// nothing and add no undo record.
        /// </summary>
        internal void RemoveGenericAt(int inputIndex)
        {
            if (inputIndex < 0 || inputIndex >= this.generic.Count)
            {
                return;
            }

            this.RecordUndo(StringTable.LoadString254());
            this.SuppressParamEvents = true;
            try
            {
                // Both params are looked up before the list entry is removed. Neither index
                // depends on `generic`, so the order within this block does not shift them.
                this.Params.UnregisterOutputParameter(this.Params.Output[this.GetStateItemCount() + inputIndex], true);
                this.Params.UnregisterInputParameter(this.Params.Input[this.GetExtraInputStart() + inputIndex], true);
                this.generic.RemoveAt(inputIndex);
            }
            finally
            {
                this.SuppressParamEvents = false;
            }
            this.RefreshParameters();
        }

        /// <summary>
        /// Changes a generic item's kind by replacing both of its params with new ones built for
        /// that kind. Asking for the current kind, or an index out of range, leaves everything
        /// unchanged and records no undo.
        /// </summary>
        internal void SetGenericKind(int inputIndex, ItemKind kind)
        {
            if (inputIndex < 0 || inputIndex >= this.generic.Count || this.generic[inputIndex].Kind == kind)
            {
                return;
            }

            this.RecordUndo(StringTable.LoadString255());
            StateItem item = this.generic[inputIndex];
            item.Kind = kind;
            this.SuppressParamEvents = true;
            try
            {
                ZoneManager.ReplaceParam(this, true, this.GetExtraInputStart() + inputIndex, ParamFactory.CreateItemParam(item, true, true));
                ZoneManager.ReplaceParam(this, false, this.GetStateItemCount() + inputIndex, ParamFactory.CreateItemParam(item, false, true));
            }
            finally
            {
                this.SuppressParamEvents = false;
            }
            this.RefreshParameters();
        }

        /// <summary>
        /// Pushes one undo record holding a generic object action for this whole component. Nothing
        /// is recorded when the component is not in a document.
        /// </summary>
        private void RecordUndo(string name)
        {
            GH_Document document = this.OnPingDocument();
            if (document == null)
            {
                return;
            }

            GH_UndoRecord record = new GH_UndoRecord(name);
            record.AddAction(new GH_GenericObjectAction(this));
            document.UndoServer.PushUndoRecord(record);
        }

        /// <summary>
        /// Shared ending of every structural edit: notify Grasshopper, realign lists and params,
        /// then recompute.
        /// </summary>
        private void RefreshParameters()
        {
            this.Params.OnParametersChanged();
            this.VariableParameterMaintenance();
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Once the link is rewired, state items whose kinds differ from the linked
        /// LoopInputComponent are rebuilt from it, with an undo record. No partner, or matching
        /// kinds, leaves things as they are.
        /// </summary>
        private void SyncContractToLoop()
        {
            LoopInputComponent loop = this.GetLinkedInputComponent();
            if (loop == null || ZoneManager.HaveSameKinds(loop.Items, this.items))
            {
                return;
            }

            ZoneManager.PushUndoRecord(StringTable.LoadString256(), this);
            ZoneManager.RebuildItems(this, loop.Items);
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Maps a renamed param back to its item. State items are renamed through ZoneManager. For
        /// a generic item, both its input and output are reconfigured so the two sides keep the
        /// same name.
        /// </summary>
        private void OnParameterNickNameChanged(object sender, GH_ParamServerEventArgs e)
        {
            if (this.SuppressParamEvents)
            {
                return;
            }

            bool input = e.ParameterSide == GH_ParameterSide.Input;
            // Input index is shifted by the base offset. Example: offset 2 and 2 state items make
            // input 3 state index 1, while input 0 or 1 gives a negative index and falls through.
            int stateIndex = input ? e.ParameterIndex - this.GetInputBaseOffset() : e.ParameterIndex;
            if (stateIndex >= 0 && stateIndex < this.items.Count)
            {
                ZoneManager.RenameItem(this, stateIndex, e.Parameter.NickName);
                return;
            }

            // Example with offset 2 and 2 state items: input 4 gives 4 - 4 = 0 and output 2 gives
            // 2 - 2 = 0, both generic item 0. Blank nicknames are ignored, so the item keeps its
            // old name.
            int genericIndex = input ? e.ParameterIndex - this.GetExtraInputStart() : e.ParameterIndex - this.GetStateItemCount();
            if (genericIndex < 0 || genericIndex >= this.generic.Count || string.IsNullOrWhiteSpace(e.Parameter.NickName))
            {
                return;
            }

            this.generic[genericIndex].Name = e.Parameter.NickName;
            this.SuppressParamEvents = true;
            try
            {
                ParamFactory.ConfigureParam(this.Params.Input[this.GetExtraInputStart() + genericIndex], this.generic[genericIndex], true, true);
                ParamFactory.ConfigureParam(this.Params.Output[this.GetStateItemCount() + genericIndex], this.generic[genericIndex], false, true);
            }
            finally
            {
                this.SuppressParamEvents = false;
            }

            this.Attributes?.ExpireLayout();
            this.OnDisplayExpired(true);
        }

        /// <summary>
        /// Zoomable-UI inserts are allowed only on inputs, from the first state slot up to and
        /// including the placeholder's index, so a new input can go just before the placeholder.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= this.GetInputBaseOffset() && index <= this.PlaceholderInputIndex;
        }

        /// <summary>
        /// The placeholder itself, the link and the stop input can never be removed this way.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && index >= this.GetInputBaseOffset() && index < this.PlaceholderInputIndex;
        }

        /// <summary>
        /// Grasshopper registers the returned param at `index` itself, so only the matching output
        /// is registered here.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            // An index up to and including GetExtraInputStart creates a state item through
            // ZoneManager. The boundary case appends it after the last state item instead of
            // making a first generic item.
            if (index <= this.GetExtraInputStart())
            {
                return ZoneManager.AddItem(this, index - this.GetInputBaseOffset());
            }

            int genericInputIndex = index - this.GetExtraInputStart();
            StateItem item = new StateItem(ParamFactory.UniqueName(this.generic, StringTable.LoadString253()), ItemKind.Generic, default(Guid));
            // Inserted at the same relative position so that `generic` order keeps matching input
            // order.
            this.generic.Insert(genericInputIndex, item);
            this.Params.RegisterOutputParam(ParamFactory.CreateItemParam(item, false, true), this.GetStateItemCount() + genericInputIndex);
            return ParamFactory.CreateItemParam(item, true, true);
        }

        /// <summary>
        /// Called before Grasshopper removes the input at `index`, so only the output and list
        /// entry are removed here. It always returns true.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            if (index < this.GetExtraInputStart())
            {
                ZoneManager.DeleteItem(this, index - this.GetInputBaseOffset());
                return true;
            }

            // A genericIndex past the list (as at the placeholder, which CanRemoveParameter
            // already rejects) removes nothing.
            int genericIndex = index - this.GetExtraInputStart();
            if (genericIndex < this.generic.Count)
            {
                this.Params.UnregisterOutputParameter(this.Params.Output[this.GetStateItemCount() + genericIndex], true);
                this.generic.RemoveAt(genericIndex);
            }

            return true;
        }

        /// <summary>
        /// Makes the items, generic items and outputs agree with the current inputs, treating the
        /// inputs as authoritative. It trims or extends the lists, adds or removes outputs at the
        /// end, and then re-derives kinds and names.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            this.SuppressParamEvents = true;
            try
            {
                // This ensures at least one input beyond the link and stop, so the last input can
                // always serve as the placeholder.
                if (this.Params.Input.Count < this.GetInputBaseOffset() + 1)
                {
                    this.Params.RegisterInputParam(ZoneManager.CreatePlaceholderParam(true));
                }

                // Despite its name, this counts every item input, state and generic together.
                // Example: offset 2 and 6 inputs give 6 - 2 - 1 = 3.
                int genericCount = Math.Max(0, this.Params.Input.Count - this.GetInputBaseOffset() - 1);

                while (this.generic.Count > genericCount)
                {
                    this.generic.RemoveAt(this.generic.Count - 1);
                }

                // Whatever the generic items leave is the state item count. Example: total 3 with
                // 1 generic item leaves 2 state items, and extra items are dropped from the end.
                int outputStateCount = genericCount - this.generic.Count;
                while (this.items.Count > outputStateCount)
                {
                    this.items.RemoveAt(this.items.Count - 1);
                }

                // Missing state items are built from the input already sitting in their slot,
                // taking its nickname (made unique) and its kind.
                while (this.items.Count < outputStateCount)
                {
                    IGH_Param param = this.Params.Input[this.GetInputBaseOffset() + this.items.Count];
                    this.items.Add(new StateItem(ParamFactory.UniqueName(this.items, param.NickName), ParamFactory.GetItemKind(param), default(Guid)));
                }

                // Outputs are trimmed and appended only at the end. Output j is rebuilt from state
                // item j, or from generic item j - items.Count once the state items run out.
                while (this.Params.Output.Count > genericCount)
                {
                    this.Params.UnregisterOutputParameter(this.Params.Output[this.Params.Output.Count - 1], true);
                }

                while (this.Params.Output.Count < genericCount)
                {
                    int stateIndex = this.Params.Output.Count;
                    this.Params.RegisterOutputParam(stateIndex < this.items.Count
                        ? ParamFactory.CreateItemParam(this.items[stateIndex], false, false)
                        : ParamFactory.CreateItemParam(this.generic[stateIndex - this.items.Count], false, true));
                }

                // Ports are renumbered first, and each item's kind is read back from its input
                // param before both sides are reconfigured, so a param replaced by the user sets
                // the item's kind.
                ParamFactory.RenumberPorts(this.items, StringTable.LoadString138());
                for (int i = 0; i < this.items.Count; i++)
                {
                    this.items[i].Kind = ParamFactory.GetItemKind(this.Params.Input[this.GetInputBaseOffset() + i]);
                    ParamFactory.ConfigureParam(this.Params.Input[this.GetInputBaseOffset() + i], this.items[i], true, false);
                    ParamFactory.ConfigureParam(this.Params.Output[i], this.items[i], false, false);
                }

                ParamFactory.RenumberPorts(this.generic, StringTable.LoadString253());
                for (int i = 0; i < this.generic.Count; i++)
                {
                    this.generic[i].Kind = ParamFactory.GetItemKind(this.Params.Input[this.GetExtraInputStart() + i]);
                    ParamFactory.ConfigureParam(this.Params.Input[this.GetExtraInputStart() + i], this.generic[i], true, true);
                    ParamFactory.ConfigureParam(this.Params.Output[this.GetStateItemCount() + i], this.generic[i], false, true);
                }

                // Whatever param ends up last is turned into the placeholder: optional, tree
                // access and an empty nickname.
                IGH_Param placeholderInput = this.Params.Input[this.Params.Input.Count - 1];
                placeholderInput.Name = StringTable.LoadString178();
                placeholderInput.NickName = string.Empty;
                placeholderInput.Description = StringTable.LoadString180();
                placeholderInput.Access = GH_ParamAccess.tree;
                placeholderInput.Optional = true;
                this.HideFirstInputWire();
            }
            finally
            {
                this.SuppressParamEvents = false;
            }

            this.Attributes?.ExpireLayout();
        }

        /// <summary>
        /// The number items are shown with their current value; the zone entries and the
        /// generic-kind submenu come after the second separator.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, StringTable.LoadString257(), this.OnStopInputClicked, true, this.HasStopInput()).ToolTipText = StringTable.LoadString258();
            Menu_AppendItem(menu, StringTable.LoadString259(), this.OnKeepHistoryClicked, true, this.GetKeepHistory()).ToolTipText = StringTable.LoadString260();
            Menu_AppendItem(menu, StringTable.LoadString261(), this.OnCopyDataClicked, true, this.GetCopyData()).ToolTipText = StringTable.LoadString262();
            this.AppendNumberItem(menu, StringTable.LoadString263(), StringTable.LoadString264(), this.GetInspectIteration(), this.SetInspectIteration);
            this.AppendNumberItem(menu, StringTable.LoadString265(), StringTable.LoadString266(), this.GetTimeoutMs(), this.SetTimeoutMs);
            this.AppendNumberItem(menu, StringTable.LoadString267(), StringTable.LoadString268(), this.GetMaxIterations(), this.SetMaxIterations);
            Menu_AppendSeparator(menu);
            ZoneManager.BuildContextMenu(this, menu);
            this.AppendKinds(menu);
        }

        /// <summary>
        /// Builds one submenu per generic item, listing every ItemKind with the current one
        /// checked, plus a remove entry, and ends with an add entry.
        /// </summary>
        private void AppendKinds(ToolStripDropDown menu)
        {
            ToolStripMenuItem parent = Menu_AppendItem(menu, StringTable.LoadString269());
            parent.ToolTipText = StringTable.LoadString270();
            for (int i = 0; i < this.generic.Count; i++)
            {
                // Copies the loop index so that each menu lambda keeps its own item index rather
                // than the final value of i.
                int index = i;
                StateItem item = this.generic[i];
                ToolStripMenuItem current = Menu_AppendItem(parent.DropDown, $"{item.Name}{StringTable.LoadString187()}{item.Kind}{StringTable.LoadString122()}");
                foreach (ItemKind kind in Enum.GetValues(typeof(ItemKind)))
                {
                    Menu_AppendItem(current.DropDown, kind.ToString(), (s, p) => this.SetGenericKind(index, kind), true, item.Kind == kind);
                }

                Menu_AppendSeparator(current.DropDown);
                Menu_AppendItem(current.DropDown, StringTable.LoadString188(), (s, p) => this.RemoveGenericAt(index));
            }

            if (this.generic.Count > 0)
            {
                Menu_AppendSeparator(parent.DropDown);
            }

            Menu_AppendItem(parent.DropDown, StringTable.LoadString252(), this.OnAddInputClicked);
        }

        /// <summary>
        /// Adds a submenu with a text box that applies the typed value when Enter is pressed. The
        /// setter passed in clamps the value to its allowed range.
        /// </summary>
        private void AppendNumberItem(ToolStripDropDown menu, string label, string description, long value, Action<long> setter)
        {
            ToolStripMenuItem parent = Menu_AppendItem(menu, label + StringTable.LoadString18() + value.ToString(CultureInfo.InvariantCulture));
            parent.ToolTipText = description;
            Menu_AppendTextItem(parent.DropDown, value.ToString(CultureInfo.InvariantCulture), (sender, e) =>
            {
                if (e.KeyCode != Keys.Enter)
                {
                    return;
                }

                // Text is parsed as a culture-invariant integer. Anything unparsable leaves the
                // setting unchanged but still closes the menu.
                if (long.TryParse(sender.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long parsed))
                {
                    this.RunUndoable(label, () => setter(parsed));
                }

                sender.CloseEntireMenuStructure();
            }, null, true);
        }

        /// <summary>
        /// The undo event is recorded before the change is made, so undo goes back to the earlier
        /// value; the solution is then recomputed.
        /// </summary>
        private void RunUndoable(string name, Action action)
        {
            this.RecordUndoEvent(name);
            action();
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Adds or removes the stop param at index 1 with an undo record. The flag and the param
        /// list must change together, because GetInputBaseOffset reads the flag.
        /// </summary>
        private void ToggleStopInput()
        {
            ZoneManager.PushUndoRecord(
                this.HasStopInput() ? StringTable.LoadString272() : StringTable.LoadString271(),
                this);
            this.SuppressParamEvents = true;
            try
            {
                // On removal, the param is unregistered while the flag still says it exists. On
                // adding, the flag is set first, so the later maintenance computes the new offset.
                if (this.HasStopInput())
                {
                    this.Params.UnregisterInputParameter(this.Params.Input[1], true);
                    this.SetShowStopInput(false);
                }
                else
                {
                    this.SetShowStopInput(true);
                    this.Params.RegisterInputParam(CreateStopParam(), 1);
                }
            }
            finally
            {
                this.SuppressParamEvents = false;
            }

            this.Params.OnParametersChanged();
            this.VariableParameterMaintenance();
            this.ExpireSolution(true);
        }

        /// <summary>
        /// Item lists are written before the flags and numbers, and base.Write follows so that the
        /// params are saved as well.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            ParamFactory.WriteItems(writer, this.items, StringTable.LoadString247());
            ParamFactory.WriteItems(writer, this.generic, StringTable.LoadString253());
            writer.SetBoolean(StringTable.LoadString273(), this.HasStopInput());
            writer.SetBoolean(StringTable.LoadString274(), this.GetKeepHistory());
            writer.SetBoolean(StringTable.LoadString275(), this.GetCopyData());
            writer.SetInt32(StringTable.LoadString276(), this.GetInspectIteration());
            writer.SetInt64(StringTable.LoadString277(), this.GetTimeoutMs());
            writer.SetInt32(StringTable.LoadString278(), this.GetMaxIterations());
            return base.Write(writer);
        }

        /// <summary>
        /// Marks the component as initialized, so loading never creates a partner. Missing keys
        /// keep the current field values, except the stop flag.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            this.initialized = true;
            bool flag = false;
            int number = 0;
            long longNumber = 0L;
            // The non-short-circuit & reads the value when the key exists and gives false when it
            // is missing, so a file without this key loads with no stop input.
            this.SetShowStopInput(reader.TryGetBoolean(StringTable.LoadString273(), ref flag) & flag);

            flag = false;
            if (reader.TryGetBoolean(StringTable.LoadString274(), ref flag))
            {
                this.SetKeepHistory(flag);
            }

            flag = false;
            if (reader.TryGetBoolean(StringTable.LoadString275(), ref flag))
            {
                this.SetCopyData(flag);
            }

            // Each default set before a TryGet call applies only when the key is missing, and in
            // that case the setter is not called at all.
            number = -1;
            if (reader.TryGetInt32(StringTable.LoadString276(), ref number))
            {
                this.SetInspectIterationValue(number);
            }

            longNumber = 0L;
            if (reader.TryGetInt64(StringTable.LoadString277(), ref longNumber))
            {
                this.SetTimeoutMsValue(longNumber);
            }

            number = 0;
            if (reader.TryGetInt32(StringTable.LoadString278(), ref number))
            {
                this.SetMaxIterationsValue(number);
            }

            // A null result keeps the current state items, so a file without them keeps the
            // factory defaults.
            List<StateItem> state = ParamFactory.ReadItems(reader, StringTable.LoadString247());
            if (state != null)
            {
                this.items.Clear();
                this.items.AddRange(state);
            }

            // Generic items are always cleared first, so they come only from the file and a file
            // without them loads with none.
            this.generic.Clear();
            List<StateItem> loadedGeneric = ParamFactory.ReadItems(reader, StringTable.LoadString253());
            if (loadedGeneric != null)
            {
                this.generic.AddRange(loadedGeneric);
            }

            return base.Read(reader);
        }

        private void OnStopInputClicked(object sender, EventArgs e)
        {
            this.ToggleStopInput();
        }

        private void OnKeepHistoryClicked(object sender, EventArgs e)
        {
            this.RunUndoable(StringTable.LoadString259(), this.ToggleKeepHistory);
        }

        private void ToggleKeepHistory()
        {
            this.SetKeepHistory(!this.GetKeepHistory());
        }

        private void OnCopyDataClicked(object sender, EventArgs e)
        {
            this.RunUndoable(StringTable.LoadString261(), this.ToggleCopyData);
        }

        private void ToggleCopyData()
        {
            this.SetCopyData(!this.GetCopyData());
        }

        /// <summary>
        /// Clamps to [-1, int.MaxValue] before narrowing: -5 becomes -1, and 3,000,000,000 becomes
        /// 2,147,483,647.
        /// </summary>
        private void SetInspectIteration(long value)
        {
            this.SetInspectIterationValue((int)Math.Max(-1L, Math.Min(int.MaxValue, value)));
        }

        /// <summary>
        /// Negative timeouts are stored as 0.
        /// </summary>
        private void SetTimeoutMs(long value)
        {
            this.SetTimeoutMsValue(Math.Max(0L, value));
        }

        /// <summary>
        /// Clamps to [0, int.MaxValue] before the int cast, so large values cannot wrap to
        /// negative.
        /// </summary>
        private void SetMaxIterations(long value)
        {
            this.SetMaxIterationsValue((int)Math.Max(0L, Math.Min(int.MaxValue, value)));
        }

        private void OnAddInputClicked(object sender, EventArgs e)
        {
            this.AddGenericInput();
        }
    }
}
