/*
 * Edits the loop items of a zone component and mirrors each edit on its partner component, so that
 * both keep their item lists and item params aligned by index. Item i sits at input
 * GetFirstItemInputIndex()+i and output GetFirstItemOutputIndex()+i on each component. Most public
 * edits first push an undo record that captures every chain member. They then change Items and the
 * params through InsertItem, RemoveItem or RekindItem. Last, they call RefreshZoneChain or
 * RefreshComponent to run parameter maintenance and expire solutions. The context menu built here
 * routes its entries to the chain-wide methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Loop.Components;
using ItemKind = Loop.Zone.ItemKind;
using StateItem = Loop.Zone.StateItem;

namespace Licensing
{
    /// <summary>
    /// Component context-menu logic: add/remove/rename/re-kind loop items,
    /// keeping paired zone components in step, and undo recording.
    /// </summary>
    internal static class ZoneManager
    {
        public const string NewItemName = "New item";
        public const string NewLoopItemHint = "Connect a wire here to add a new loop item.";
        public const string NewOutputName = "New output";
        public const string NewOutputHint = "Connect a wire here to add an additional output. It passes its value from the last iteration out of the zone and is not fed back into the loop.";

        /// <summary>
        /// Builds an optional Generic param with tree access and an empty nickname, used as an open
        /// trailing input slot; extraOutput selects the other name and description strings.
        /// </summary>
        public static IGH_Param CreatePlaceholderParam(bool extraOutput = false)
        {
            var p = ParamFactory.CreateParam(ItemKind.Generic);
            p.Name = extraOutput ? StringTable.LoadString178() : StringTable.LoadString177();
            p.NickName = string.Empty;
            p.Description = extraOutput ? StringTable.LoadString180() : StringTable.LoadString179();
            p.Access = GH_ParamAccess.tree;
            p.Optional = true;
            return p;
        }

        /// <summary>
        /// Inserts state into Items at i and adds a matching output param at the offset index. An
        /// input param is added only when addInput is set, using nextInput if given or else a new
        /// one built from state; otherwise the caller handles the input side.
        /// </summary>
        public static void InsertItem(IZoneComponent stub, int i, StateItem state, bool addInput, IGH_Param nextInput = null)
        {
            var c = stub.GetComponent();
            stub.Items.Insert(i, state);
            if (addInput)
                c.Params.RegisterInputParam(nextInput ?? ParamFactory.CreateItemParam(state, true, false), stub.GetFirstItemInputIndex() + i);
            c.Params.RegisterOutputParam(ParamFactory.CreateItemParam(state, false, false), stub.GetFirstItemOutputIndex() + i);
        }

        /// <summary>
        /// Removes Items[i] and the output param at the offset position, and also the input param
        /// when removeInput is set; the true flag disconnects the removed params.
        /// </summary>
        public static void RemoveItem(IZoneComponent stub, int i, bool removeInput)
        {
            var c = stub.GetComponent();
            stub.Items.RemoveAt(i);
            c.Params.UnregisterOutputParameter(c.Params.Output[stub.GetFirstItemOutputIndex() + i], true);
            if (removeInput)
                c.Params.UnregisterInputParameter(c.Params.Input[stub.GetFirstItemInputIndex() + i], true);
        }

        /// <summary>
        /// Changes the kind on the existing StateItem, then replaces both params with fresh ones of
        /// the new kind through ReplaceParam, so wires and param settings carry over.
        /// </summary>
        static void RekindItem(IZoneComponent stub, int i, ItemKind kind)
        {
            var c = stub.GetComponent();
            var state = stub.Items[i];
            state.Kind = kind;
            ReplaceParam(c, true, stub.GetFirstItemInputIndex() + i, ParamFactory.CreateItemParam(state, true, false));
            ReplaceParam(c, false, stub.GetFirstItemOutputIndex() + i, ParamFactory.CreateItemParam(state, false, false));
        }

        /// <summary>
        /// Swaps the param at <paramref name="index"/> of the input/output list, keeping its
        /// connections.
        /// </summary>
        internal static void ReplaceParam(GH_Component c, bool input, int index, IGH_Param fresh)
        {
            var old = input ? c.Params.Input[index] : c.Params.Output[index];
            fresh.NickName = old.NickName;
            fresh.Name = old.Name;   // carry the item's display name through the swap
            fresh.DataMapping = old.DataMapping;
            fresh.Reverse = old.Reverse;
            fresh.Simplify = old.Simplify;
            if (input)
            {
                // Sources are copied before unregistering, because unregistering with isolate set
                // disconnects the old param.
                var sources = old.Sources.ToList();
                c.Params.UnregisterInputParameter(old, true);
                c.Params.RegisterInputParam(fresh, index);
                foreach (var s in sources)
                    fresh.AddSource(s);
            }
            else
            {
                // On the output side each former recipient adds the fresh param back as a source,
                // which restores the outgoing wires.
                var recipients = old.Recipients.ToList();
                c.Params.UnregisterOutputParameter(old, true);
                c.Params.RegisterOutputParam(fresh, index);
                foreach (var r in recipients)
                    r.AddSource(fresh);
            }
        }

        /// <summary>The zone itself followed by its partner component, if any.</summary>
        static IEnumerable<IZoneComponent> ZoneChain(IZoneComponent zone)
        {
            yield return zone;
            var partner = zone.GetPartner();
            // The identity check stops a component that returns itself as its partner from being
            // yielded twice.
            if (partner != null && partner != zone)
                yield return partner;
        }

        public static IGH_Param AddItem(IZoneComponent zone, int index)
        {
            // If the newest undo record carries the first name, it is removed before a record
            // under the second name is pushed, so the two steps end up as one undo entry.
            ReplaceUndoRecord(zone, StringTable.LoadString181(), StringTable.LoadString182());
            var item = new StateItem(ParamFactory.UniqueName(zone.Items, StringTable.LoadString138()), ItemKind.Generic, default(Guid));
            // On the zone itself only the output param is added; the input param built below is
            // returned to the caller and is not registered here.
            InsertItem(zone, index, item, false, null);
            var partner = zone.GetPartner();
            // The partner is only changed if it was in step before the insert. For example, if
            // zone goes from 3 to 4 items, a partner with 3 items gets the clone at the same
            // index, with an input, and is expired without recompute.
            if (partner != null && partner.Items.Count == zone.Items.Count - 1)
            {
                InsertItem(partner, index, item.Clone(), true, null);
                RefreshComponent(partner, false);
            }
            return ParamFactory.CreateItemParam(item, true, false);
        }

        public static void DeleteItem(IZoneComponent zone, int index)
        {
            if (index < 0 || index >= zone.Items.Count)
                return;
            ReplaceUndoRecord(zone, StringTable.LoadString183(), StringTable.LoadString184());
            RemoveItem(zone, index, false);
            var partner = zone.GetPartner();
            // This is the same in-step test after removal: zone drops from 4 to 3 items, so only a
            // partner still holding 4 loses the item.
            if (partner != null && partner.Items.Count == zone.Items.Count + 1)
            {
                RemoveItem(partner, index, true);
                RefreshComponent(partner, false);
            }
        }

        public static void AddItemFromSource(IZoneComponent zone)
        {
            var c = zone.GetComponent();
            // The slot just past the last item is the trailing placeholder input; the method does
            // nothing unless that slot exists and has at least one wire.
            int slot = zone.GetFirstItemInputIndex() + zone.Items.Count;
            if (slot >= c.Params.Input.Count)
                return;
            var param = c.Params.Input[slot];
            if (param.SourceCount == 0)
                return;
            PushUndoRecord(StringTable.LoadString182(), zone);
            var item = new StateItem(ParamFactory.UniqueName(zone.Items, StringTable.LoadString138()), ItemKind.Generic, default(Guid));
            // The count is captured before the insert and serves both as the insert index and as
            // the partner's in-step count.
            int count = zone.Items.Count;
            // Param events are suppressed while the placeholder becomes the item's input and a new
            // placeholder is appended; the finally block resets the flag even if an edit throws.
            zone.SuppressParamEvents = true;
            try
            {
                ParamFactory.ConfigureParam(param, item, true, false);
                InsertItem(zone, count, item, false, null);
                // Registering without an index appends the fresh placeholder after all item
                // inputs.
                c.Params.RegisterInputParam(CreatePlaceholderParam(false));
            }
            finally
            {
                zone.SuppressParamEvents = false;
            }
            var partner = zone.GetPartner();
            if (partner != null && partner.Items.Count == count)
                InsertItem(partner, count, item.Clone(), true, null);
            RefreshZoneChain(zone);
        }

        public static void AddItemToAllZones(IZoneComponent zone)
        {
            PushUndoRecord(StringTable.LoadString182(), zone);
            var item = new StateItem(ParamFactory.UniqueName(zone.Items, StringTable.LoadString138()), ItemKind.Generic, default(Guid));
            foreach (var member in ZoneChain(zone))
                InsertItem(member, member.Items.Count, member == zone ? item : item.Clone(), true, null);
            RefreshZoneChain(zone);
        }

        public static void RemoveItemFromAllZones(IZoneComponent zone, int index)
        {
            if (index < 0 || index >= zone.Items.Count)
                return;
            PushUndoRecord(StringTable.LoadString184(), zone);
            foreach (var member in ZoneChain(zone))
            {
                // The index is checked against each member's own count, so a shorter partner is
                // skipped rather than indexed out of range.
                if (index < member.Items.Count)
                    RemoveItem(member, index, true);
            }
            RefreshZoneChain(zone);
        }

        public static void SetItemKindInAllZones(IZoneComponent zone, int index, ItemKind kind)
        {
            // Changing an item to the kind it already has returns early and records no undo step.
            if (index < 0 || index >= zone.Items.Count || zone.Items[index].Kind == kind)
                return;
            PushUndoRecord(StringTable.LoadString185(), zone);
            foreach (var member in ZoneChain(zone))
            {
                if (index < member.Items.Count)
                    RekindItem(member, index, kind);
            }
            RefreshZoneChain(zone);
        }

        public static void RenameItem(IZoneComponent zone, int index, string name)
        {
            // Null or whitespace names are ignored. The existing params are reconfigured in place
            // rather than replaced, so wires stay intact, and only layout and display are expired,
            // not the solution.
            if (index < 0 || index >= zone.Items.Count || string.IsNullOrWhiteSpace(name))
                return;
            foreach (var member in ZoneChain(zone))
            {
                if (index >= member.Items.Count)
                    continue;
                member.SuppressParamEvents = true;
                try
                {
                    member.Items[index].Name = name;
                    var c = member.GetComponent();
                    ParamFactory.ConfigureParam(c.Params.Input[member.GetFirstItemInputIndex() + index], member.Items[index], true, false);
                    ParamFactory.ConfigureParam(c.Params.Output[member.GetFirstItemOutputIndex() + index], member.Items[index], false, false);
                }
                finally
                {
                    member.SuppressParamEvents = false;
                }
                member.GetComponent().Attributes?.ExpireLayout();
                member.GetComponent().OnDisplayExpired(true);
            }
        }

        public static void RebuildItems(IZoneComponent zone, IList<StateItem> items)
        {
            var c = zone.GetComponent();
            // Items are removed from the end backwards so the indices still to be removed stay
            // valid. Clones are inserted so the component does not share StateItem instances with
            // the caller's list. Only this component changes, not its partner.
            for (int i = zone.Items.Count - 1; i >= 0; i--)
                RemoveItem(zone, i, true);
            for (int i = 0; i < items.Count; i++)
                InsertItem(zone, i, items[i].Clone(), true, null);
            c.Params.OnParametersChanged();
            ((IGH_VariableParameterComponent)c).VariableParameterMaintenance();
        }

        /// <summary>
        /// Only counts and per-index kinds are compared, not names; two empty lists count as the
        /// same.
        /// </summary>
        public static bool HaveSameKinds(IList<StateItem> first, IList<StateItem> second)
        {
            if (first.Count != second.Count)
                return false;
            for (int i = 0; i < first.Count; i++)
            {
                if (first[i].Kind != second[i].Kind)
                    return false;
            }
            return true;
        }

        static void ReplaceUndoRecord(IZoneComponent zone, string previousName, string name)
        {
            // When the component is in no document there is no undo server, and nothing is
            // recorded or removed.
            var server = zone.GetComponent().OnPingDocument()?.UndoServer;
            if (server == null)
                return;
            if (server.UndoCount > 0 && server.FirstUndoName == previousName)
                server.RemoveRecord(server.UndoGuids[0]);
            PushUndoRecord(name, zone);
        }

        public static void PushUndoRecord(string name, IZoneComponent zone)
        {
            var doc = zone.GetComponent().OnPingDocument();
            if (doc == null)
                return;
            // The record holds a generic object action for every chain member. Because callers
            // push it before editing, undo restores both components to their state before the
            // edit.
            var record = new GH_UndoRecord(name);
            foreach (var member in ZoneChain(zone))
                record.AddAction(new GH_GenericObjectAction(member.GetComponent()));
            doc.UndoServer.PushUndoRecord(record);
        }

        static void RefreshComponent(IZoneComponent zone, bool recompute)
        {
            var c = zone.GetComponent();
            c.Params.OnParametersChanged();
            ((IGH_VariableParameterComponent)c).VariableParameterMaintenance();
            // With recompute false the solution is expired without a new solve being scheduled.
            c.ExpireSolution(recompute);
        }

        public static void RefreshZoneChain(IZoneComponent zone)
        {
            var members = ZoneChain(zone).ToList();
            foreach (var member in members)
            {
                member.GetComponent().Params.OnParametersChanged();
                ((IGH_VariableParameterComponent)member.GetComponent()).VariableParameterMaintenance();
            }
            // OrderBy is stable, so the LoopInputComponent is picked if it is in the chain, and
            // otherwise the zone itself. For example, for the chain [output, input], the output
            // expires with false and the input with true, which sets off a single recompute after
            // both are expired.
            var first = members.OrderBy(m => m is LoopInputComponent ? 0 : 1).First();
            foreach (var member in members)
            {
                if (member != first)
                    member.GetComponent().ExpireSolution(false);
            }
            first.GetComponent().ExpireSolution(true);
        }

        public static void BuildContextMenu(IZoneComponent zone, ToolStripDropDown menu)
        {
            var root = GH_DocumentObject.Menu_AppendItem(menu, StringTable.LoadString186());
            for (int i = 0; i < zone.Items.Count; i++)
            {
                // The index is copied because the for-loop variable is shared by all lambdas and
                // would hold zone.Items.Count by the time a menu entry is clicked.
                int index = i;
                var item = zone.Items[i];
                var itemMenu = GH_DocumentObject.Menu_AppendItem(root.DropDown,
                    $"{item.Name}{StringTable.LoadString187()}{item.Kind}{StringTable.LoadString122()}");
                foreach (ItemKind kind in Enum.GetValues(typeof(ItemKind)))
                {
                    var chosen = kind;
                    GH_DocumentObject.Menu_AppendItem(itemMenu.DropDown, chosen.ToString(),
                        (sender, e) => SetItemKindInAllZones(zone, index, chosen), true, item.Kind == chosen);
                }
                GH_DocumentObject.Menu_AppendSeparator(itemMenu.DropDown);
                GH_DocumentObject.Menu_AppendItem(itemMenu.DropDown, StringTable.LoadString188(),
                    (sender, e) => RemoveItemFromAllZones(zone, index), zone.Items.Count > 0);
            }
            GH_DocumentObject.Menu_AppendSeparator(root.DropDown);
            GH_DocumentObject.Menu_AppendItem(root.DropDown, StringTable.LoadString189(),
                (sender, e) => AddItemToAllZones(zone));
        }
    }
}
