// Stand-in for the Grasshopper host: undo records and the actions that revert document changes.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel.Undo
{
    public interface IGH_UndoAction
    {
        bool ExpiresSolution { get; }
        void Undo(GH_Document doc);
        void Redo(GH_Document doc);
    }

    public abstract class GH_UndoAction : IGH_UndoAction
    {
        public virtual bool ExpiresSolution => true;
        public void Undo(GH_Document doc) => Internal_Undo(doc);
        public void Redo(GH_Document doc) => Internal_Redo(doc);
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);
    }

    public sealed class GH_UndoRecord
    {
        private readonly List<IGH_UndoAction> actions = new List<IGH_UndoAction>();

        public GH_UndoRecord(string name) { Name = name; }
        public GH_UndoRecord(string name, IGH_UndoAction action) : this(name) { AddAction(action); }

        public string Name { get; }
        public Guid Guid { get; } = Guid.NewGuid();
        public void AddAction(IGH_UndoAction action) => actions.Add(action);

        internal void Undo(GH_Document doc) { for (int i = actions.Count - 1; i >= 0; i--) actions[i].Undo(doc); }
        internal void Redo(GH_Document doc) { foreach (var action in actions) action.Redo(doc); }
    }

    public sealed class GH_UndoServer
    {
        private readonly GH_Document document;
        private readonly List<GH_UndoRecord> undo = new List<GH_UndoRecord>(), redo = new List<GH_UndoRecord>();

        internal GH_UndoServer(GH_Document document) { this.document = document; }

        public void PushUndoRecord(GH_UndoRecord record)
        {
            undo.Add(record);
            redo.Clear();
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

        private static byte[] Capture(IGH_DocumentObject obj)
        {
            var archive = new GH_Archive();
            obj.Write(archive.CreateNewRoot(true));
            return archive.Serialize_Binary();
        }

        private void Swap(GH_Document doc)
        {
            var obj = doc.FindObject(id, false);
            if (obj == null) return;
            var current = Capture(obj);
            var archive = new GH_Archive();
            archive.Deserialize_Binary(state);
            obj.Read(archive.GetRootNode);
            state = current;
            doc.RelinkSources();
            obj.ExpireSolution(false);
        }

        protected override void Internal_Undo(GH_Document doc) => Swap(doc);
        protected override void Internal_Redo(GH_Document doc) => Swap(doc);
    }
}
