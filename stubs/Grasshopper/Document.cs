// Stand-in for the Grasshopper host: the document (objects, solution, file input and output).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using GH_IO.Serialization;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public class GH_SolutionEventArgs : EventArgs { }

    public class GH_DocObjectEventArgs : EventArgs
    {
        internal GH_DocObjectEventArgs(GH_Document document, IEnumerable<IGH_DocumentObject> objects) { Document = document; Objects = objects.ToList(); }
        public GH_Document Document { get; }
        public IList<IGH_DocumentObject> Objects { get; }
    }

    public enum GH_AutoSaveTrigger { wire_event }

    public enum GH_ObjectSpecies { None, Label, Node, Attribute, Input, Output }

    public enum GH_RelevantObjectFilter { Any }

    /// <summary>What lies under a canvas point: the object and which part of it.</summary>
    public class GH_RelevantObjectData
    {
        internal GH_RelevantObjectData(IGH_DocumentObject obj, GH_ObjectSpecies species) { Object = obj; ObjectType = species; }
        public IGH_DocumentObject Object { get; }
        public GH_ObjectSpecies ObjectType { get; }
    }

    /// <summary>Named values kept with a document (and saved with it).</summary>
    public sealed class GH_ValueTable
    {
        internal readonly Dictionary<string, bool> Values = new Dictionary<string, bool>();

        public bool GetValue(string name, bool @default) => Values.TryGetValue(name, out bool value) ? value : @default;
        public void SetValue(string name, bool value) => Values[name] = value;
        public void DeleteValue(string name) => Values.Remove(name);
    }

    public delegate void GH_ScheduleDelegate(GH_Document document);

    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();

        public GH_Document() { UndoServer = new GH_UndoServer(this); UndoUtil = new GH_UndoUtil(this); }

        public event EventHandler<GH_SolutionEventArgs> SolutionStart;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;
        public event EventHandler<GH_DocUndoEventArgs> UndoStateChanged;

        internal void OnUndoStateChanged(GH_UndoOperation operation, GH_UndoRecord record) =>
            UndoStateChanged?.Invoke(this, new GH_DocUndoEventArgs(operation, record, this));

        /// <summary>Set when Escape is pressed on the canvas; cleared when a new solution starts.</summary>
        public bool AbortRequested { get; internal set; }

        internal static bool EscapeKeyDown;

        /// <summary>Whether the Escape key is held down, as the editor last saw it.</summary>
        public static bool IsEscapeKeyDown() => EscapeKeyDown;

        /// <summary>This stand-in keeps no autosave files: the call changes nothing.</summary>
        public void AutoSave(GH_AutoSaveTrigger trigger) { }

        public IList<IGH_DocumentObject> Objects => objects.AsReadOnly();
        public int ObjectCount => objects.Count;
        public GH_UndoServer UndoServer { get; }
        public GH_UndoUtil UndoUtil { get; }
        public GH_ValueTable ValueTable { get; } = new GH_ValueTable();
        /// <summary>Changed since it was opened or saved.</summary>
        public bool IsModified { get; set; }
        public int SelectedCount => objects.Count(obj => obj.Attributes.Selected);

        /// <summary>This stand-in keeps no attribute cache: objects are laid out as they are painted.</summary>
        public void DestroyAttributeCache() { }

        /// <summary>The attributes under the point, topmost first: a component's parameter there unless <paramref name="topLevelOnly"/>.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IGH_Attributes FindAttribute(PointF point, bool topLevelOnly)
        {
            foreach (var obj in objects.AsEnumerable().Reverse())
            {
                obj.Attributes.PerformLayout();
                if (!obj.Attributes.Bounds.Contains(point)) continue;
                var param = topLevelOnly ? null : (obj as IGH_Component)?.Params.Input.Concat(((IGH_Component)obj).Params.Output).FirstOrDefault(p => p.Attributes.Bounds.Contains(point));
                return param?.Attributes ?? obj.Attributes;
            }
            return null;
        }

        /// <summary>The object under the point: a parameter of a component as its input or output, else the object itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GH_RelevantObjectData RelevantObjectAtPoint(PointF point, GH_RelevantObjectFilter filter)
        {
            var found = FindAttribute(point, false);
            if (found == null) return null;
            var kind = !(found.Parent?.DocObject is IGH_Component owner) ? GH_ObjectSpecies.Attribute
                : owner.Params.Input.Contains(found.DocObject) ? GH_ObjectSpecies.Input : GH_ObjectSpecies.Output;
            return new GH_RelevantObjectData(found.DocObject, kind);
        }

        /// <summary>The attributes of the parameter whose input (or output) grip lies within <paramref name="radius"/> of the point.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IGH_Attributes FindAttributeByGrip(PointF point, bool snap, bool inputs, bool outputs, int radius)
        {
            foreach (var param in objects.AsEnumerable().Reverse().SelectMany(ParamsOf))
            {
                param.Attributes.GetTopLevel.PerformLayout();
                if (inputs && param.Attributes.HasInputGrip && Near(param.Attributes.InputGrip)) return param.Attributes;
                if (outputs && param.Attributes.HasOutputGrip && Near(param.Attributes.OutputGrip)) return param.Attributes;
            }
            return null;
            bool Near(PointF grip) => Math.Abs(grip.X - point.X) <= radius && Math.Abs(grip.Y - point.Y) <= radius;
        }

        /// <summary>Solves again after <paramref name="delay"/> ms, calling <paramref name="callback"/> first, on the window's thread.</summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            var timer = new System.Windows.Forms.Timer { Interval = Math.Max(1, delay) };
            timer.Tick += (s, e) =>
            {
                timer.Dispose();
                callback?.Invoke(this);
                NewSolution(false);
            };
            timer.Start();
        }
        public string FilePath { get; set; }

        public bool AddObject(IGH_DocumentObject obj, bool update, int index = int.MaxValue)
        {
            if (obj == null || objects.Contains(obj)) return false;
            objects.Insert(Math.Min(index, objects.Count), obj);
            ((GH_DocumentObject)obj).m_document = this;
            ((GH_DocumentObject)obj).AddedToDocument(this);
            IsModified = true;
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, new[] { obj }));
            if (update) NewSolution(false);
            return true;
        }

        internal static IEnumerable<IGH_Param> ParamsOf(IGH_DocumentObject obj) =>
            obj is IGH_Component component ? component.Params.Input.Concat(component.Params.Output)
            : obj is IGH_Param param ? new[] { param } : Enumerable.Empty<IGH_Param>();

        public List<IGH_DocumentObject> SelectedObjects() => objects.Where(obj => obj.Attributes.Selected).ToList();

        /// <summary>Takes objects out of the document together with every wire into or out of them.</summary>
        public void RemoveObjects(IEnumerable<IGH_DocumentObject> remove, bool update)
        {
            foreach (var obj in remove.ToList())
            {
                foreach (var param in ParamsOf(obj))
                {
                    param.RemoveAllSources();
                    foreach (var recipient in param.Recipients.ToList()) recipient.RemoveSource(param);
                }
                if (objects.Remove(obj)) ((GH_DocumentObject)obj).m_document = null;
            }
            IsModified = true;
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, remove));
            if (update) NewSolution(false);
        }

        /// <summary>Finds an object, or when <paramref name="topLevelOnly"/> is false also a component's parameter, by its instance id.</summary>
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            foreach (var obj in objects)
            {
                if (obj.InstanceGuid == id) return obj;
                if (!topLevelOnly && ParamsOf(obj).FirstOrDefault(p => p.InstanceGuid == id) is IGH_Param param) return param;
            }
            return null;
        }

        /// <summary>Solves every object that is not solved yet; with <paramref name="expireAllObjects"/> everything first.</summary>
        public void NewSolution(bool expireAllObjects)
        {
            AbortRequested = false;
            SolutionStart?.Invoke(this, new GH_SolutionEventArgs());
            if (expireAllObjects)
                foreach (var obj in objects.OfType<IGH_ActiveObject>()) obj.ClearData();
            foreach (var obj in objects.OfType<GH_ActiveObject>().ToList()) obj.SolveIfBlank();
        }

        /// <summary>True while wires are being restored: their owners are not told, as no one wired anything.</summary>
        internal bool Relinking { get; private set; }

        /// <summary>Wires the parameters read from a file or an undo record to their sources, by instance id.</summary>
        internal void RelinkSources()
        {
            Relinking = true;
            try
            {
                foreach (var param in objects.SelectMany(ParamsOf).ToList())
                {
                    if (!(param is IGH_PendingSources reader) || reader.PendingSources == null) continue;
                    var pending = reader.PendingSources;
                    reader.PendingSources = null;
                    param.RemoveAllSources();
                    foreach (var id in pending)
                        if (FindObject(id, false) is IGH_Param source) param.AddSource(source);
                }
            }
            finally
            {
                Relinking = false;
            }
        }

        /// <summary>Gives every object and every parameter of a component a new instance id; wires stay, as they join objects, not ids.</summary>
        public void MutateAllIds()
        {
            foreach (var obj in objects.Concat(objects.SelectMany(ParamsOf)).Distinct().OfType<GH_DocumentObject>().ToList())
                obj.NewInstanceGuid(Guid.NewGuid());
        }

        /// <summary>Moves every object (or only the selected ones) by the offset.</summary>
        public void TranslateObjects(Size offset, bool selectedOnly)
        {
            foreach (var obj in objects.Where(o => !selectedOnly || o.Attributes.Selected))
            {
                obj.Attributes.Pivot = new PointF(obj.Attributes.Pivot.X + offset.Width, obj.Attributes.Pivot.Y + offset.Height);
                obj.Attributes.ExpireLayout();
            }
        }

        /// <summary>Moves the objects of the other document, wires and all, into this one; the other document is left empty.</summary>
        public void MergeDocument(GH_Document other)
        {
            if (other == null || other == this) return;
            var moved = other.objects.ToList();
            other.objects.Clear();
            foreach (var obj in moved) ((GH_DocumentObject)obj).m_document = null;
            foreach (var obj in moved) AddObject(obj, false);
        }

        public bool Write(GH_IWriter writer) => Write(writer, objects);

        /// <summary>Writes the given objects only, as a document of their own (wires to other objects are kept as ids and dropped on reading).</summary>
        public bool Write(GH_IWriter writer, IList<IGH_DocumentObject> objects)
        {
            var table = writer.CreateChunk("ValueTable");
            table.SetInt32("Count", ValueTable.Values.Count);
            int index = 0;
            foreach (var pair in ValueTable.Values) { table.SetString("Name", index, pair.Key); table.SetInt32("Value", index++, pair.Value ? 1 : 0); }
            var definition = writer.CreateChunk("DefinitionObjects");
            definition.SetInt32("ObjectCount", objects.Count);
            for (int i = 0; i < objects.Count; i++)
            {
                var chunk = definition.CreateChunk("Object", i);
                chunk.SetGuid("GUID", objects[i].ComponentGuid);
                chunk.SetString("Name", objects[i].Name);
                objects[i].Write(chunk.CreateChunk("Container"));
            }
            return true;
        }

        public bool Read(GH_IReader reader)
        {
            var definition = reader.FindChunk("DefinitionObjects");
            if (definition == null) return false;
            var table = reader.FindChunk("ValueTable");
            for (int i = 0; table != null && i < table.GetInt32("Count"); i++) ValueTable.SetValue(table.GetString("Name", i), table.GetInt32("Value", i) != 0);
            bool complete = true;
            for (int i = 0; i < definition.GetInt32("ObjectCount"); i++)
            {
                var chunk = definition.FindChunk("Object", i);
                var obj = Instances.ComponentServer.EmitObject(chunk.GetGuid("GUID"));
                if (obj == null) { complete = false; continue; }
                obj.Read(chunk.FindChunk("Container"));
                AddObject(obj, false);
            }
            RelinkSources();
            return complete;
        }
    }

    /// <summary>Opens and saves document files through the GH_IO archive (XML form).</summary>
    public class GH_DocumentIO
    {
        public GH_Document Document { get; private set; }

        public bool Open(string path)
        {
            var archive = new GH_Archive();
            if (!archive.ReadFromFile(path)) return false;
            var document = new GH_Document();
            if (!document.Read(archive.GetRootNode)) return false;
            document.FilePath = path;
            Document = document;
            return true;
        }

        public static bool Save(GH_Document document, string path)
        {
            var archive = new GH_Archive();
            document.Write(archive.CreateNewRoot(true));
            if (!archive.WriteToFile(path, true, false)) return false;
            document.FilePath = path;
            return true;
        }
    }
}
