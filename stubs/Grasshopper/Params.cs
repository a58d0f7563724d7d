// Stand-in for the Grasshopper host: parameters, their wires, data collection and persistent data.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_ParamWireDisplay { @default, faint, hidden }

    public enum GH_DataMapping { None, Flatten, Graft }

    public enum GH_ParamKind { unknown, floating, input, output }

    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        bool MutableNickName { get; set; }
        GH_DataMapping DataMapping { get; set; }
        bool Reverse { get; set; }
        bool Simplify { get; set; }
        GH_StateTagList StateTags { get; }
        GH_ParamKind Kind { get; }
        Type Type { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void ReplaceSource(IGH_Param oldSource, IGH_Param newSource);
        void RemoveAllSources();
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataTree(IGH_Structure tree);
    }

    /// <summary>A parameter that has read the ids of its sources and waits for the document to wire them.</summary>
    internal interface IGH_PendingSources
    {
        List<Guid> PendingSources { get; set; }
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_PendingSources where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private readonly List<IGH_Param> sources = new List<IGH_Param>();
        private readonly List<IGH_Param> recipients = new List<IGH_Param>();

        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }

        protected GH_Param(GH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { }

        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public virtual string TypeName => typeof(T).Name.Replace("GH_", "");
        public IGH_Structure VolatileData => m_data;
        public IList<IGH_Param> Sources => sources;
        public IList<IGH_Param> Recipients => recipients;
        public int SourceCount => sources.Count;
        List<Guid> IGH_PendingSources.PendingSources { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public bool MutableNickName { get; set; } = true;
        public GH_DataMapping DataMapping { get; set; }
        public bool Reverse { get; set; }
        public bool Simplify { get; set; }
        /// <summary>The icons beside the parameter for its data settings; this stand-in shows none.</summary>
        public GH_StateTagList StateTags { get; } = new GH_StateTagList();
        public Type Type => typeof(T);

        /// <summary>Floating on the canvas, or an input or output of the component it belongs to.</summary>
        public GH_ParamKind Kind => !(Attributes.GetTopLevel.DocObject is IGH_Component owner) ? GH_ParamKind.floating
            : owner.Params.Input.Contains(this) ? GH_ParamKind.input : owner.Params.Output.Contains(this) ? GH_ParamKind.output : GH_ParamKind.unknown;

        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);

        internal override IEnumerable<IGH_Param> DownstreamParams => new IGH_Param[] { this };

        public void AddSource(IGH_Param source)
        {
            if (source == null || source == this || sources.Contains(source)) return;
            sources.Add(source);
            source.Recipients.Add(this);
            ExpireOwner();
        }

        public void RemoveSource(IGH_Param source)
        {
            if (!sources.Remove(source)) return;
            source.Recipients.Remove(this);
            ExpireOwner();
        }

        /// <summary>Puts <paramref name="newSource"/> where <paramref name="oldSource"/> was among the sources.</summary>
        public void ReplaceSource(IGH_Param oldSource, IGH_Param newSource)
        {
            int index = sources.IndexOf(oldSource);
            if (index < 0 || newSource == null || sources.Contains(newSource)) return;
            sources[index] = newSource;
            oldSource.Recipients.Remove(this);
            newSource.Recipients.Add(this);
            ExpireOwner();
        }

        /// <summary>A changed wire expires the object that owns this parameter and everything downstream, and tells the owner.</summary>
        private void ExpireOwner()
        {
            (Attributes.GetTopLevel.DocObject as GH_ActiveObject)?.ExpireDownStreamObjects();
            if (OnPingDocument()?.Relinking != true) (Attributes.GetTopLevel.DocObject as GH_Component)?.Params.OnSourcesChanged(this);
        }

        /// <summary>The name box, then what the parameter adds.</summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendObjectName(menu);
            AppendAdditionalMenuItems(menu);
            return true;
        }

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        /// <summary>A box holding the nickname; Enter renames the parameter.</summary>
        protected void Menu_AppendObjectName(ToolStripDropDown menu)
        {
            Menu_AppendTextItem(menu, NickName, (box, e) =>
            {
                if (e.KeyCode != Keys.Enter || !MutableNickName) return;
                RecordUndoEvent("Rename");
                NickName = box.Text;
                (Attributes.GetTopLevel.DocObject as GH_Component)?.Params.OnNickNameChanged(this);
                OnDisplayExpired(true);
                box.CloseEntireMenuStructure();
            }, null, true);
        }

        protected void Menu_AppendRuntimeMessages(ToolStripDropDown menu)
        {
            foreach (GH_RuntimeMessageLevel level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark })
                foreach (var message in RuntimeMessages(level)) Menu_AppendItem(menu, level + ": " + message, null, false);
        }

        protected void Menu_AppendDisconnectWires(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Disconnect", (s, e) =>
            {
                var document = OnPingDocument();
                var record = new GH_UndoRecord("Disconnect", new GH_WireAction(this));
                foreach (var recipient in recipients) record.AddAction(new GH_WireAction(recipient));
                document?.UndoServer.PushUndoRecord(record);
                RemoveAllSources();
                foreach (var recipient in recipients.ToList()) recipient.RemoveSource(this);
                document?.NewSolution(false);
            }, sources.Count + recipients.Count > 0);
        }

        public void RemoveAllSources()
        {
            foreach (var source in sources.ToList()) RemoveSource(source);
        }

        protected virtual T InstantiateT() => Activator.CreateInstance<T>();

        /// <summary>Casts incoming data into this parameter's type; null when it can't be cast.</summary>
        protected virtual T Convert(object data)
        {
            if (data == null) return null;
            if (data is T same) return same;
            var goo = InstantiateT();
            if (goo.CastFrom(data)) return goo;
            string typeName = data is IGH_Goo other ? other.TypeName : data.GetType().Name;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Data conversion failed from " + typeName + " to " + TypeName);
            return null;
        }

        public void AddVolatileData(GH_Path path, int index, object data) => m_data.EnsurePath(path).Add(Convert(data));

        public void AddVolatileDataTree(IGH_Structure tree)
        {
            for (int branch = 0; branch < tree.PathCount; branch++)
            {
                var target = m_data.EnsurePath(tree.get_Path(branch));
                foreach (var item in tree.get_Branch(branch)) target.Add(Convert(item));
            }
        }

        public override void ClearData()
        {
            base.ClearData();
            m_data.Clear();
        }

        /// <summary>
        /// DataMapping, Reverse and Simplify are stored but never applied here, so the collected
        /// tree stays as the sources gave it, unlike Grasshopper, which flattens, grafts, reverses
        /// or simplifies the collected data as those settings ask.
        /// </summary>
        public override void CollectData()
        {
            m_data.Clear();
            if (sources.Count == 0) { CollectVolatileData_Custom(); return; }
            foreach (var source in sources)
            {
                (source.Attributes.GetTopLevel.DocObject as GH_ActiveObject)?.SolveIfBlank();
                AddVolatileDataTree(source.VolatileData);
            }
        }

        /// <summary>Collects data when no wire feeds this parameter.</summary>
        protected virtual void CollectVolatileData_Custom() { }

        public override void ComputeData() => Phase = GH_SolutionPhase.Computed;

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("SourceCount", sources.Count);
            for (int i = 0; i < sources.Count; i++) writer.SetGuid("Source", i, sources[i].InstanceGuid);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var pending = new List<Guid>();
            int count = reader.ItemExists("SourceCount") ? reader.GetInt32("SourceCount") : 0;
            for (int i = 0; i < count; i++) pending.Add(reader.GetGuid("Source", i));
            ((IGH_PendingSources)this).PendingSources = pending;
            return true;
        }
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        protected override void CollectVolatileData_Custom()
        {
            for (int branch = 0; branch < PersistentData.PathCount; branch++)
                m_data.EnsurePath(PersistentData.get_Path(branch)).AddRange(PersistentData.Branches[branch]);
        }

        /// <summary>
        /// Each persistent item is stored as its ToString text and read back by casting that text,
        /// unlike Grasshopper, where each item writes and reads its own data; here an item whose
        /// text does not cast back reads as null, and a null item is written as a missing string.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var data = writer.CreateChunk("PersistentData");
            data.SetInt32("PathCount", PersistentData.PathCount);
            for (int branch = 0; branch < PersistentData.PathCount; branch++)
            {
                var chunk = data.CreateChunk("Branch", branch);
                chunk.SetString("Path", PersistentData.get_Path(branch).ToString());
                var items = PersistentData.Branches[branch];
                chunk.SetInt32("Count", items.Count);
                for (int i = 0; i < items.Count; i++) chunk.SetString("Item", i, items[i]?.ToString());
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var data = reader.FindChunk("PersistentData");
            if (data == null) return true;
            PersistentData.Clear();
            for (int branch = 0; branch < data.GetInt32("PathCount"); branch++)
            {
                var chunk = data.FindChunk("Branch", branch);
                var items = PersistentData.EnsurePath(GH_Path.Parse(chunk.GetString("Path")));
                for (int i = 0; i < chunk.GetInt32("Count"); i++)
                {
                    var goo = InstantiateT();
                    items.Add(goo.CastFrom(chunk.GetString("Item", i)) ? goo : null);
                }
            }
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>A parameter whose data an expression may rework: each item goes through it as x.</summary>
    public abstract class GH_ExpressionParam<T> : GH_PersistentParam<T> where T : class, IGH_Goo
    {
        protected GH_ExpressionParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>The expression, or null.</summary>
        public string Expression { get; set; }

        /// <summary>The expression editor, kept plain: a box with the expression's text; emptied, it removes the expression.</summary>
        private void ExpressionMenuItemClicked(object sender, EventArgs e)
        {
            using var form = new Form { Text = "Expression (x is the value)", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(320, 56), MinimizeBox = false, MaximizeBox = false };
            var box = new TextBox { Text = Expression ?? "x", Dock = DockStyle.Top };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            form.Controls.AddRange(new Control[] { box, ok });
            form.AcceptButton = ok;
            if (form.ShowDialog(sender as IWin32Window) != DialogResult.OK) return;
            RecordUndoEvent("Expression");
            Expression = string.IsNullOrWhiteSpace(box.Text) ? null : box.Text;
            ExpireSolution(true);
        }

        /// <summary>Collects the data, then puts each item through the expression; an item it cannot take becomes null.</summary>
        public override void CollectData()
        {
            base.CollectData();
            if (Expression == null) return;
            var parser = new GH_ExpressionParser(false);
            foreach (var branch in m_data.Branches)
                for (int i = 0; i < branch.Count; i++)
                {
                    var x = new GH_Number();
                    var result = x.CastFrom(branch[i]) ? Evaluate(parser, x.Value) : null;
                    T item = InstantiateT();
                    branch[i] = result != null && item.CastFrom(result._Double) ? item : null;
                }
        }

        private GH_Variant Evaluate(GH_ExpressionParser parser, double x)
        {
            parser.AddVariable("x", x);
            return parser.Evaluate(Expression);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            if (Expression != null) writer.SetString("Expression", Expression);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Expression = reader.ItemExists("Expression") ? reader.GetString("Expression") : null;
            return true;
        }
    }

    /// <summary>What a script parameter casts its data to.</summary>
    public interface IGH_TypeHint
    {
    }

    /// <summary>A script component's parameter, with the type hint its data is cast by.</summary>
    public class Param_ScriptVariable : Param_GenericObject
    {
        public IGH_TypeHint TypeHint { get; set; }
    }

    public class Param_Number : GH_ExpressionParam<GH_Number>
    {
        public Param_Number() : base("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("36743299-c382-4e5d-a30f-12e3b76e8c82");
    }

    public class Param_Integer : GH_ExpressionParam<GH_Integer>
    {
        /// <summary>Names that some components give to values of an integer input (a mode, say).</summary>
        private readonly List<NamedValue> m_namedValues = new List<NamedValue>();

        private sealed class NamedValue
        {
            public string Name;
            public int Value;
        }

        public bool HasNamedValues => m_namedValues.Count > 0;

        public void AddNamedValue(string name, int value) => m_namedValues.Add(new NamedValue { Name = name, Value = value });

        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("61ac5f43-ab86-4181-a41a-2bede6fa6440");
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("aa810e0b-e3cd-4f96-9719-98905ef1b1b4");
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("eeec6921-6c31-4ff1-97db-29613a26bcf8");
    }

    public class Param_Colour : GH_PersistentParam<GH_Colour>
    {
        public Param_Colour() : base("Colour", "Col", "Contains a collection of RGB colours", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("3e78aea2-48ac-4bdf-b448-404f98979fd2");
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of three-dimensional axis-systems", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("7230bf79-001f-48a6-9e2f-ca37408d10ea");
    }

    public class Param_Box : GH_PersistentParam<GH_Box>
    {
        public Param_Box() : base("Box", "Box", "Contains a collection of boxes", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("6d6db96f-fa15-4abf-8c79-f99932b66c52");
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("17d4b83b-49ba-46d8-b49a-c0fc1dbe5625");
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("365eafd6-13fc-4a24-9630-58b261bb0993");
    }

    /// <summary>Holds any data as it comes; plain values are wrapped.</summary>
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base("Data", "D", "Contains a collection of generic data", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("c491f3be-1dae-483c-9463-00240ef5c2dd");
        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();
    }

    /// <summary>Holds any geometry; text and other data are read as points.</summary>
    public class Param_Geometry : GH_PersistentParam<IGH_GeometricGoo>
    {
        public Param_Geometry() : this("Geometry", "Geo", "Contains a collection of generic geometry") { }
        protected Param_Geometry(string name, string nickname, string description) : base(name, nickname, description, "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("096bb438-5374-41f4-81c0-9b53c25cacad");
        protected override IGH_GeometricGoo InstantiateT() => new GH_Point();
    }

    /// <summary>The curve, surface, brep and mesh parameters of this stand-in hold geometry as <see cref="Param_Geometry"/> does.</summary>
    public class Param_Curve : Param_Geometry
    {
        public Param_Curve() : base("Curve", "Crv", "Contains a collection of curves") { }
        public override Guid ComponentGuid => new Guid("a2c432dc-d755-4e78-9ac5-9387bb780a57");
    }

    public class Param_Surface : Param_Geometry
    {
        public Param_Surface() : base("Surface", "Srf", "Contains a collection of surfaces") { }
        public override Guid ComponentGuid => new Guid("8aef460c-b400-4e16-b551-b838afc412a7");
    }

    public class Param_Brep : Param_Geometry
    {
        public Param_Brep() : base("Brep", "Brep", "Contains a collection of breps") { }
        public override Guid ComponentGuid => new Guid("6fb56002-3987-44b4-ba71-337b1f3cd564");
    }

    public class Param_Mesh : Param_Geometry
    {
        public Param_Mesh() : base("Mesh", "Mesh", "Contains a collection of meshes") { }
        public override Guid ComponentGuid => new Guid("80ed3217-a3ad-4376-8e36-dea84010e095");
    }
}
