// Stand-in for the Grasshopper host: undo records and the actions that revert document changes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel.Undo
{
    public interface IGH_UndoAction
    {
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }

    public abstract class GH_UndoAction : IGH_UndoAction
    {
        public void Undo(GH_Document doc) => Internal_Undo(doc);
        public void Redo(GH_Document doc) => Internal_Redo(doc);
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);
    }

    public enum GH_UndoOperation { Record, Undo, Redo }

    public class GH_DocUndoEventArgs : EventArgs
    {
        internal GH_DocUndoEventArgs(GH_UndoOperation operation, GH_UndoRecord record, GH_Document document) { Operation = operation; Record = record; Document = document; }
        public GH_UndoOperation Operation { get; }
        public GH_UndoRecord Record { get; }
        public GH_Document Document { get; }
    }

    public sealed class GH_UndoRecord
    {
        internal readonly List<IGH_UndoAction> actions = new List<IGH_UndoAction>();

        public GH_UndoRecord(string name) { Name = name; }
        public GH_UndoRecord(string name, IGH_UndoAction action) : this(name) { AddAction(action); }

        public string Name { get; }
        public Guid Guid { get; } = Guid.NewGuid();
        public void AddAction(IGH_UndoAction action) => actions.Add(action);
        /// <summary>Puts actions first, so that undo reverts them last.</summary>
        internal void InsertActions(IEnumerable<IGH_UndoAction> first) => actions.InsertRange(0, first);

        /// <summary>Reverts the actions, latest first.</summary>
        internal void Undo(GH_Document doc) => Apply(doc, Enumerable.Reverse(actions), action => action.Undo(doc), action => action is GH_RemoveObjectAction);
        internal void Redo(GH_Document doc) => Apply(doc, actions, action => action.Redo(doc), action => action is GH_AddObjectAction);

        /// <summary>Objects come back first and their saved wires are joined once every one is back; then wires and states change;
        /// objects go last, so that a wire into them is taken while they are still there.</summary>
        private static void Apply(GH_Document doc, IEnumerable<IGH_UndoAction> ordered, Action<IGH_UndoAction> apply, Func<IGH_UndoAction, bool> restores)
        {
            var list = ordered.ToList();
            foreach (var action in list.Where(restores)) apply(action);
            doc.RelinkSources();
            foreach (var action in list.Where(action => !restores(action)).OrderBy(action => action is GH_ObjectPresenceAction)) apply(action);
            doc.RelinkSources();
        }
    }

    /// <summary>Records common document changes as undo records.</summary>
    public sealed class GH_UndoUtil
    {
        private readonly GH_Document document;

        internal GH_UndoUtil(GH_Document document) { this.document = document; }

        public Guid RecordAddObjectEvent(string name, IGH_DocumentObject obj) => RecordEvent(name, new[] { new GH_AddObjectAction(obj) });

        public Guid RecordEvent(string name, IEnumerable<IGH_UndoAction> actions)
        {
            var record = new GH_UndoRecord(name);
            record.actions.AddRange(actions);
            return RecordEvent(record);
        }

        public Guid RecordEvent(GH_UndoRecord record)
        {
            document.UndoServer.PushUndoRecord(record);
            return record.Guid;
        }

        /// <summary>A record that brings the objects back, with the wires from them into objects that stay.</summary>
        public GH_UndoRecord CreateRemoveObjectEvent(string name, IEnumerable<IGH_DocumentObject> objects)
        {
            var removed = objects.ToList();
            var record = new GH_UndoRecord(name);
            record.actions.AddRange(WiresInto(removed));
            foreach (var obj in removed) record.AddAction(new GH_RemoveObjectAction(obj));
            return record;
        }

        /// <summary>A wire action for each parameter outside <paramref name="removed"/> that is wired from one inside it.</summary>
        internal static List<IGH_UndoAction> WiresInto(ICollection<IGH_DocumentObject> removed) =>
            removed.SelectMany(GH_Document.ParamsOf).SelectMany(p => p.Recipients).Distinct()
                .Where(r => !removed.Contains(r.Attributes.GetTopLevel.DocObject)).Select(r => (IGH_UndoAction)new GH_WireAction(r)).ToList();
    }

    public sealed class GH_UndoServer
    {
        private readonly GH_Document document;
        private readonly List<GH_UndoRecord> undo = new List<GH_UndoRecord>(), redo = new List<GH_UndoRecord>();

        internal GH_UndoServer(GH_Document document) { this.document = document; }

        public int UndoCount => undo.Count;
        public string FirstUndoName => undo.Count == 0 ? null : undo[undo.Count - 1].Name;
        /// <summary>The ids of the undo records, the latest first.</summary>
        public IList<Guid> UndoGuids => undo.Select(record => record.Guid).Reverse().ToList();

        public void PushUndoRecord(GH_UndoRecord record)
        {
            undo.Add(record);
            redo.Clear();
            document.OnUndoStateChanged(GH_UndoOperation.Record, record);
        }

        public bool RemoveRecord(Guid id) => undo.RemoveAll(record => record.Guid == id) + redo.RemoveAll(record => record.Guid == id) > 0;

        /// <summary>Joins the latest <paramref name="count"/> undo records into one under the name of the earliest of them.</summary>
        public void MergeRecords(int count)
        {
            count = Math.Min(count, undo.Count);
            if (count < 2) return;
            var merged = new GH_UndoRecord(undo[undo.Count - count].Name);
            foreach (var record in undo.GetRange(undo.Count - count, count)) merged.actions.AddRange(record.actions);
            undo.RemoveRange(undo.Count - count, count);
            undo.Add(merged);
        }

        public void Undo() => Move(undo, redo, record => record.Undo(document));
        public void Redo() => Move(redo, undo, record => record.Redo(document));

        private void Move(List<GH_UndoRecord> from, List<GH_UndoRecord> to, Action<GH_UndoRecord> apply)
        {
            if (from.Count == 0) return;
            var record = from[from.Count - 1];
            from.RemoveAt(from.Count - 1);
            apply(record);
            to.Add(record);
            document.OnUndoStateChanged(from == undo ? GH_UndoOperation.Undo : GH_UndoOperation.Redo, record);
            document.NewSolution(false);
        }
    }
}

