// Stand-in for the Grasshopper host: document objects, active objects, runtime messages and object menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4 }

    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 2, Error = 3 }

    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed }

    public enum GH_IconDisplayMode { application, name, icon }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid InstanceGuid { get; }
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        Bitmap Icon_24x24 { get; }
        Bitmap Icon_24x24_Locked { get; }
        GH_IconDisplayMode IconDisplayMode { get; }
        bool Obsolete { get; }
        IGH_Attributes Attributes { get; set; }
        void CreateAttributes();
        GH_Document OnPingDocument();
        void ExpireSolution(bool recompute);
        Guid RecordUndoEvent(string undoName);
        Guid RecordUndoEvent(string undoName, IGH_UndoAction action);
        bool AppendMenuItems(ToolStripDropDown menu);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        GH_SolutionPhase Phase { get; set; }
        bool Locked { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearData();
        void CollectData();
        void ComputeData();
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected IGH_Attributes m_attributes;
        internal GH_Document m_document;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public Guid InstanceGuid { get; private set; } = Guid.NewGuid();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        /// <summary>
        /// This stub gives the same bitmap as Icon_24x24, unlike Grasshopper, which shows a locked
        /// object with a greyed-out version of its icon.
        /// </summary>
        public Bitmap Icon_24x24_Locked => Icon;
        public GH_IconDisplayMode IconDisplayMode => GH_IconDisplayMode.application;
        public virtual bool Obsolete => false;

        public IGH_Attributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        public void NewInstanceGuid(Guid id) => InstanceGuid = id;

        /// <summary>Called by the document once the object is in it.</summary>
        public virtual void AddedToDocument(GH_Document document) { }

        /// <summary>There is no Rhino viewport in this stand-in: no preview to redraw.</summary>
        public void ExpirePreview(bool redraw) { }

        /// <summary>Repaints the canvas that shows this object.</summary>
        public void OnDisplayExpired(bool redraw)
        {
            if (redraw) Instances.ActiveCanvas?.Invalidate();
        }

        public GH_Document OnPingDocument()
        {
            var top = m_attributes?.GetTopLevel.DocObject ?? this;
            return (top as GH_DocumentObject)?.m_document;
        }

        public virtual void ExpireSolution(bool recompute)
        {
            if (recompute) OnPingDocument()?.NewSolution(false);
        }

        public Guid RecordUndoEvent(string undoName) => RecordUndoEvent(undoName, new GH_GenericObjectAction(this));

        public Guid RecordUndoEvent(string undoName, IGH_UndoAction action)
        {
            var document = OnPingDocument();
            if (document == null) return Guid.Empty;
            var record = new GH_UndoRecord(undoName, action);
            document.UndoServer.PushUndoRecord(record);
            return record.Guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool AppendMenuItems(ToolStripDropDown menu) => false;

        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid);
            writer.SetString("Name", Name);
            writer.SetString("NickName", NickName);
            return Attributes.Write(writer.CreateChunk("Attributes"));
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) InstanceGuid = reader.GetGuid("InstanceGuid");
            if (reader.ItemExists("Name")) Name = reader.GetString("Name");
            if (reader.ItemExists("NickName")) NickName = reader.GetString("NickName");
            var attributes = reader.FindChunk("Attributes");
            return attributes == null || Attributes.Read(attributes);
        }

        // === Object menu helpers ===

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        /// <summary>
        /// lockOnFocus is ignored in this stub, unlike Grasshopper, which uses it to keep the menu
        /// open while the text box has focus.
        /// </summary>
        public static GH_MenuTextBox Menu_AppendTextItem(ToolStrip menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
        {
            var box = new GH_MenuTextBox { Text = text };
            if (keydown != null) box.KeyDown += (s, e) => keydown(box, e);
            if (textchanged != null) box.TextChanged += (s, e) => textchanged(box, box.Text);
            menu.Items.Add(box);
            return box;
        }

        public delegate void ColourEventHandler(GH_ColourPicker sender, GH_ColourPickerEventArgs e);

        public static GH_ColourPicker Menu_AppendColourPicker(ToolStrip menu, Color colour, ColourEventHandler colourChanged)
        {
            var picker = new GH_ColourPicker(colour);
            if (colourChanged != null) picker.ColourPicked += (sender, e) => colourChanged(sender, e);
            Menu_AppendCustomItem(menu, picker);
            return picker;
        }

        public static GH_DigitScroller Menu_AppendDigitScrollerItem(ToolStrip menu, decimal minimum, decimal maximum, decimal value, int decimals)
        {
            var scroller = new GH_DigitScroller { Minimum = minimum, Maximum = maximum, DecimalPlaces = decimals, Increment = (decimal)Math.Pow(10, -decimals), Value = value, Width = 120 };
            Menu_AppendCustomItem(menu, scroller);
            return scroller;
        }

        public static ToolStripControlHost Menu_AppendCustomItem(ToolStrip menu, Control control)
        {
            var host = new ToolStripControlHost(control);
            menu.Items.Add(host);
            return host;
        }

        public static void Menu_AppendSeparator(ToolStrip menu)
        {
            if (menu.Items.Count > 0 && !(menu.Items[menu.Items.Count - 1] is ToolStripSeparator))
                menu.Items.Add(new ToolStripSeparator());
        }
    }

    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public GH_SolutionPhase Phase { get; set; }
        public bool Locked { get; set; }

        public virtual GH_RuntimeMessageLevel RuntimeMessageLevel =>
            messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(message => message.Level);

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(message => message.Level == level).Select(message => message.Text).ToList();

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!messages.Contains((level, text))) messages.Add((level, text));
        }

        public void ClearRuntimeMessages() => messages.Clear();

        public virtual void ClearData()
        {
            Phase = GH_SolutionPhase.Blank;
            ClearRuntimeMessages();
        }

        public abstract void CollectData();
        public abstract void ComputeData();

        /// <summary>Solves this object now if it has not been solved in the current solution (upstream objects first).</summary>
        internal void SolveIfBlank()
        {
            if (Phase != GH_SolutionPhase.Blank || Locked) return;
            Phase = GH_SolutionPhase.Collecting;
            try
            {
                CollectData();
                ComputeData();
            }
            catch (Exception exception)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + exception.Message);
            }
            Phase = GH_SolutionPhase.Computed;
        }

        /// <summary>The parameters whose data leaves this object.</summary>
        internal abstract IEnumerable<IGH_Param> DownstreamParams { get; }

        public override void ExpireSolution(bool recompute)
        {
            ExpireDownStreamObjects();
            base.ExpireSolution(recompute);
        }

        public void ExpireDownStreamObjects()
        {
            if (Attributes?.GetTopLevel.DocObject is GH_ActiveObject owner && owner != this) { owner.ExpireDownStreamObjects(); return; } // a component's parameter: its component
            if (Phase == GH_SolutionPhase.Blank && messages.Count == 0) return;
            ClearData();
            foreach (var param in DownstreamParams)
                foreach (var recipient in param.Recipients.ToList())
                    (recipient.Attributes.GetTopLevel.DocObject as GH_ActiveObject)?.ExpireDownStreamObjects();
        }
    }
}
