// Stand-in for the Grasshopper host: the Number Slider and the Panel, and GH_Convert.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.GUI.Base
{
    public enum GH_SliderAccuracy { Float, Integer, Even, Odd }

    /// <summary>The slider's value and domain; as a text box input it lies over the slider's rail.</summary>
    public class GH_SliderBase : GH_TextBoxInputBase
    {
        private decimal value;

        public GH_SliderAccuracy Type { get; set; }
        public int DecimalPlaces { get; set; } = 3;
        public decimal Minimum { get; set; }
        public decimal Maximum { get; set; } = 1;

        public decimal Value
        {
            get => value;
            set { this.value = value; FixValue(); }
        }

        /// <summary>Swaps a reversed domain.</summary>
        public void FixDomain()
        {
            if (Minimum > Maximum) (Minimum, Maximum) = (Maximum, Minimum);
        }

        /// <summary>Clamps the value into the domain and rounds it to the accuracy.</summary>
        public void FixValue()
        {
            FixDomain();
            decimal v = Math.Max(Minimum, Math.Min(Maximum, value));
            switch (Type)
            {
                case GH_SliderAccuracy.Float: v = Math.Round(v, DecimalPlaces); break;
                case GH_SliderAccuracy.Integer: v = Math.Round(v); break;
                case GH_SliderAccuracy.Even: v = Math.Round(v / 2) * 2; break;
                case GH_SliderAccuracy.Odd: v = Math.Round((v - 1) / 2) * 2 + 1; break;
            }
            value = v;
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("57da07bd-ecab-415d-9d86-af36d7073abc");

        public GH_SliderBase Slider { get; } = new GH_SliderBase { Maximum = 1, Value = 0.25m };

        public override void CreateAttributes() => m_attributes = new GH_NumberSliderAttributes(this);

        /// <summary>Range and decimals, each a text box under its own item; Enter applies the value as one undo record.</summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendNumberItem(menu, "Minimum", Slider.Minimum, v => Slider.Minimum = v);
            AppendNumberItem(menu, "Maximum", Slider.Maximum, v => Slider.Maximum = v);
            AppendNumberItem(menu, "Decimals", Slider.DecimalPlaces, v => { Slider.DecimalPlaces = (int)Math.Max(0, Math.Min(12, v)); Slider.Type = Slider.DecimalPlaces == 0 ? GH_SliderAccuracy.Integer : GH_SliderAccuracy.Float; });
            return true;
        }

        private void AppendNumberItem(ToolStripDropDown menu, string label, decimal value, Action<decimal> setter)
        {
            var parent = Menu_AppendItem(menu, label + ": " + value.ToString(CultureInfo.InvariantCulture));
            Menu_AppendTextItem(parent.DropDown, value.ToString(CultureInfo.InvariantCulture), (sender, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                if (decimal.TryParse(sender.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal parsed))
                {
                    RecordUndoEvent(label);
                    setter(parsed);
                    Slider.FixValue();
                    ExpireSolution(true);
                }
                sender.CloseEntireMenuStructure();
            }, null, true);
        }

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Number((double)Slider.Value));

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var slider = writer.CreateChunk("Slider");
            slider.SetString("Min", Slider.Minimum.ToString(CultureInfo.InvariantCulture));
            slider.SetString("Max", Slider.Maximum.ToString(CultureInfo.InvariantCulture));
            slider.SetString("Value", Slider.Value.ToString(CultureInfo.InvariantCulture));
            slider.SetInt32("Digits", Slider.DecimalPlaces);
            slider.SetInt32("Accuracy", (int)Slider.Type);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var slider = reader.FindChunk("Slider");
            if (slider == null) return true;
            Slider.Type = (GH_SliderAccuracy)slider.GetInt32("Accuracy");
            Slider.DecimalPlaces = slider.GetInt32("Digits");
            Slider.Minimum = decimal.Parse(slider.GetString("Min"), CultureInfo.InvariantCulture);
            Slider.Maximum = decimal.Parse(slider.GetString("Max"), CultureInfo.InvariantCulture);
            Slider.Value = decimal.Parse(slider.GetString("Value"), CultureInfo.InvariantCulture);
            return true;
        }
    }

    public class GH_PanelProperties
    {
        /// <summary>True: the whole text is one item; false: every line is an item.</summary>
        public bool Multiline { get; set; }
    }

    /// <summary>Holds text, or shows the data wired into it.</summary>
    public class GH_Panel : GH_Param<GH_String>
    {
        public GH_Panel() : base("Panel", "Panel", "A panel for custom notes and text values", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("59e0b89a-e487-49f8-bab8-b5bab16be14c");

        public string UserText { get; set; } = "";
        public GH_PanelProperties Properties { get; } = new GH_PanelProperties();

        public override void CreateAttributes() => m_attributes = new GH_PanelAttributes(this);

        protected override void CollectVolatileData_Custom()
        {
            var lines = Properties.Multiline ? new[] { UserText } : UserText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines) m_data.Append(new GH_String(line));
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("UserText", UserText);
            writer.SetBoolean("Multiline", Properties.Multiline);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("UserText")) UserText = reader.GetString("UserText");
            if (reader.ItemExists("Multiline")) Properties.Multiline = reader.GetBoolean("Multiline");
            return true;
        }
    }

    /// <summary>A relay: a small point on a wire that passes its source's data on unchanged.</summary>
    public class GH_Relay : GH_Param<IGH_Goo>
    {
        public GH_Relay() : base("Relay", "", "A wire relay object", "Params", "Util", GH_ParamAccess.tree) { }

        public override Guid ComponentGuid => new Guid("8193a2d3-e1ca-42cc-9510-7ec40bb438fc");

        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        public override void CreateAttributes() => m_attributes = new GH_RelayAttributes(this);

        /// <summary>Takes the nickname of the relay's source.</summary>
        public void ResolveDisplayName() => NickName = Sources.FirstOrDefault()?.NickName ?? "";
    }

    /// <summary>A rule of the path mapper: paths matching the source mask go to the target mask.</summary>
    public class GH_LexerCombo
    {
        public GH_LexerCombo(string source, string target) { Source = source; Target = target; }
        public string Source { get; }
        public string Target { get; }
    }

    /// <summary>
    /// Path Mapper: moves each branch to a new path by the first rule whose source mask ({A;B}, one letter per index)
    /// has as many indices as the branch's path; in the target mask the letters, and path_index (the branch's index), are
    /// replaced. Branches no rule takes are left out.
    /// </summary>
    public class GH_PathMapper : GH_Component
    {
        public GH_PathMapper() : base("Path Mapper", "PMap", "Perform lexical operations on data trees", "Sets", "Tree") { }

        public override Guid ComponentGuid => new Guid("7baf0fca-6d44-4a6d-86f8-c08fbb4330fb");

        public List<GH_LexerCombo> Lexers { get; } = new List<GH_LexerCombo>();

        protected override void RegisterInputParams(GH_InputParamManager pManager) => pManager.AddGenericParameter("Data", "D", "Data to map", GH_ParamAccess.tree);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Data", "D", "Mapped data", GH_ParamAccess.tree);

        /// <summary>One null mapping ({A;B} to {A;B}) for each path length in the input data.</summary>
        private List<string> GetDefaultLexers(bool fromData)
        {
            var data = Params.Input[0].VolatileData;
            return Enumerable.Range(0, data.PathCount).Select(i => Mask(data.get_Path(i).Length)).Distinct().ToList();
        }

        private static string Mask(int length) => "{" + string.Join(";", Enumerable.Range(0, length).Select(i => ((char)('A' + i)).ToString())) + "}";

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var data = Params.Input[0].VolatileData;
            var result = new GH_Structure<IGH_Goo>();
            for (int branch = 0; branch < data.PathCount; branch++)
            {
                var path = data.get_Path(branch);
                // A rule applies only when its source is exactly the plain letter mask for this
                // path's length. Grasshopper's Path Mapper also matches masks with fixed numbers
                // or ranges, but those never match here. Of the target's tokens, only path_index
                // and the letters are filled in, unlike Grasshopper, which also fills in
                // item_index, path_count and item_count.
                var lexer = Lexers.FirstOrDefault(l => l.Source == Mask(path.Length));
                if (lexer == null) continue;
                string target = lexer.Target.Replace("path_index", branch.ToString(CultureInfo.InvariantCulture));
                for (int i = 0; i < path.Length; i++) target = target.Replace(((char)('A' + i)).ToString(), path.Indices[i].ToString(CultureInfo.InvariantCulture));
                result.AppendRange(data.get_Branch(branch).Cast<IGH_Goo>(), GH_Path.Parse(target));
            }
            DA.SetDataTree(0, result);
        }
    }

    /// <summary>Merge: joins its inputs' data (two inputs to start with, more can be added) into one tree, branch by branch.</summary>
    public class GH_MergeComponent : GH_Component, IGH_VariableParameterComponent
    {
        public GH_MergeComponent() : base("Merge", "Merge", "Merge a bunch of data streams", "Sets", "Tree") { }

        public override Guid ComponentGuid => new Guid("3cadddef-1e2b-4c09-9390-0e8f78f7609f");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Input, 0));
            pManager.AddParameter(CreateParameter(GH_ParameterSide.Input, 1));
            VariableParameterMaintenance();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddGenericParameter("Result", "R", "Merged data", GH_ParamAccess.tree);

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var result = new GH_Structure<IGH_Goo>();
            foreach (var data in Params.Input.Select(input => input.VolatileData))
                for (int branch = 0; branch < data.PathCount; branch++)
                    result.AppendRange(data.get_Branch(branch).Cast<IGH_Goo>(), data.get_Path(branch));
            DA.SetDataTree(0, result);
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input && Params.Input.Count > 1;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => new Param_GenericObject { Access = GH_ParamAccess.tree, Optional = true };
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        public void VariableParameterMaintenance()
        {
            for (int i = 0; i < Params.Input.Count; i++) { Params.Input[i].Name = "Data " + (i + 1); Params.Input[i].NickName = "D" + (i + 1); }
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    /// <summary>A relay is drawn 40 by 16 around its pivot.</summary>
    public class GH_RelayAttributes : GH_FloatingParamAttributes
    {
        public GH_RelayAttributes(GH_Relay owner) : base(owner) { }

        protected override void Layout() => Bounds = new RectangleF(Pivot.X - 20, Pivot.Y - 8, 40, 16);
    }

    /// <summary>The slider on the canvas: its nickname, then a rail with a grip to drag; a double-click types a value.</summary>
    public class GH_NumberSliderAttributes : GH_Attributes<GH_NumberSlider>
    {
        private Rectangle m_slider;
        private RectangleF m_layout;
        private bool dragging, recorded;

        public GH_NumberSliderAttributes(GH_NumberSlider owner) : base(owner) { }

        public override bool HasInputGrip => false;

        protected override void Layout()
        {
            float name = TextWidth(Owner.NickName) + 8;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, name + 160, ParamHeight);
            m_slider = Rectangle.Round(RectangleF.FromLTRB(Bounds.Left + name + 6, Bounds.Top, Bounds.Right - 44, Bounds.Bottom));
            m_layout = RectangleF.FromLTRB(Bounds.Left + 2, Bounds.Top, m_slider.Left, Bounds.Bottom);
        }

        private GH_SliderBase Slider => Owner.Slider;

        internal float GripX => Slider.Maximum == Slider.Minimum ? m_slider.Left
            : m_slider.Left + (float)((Slider.Value - Slider.Minimum) / (Slider.Maximum - Slider.Minimum)) * m_slider.Width;

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, RectangleF.FromLTRB(Bounds.Left, m_slider.Top, Bounds.Right, m_slider.Bottom), null, Owner); // Not over anything drawn above the rail.
            DrawText(graphics, Owner.NickName, m_layout, StringAlignment.Near);
            float y = (m_slider.Top + m_slider.Bottom) / 2;
            graphics.DrawLine(Pens.DimGray, m_slider.Left, y, m_slider.Right, y);
            DrawText(graphics, Slider.Value.ToString(CultureInfo.InvariantCulture), RectangleF.FromLTRB(m_slider.Right, m_slider.Top, Bounds.Right - 4, m_slider.Bottom), StringAlignment.Far);
            graphics.FillRectangle(Brushes.White, GripX - 3, y - 6, 6, 12);
            graphics.DrawRectangle(Pens.Black, GripX - 3, y - 6, 6, 12);
            RenderGrip(graphics, OutputGrip);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || Math.Abs(e.CanvasLocation.X - GripX) > 6 || !((RectangleF)m_slider).Contains(e.CanvasLocation)) return GH_ObjectResponse.Ignore;
            dragging = true;
            recorded = false;
            return GH_ObjectResponse.Capture;
        }

        /// <summary>Moves the value with the grip; the first move records the value it had.</summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!dragging) return GH_ObjectResponse.Ignore;
            if (!recorded) { Owner.RecordUndoEvent("Slider"); recorded = true; }
            float t = Math.Max(0, Math.Min(1, (e.CanvasLocation.X - m_slider.Left) / m_slider.Width));
            Slider.Value = Slider.Minimum + (decimal)t * (Slider.Maximum - Slider.Minimum);
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Capture;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!dragging) return GH_ObjectResponse.Ignore;
            dragging = false;
            return GH_ObjectResponse.Release;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!((RectangleF)m_slider).Contains(e.CanvasLocation)) return GH_ObjectResponse.Ignore;
            dragging = false;
            new ValueInput(Owner) { Bounds = m_slider }.ShowTextInputBox(sender, Slider.Value.ToString(CultureInfo.InvariantCulture), true, true, sender.Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl));
            return GH_ObjectResponse.Handled;
        }

        private sealed class ValueInput : GH_TextBoxInputBase
        {
            private readonly GH_NumberSlider owner;
            public ValueInput(GH_NumberSlider owner) { this.owner = owner; }

            protected override void HandleTextInputAccepted(string text)
            {
                if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value)) return;
                owner.RecordUndoEvent("Slider");
                owner.Slider.Value = value;
                owner.ExpireSolution(true);
            }
        }
    }

    /// <summary>The panel on the canvas: its text, or the data wired into it; a double-click edits the text.</summary>
    public class GH_PanelAttributes : GH_Attributes<GH_Panel>
    {
        public GH_PanelAttributes(GH_Panel owner) : base(owner) { }

        /// <summary>140 by 90 unless a size was given.</summary>
        protected override void Layout() => Bounds = new RectangleF(Pivot.X, Pivot.Y, Bounds.Width > 0 ? Bounds.Width : 140, Bounds.Height > 0 ? Bounds.Height : 90);

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires) RenderIncomingWires(graphics, Owner);
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, Bounds, null, Owner, Color.FromArgb(255, 250, 190));
            string text = Owner.SourceCount == 0 ? Owner.UserText : string.Join("\n", Owner.VolatileData.AllData(false).Select(item => item?.ToString() ?? "<null>"));
            graphics.DrawString(text, Font, Brushes.Black, RectangleF.Inflate(Bounds, -4, -3));
            RenderGrip(graphics, InputGrip);
            RenderGrip(graphics, OutputGrip);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (Owner.SourceCount > 0) return GH_ObjectResponse.Ignore;
            new TextInput(Owner) { Bounds = Bounds }.ShowTextInputBox(sender, Owner.UserText, false, true, sender.Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl));
            return GH_ObjectResponse.Handled;
        }

        private sealed class TextInput : GH_TextBoxInputBase
        {
            private readonly GH_Panel owner;
            public TextInput(GH_Panel owner) { this.owner = owner; }

            protected override void HandleTextInputAccepted(string text)
            {
                if (text == owner.UserText) return;
                owner.RecordUndoEvent("Panel");
                owner.UserText = text;
                owner.ExpireSolution(true);
            }
        }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>
    /// ToGeometryBase here turns only raw Rhino geometry and GH_Point into geometry. Any other goo,
    /// such as GH_Curve or GH_Mesh, gives null, although Grasshopper's GH_Convert converts those
    /// types.
    /// </summary>
    public static class GH_Convert
    {
        public static System.Drawing.Point ToPoint(PointF point) => new System.Drawing.Point((int)Math.Round(point.X), (int)Math.Round(point.Y));
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);

        /// <summary>The Rhino geometry that a value holds, or null.</summary>
        public static GeometryBase ToGeometryBase(object data) => data switch
        {
            GeometryBase geometry => geometry,
            GH_Point point => new Rhino.Geometry.Point(point.Value),
            _ => null,
        };
    }
}