namespace Grasshopper.Kernel.Undo.Actions
{
    /// <summary>Reverts an object to the state it had when the action was made (and back), through its Write and Read.</summary>
    public class GH_GenericObjectAction : GH_UndoAction
    {
        private readonly Guid id;
        private byte[] state;

        public GH_GenericObjectAction(IGH_DocumentObject obj)
        {
            id = obj.InstanceGuid;
            state = Capture(obj);
        }

        internal static byte[] Capture(IGH_DocumentObject obj)
        {
            var archive = new GH_Archive();
            obj.Write(archive.CreateNewRoot(true));
            return archive.Serialize_Binary();
        }

        internal static void Restore(IGH_DocumentObject obj, byte[] state)
        {
            var archive = new GH_Archive();
            archive.Deserialize_Binary(state);
            obj.Read(archive.GetRootNode);
        }

        private void Swap(GH_Document doc)
        {
            var obj = doc.FindObject(id, false);
            if (obj == null) return;
            var current = Capture(obj);
            Restore(obj, state);
            state = current;
            obj.ExpireSolution(false);
        }

        protected override void Internal_Undo(GH_Document doc) => Swap(doc);
        protected override void Internal_Redo(GH_Document doc) => Swap(doc);
    }

    /// <summary>Takes an object out of the document, or puts it back from the state it had when it was taken out.</summary>
    public abstract class GH_ObjectPresenceAction : GH_UndoAction
    {
        private readonly Guid id, componentId;
        private byte[] state;
        private int index;

        protected GH_ObjectPresenceAction(IGH_DocumentObject obj)
        {
            id = obj.InstanceGuid;
            componentId = obj.ComponentGuid;
        }

        protected void Capture(IGH_DocumentObject obj)
        {
            state = GH_GenericObjectAction.Capture(obj);
            int at = obj.OnPingDocument()?.Objects.IndexOf(obj) ?? -1;
            index = at < 0 ? int.MaxValue : at;
        }

        protected void Remove(GH_Document doc)
        {
            var obj = doc.FindObject(id, true);
            if (obj == null) return;
            Capture(obj);
            doc.RemoveObjects(new[] { obj }, false);
        }

        protected void Restore(GH_Document doc)
        {
            var obj = Instances.ComponentServer.EmitObject(componentId);
            GH_GenericObjectAction.Restore(obj, state);
            doc.AddObject(obj, false, index);
        }
    }

    /// <summary>Undoes the adding of an object.</summary>
    public class GH_AddObjectAction : GH_ObjectPresenceAction
    {
        public GH_AddObjectAction(IGH_DocumentObject obj) : base(obj) { }
        protected override void Internal_Undo(GH_Document doc) => Remove(doc);
        protected override void Internal_Redo(GH_Document doc) => Restore(doc);
    }

    /// <summary>Undoes the removal of an object; made before the object is removed.</summary>
    public class GH_RemoveObjectAction : GH_ObjectPresenceAction
    {
        public GH_RemoveObjectAction(IGH_DocumentObject obj) : base(obj) { Capture(obj); }
        protected override void Internal_Undo(GH_Document doc) => Restore(doc);
        protected override void Internal_Redo(GH_Document doc) => Remove(doc);
    }

    /// <summary>Restores the sources a parameter had when the action was made (and back).</summary>
    public class GH_WireAction : GH_UndoAction
    {
        private readonly Guid id;
        private List<Guid> sources;

        public GH_WireAction(IGH_Param param)
        {
            id = param.InstanceGuid;
            sources = param.Sources.Select(source => source.InstanceGuid).ToList();
        }

        private void Swap(GH_Document doc)
        {
            if (!(doc.FindObject(id, false) is IGH_Param param)) return;
            var current = param.Sources.Select(source => source.InstanceGuid).ToList();
            param.RemoveAllSources();
            foreach (var source in sources)
                if (doc.FindObject(source, false) is IGH_Param found) param.AddSource(found);
            sources = current;
        }

        protected override void Internal_Undo(GH_Document doc) => Swap(doc);
        protected override void Internal_Redo(GH_Document doc) => Swap(doc);
    }

    /// <summary>Moves an object back to where it was (and again).</summary>
    internal sealed class GH_PivotAction : GH_UndoAction
    {
        private readonly Guid id;
        private PointF pivot;

        public GH_PivotAction(IGH_DocumentObject obj, PointF pivot)
        {
            id = obj.InstanceGuid;
            this.pivot = pivot;
        }

        private void Swap(GH_Document doc)
        {
            var obj = doc.FindObject(id, true);
            if (obj == null) return;
            (obj.Attributes.Pivot, pivot) = (pivot, obj.Attributes.Pivot);
        }

        protected override void Internal_Undo(GH_Document doc) => Swap(doc);
        protected override void Internal_Redo(GH_Document doc) => Swap(doc);
    }
}
